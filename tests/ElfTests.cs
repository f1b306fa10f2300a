/*
 * Drives an Elf through showing, following, hiding and docking at stop points, recording its
 * showed, hided and parked events in one list. Creature builds a fresh scene with a main camera at
 * the origin, and Dock adds stop points on layer 9, the layer the elf's culling mask selects. The
 * tests follow either the camera's viewport or a target transform. A last test turns a SceneMarker
 * by speed or toward a target.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ElfTests
{
    /// <summary>
    /// xUnit builds a new test-class instance per test, so this list starts empty in each test.
    /// </summary>
    List<string> events = new List<string>();

    /// <summary>A main camera at the origin looking along z, and a hidden elf with its clips.</summary>
    Elf Creature(Elf.FollowType type, Vector3 offset)
    {
        Engine.Reset();
        new GameObject("Main Camera").AddComponent<Camera>();
        GameObject go = new GameObject("Elf");
        // The elf starts inactive; Show is what activates it, as the first test asserts.
        go.SetActive(false);
        Elf elf = go.AddComponent<Elf>();
        // The clips go into private fields by name, each 1 second long.
        Engine.Set(elf, "_idleAnimation", new AnimationClip { name = "idle", length = 1 });
        Engine.Set(elf, "_moveAnimation", new AnimationClip { name = "fly", length = 1 });
        Engine.Set(elf, "_hideAnimation", new AnimationClip { name = "vanish", length = 1 });
        Engine.Set(elf, "_type", type);
        elf.Offset = offset;
        // Layer 9 only, matching the layer Dock gives its stop points.
        elf.CullingMask = 1 << 9;
        elf.OnShowed.Add(new EventDelegate(() => events.Add("showed")));
        elf.OnHided.Add(new EventDelegate(() => events.Add("hided")));
        elf.OnParked.Add(new EventDelegate(() => events.Add("parked")));
        return elf;
    }

    static StopPoint Dock(Elf elf, Vector3 position, bool trigger = false)
    {
        GameObject go = new GameObject("Stop") { layer = 9 };
        go.transform.position = position;
        // The stub collider is a unit box centred on the stop, solid unless trigger is set.
        go.AddComponent<Collider>().isTrigger = trigger;
        StopPoint stop = go.AddComponent<StopPoint>();
        stop.TargetElf = elf;
        return stop;
    }

    /// <summary>The cosine of the angle between where the elf faces and the camera, at the origin unless given.</summary>
    static float FacingCamera(Transform elf, Vector3 camera = default(Vector3))
    {
        // Dot product of two unit vectors: 1 when the elf faces the camera squarely, -1 when it
        // faces away.
        Vector3 forward = elf.forward, toCamera = (camera - elf.position).normalized;
        return forward.x * toCamera.x + forward.y * toCamera.y + forward.z * toCamera.z;
    }

    [Fact]
    public void ShowsFollowsTheViewAndHides()
    {
        Elf elf = Creature(Elf.FollowType.ViewPort, new Vector3(0.8f, 0.5f, 5));
        elf.Show();
        Assert.True(elf.gameObject.activeSelf);
        Assert.True(elf.animation.IsPlaying("Move"));
        // For offset (0.8, 0.5, 5) the entry starts at viewport (0.3, 2, 10): 0.5 to the left,
        // above the top edge, at twice the depth.
        Scene.Near(Camera.main.ViewportToWorldPoint(new Vector3(0.3f, 2, 10)), elf.transform.position);
        // Hide during the entry is ignored: after 80 frames only "showed" has been raised and no
        // "hided".
        elf.Hide();
        Scene.Run(70);
        Assert.Empty(events);
        Scene.Run(10);
        Assert.Equal(new[] { "showed" }, events);
        Scene.Run(50);
        Scene.Near(Camera.main.ViewportToWorldPoint(elf.Offset), elf.transform.position);
        Assert.True(elf.animation.IsPlaying("Idle"));
        float before = FacingCamera(elf.transform);
        Scene.Run(50);
        // While idle the elf turns toward the camera, so the facing value rises by more than 0.1.
        Assert.True(FacingCamera(elf.transform) > before + 0.1f);

        elf.Hide();
        Assert.True(elf.animation.IsPlaying("Hide"));
        // Show during the hide animation does not stop it: the elf is still active at 70 frames
        // and gone by 80.
        elf.Show();
        Scene.Run(70);
        Assert.True(elf.gameObject.activeSelf);
        Scene.Run(10);
        Assert.False(elf.gameObject.activeSelf);
        Assert.Equal(new[] { "showed", "hided" }, events);

        Camera other = new GameObject("Other").AddComponent<Camera>();
        other.transform.position = new Vector3(30, 0, 0);
        // At x 30 with yaw -90 this camera looks along -x, back toward the origin.
        other.transform.rotation = Quaternion.Euler(0, -90, 0);
        elf.ElfCamera = other;
        elf.Show();
        Scene.Run(80);
        Scene.Near(other.ViewportToWorldPoint(elf.Offset), elf.transform.position);
        before = FacingCamera(elf.transform, other.transform.position);
        Scene.Run(100);
        Assert.True(FacingCamera(elf.transform, other.transform.position) > before + 0.1f);
    }

    [Fact]
    public void FollowsItsTargetAndFasterFromAfar()
    {
        Elf elf = Creature(Elf.FollowType.Target, new Vector3(0, 1, -1));
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(0, 0, 60);
        // Yaw 90 turns offset (0, 1, -1) into (-1, 1, 0), so the elf settles at (-1, 1, 60).
        target.rotation = Quaternion.Euler(0, 90, 0);
        elf.Target = target;
        elf.Show();
        Vector3 start = elf.transform.position;
        Engine.Frame(0.1f);
        float far = (elf.transform.position - start).magnitude;
        Scene.Run(300);
        Scene.Near(new Vector3(-1, 1, 60), elf.transform.position);

        target.position = new Vector3(0, 0, 65);
        start = elf.transform.position;
        Engine.Frame(0.1f);
        // A 5-unit gap gives a 0.1-second step under two thirds of the step taken from 60 units
        // away, so speed grows with distance.
        Assert.True((elf.transform.position - start).magnitude < far / 1.5f);
    }

    [Fact]
    public void DocksWhereTheViewLooksAndComesBack()
    {
        Elf elf = Creature(Elf.FollowType.ViewPort, new Vector3(0.8f, 0.5f, 5));
        // At (0, 0, 3) the stop lies on the camera's central line of sight.
        StopPoint stop = Dock(elf, new Vector3(0, 0, 3));
        elf.Show();
        Scene.Run(80);
        Assert.Equal(stop, elf.CurrentStopPoint);
        Assert.False(elf.FollowEnabled);
        Scene.Run(60);
        Scene.Near(stop.transform.position, elf.transform.position);
        Assert.Equal(new[] { "showed", "parked" }, events);

        // Parking again at the current stop raises no second "parked".
        elf.Park(stop);
        Scene.Run(60);
        Assert.Equal(new[] { "showed", "parked" }, events);

        elf.Hide();
        Scene.Run(80);
        elf.Show();
        Scene.Run(60);
        // The second Show brings the elf back to the stop with "parked" but no new "showed".
        Assert.Equal(new[] { "showed", "parked", "hided", "parked" }, events);

        // Deactivating the stop releases the elf back to following the viewport.
        stop.gameObject.SetActive(false);
        Scene.Run(80);
        Assert.True(elf.FollowEnabled);
        Assert.Null(elf.CurrentStopPoint);
        Scene.Near(Camera.main.ViewportToWorldPoint(elf.Offset), elf.transform.position);
    }

    [Fact]
    public void DocksWhenItsTargetEntersAStopPointOnItsLayers()
    {
        Elf elf = Creature(Elf.FollowType.Target, new Vector3(0, 1, 0));
        GameObject target = new GameObject("Target");
        target.AddComponent<Collider>();
        elf.Target = target.transform;
        StopPoint stop = Dock(elf, new Vector3(10, 0, 0), true);
        StopPoint elsewhere = Dock(elf, new Vector3(-10, 0, 0), true);
        // Layer 3 is outside the culling mask, so the target entering this stop does not dock the
        // elf.
        elsewhere.gameObject.layer = 3;
        elf.Show();
        Scene.Run(80);

        target.transform.position = new Vector3(-10, 0, 0);
        Scene.Run(2);
        Assert.Null(elf.CurrentStopPoint);
        target.transform.position = new Vector3(10, 0, 0);
        Scene.Run(5);
        // Another elf parking at the other stop does not change this one's stop.
        new GameObject("Other").AddComponent<Elf>().Park(elsewhere);
        Scene.Run(55);
        Assert.Equal(stop, elf.CurrentStopPoint);
        Scene.Near(stop.transform.position, elf.transform.position);
        target.transform.position = Vector3.zero;
        Scene.Run(60);
        Assert.Null(elf.CurrentStopPoint);
        // Back at target position zero plus offset (0, 1, 0), within 0.05.
        Scene.Near(new Vector3(0, 1, 0), elf.transform.position, 0.05f);
    }

    [Fact]
    public void SceneMarkerRotatesOrLooksAtItsTarget()
    {
        Engine.Reset();
        SceneMarker marker = new GameObject("Marker").AddComponent<SceneMarker>();
        // Adding a SceneMarker also gives the object a Collider.
        Assert.NotNull(marker.GetComponent<Collider>());
        marker.RotateType = SceneMarker.MarkerRotateType.Rotate;
        marker.RotateSpeed = 90;
        Scene.Run(10, 0.05f);
        // 90 degrees a second over 10 frames of 0.05 s gives 45.
        Assert.Equal(45f, marker.transform.eulerAngles.y, 2);

        marker.RotateType = SceneMarker.MarkerRotateType.LookAt;
        Scene.Run(1);
        // LookAt without a target leaves the yaw where rotation left it.
        Assert.Equal(45f, marker.transform.eulerAngles.y, 2);
        marker.LookAtTarget = new GameObject("Target").transform;
        marker.LookAtTarget.position = new Vector3(-5, 0, 0);
        Scene.Run(1);
        // From the origin, the target at (-5, 0, 0) gives forward (-1, 0, 0).
        Scene.Near(new Vector3(-1, 0, 0), marker.transform.forward);

        marker.RotateType = SceneMarker.MarkerRotateType.None;
        marker.LookAtTarget.position = new Vector3(0, 0, 5);
        Scene.Run(1);
        // With None the marker no longer follows its target.
        Scene.Near(new Vector3(-1, 0, 0), marker.transform.forward);
    }
}
