/*
 * Checks the loading components on files written into a test folder. LoadModel swaps an object for
 * its model once the main camera comes close enough, and LoadTexture and LoadTextures put textures
 * on the materials of renderers, whose material names pick the files. LoadController answers
 * requests by priority within range, caches what it loaded, shares one object between repeated
 * loads, and lets Free cancel a pending load. Missing files and folders answer null. PictureList
 * toggles its arrows by the centred picture and loads it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class LoadingTests
{
    static Renderer Painted(string material, Transform parent = null)
    {
        GameObject go = new GameObject("Wall");
        // A null parent leaves the wall at the root.
        go.transform.parent = parent;
        Renderer renderer = go.AddComponent<Renderer>();
        // The material name picks the file: "Brick" maps to Res/Texture/Brick.unity3d.
        renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = material };
        return renderer;
    }

    [Fact]
    public void ModelLoadsOnceTheCameraComesWithinItsDistance()
    {
        Engine.Reset();
        string dir = Scene.Folder();
        Directory.CreateDirectory(dir + "/Res/Model");
        File.WriteAllText(dir + "/Res/Model/House.unity3d", "model");
        Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
        GameObject house = new GameObject("House");
        house.transform.position = new Vector3(0, 0, 100);
        house.AddComponent<LoadModel>();
        GameObject shed = new GameObject("Shed");
        shed.AddComponent<LoadModel>();
        Scene.Run(5);
        // At 100 units from the camera the house is still not swapped for its model.
        Assert.True(house);
        Assert.Null(GameObject.Find("House(Clone)"));
        // The shed has no model file, and the test expects the shed object to be destroyed.
        Assert.False(shed);

        camera.transform.position = new Vector3(0, 0, 75);
        // At 25 units the model is loaded as House(Clone) and the original house is destroyed.
        Scene.Run(5);
        Assert.NotNull(GameObject.Find("House(Clone)"));
        Assert.False(house);
    }

    [Fact]
    public void TextureGoesOnTheMaterialAndOnlyTheComponentGoes()
    {
        Engine.Reset();
        string dir = Scene.Folder();
        Scene.Png(dir + "/Res/Texture/Brick.unity3d", 4, 2);
        new GameObject("Main Camera").AddComponent<Camera>();
        Renderer wall = Painted("Brick");
        wall.gameObject.AddComponent<LoadTexture>();
        Scene.Run(5);
        Assert.Equal(4, wall.material.mainTexture.width);
        Assert.Equal(2, wall.material.mainTexture.height);
        Assert.Null(wall.GetComponent<LoadTexture>());
        // The LoadTexture component is removed while the wall object itself remains.
        Assert.True(wall);
    }

    [Fact]
    public void EveryChildRendererGetsItsOwnTexture()
    {
        Engine.Reset();
        string dir = Scene.Folder();
        Scene.Png(dir + "/Res/Texture/Brick.unity3d", 4, 4);
        Scene.Png(dir + "/Res/Texture/Roof.unity3d", 8, 8);
        new GameObject("Main Camera").AddComponent<Camera>();
        GameObject house = new GameObject("House");
        Renderer brick = Painted("Brick", house.transform), roof = Painted("Roof", house.transform);
        LoadTextures loader = house.AddComponent<LoadTextures>();
        Scene.Run(3);
        Assert.Equal(4, brick.material.mainTexture.width);
        // The roof texture arrives one frame after the brick texture, and the loader is destroyed
        // only once both are set.
        Assert.True(loader);
        Scene.Run(1);
        Assert.Equal(8, roof.material.mainTexture.width);
        Assert.False(loader);
    }

    [Fact]
    public void LoaderStartsTheHighestPriorityInRangeAndCachesWhatItLoaded()
    {
        Engine.Reset();
        string dir = Scene.Folder();
        Scene.Png(dir + "/a.png", 1, 1);
        Scene.Png(dir + "/b.png", 2, 2);
        new GameObject("Main Camera").AddComponent<Camera>();
        List<string> answers = new List<string>();
        List<float> progress = new List<float>();
        LoadController loader = LoadController.Instance;
        loader.Load(dir + "/a.png", 1, o => answers.Add(o.name), progress.Add, Vector3.zero, 10);
        loader.Load(dir + "/b.png", 5, o => answers.Add(o.name), p => { }, Vector3.zero, 10);
        // This request lies 50 units away with range 10, so it is never answered within these
        // frames.
        loader.Load(dir + "/b.png", 9, o => answers.Add("far"), p => { }, new Vector3(0, 0, 50), 10);
        Scene.Run(5);
        // Priority 5 is answered before priority 1.
        Assert.Equal(new[] { "b", "a" }, answers);
        // The first progress report is 0.
        Assert.Equal(0f, progress[0]);

        File.Delete(dir + "/a.png");
        Texture cached = null;
        loader.Load(dir + "/a.png", o => cached = (Texture)o, p => { });
        // The file is gone, yet the load is answered at once from the cache, before any frame
        // runs.
        Assert.Equal("a", cached.name);

        Object first = null, second = null;
        loader.Free(dir + "/a.png");
        Scene.Png(dir + "/a.png", 3, 3);
        loader.Load(dir + "/a.png", o => first = o, p => { });
        loader.Load(dir + "/a.png", o => second = o, p => { });
        Scene.Run(2);
        Assert.Equal(3, ((Texture)first).width);
        // After Free the new 3-by-3 file is read, and both requests for the same path get the same
        // object.
        Assert.Same(first, second);
    }

    [Fact]
    public void FreeCancelsAnUnansweredLoadAndAMissingFileAnswersNull()
    {
        Engine.Reset();
        string dir = Scene.Folder();
        Scene.Png(dir + "/a.png", 1, 1);
        // The callbacks start non-null, so null at the end shows the callback ran with null.
        bool answered = false;
        Object missing = new Texture2D(1, 1);
        LoadController.Instance.Load(dir + "/a.png", o => answered = true, p => { });
        // Freeing the path before any frame means the first load is never answered.
        LoadController.Instance.Free(dir + "/a.png");
        LoadController.Instance.Load(dir + "/none.png", o => missing = o, p => { });
        Object folder = new Texture2D(1, 1);
        // A folder path, not a file, also answers null.
        LoadController.Instance.Load(dir, o => folder = o, p => { });
        Scene.Run(3);
        Assert.False(answered);
        Assert.Null(missing);
        Assert.Null(folder);
    }

    [Fact]
    public void GalleryShowsTheArrowsAndTheCentredPicture()
    {
        Engine.Reset();
        string dir = Scene.Folder();
        GameObject gallery = new GameObject("Gallery");
        // The gallery stays inactive until its private fields are set.
        gallery.SetActive(false);
        UICenterOnChild center = new GameObject("Grid").AddComponent<UICenterOnChild>();
        center.transform.parent = gallery.transform;
        List<string> paths = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            NGUITools.AddChild<UITexture>(center.gameObject).name = "Item" + i;
            paths.Add("Pictures/" + i + ".png");
            // Pictures of widths 10, 11 and 12 are written under the test folder, where the
            // relative paths point.
            Scene.Png(dir + "/Pictures/" + i + ".png", 10 + i, 10);
        }
        GameObject left = new GameObject("Left"), right = new GameObject("Right");
        PictureList list = gallery.AddComponent<PictureList>();
        Engine.Set(list, "_texturePaths", paths);
        Engine.Set(list, "_leftButton", left);
        Engine.Set(list, "_rightButton", right);
        gallery.SetActive(true);
        Engine.Frame(0.02f);

        center.CenterOn(center.transform.GetChild(0));
        // Centring the first picture hides the left arrow and shows the right.
        Assert.False(left.activeSelf);
        Assert.True(right.activeSelf);
        Scene.Run(2);
        Assert.Equal(10, center.transform.GetChild(0).GetComponent<UITexture>().mainTexture.width);

        center.CenterOn(center.transform.GetChild(2));
        Assert.True(left.activeSelf);
        // Centring the last picture shows the left arrow and hides the right.
        Assert.False(right.activeSelf);
        Scene.Run(2);
        Assert.Equal(12, center.transform.GetChild(2).GetComponent<UITexture>().mainTexture.width);

        center.CenterOn(center.transform.GetChild(1));
        // A middle picture shows both arrows.
        Assert.True(left.activeSelf && right.activeSelf);
    }
}
