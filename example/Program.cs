using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start: builds one scene of the project's scripts, as a Unity scene would hold them, plays a few
/// seconds of scripted input through the engine stand-in and prints what the scripts did.
/// </summary>
static class Program
{
    static void Play(float seconds)
    {
        for (int i = 0; i < Mathf.CeilToInt(seconds / 0.02f); i++)
            Engine.Frame(0.02f);
    }

    static GameObject Scripted(string name, out MonoBehaviour script, Type type, params object[] fields)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        script = (MonoBehaviour)go.AddComponent(type);
        for (int i = 0; i < fields.Length; i += 2)
            Engine.Set(script, (string)fields[i], fields[i + 1]);
        return go;
    }

    static Rocker Joystick(string name)
    {
        GameObject go = new GameObject(name);
        new GameObject("Knob").transform.parent = go.transform;
        Rocker rocker = go.AddComponent<Rocker>();
        rocker.Range = 50;
        return rocker;
    }

    /// <summary>Touches the screen's centre plus (x, y) pixels and drags the joystick there; null lets go.</summary>
    static void Push(Rocker rocker, Vector2? offset)
    {
        UICamera.currentTouch.pos = new Vector2(Screen.width / 2, Screen.height / 2) + (offset ?? Vector2.zero);
        rocker.gameObject.SendMessage("OnPress", offset.HasValue);
        if (offset.HasValue)
            rocker.gameObject.SendMessage("OnDrag", Vector2.zero);
    }

    static void Main()
    {
        Engine.Reset();
        MonoBehaviour script;
        CameraController view = new GameObject("Main Camera").AddComponent<CameraController>();
        Camera ui = new GameObject("UI Camera").AddComponent<Camera>();
        ui.orthographic = true;
        ui.orthographicSize = Screen.height / 2f;
        UICamera.currentCamera = ui;

        // The map, with a tile layer and a marker layer.
        GameObject mapAnchor = new GameObject("Anchor");
        GameObject mapObject = Scripted("Map", out script, typeof(Map), "_mapAnchor", mapAnchor,
            "_tileLayersNode", NGUITools.AddChild(mapAnchor), "_markerLayersNode", NGUITools.AddChild(mapAnchor),
            "_width", 400f, "_height", 300f, "_sceneSize", 100f, "_minLevel", 1, "_level", 1, "_maxLevel", 2);
        mapAnchor.transform.parent = mapObject.transform;
        mapObject.SetActive(true);
        Map map = (Map)script;
        TileLayer tiles = map.AddLayer<TileLayer>();
        tiles.TilePath = LoadController.BasePath + "Tiles/";
        int tilesLoaded = 0;
        tiles.OnTileLoaded += tile => tilesLoaded++;
        MapMarker marker = map.AddLayer<MarkerLayer>().AddMarker(new Vector3(20, 0, 30), new Texture2D(16, 16));
        map.Show();
        map.MapLevelChanged += () => Console.WriteLine("map: level " + map.Level);
        map.MapClicked += point => Console.WriteLine("map: clicked at world point " + point);

        // The person on the ground, its joysticks and the manager that joins them to the camera.
        new GameObject("Ground").AddComponent<Collider>().size = new Vector3(100, 1, 100);
        GameObject body = new GameObject("Person");
        body.transform.position = new Vector3(0, 1, 0);
        body.AddComponent<Renderer>();
        PersonController person = body.AddComponent<PersonController>();
        Rocker walk = Joystick("Walk"), look = Joystick("Look");
        GameObject managerObject = Scripted("Person Manager", out script, typeof(PersonManager), "_personController", person,
            "_cameraController", view, "_personRocker", walk, "_cameraRocker", look, "_type", PersonManager.ViewType.Third);
        managerObject.SetActive(true);
        PersonManager manager = (PersonManager)script;

        // The companion in ViewPort mode and a stop point for it.
        GameObject elfObject = Scripted("Elf", out script, typeof(Elf), "_idleAnimation", new AnimationClip { name = "idle", length = 1 },
            "_moveAnimation", new AnimationClip { name = "fly", length = 1 }, "_offset", new Vector3(0.8f, 0.6f, 3), "_cullingMask", (LayerMask)(1 << 9));
        Elf elf = (Elf)script;
        elf.RayLength = 20;
        elf.OnParked.Add(new EventDelegate(() => Console.WriteLine("elf: parked at " + elf.transform.position)));
        GameObject stop = new GameObject("Stop Point") { layer = 9 };
        stop.transform.position = new Vector3(2.5f, 0.8f, 2);
        stop.AddComponent<Collider>();
        stop.AddComponent<StopPoint>().TargetElf = elf;

        // A rotating scene marker, a streamed model, a streamed texture and the gallery.
        SceneMarker sign = new GameObject("Sign").AddComponent<SceneMarker>();
        sign.RotateType = SceneMarker.MarkerRotateType.Rotate;
        sign.RotateSpeed = 30;
        new GameObject("House").AddComponent<LoadModel>();
        Renderer wall = new GameObject("Wall").AddComponent<Renderer>();
        wall.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "Brick" };
        wall.gameObject.AddComponent<LoadTexture>();
        UICenterOnChild centre = new GameObject("Grid").AddComponent<UICenterOnChild>();
        for (int i = 0; i < 3; i++)
            NGUITools.AddChild<UITexture>(centre.gameObject).name = "Item" + i;
        GameObject left = new GameObject("Left"), right = new GameObject("Right");
        GameObject gallery = Scripted("Gallery", out script, typeof(PictureList), "_leftButton", left, "_rightButton", right,
            "_texturePaths", new List<string> { "Pictures/0.png", "Pictures/1.png", "Pictures/2.png" });
        centre.transform.parent = gallery.transform;
        gallery.SetActive(true);

        elf.Show();
        Play(0.5f);
        Console.WriteLine("map: " + tilesLoaded + " tiles loaded at level " + map.Level + ", marker at " + marker.transform.localPosition);
        Console.WriteLine("model: " + (GameObject.Find("House(Clone)") != null ? "House(Clone) instantiated" : "not loaded"));
        Console.WriteLine("texture: " + wall.material.mainTexture.name + " " + wall.material.mainTexture.width + "x" + wall.material.mainTexture.height + " on " + wall.material.name);

        Push(walk, new Vector2(0, 50));
        Play(1);
        Console.WriteLine("person: " + person.State + " at " + person.transform.position + ", camera pivot " + view.Location);
        Push(walk, null);
        Play(0.2f);
        Console.WriteLine("person: " + person.State + " at " + person.transform.position);

        manager.SetType(PersonManager.ViewType.First);
        Play(2);
        Console.WriteLine("view: first person, camera distance " + view.Distance + ", person shown " + body.GetComponent<Renderer>().enabled);
        manager.SetType(PersonManager.ViewType.Third);
        Play(3);
        Console.WriteLine("view: third person, camera distance " + view.Distance + ", person shown " + body.GetComponent<Renderer>().enabled);

        Push(look, new Vector2(50, 0));
        Play(0.35f);
        Push(look, null);
        Console.WriteLine("camera: turned to yaw " + view.Angles.y + " toward the stop point");
        Play(2);
        Push(look, new Vector2(-50, 0));
        Play(0.35f);
        Push(look, null);
        Play(0.2f);
        Console.WriteLine("camera: turned back to yaw " + view.Angles.y + "; elf following again " + elf.FollowEnabled);

        map.gameObject.SendMessage("OnDrag", new Vector2(100, -40));
        Console.WriteLine("map: dragged, anchor at " + map.MapAnchor.transform.localPosition);
        map.gameObject.SendMessage("OnScroll", 1f);
        Play(0.6f);
        Console.WriteLine("map: " + tilesLoaded + " tiles loaded in all, marker at " + marker.transform.localPosition);
        UICamera.currentTouch.pos = new Vector2(600, 400);
        map.gameObject.SendMessage("OnClick");
        Play(0.5f);

        for (int i = 0; i < 3; i++)
        {
            centre.CenterOn(centre.transform.GetChild(i));
            Play(0.1f);
            Texture picture = centre.transform.GetChild(i).GetComponent<UITexture>().mainTexture;
            Console.WriteLine("gallery: Item" + i + " shows " + picture.name + " " + picture.width + "x" + picture.height
                + ", left arrow " + left.activeSelf + ", right arrow " + right.activeSelf);
        }
        Console.WriteLine("sign: turned to " + sign.transform.eulerAngles.y.ToString("F0") + " degrees");
    }
}
