/*
 * Tests the person controller on its own. Person makes ground whose top is at y 0.5 with a person
 * standing at y 1, and each test sets Velocity, IsAccelerated or GravityEnabled, runs frames of a
 * chosen length, then checks State, position, facing and which clip plays.
 */
using UnityEngine;
using Xunit;

public class PersonTests
{
    /// <summary>Ground whose top is at y 0.5 and a person standing on it.</summary>
    static PersonController Person()
    {
        new GameObject("Ground").AddComponent<Collider>().size = new Vector3(100, 1, 100);
        GameObject go = new GameObject("Person");
        go.transform.position = new Vector3(0, 1, 0);
        go.AddComponent<Renderer>();
        return go.AddComponent<PersonController>();
    }

    static AnimationClip Clip(string name)
    {
        // The clips have length 1 and are named so the asserts can ask the animation which one
        // plays.
        return new AnimationClip { name = name, length = 1 };
    }

    [Fact]
    public void WalksRunsJumpsAndCrossFadesEachState()
    {
        Engine.Reset();
        PersonController person = Person();
        person.IdleAnimation = Clip("idle");
        person.MoveAnimation = Clip("walk");
        person.AccelerateAnimation = Clip("run");
        person.JumpAnimation = Clip("jump");
        Scene.Run(2);
        // Idel is the enum's own spelling of the idle state.
        Assert.Equal(PersonController.PersonState.Idel, person.State);
        Assert.True(person.animation.IsPlaying("idle"));

        // Velocity x 1 over a 0.1 second frame moves x by 0.1 and turns the person to face +x.
        person.Velocity = new Vector3(1, 0, 0);
        Engine.Frame(0.1f);
        Assert.Equal(PersonController.PersonState.Move, person.State);
        Assert.True(person.animation.IsPlaying("walk"));
        Assert.Equal(0.1f, person.transform.position.x, 3);
        Scene.Near(new Vector3(1, 0, 0), person.transform.forward);

        person.IsAccelerated = true;
        Engine.Frame(0.1f);
        Assert.Equal(PersonController.PersonState.Accelerated, person.State);
        Assert.True(person.animation.IsPlaying("run"));
        // Velocity.x stays 1 while x goes from 0.1 to 0.8 over four 0.1 second frames, more than
        // the 0.4 that walking would give.
        Scene.Run(3, 0.1f);
        Assert.Equal(1f, person.Velocity.x);
        Assert.Equal(0.8f, person.transform.position.x, 3);
        person.IsAccelerated = false;
        Engine.Frame(0.1f);
        Assert.Equal(PersonController.PersonState.Move, person.State);

        // An upward velocity of 3 enters Jump; 40 frames of 0.05, two seconds in all, bring the
        // person back to y 1 and Idel.
        person.Velocity = new Vector3(0, 3, 0);
        Engine.Frame(0.1f);
        Assert.Equal(PersonController.PersonState.Jump, person.State);
        Assert.True(person.animation.IsPlaying("jump"));
        Scene.Run(40, 0.05f);
        Assert.Equal(PersonController.PersonState.Idel, person.State);
        Assert.Equal(1f, person.transform.position.y, 3);
    }

    [Fact]
    public void WithNothingBelowOnlyGravityMakesItJumpAndFall()
    {
        Engine.Reset();
        PersonController person = new GameObject("Person").AddComponent<PersonController>();
        // With gravity off and no ground, horizontal velocity gives Move at a constant y 0; once
        // gravity is on, the missing ground makes it Jump and fall below -1 within one second.
        person.GravityEnabled = false;
        person.Velocity = new Vector3(0, 0, 1);
        Scene.Run(5, 0.1f);
        Assert.Equal(PersonController.PersonState.Move, person.State);
        Assert.Equal(0f, person.transform.position.y);

        person.GravityEnabled = true;
        Scene.Run(10, 0.1f);
        Assert.Equal(PersonController.PersonState.Jump, person.State);
        Assert.True(person.transform.position.y < -1);
    }

    [Fact]
    public void MoveWithoutAClipKeepsTheIdleClip()
    {
        Engine.Reset();
        PersonController person = Person();
        // With only an idle clip, Move keeps playing idle.
        person.IdleAnimation = Clip("idle");
        Scene.Run(2);
        person.Velocity = new Vector3(0, 0, 1);
        Engine.Frame(0.02f);
        Assert.Equal(PersonController.PersonState.Move, person.State);
        Assert.True(person.animation.IsPlaying("idle"));
    }
}
