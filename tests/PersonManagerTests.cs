/*
 * Tests the manager that joins a person, a following camera and two on-screen joysticks, and tests
 * the joystick itself. Manager builds a fresh scene (ground, a person at y 1, a UI camera, two
 * joysticks) and sets the manager's private fields while it is inactive. It then runs one frame so
 * the manager's start-up has happened. Push places the current touch at an offset from the screen
 * centre and sends press and drag, which is how each test steers a joystick. The asserts then read
 * the person's velocity and the camera's angles, distance, offset and field of view.
 */
using UnityEngine;
using Xunit;

public class PersonManagerTests
{
    PersonController person;
    CameraController view;
    Rocker walk, look;

    /// <summary>A person on the ground, the main camera, two joysticks and the manager that joins them.</summary>
    PersonManager Manager(PersonManager.ViewType type = PersonManager.ViewType.Third)
    {
        Engine.Reset();
        view = new GameObject("Main Camera").AddComponent<CameraController>();
        new GameObject("Ground").AddComponent<Collider>().size = new Vector3(100, 1, 100);
        GameObject body = new GameObject("Person");
        body.transform.position = new Vector3(0, 1, 0);
        body.AddComponent<Renderer>();
        person = body.AddComponent<PersonController>();
        Scene.UiCamera();
        walk = Joystick("Walk");
        look = Joystick("Look");
        GameObject go = new GameObject("Manager");
        go.SetActive(false);
        PersonManager manager = go.AddComponent<PersonManager>();
        Engine.Set(manager, "_personController", person);
        Engine.Set(manager, "_cameraController", view);
        Engine.Set(manager, "_personRocker", walk);
        Engine.Set(manager, "_cameraRocker", look);
        Engine.Set(manager, "_type", type);
        go.SetActive(true);
        Engine.Frame(0.02f);
        return manager;
    }

    /// <summary>
    /// Rocker needs a child to move as its knob; Range 50 makes a 50 pixel offset a full deflection
    /// of 1.
    /// </summary>
    static Rocker Joystick(string name)
    {
        GameObject go = new GameObject(name);
        new GameObject("Knob").transform.parent = go.transform;
        Rocker rocker = go.AddComponent<Rocker>();
        rocker.Range = 50;
        return rocker;
    }

    /// <summary>Touches the screen's centre plus (x, y) pixels and drags the joystick there.</summary>
    static void Push(Rocker rocker, float x, float y)
    {
        // Delta follows currentTouch.pos, so a zero drag delta still moves the knob to this
        // position, as the joystick test checks.
        UICamera.currentTouch.pos = new Vector2(Screen.width / 2 + x, Screen.height / 2 + y);
        rocker.gameObject.SendMessage("OnPress", true);
        rocker.gameObject.SendMessage("OnDrag", Vector2.zero);
    }

    [Fact]
    public void JoystickMovesTheKnobWithinItsRange()
    {
        Engine.Reset();
        Scene.UiCamera();
        Rocker rocker = Joystick("Rocker");
        UICamera.currentTouch.pos = new Vector2(Screen.width / 2 + 20, Screen.height / 2);
        rocker.gameObject.SendMessage("OnPress", true);
        // Twenty pixels right of centre over a range of 50 gives 20 / 50 = 0.4, and pressing alone
        // updates Delta.
        Assert.Equal(0.4f, rocker.Delta.x, 3);
        // A push 100 pixels down is beyond the range, so Delta is clamped to length 1, with y at
        // -1.
        Push(rocker, 0, -100);
        Assert.Equal(-1f, rocker.Delta.y, 3);
        Assert.Equal(0f, rocker.Delta.x, 3);
        // Releasing the press, or deactivating and reactivating the object, resets Delta to zero.
        rocker.gameObject.SendMessage("OnPress", false);
        Assert.Equal(0f, rocker.Delta.sqrMagnitude);
        Push(rocker, 20, 0);
        rocker.gameObject.SetActive(false);
        rocker.gameObject.SetActive(true);
        Assert.Equal(0f, rocker.Delta.sqrMagnitude);

        // With Range 0, no offset produces a Delta.
        rocker.Range = 0;
        Push(rocker, 20, 0);
        Assert.Equal(0f, rocker.Delta.sqrMagnitude);
    }

    [Fact]
    public void JoystickWithoutAKnobDisablesItself()
    {
        Engine.Reset();
        Rocker rocker = new GameObject("Rocker").AddComponent<Rocker>();
        // Without a knob child, the component turns itself off as soon as it is added.
        Assert.False(rocker.enabled);
    }

