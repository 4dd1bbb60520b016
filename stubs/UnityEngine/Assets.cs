// Stand-in for part of the Unity engine (not served by any registry here): assets, asset bundles read from folders, and WWW over file paths.
using System.Buffers.Binary;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; }
        public int height { get; }

        /// <summary>Stand-in only: a texture of a PNG's size, read from its header; other data gives a blank 8x8 one.</summary>
        internal static Texture2D FromPng(byte[] data, string name)
        {
            bool png = data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            return new Texture2D(png ? BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)) : 8,
                                 png ? BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20)) : 8) { name = name };
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>Stand-in: a sprite of the whole texture (rect and pivot are not kept), named as the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, name = texture.name }; }
    }

    public class AudioClip : Object { }

    /// <summary>A bundle is a folder: *.json and *.txt are TextAssets, *.png Texture2Ds, *.wav and *.ogg AudioClips, named by file name;
    /// a sub-folder is a SpriteAtlas of its PNGs, named by the folder.</summary>
    public class AssetBundle : Object
    {
        string folder;
        Object[] assets;

        internal static AssetBundle Open(string folder)
        {
            return new AssetBundle { folder = folder, name = Path.GetFileName(folder.TrimEnd('/', '\\')) };
        }

        public Object[] LoadAllAssets()
        {
            return assets ??= Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(Load).OfType<Object>()
                .Concat(Directory.GetDirectories(folder).Select(d => new UnityEngine.U2D.SpriteAtlas(d))).ToArray();
        }

        static Object Load(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": case ".txt": return new TextAsset(File.ReadAllText(file)) { name = name };
                case ".png": return Texture2D.FromPng(File.ReadAllBytes(file), name);
                case ".wav": case ".ogg": return new AudioClip { name = name };
                default: return null;
            }
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            var request = new AssetBundleRequest();
            FrameLoop.Post(() => request.Complete(LoadAllAssets()));
            return request;
        }

        /// <summary>Unload(true) destroys every asset loaded from it too. The bundle itself is destroyed either way.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && assets != null) foreach (var asset in assets) DestroyImmediate(asset);
            DestroyImmediate(this);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; private set; }
        internal void Complete(Object[] assets) { allAssets = assets; isDone = true; }
    }

    /// <summary>Reads a file path or file:// URL on a later frame; a folder gives an AssetBundle. There is no network.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string url;
        byte[] data;
        string folder;
        Texture2D loadedTexture;
        AssetBundle bundle;

        public WWW(string url)
        {
            this.url = url;
            FrameLoop.Post(Load);
        }

        void Load()
        {
            var path = url != null && url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (string.IsNullOrEmpty(path) || path.Contains("://")) error = "Cannot connect to destination host";
            else if (Directory.Exists(path)) folder = path;
            else if (File.Exists(path)) data = File.ReadAllBytes(path);
            else error = "Couldn't open file " + Path.GetFullPath(path);
            isDone = true;
        }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public override bool keepWaiting => !isDone;
        public Texture2D texture => loadedTexture ??= Texture2D.FromPng(data, Path.GetFileNameWithoutExtension(url ?? ""));
        public AssetBundle assetBundle => folder == null ? null : bundle ??= AssetBundle.Open(folder);
        public void Dispose() { }
    }
}
