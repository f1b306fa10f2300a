/*
 * Checks that the camera controller eases its pivot location, pitch and yaw, distance and field of
 * view toward their targets over Engine frames, raising its rotated, moved and zoomed events in
 * that order. It also checks that the camera ends Distance behind the pivot along its own view,
 * shifted by Offset. The second test checks that easing angles leaves roll as it was.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CameraControllerTests
{
    [Fact]
    public void EasesLocationAnglesDistanceAndFieldOfView()
    {
        Engine.Reset();
        CameraController controller = new GameObject("Camera").AddComponent<CameraController>();
        Assert.NotNull(controller.camera);
        List<string> events = new List<string>();
        controller.OnRotated += () => events.Add("rotated");
        controller.OnMoved += () => events.Add("moved");
        controller.OnZoomed += () => events.Add("zoomed");
        controller.Location = Vector3.zero;
        controller.Angles = new Vector3(10, 0, 0);
        controller.Distance = 2;
        controller.SmoothToLocation(new Vector3(3, 0, 0));
        controller.SmoothToAngles(new Vector3(10, 45, 0));
        controller.SmoothToDistance(4);
        controller.FOV = 40;

        // One 0.1-second frame covers a fifth of each gap: x goes from 0 to 0.6 of the 3 to
        // travel, and yaw from 0 to 9 of the 45.
        Engine.Frame(0.1f);
        Assert.Equal(new[] { "rotated", "moved", "zoomed" }, events);
        Assert.Equal(0.6f, controller.Location.x, 3);
        Assert.Equal(9f, controller.Angles.y, 3);

        Scene.Run(200);
        // 603 is 3 events from the first frame plus 3 for each of the 200 frames after it, so the
        // events keep firing even once the targets are nearly reached.
        Assert.Equal(603, events.Count);
        Scene.Near(new Vector3(3, 0, 0), controller.Location);
        Scene.Near(new Vector3(10, 45, 0), controller.Angles);
        Scene.Near(new Vector3(10, 45, 0), controller.transform.eulerAngles);
        // With distance 4 the camera sits 4 units along its own -z from the pivot, then is shifted
        // by Offset.
        Vector3 expected = controller.transform.rotation * new Vector3(0, 0, -4) + controller.Location + controller.Offset;
        Scene.Near(expected, controller.transform.position);
        Assert.Equal(40f, controller.camera.fieldOfView, 1);
    }

    [Fact]
    public void OnlyPitchAndYawEaseWhileRollKeepsItsValue()
    {
        Engine.Reset();
        CameraController controller = new GameObject("Camera").AddComponent<CameraController>();
        // Yaw goes from 350 to 10 across 0, while roll 5 must survive though the target asks for
        // 30.
        controller.Angles = new Vector3(0, 350, 5);
        controller.SmoothToAngles(new Vector3(20, 10, 30));
        Scene.Run(300);
        Scene.Near(new Vector3(20, 10, 5), controller.Angles);
        Scene.Near(new Vector3(20, 10, 5), controller.transform.eulerAngles);
    }
}
