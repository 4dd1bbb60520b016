// Stand-in for part of the Unity engine (not served by any registry here): the UI components, holding state only (nothing is drawn).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture2D texture { get; set; }

        /// <summary>
        /// Unity also scales the size by uvRect and sets anchorMax to anchorMin; this stub only
        /// sets sizeDelta to the texture's pixel size.
        /// </summary>
        public void SetNativeSize()
        {
            if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    /// <summary>A click is onClick.Invoke() (the Player does it for an active, interactable button).</summary>
    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Slider : Selectable
    {
        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        /// <summary>Clamped to minValue..maxValue; a change is sent to onValueChanged.</summary>
        public float value
        {
            get { return current; }
            set
            {
                value = value < minValue ? minValue : value > maxValue ? maxValue : value;
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        string current = "";
        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

        public string text
        {
            get { return current; }
            set
            {
                value ??= "";
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>Holds a normalized scroll position (0..1 each way); a change is sent to onValueChanged.</summary>
    public class ScrollRect : MonoBehaviour
    {
        Vector2 position = new Vector2(0, 1);
        public UnityEvent<Vector2> onValueChanged { get; set; } = new UnityEvent<Vector2>();

        public Vector2 normalizedPosition
        {
            get { return position; }
            set
            {
                if (value.x == position.x && value.y == position.y) return;
                position = value;
                // Unity raises onValueChanged later, during the ScrollRect's own update; this stub
                // raises it at once and does not clamp the value.
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return position.x; }
            set { normalizedPosition = new Vector2(value, position.y); }
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth { get; set; } = -1;
    }
}
