using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What several tests' scenes hold: cameras, files on disk, frames.</summary>
static class Scene
{
    public static void Run(int frames, float deltaTime = 0.02f)
    {
        for (int i = 0; i < frames; i++)
            Engine.Frame(deltaTime);
    }

    /// <summary>An orthographic UI camera at the origin, one unit a pixel, as UICamera.currentCamera.</summary>
    public static Camera UiCamera()
    {
        Camera camera = new GameObject("UI Camera").AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = Screen.height / 2f;
        UICamera.currentCamera = camera;
        return camera;
    }

    /// <summary>A folder for the test's files, set as LoadController.BasePath.</summary>
    public static string Folder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "scene-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        LoadController.BasePath = "file://" + dir + "/";
        return dir;
    }

    /// <summary>The header of a PNG image of that size.</summary>
    public static void Png(string path, int width, int height)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        byte[] png = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
        png[18] = (byte)(width >> 8); png[19] = (byte)width;
        png[22] = (byte)(height >> 8); png[23] = (byte)height;
        File.WriteAllBytes(path, png);
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + ", was " + actual.x + ", " + actual.y + ", " + actual.z);
    }
}
