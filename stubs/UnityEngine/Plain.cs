// Stand-in for parts of the Unity engine and its packages (not served by any registry here): sprite atlases, ads, and namespaces the project only names in using directives.
namespace UnityEngine.U2D
{
    /// <summary>No atlas is built here (bundles hold none), so an atlas has no sprites.</summary>
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name) { return null; }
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