    [Fact]
    public void JoystickWalksThePersonTheWayTheCameraFaces()
    {
        PersonManager manager = Manager();
        // A full push up gives velocity (0,0,2): full deflection moves 2 units a second along the
        // camera's forward, here +z, and the camera's location follows the person's z.
        Push(walk, 0, 50);
        Scene.Run(10);
        Scene.Near(new Vector3(0, 0, 2), person.Velocity);
        Assert.True(person.transform.position.z > 0.3f);
        Assert.Equal(person.transform.position.z, view.Location.z, 1);

        // Turning the camera to yaw 90 turns the walk direction 10 degrees in one 0.02 second
        // frame, giving (sin 10°, 0, cos 10°) times 2, and fully to +x within 10 more frames.
        view.Angles = new Vector3(0, 90, 0);
        Engine.Frame(0.02f);
        Scene.Near(new Vector3((float)System.Math.Sin(10 * Mathf.Deg2Rad), 0, (float)System.Math.Cos(10 * Mathf.Deg2Rad)) * 2, person.Velocity);
        Scene.Run(10);
        Scene.Near(new Vector3(2, 0, 0), person.Velocity);

        // Freeze stops the person, and Thaw resumes the walk from the still-pushed joystick.
        manager.Freeze();
        Scene.Run(2);
        Assert.Equal(Vector3.zero, person.Velocity);
        manager.Thaw();
        Scene.Run(2);
        Scene.Near(new Vector3(2, 0, 0), person.Velocity);

        // In a fresh scene, half deflection gives speed 1; pushing back turns the person to face
        // -z and keeps it in Move at the same height.
        Manager();
        Push(walk, 0, 25);
        Scene.Run(30);
        float height = person.transform.position.y;
        Push(walk, 0, -25);
        Scene.Run(25);
        Assert.Equal(PersonController.PersonState.Move, person.State);
        Scene.Near(new Vector3(0, 0, -1), person.Velocity);
        Scene.Near(new Vector3(0, 0, -1), person.transform.forward);
        Assert.Equal(height, person.transform.position.y, 3);
    }

    [Fact]
    public void StartWithoutEitherControllerDisablesTheManager()
    {
        Engine.Reset();
        // One manager lacks both controllers and the other lacks the camera; one frame runs Start,
        // which disables both.
        PersonManager noPerson = new GameObject("A").AddComponent<PersonManager>();
        PersonManager noCamera = new GameObject("B").AddComponent<PersonManager>();
        noCamera.TargetPerson = new GameObject("Person").AddComponent<PersonController>();
        Engine.Frame(0.02f);
        Assert.False(noPerson.enabled);
        Assert.False(noCamera.enabled);
    }

    [Fact]
    public void CameraJoystickTurnsTheCameraWithinThePitchLimits()
    {
        Manager();
        // Holding 30 right and 40 down for 20 frames ends with pitch at its limit of 80 and yaw at
        // 60.
        Push(look, 30, -40);
        Scene.Run(20);
        Assert.Equal(80f, view.Angles.x);
        Assert.Equal(60f, view.Angles.y, 2);
    }

    [Fact]
    public void GyroscopeGivesTheAnglesOnlyOnADeviceThatHasOne()
    {
        PersonManager manager = Manager();
        // Gyroscope mode hides both joysticks at once; without reported gyroscope support, the
        // frame keeps the mode but leaves the angles at zero.
        manager.Mode = PersonManager.ControlMode.Gyroscope;
        Assert.False(walk.gameObject.activeSelf);
        Assert.False(look.gameObject.activeSelf);
        Engine.Frame(0.02f);
        Assert.Equal(PersonManager.ControlMode.Gyroscope, manager.Mode);
        Assert.Equal(Vector3.zero, view.Angles);
        manager.Mode = PersonManager.ControlMode.Joystick;
        Assert.True(walk.gameObject.activeSelf);

        Engine.Reset();
        // With support and a target person and camera assigned, the manager stays enabled and its
        // first frame turns the gyro on; attitude Euler(90,0,0) reads as angles near zero, and
        // identity as pitch 80.
        SystemInfo.supportsGyroscope = true;
        Input.gyro.attitude = Quaternion.Euler(90, 0, 0);
        PersonManager onPhone = new GameObject("Manager").AddComponent<PersonManager>();
        onPhone.TargetPerson = new GameObject("Person").AddComponent<PersonController>();
        onPhone.TargetCamera = new GameObject("Camera").AddComponent<CameraController>();
        Assert.True(onPhone.enabled);
        Engine.Frame(0.02f);
        Assert.True(Input.gyro.enabled);
        Scene.Near(Vector3.zero, onPhone.TargetCamera.Angles);
        Input.gyro.attitude = Quaternion.identity;
        Engine.Frame(0.02f);
        Assert.Equal(80f, onPhone.TargetCamera.Angles.x, 3);

        SystemInfo.supportsGyroscope = false;
        PersonManager noGyroscope = Manager();
        // Gyroscope mode on a device without support falls back to Joystick when Start runs again.
        Engine.Set(noGyroscope, "_mode", PersonManager.ControlMode.Gyroscope);
        noGyroscope.gameObject.SendMessage("Start");
        Assert.Equal(PersonManager.ControlMode.Joystick, noGyroscope.Mode);
    }

