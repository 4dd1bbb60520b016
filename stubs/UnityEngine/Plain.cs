// Stand-in for parts of the Unity engine and its packages (not served by any registry here): sprite atlases (folders of a bundle), ads, and namespaces the project only names in using directives.
namespace UnityEngine.U2D
{
    /// <summary>An atlas is a folder of a bundle: GetSprite gives a sprite of its PNG of that name, or null.</summary>
    public class SpriteAtlas : Object
    {
        readonly string folder;
        internal SpriteAtlas(string folder) { this.folder = folder; name = System.IO.Path.GetFileName(folder); }

        public Sprite GetSprite(string name)
        {
            var file = System.IO.Path.Combine(folder, name + ".png");
            if (!System.IO.File.Exists(file)) return null;
            var texture = Texture2D.FromPng(System.IO.File.ReadAllBytes(file), name);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }

    /// <summary>The engine raises atlasRequested for late-bound atlases; there are none here, so it is never raised.</summary>
    public static class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested { add { } remove { } }
    }
}

namespace UnityEngine.Advertisements
{
    /// <summary>A plain stand-in for the ad service: it only logs.</summary>
    public static class Advertisement
    {
        public static void Initialize(string gameId) { Debug.Log("Advertisement initialized: " + gameId); }
        public static void Show() { Debug.Log("Advertisement shown"); }
    }
}

namespace UnityEngine.Networking { internal static class Placeholder { } }
namespace UnityEngine.Profiling { internal static class Placeholder { } }
namespace UnityEngine.SceneManagement { internal static class Placeholder { } }
namespace UnityEngine.EventSystems { internal static class Placeholder { } }
namespace TMPro { internal static class Placeholder { } }
