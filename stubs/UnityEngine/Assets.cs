// Stand-in for UnityEngine's assets and their loading: Renderer, Material, Shader, Texture, WWW
// (reads a file:// URL or a plain path from disk) and AssetBundle, whose main asset is the Texture2D of
// a PNG file, or for any other file a GameObject named after it, standing in for the bundle's model.
using System.IO;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public static class Application
    {
        public static string streamingAssetsPath
        {
            get { return Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets"); }
        }
    }

    public class Shader : Object
    {
        private Shader()
        {
        }

        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal static bool IsPng(byte[] bytes)
        {
            return bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
        }

        /// <summary>A PNG's size comes from its header; other data gives Unity's 8 x 8 placeholder.</summary>
        internal static Texture2D Read(byte[] bytes, string name)
        {
            Texture2D texture = IsPng(bytes) ? new Texture2D(BigEndian(bytes, 16), BigEndian(bytes, 20)) : new Texture2D(8, 8);
            texture.name = name;
            return texture;
        }

        private static int BigEndian(byte[] bytes, int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTexture = source.mainTexture;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private Material _instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        /// <summary>The renderer's own copy of its material, named "name (Instance)".</summary>
        public Material material
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Material(sharedMaterial);
                    _instance.name = sharedMaterial.name + " (Instance)";
                    sharedMaterial = _instance;
                }
                return _instance;
            }
        }
    }

    public class AssetBundle : Object
    {
        internal AssetBundle(byte[] bytes, string name)
        {
            mainAsset = Texture2D.IsPng(bytes) ? (Object)Texture2D.Read(bytes, name) : Engine.Asset(name);
        }

        public Object mainAsset { get; private set; }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                Destroy(mainAsset);
            mainAsset = null;
        }
    }

    /// <summary>Reads the whole file when made; done from the next frame on.</summary>
    public class WWW
    {
        private readonly int _frame;
        private readonly string _name;
        private AssetBundle _assetBundle;

        public WWW(string url)
        {
            _frame = Time.frameCount;
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            _name = Path.GetFileNameWithoutExtension(path);
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (System.Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone
        {
            get { return Time.frameCount > _frame; }
        }

        public float progress
        {
            get { return isDone ? 1 : 0; }
        }

        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        public Texture2D texture
        {
            get { return Texture2D.Read(bytes, _name); }
        }

        public AssetBundle assetBundle
        {
            get { return _assetBundle ?? (_assetBundle = new AssetBundle(bytes, _name)); }
        }
    }
}
