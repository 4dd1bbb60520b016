// Stand-in for part of the Unity engine (not served by any registry here): audio, canvas, camera and sprite components, holding state only.
namespace UnityEngine
{
    /// <summary>Nothing is heard: Play and Stop set isPlaying.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }

    /// <summary>A plain stand-in: Camera.main is one camera object, made on first use.</summary>
    public class Camera : Behaviour
    {
        static Camera main_;
        public static Camera main => main_ != null ? main_ : main_ = new GameObject("Main Camera").AddComponent<Camera>();
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
