/*
 * Tests a tile map component by building a fresh engine state, a temporary folder of tile images
 * and a map with one tile layer, then sending it the UI's OnDrag, OnScroll, OnHover and OnClick
 * messages or calling its methods and running frames. Tiles(level) reads back which tile textures
 * hang under a level's node, while ViewCentre and OnMap turn screen positions into map world
 * points. Scene supplies the frames, files and nearness checks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapTests
{
    Map map;
    TileLayer tiles;
    Camera ui;
    /// <summary>
    /// The temporary folder from Scene.Folder, which also becomes the load base path; every tile
    /// path is built under it.
    /// </summary>
    string dir;
    /// <summary>
    /// The fixed screen point that ViewCentre maps into the world; the tests treat its world point
    /// as the view's centre.
    /// </summary>
    static readonly Vector2 Centre = new Vector2(512, 384);

    /// <summary>A 1024 x 256 map at level 3 of 1..4 over a scene 100 units to each side, tiles on disk.</summary>
    void Build()
    {
        Engine.Reset();
        dir = Scene.Folder();
        // Level L gets 1 << 2L images, so 4, 16, 64 and 256, named by index; at level 3 that is 64
        // images, and the test below removes index 19 = 2 * 8 + 3.
        for (int level = 1; level <= 4; level++)
            for (int n = 0; n < 1 << 2 * level; n++)
                Scene.Png(dir + "/tiles/" + level + "/" + n + ".png", 256, 256);
        ui = Scene.UiCamera();
        GameObject go = new GameObject("Map");
        // The map is kept inactive until every private field is set, so its start-up handlers see
        // a complete map when it is activated below.
        go.SetActive(false);
        GameObject anchor = NGUITools.AddChild(go);
        map = go.AddComponent<Map>();
        Engine.Set(map, "_mapAnchor", anchor);
        Engine.Set(map, "_tileLayersNode", NGUITools.AddChild(anchor));
        Engine.Set(map, "_markerLayersNode", NGUITools.AddChild(anchor));
        Engine.Set(map, "_width", 1024f);
        Engine.Set(map, "_height", 256f);
        Engine.Set(map, "_sceneSize", 100f);
        Engine.Set(map, "_minLevel", 1);
        Engine.Set(map, "_level", 3);
        Engine.Set(map, "_maxLevel", 4);
        go.SetActive(true);
        // The tile layer is added after activation and pointed at the folder layout written above.
        tiles = map.AddLayer<TileLayer>();
        tiles.TilePath = dir + "/tiles/";
    }

    string[] Tiles(int level)
    {
        // Each level's tiles live under a child named by the level number; with no such child the
        // level has no tiles, so an empty array is returned.
        Transform node = tiles.transform.FindChild(level.ToString());
        return node == null ? new string[0] : node.GetComponentsInChildren<UITexture>().Select(t => t.name).ToArray();
    }

    Vector3 ViewCentre()
    {
        return map.ScreenToWorldPoint(Centre);
    }

    [Fact]
    public void ShowLoadsTheTilesInView()
    {
        Build();
        // Removes level 3 image 19, which the asserts below treat as tile (2,3), so exactly one
        // in-view load fails.
        File.Delete(dir + "/tiles/3/" + (2 * 8 + 3) + ".png");
        List<GameObject> loaded = new List<GameObject>();
        int loading = 0;
        tiles.OnTileLoaded += loaded.Add;
        tiles.OnTileLoading += (tile, progress) => loading++;
        // Toggling enabled runs the map's disable and enable handlers; by the asserts, that alone
        // requests all 24 in-view level 3 tiles and raises OnTileLoading for each before any frame
        // runs.
        map.enabled = false;
        map.enabled = true;
        Assert.Equal(24, Tiles(3).Length);
        Assert.Contains("(3,1)", Tiles(3));
        Assert.Contains("(3,6)", Tiles(3));
        Assert.DoesNotContain("(1,3)", Tiles(3));
        Assert.DoesNotContain("(3,7)", Tiles(3));
        Assert.Equal(24, loading);
        // Two frames let the loads finish: all 24 report through OnTileLoaded, the missing file as
        // a null tile whose entry is dropped, leaving 23.
        Scene.Run(2);
        Assert.Equal(24, loaded.Count);
        Assert.Equal(1, loaded.Count(t => t == null));
        Assert.Equal(23, Tiles(3).Length);
        Assert.DoesNotContain("(2,3)", Tiles(3));
        UITexture tile = loaded.First(t => t != null).GetComponent<UITexture>();
        Assert.True(tile.enabled);
        // 256 is the width that Scene.Png wrote into the image header.
        Assert.Equal(256, tile.width);
    }

    [Fact]
    public void ShowPutsTheCentreInTheMiddleOfTheView()
    {
        Build();
        // Show with a level both changes the level and centres the point; the later Show with no
        // arguments keeps that centre.
        map.Show(new Vector3(10, 0, -20), 2);
        Assert.Equal(2, map.Level);
        Scene.Near(new Vector3(10, 0, -20), ViewCentre());
        map.Show();
        Scene.Near(new Vector3(10, 0, -20), ViewCentre());
    }

    [Fact]
    public void DragMovesTheMapWithinItsBoundsAndSwapsTiles()
    {
        Build();
        map.Show();
        Scene.Run(2);
        // A 300 pixel drag moves the anchor by 300 units, dropping tile (3,6) and bringing in
        // (3,0).
        map.gameObject.SendMessage("OnDrag", new Vector2(300, 0));
        Assert.Equal(300f, map.MapAnchor.transform.localPosition.x);
        Assert.DoesNotContain("(3,6)", Tiles(3));
        Assert.Contains("(3,0)", Tiles(3));
        // An oversized drag is clamped to the map's bounds, here (512, -896) at level 3 with the
        // default tile size.
        map.gameObject.SendMessage("OnDrag", new Vector2(5000, -5000));
        Scene.Near(new Vector3(512, -896, 0), map.MapAnchor.transform.localPosition);
        // With MoveEnabled off, a drag leaves the anchor where it was.
        map.MoveEnabled = false;
        map.gameObject.SendMessage("OnDrag", new Vector2(-100, 0));
        Assert.Equal(512f, map.MapAnchor.transform.localPosition.x);

        map.MoveEnabled = true;
        // Halving TileSize shrinks the bounds, so the same oversized drag now clamps to (0, -384).
        map.TileSize = 128;
        map.gameObject.SendMessage("OnDrag", new Vector2(5000, -5000));
        Scene.Near(new Vector3(0, -384, 0), map.MapAnchor.transform.localPosition);
    }

    [Fact]
    public void ZoomKeepsTheViewCentreOrThePointUnderTheMouse()
    {
        Build();
        int changes = 0;
        map.MapLevelChanged += () => changes++;
        // With true, PanTo places the point at the centre without waiting for frames.
        map.PanTo(new Vector3(10, 0, 10), true);
        // A positive scroll zooms in one level; after 30 frames the level is 4, the tile layers'
        // scale is 16 and the panned point is still at the view centre.
        map.gameObject.SendMessage("OnScroll", 1f);
        Scene.Run(30);
        Assert.Equal(4, map.Level);
        Assert.Equal(16f, map.TileLayersNode.transform.localScale.x);
        Scene.Near(new Vector3(10, 0, 10), ViewCentre());
        // Level 4 is the maximum, so another scroll in changes nothing.
        map.gameObject.SendMessage("OnScroll", 1f);
        Scene.Run(30);
        Assert.Equal(4, map.Level);

        Input.mousePosition = new Vector3(700, 500, 0);
        Vector3 underMouse = map.ScreenToWorldPoint(Input.mousePosition);
        // While hovered, zooming keeps the world point under Input.mousePosition fixed instead of
        // the view centre.
        map.gameObject.SendMessage("OnHover", true);
        map.gameObject.SendMessage("OnScroll", -1f);
        Scene.Run(30);
        Assert.Equal(3, map.Level);
        Scene.Near(underMouse, map.ScreenToWorldPoint(Input.mousePosition));
        // There are two changes, 3 to 4 and 4 to 3; the scroll at the maximum level raised no
        // event.
        Assert.Equal(2, changes);

        // With ZoomEnabled off, even a direct ZoomOut call leaves the level alone.
        map.ZoomEnabled = false;
        map.ZoomOut();
        Scene.Run(30);
        Assert.Equal(3, map.Level);
    }

    [Fact]
    public void ZoomDropsOldTilesOnceTheirReplacementsHaveLoaded()
    {
        Build();
        // Level 2 tiles survive the first zoom-in but are gone after the second, while level 3
        // stays; once level 4 has loaded, a Refresh drops level 3 too.
        map.Show(Vector3.zero, 2);
        Scene.Run(2);
        map.ZoomIn();
        Scene.Run(30);
        Assert.NotEmpty(Tiles(2));
        map.ZoomIn();
        Scene.Run(30);
        Assert.Empty(Tiles(2));
        Assert.NotEmpty(Tiles(3));
        Scene.Run(2);
        map.Refresh();
        Assert.Empty(Tiles(3));
        Assert.NotEmpty(Tiles(4));
    }

    [Fact]
    public void ClickAndDoubleClickGiveTheWorldPoint()
    {
        Build();
        List<string> said = new List<string>();
        map.MapClicked += p => said.Add("click " + p);
        map.MapDoubleClicked += p => said.Add("double " + p);
        map.EnterMap += () => said.Add("enter");
        map.ExitMap += () => said.Add("exit");
        // The click handler reads this touch position, so it is set first and its world point is
        // worked out for the expected strings.
        UICamera.currentTouch.pos = new Vector2(600, 400);
        string point = map.ScreenToWorldPoint(UICamera.currentTouch.pos).ToString();
        map.gameObject.SendMessage("OnHover", true);
        map.gameObject.SendMessage("OnClick");
        // Fifteen frames after a lone click, only enter has been reported, because the click is
        // held back a while in case a second follows.
        Scene.Run(15);
        Assert.Equal(new[] { "enter" }, said);
        Scene.Run(5);
        // By the expected list, three clicks give one click and one double click: the first is
        // reported alone, and the two 5 frames apart become the double.
        map.gameObject.SendMessage("OnClick");
        Scene.Run(5);
        map.gameObject.SendMessage("OnClick");
        Scene.Run(30);
        map.gameObject.SendMessage("OnHover", false);
        Assert.Equal(new[] { "enter", "click " + point, "double " + point, "exit" }, said);
    }

    [Fact]
    public void PanBringsTheWorldPointToTheCentre()
    {
        Build();
        // Under a UI root's scale, as NGUI sets it: one local unit a pixel.
        ui.orthographicSize = 1;
        map.transform.localScale = Vector3.one * (2f / Screen.height);
        // PanTo with true jumps at once; without it, as below, the pan runs over frames and needs
        // 30 before the point reaches the centre.
        map.PanTo(new Vector3(-30, 0, 25), true);
        Scene.Near(new Vector3(-30, 0, 25), ViewCentre());
        Assert.Contains("(6,0)", Tiles(3));
        map.PanTo(new Vector3(40, 0, 0));
        Scene.Run(30);
        Scene.Near(new Vector3(40, 0, 0), ViewCentre());
        // Panning loads tiles at the new place and removes (6,0), which is no longer in view.
        Assert.Contains("(2,7)", Tiles(3));
        Assert.DoesNotContain("(6,0)", Tiles(3));
    }

    [Fact]
    public void LayersHangUnderTheirNodes()
    {
        Build();
        // Layers are named by kind plus a per-kind counter (TileLayer1, MarkerLayer0) and parented
        // under their kind's node; a plain BaseLayer goes under the anchor itself.
        TileLayer second = map.AddLayer<TileLayer>();
        second.TilePath = dir + "/tiles/";
        MarkerLayer markers = map.AddLayer<MarkerLayer>();
        BaseLayer other = map.AddLayer<BaseLayer>();
        Assert.Equal("TileLayer1", second.name);
        Assert.Equal(map.TileLayersNode.transform, second.transform.parent);
        Assert.Equal("MarkerLayer0", markers.name);
        Assert.Equal(map.MarkerLayersNode.transform, markers.transform.parent);
        Assert.Equal(map.MapAnchor.transform, other.transform.parent);
        Assert.Same(map, second.Owner);
        // Refresh fills the second layer with the same 24 tiles as the first.
        map.Refresh();
        Assert.Equal(24, second.GetComponentsInChildren<UITexture>().Length);

        map.RemoveLayer(second);
        // RemoveLayer is checked after a frame; Assert.False uses the Unity object's bool, which
        // is false once the object is destroyed.
        Engine.Frame(0.02f);
        Assert.False(second);
        // With no tile layers node, adding a tile layer returns null.
        map.TileLayersNode = null;
        Assert.Null(map.AddLayer<TileLayer>());
    }

    [Fact]
    public void MarkersStayOnTheirWorldPoints()
    {
        Build();
        MarkerLayer layer = map.AddLayer<MarkerLayer>();
        Texture icon = new Texture2D(16, 8);
        // Without a size, the image takes the icon's 16 by 8; the second marker passes 32 and 30,
        // and 30 is checked as its height.
        MapMarker marker = layer.AddMarker(new Vector3(5, 0, 5), icon);
        MapMarker big = layer.AddMarker(new Vector3(-5, 0, 20), icon, 32, 30);
        Assert.Equal("Marker0", marker.name);
        Assert.Equal("Marker1", big.name);
        Assert.Equal(layer.transform, marker.transform.parent);
        Assert.True(marker.gameObject.activeSelf);
        UITexture image = marker.GetComponentInChildren<UITexture>();
        Assert.Same(icon, image.mainTexture);
        Assert.Equal(16, image.width);
        Assert.Equal(8, image.height);
        Assert.Equal(layer.Depth, image.depth);
        Assert.Equal(30, big.GetComponentInChildren<UITexture>().height);

        map.gameObject.SendMessage("OnDrag", new Vector2(100, 50));
        map.gameObject.SendMessage("OnDrag", new Vector2(10, 0));
        // After drags, a zoom in, a hovered zoom out and a Show at another level, each marker
        // still maps back to its own world point.
        Scene.Near(new Vector3(5, 0, 5), OnMap(marker));
        map.ZoomIn();
        Scene.Run(30);
        Scene.Near(new Vector3(5, 0, 5), OnMap(marker));
        Input.mousePosition = new Vector3(300, 200, 0);
        map.gameObject.SendMessage("OnHover", true);
        map.ZoomOut();
        Scene.Run(30);
        Scene.Near(new Vector3(-5, 0, 20), OnMap(big));
        map.Show(new Vector3(30, 0, 0), 2);
        Scene.Near(new Vector3(5, 0, 5), OnMap(marker));
    }

    Vector3 OnMap(MapMarker marker)
    {
        // Maps the marker's world position to the screen through the UI camera, then turns that
        // screen point into a map world point.
        return map.ScreenToWorldPoint(ui.WorldToScreenPoint(marker.transform.position));
    }

    [Fact]
    public void MarkersMoveBetweenLayersAndAreRemoved()
    {
        Build();
        MarkerLayer first = map.AddLayer<MarkerLayer>(), second = map.AddLayer<MarkerLayer>();
        MapMarker marker = first.AddMarker(Vector3.zero, new Texture2D(4, 4));
        // Adding a marker that belongs to another layer moves it: it leaves first, takes second as
        // its Layer and parent, and stays active; setting Layer moves it back the same way.
        second.AddMarker(marker);
        Assert.Same(second, marker.Layer);
        Assert.False(first.Contains(marker));
        Assert.True(second.Contains(marker));
        Assert.Equal(second.transform, marker.transform.parent);
        Assert.True(marker.gameObject.activeSelf);
        marker.Layer = first;
        Assert.True(first.Contains(marker) && !second.Contains(marker));
        Assert.Equal(first.transform, marker.transform.parent);

        // RemoveMarker with false returns whether the layer held the marker and only deactivates
        // it; the call without false destroys it, which is checked after a frame.
        Assert.False(second.RemoveMarker(marker, false));
        Assert.True(first.RemoveMarker(marker, false));
        Assert.False(marker.gameObject.activeSelf);
        first.AddMarker(marker);
        first.RemoveMarker(marker);
        Engine.Frame(0.02f);
        Assert.False(marker);

        // A marker with no layer deactivates itself within a frame, and one whose layer is not
        // under any map deactivates when Apply runs.
        MapMarker loose = new GameObject("Loose").AddComponent<MapMarker>();
        Engine.Frame(0.02f);
        Assert.False(loose.gameObject.activeSelf);
        MapMarker orphan = new GameObject("Orphan").AddComponent<MapMarker>();
        orphan.Layer = new GameObject("No map").AddComponent<MarkerLayer>();
        orphan.Apply();
        Assert.False(orphan.gameObject.activeSelf);
    }
}