    [Fact]
    public void TwoFingersPinchTheFieldOfViewUnlessOnTheUi()
    {
        Manager();
        // Fingers at x 100 and 200 each move outward by 1, so their previous positions 101 and 199
        // were 98 apart and are now 100 apart.
        Input.touches = new[]
        {
            new Touch { position = new Vector2(100, 100), deltaPosition = new Vector2(-1, 0) },
            new Touch { position = new Vector2(200, 100), deltaPosition = new Vector2(1, 0) },
        };
        // A touch counted on the UI blocks the pinch, so the field of view stays at 60.
        UICamera.touchCount = 1;
        Engine.Frame(0.02f);
        Assert.Equal(60f, view.FOV);
        UICamera.touchCount = 0;
        Engine.Frame(0.02f);
        // Spreading by 2 pixels lowers the field of view by 1.2, and reversing the deltas raises
        // it back by the same step.
        Assert.Equal(58.8f, view.FOV, 3);
        Input.touches[0].deltaPosition = new Vector2(1, 0);
        Input.touches[1].deltaPosition = new Vector2(-1, 0);
        Engine.Frame(0.02f);
        Assert.Equal(60f, view.FOV, 3);
        // Twenty more frames at +1.2 would reach 84, so the exact 70 is an upper limit.
        Scene.Run(20);
        Assert.Equal(70f, view.FOV);
    }

    [Fact]
    public void ViewSwitchMovesTheCameraAndHidesThePerson()
    {
        PersonManager manager = Manager();
        manager.ThirdDistance = 5;
        // These arguments switch to first person at once: the person's renderer is hidden, the
        // camera offset is (0, 0.5, 0.01) and the distance is 0.01.
        manager.SetType(PersonManager.ViewType.First, true, false);
        Assert.False(person.GetComponent<Renderer>().enabled);
        Assert.Equal(new Vector3(0, 0.5f, 0.01f), view.Offset);
        Assert.Equal(0.01f, view.Distance);

        // Switching back to third shows the person at once, but the camera eases out over frames
        // to ThirdDistance 5 from the pivot at Location + Offset.
        manager.SetType(PersonManager.ViewType.Third);
        Assert.True(person.GetComponent<Renderer>().enabled);
        Scene.Run(250);
        Assert.Equal(5f, view.Distance);
        Scene.Near(new Vector3(0, 0.5f, 0), view.Offset);
        Vector3 pivot = view.Location + view.Offset;
        Assert.Equal(5f, (view.transform.position - pivot).magnitude, 1);

        manager.SetType(PersonManager.ViewType.First);
        Scene.Run(250);
        Scene.Near(new Vector3(0, 0.5f, 0.01f), view.Offset);
        Assert.Equal(0.01f, view.Distance);

        // Setting the type already in force leaves the renderer alone; with the third argument
        // true it is hidden again.
        person.GetComponent<Renderer>().enabled = true;
        manager.SetType(PersonManager.ViewType.First);
        Assert.True(person.GetComponent<Renderer>().enabled);
        manager.SetType(PersonManager.ViewType.First, true, true);
        Assert.False(person.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void AWallBehindPullsTheCameraInAndHidesThePersonWhenClose()
    {
        PersonManager manager = Manager();
        manager.OcclusionDetectionEnabled = true;
        // Only layer 8, the wall's layer, blocks. The wall's near face at z -2.0 gives distance
        // 1.8; moved so its face is at -0.5, it gives 0.3, each 0.2 short of the face, and 0.3 is
        // close enough to hide the person.
        manager.OcclusionMask = 1 << 8;
        view.Angles = Vector3.zero;
        GameObject wall = new GameObject("Wall") { layer = 8 };
        wall.AddComponent<Collider>().size = new Vector3(10, 10, 0.2f);
        wall.transform.position = new Vector3(0, 1, -2.1f);
        Engine.Frame(0.02f);
        Assert.Equal(1.8f, view.Distance, 2);
        Assert.True(person.GetComponent<Renderer>().enabled);

        wall.transform.position = new Vector3(0, 1, -0.6f);
        Engine.Frame(0.02f);
        Assert.Equal(0.3f, view.Distance, 2);
        Assert.False(person.GetComponent<Renderer>().enabled);

        // With the wall inactive, the distance returns to ThirdDistance at once and the person
        // shows.
        wall.SetActive(false);
        Engine.Frame(0.02f);
        Assert.Equal(manager.ThirdDistance, view.Distance);
        Assert.True(person.GetComponent<Renderer>().enabled);

        // A trigger collider does not block, so the person stays shown and the camera eases back
        // to ThirdDistance.
        wall.GetComponent<Collider>().isTrigger = true;
        wall.transform.position = new Vector3(0, 1, -0.7f);
        wall.SetActive(true);
        Engine.Frame(0.02f);
        Assert.True(person.GetComponent<Renderer>().enabled);
        Scene.Run(100);
        Assert.Equal(manager.ThirdDistance, view.Distance, 2);
    }
}
