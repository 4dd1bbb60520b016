/*
 * Lays out the active RectTransform children evenly around a circle whose radius comes from a
 * reactive property, in edit mode as well as play mode. Each radius change, and each enable or
 * change in the child list, forces a notify that reaches PositionChildren one frame later.
 */
using UnityEngine;
using UniRx.Triggers;
using UniRx;

[ExecuteInEditMode]
public class CircularGrid : MonoBehaviour {
    public FloatReactiveProperty radius;
    public float padding = 10f;

    public Vector2 referenceScale = new Vector2(750, 1334);

    /// <summary>
    /// Blends the width and height ratios to the reference resolution geometrically: with match 0
    /// the result is width / reference.x, and with 1 it is height / reference.y. For example,
    /// 1500x2668 against 750x1334 with match 0 gives 2.
    /// </summary>
    private float GetScale(int width, int height, Vector2 scalerReferenceResolution, float scalerMatchWidthOrHeight) {
        return Mathf.Pow(width / scalerReferenceResolution.x, 1 - scalerMatchWidthOrHeight) *
               Mathf.Pow(height / scalerReferenceResolution.y, scalerMatchWidthOrHeight);
    }

    void Awake() {
        radius.DelayFrame(1).Subscribe(radius => {
            PositionChildren(radius);
        });
    }

    void OnEnable() {
        OnTransformChildrenChanged();
    }

    void OnTransformChildrenChanged() {
        // Re-sends the current value so the layout runs even though the radius has not changed,
        // which a plain assignment would not do.
        this.radius.SetValueAndForceNotify(this.radius.Value);
    }

    void PositionChildren(float radius) {
        var numChildren = this.gameObject.transform.childCount;
        var index = 0;
        var matchWidthOrHeight = 0f;

        // Landscape screens match on height, portrait screens on width.
        if (UnityEngine.Screen.width > UnityEngine.Screen.height) {
            matchWidthOrHeight = 1f;
        }

        var scale = this.GetScale(UnityEngine.Screen.width, UnityEngine.Screen.height,
            referenceScale, matchWidthOrHeight);
        foreach (Transform child in this.gameObject.transform) {
            float currentRadius = radius;
            // Skip the parent and any inactive GameObjects
            if (child == this.transform || !child.gameObject.activeSelf) {
                continue;
            }

            // Only RectTransform children are placed; plain Transforms are skipped without using
            // up an index.
            if (child.GetType() == typeof (RectTransform)) {
                var rectT = child as RectTransform;
                // Each child sits padding closer to the center, e.g. radius 100 and padding 10
                // gives 90.
                currentRadius -= padding;
                
                // The step is 2π over childCount, which also counts inactive children, so those
                // leave gaps at the end. With 4 active children the angles are 0, 90, 180 and 270
                // degrees, counterclockwise from the positive x axis.
                var theta = index++ / (1f * numChildren) * Mathf.PI * 2f;
                var x = Mathf.Cos(theta) * currentRadius;
                var y = Mathf.Sin(theta) * currentRadius;
                rectT.anchoredPosition = new Vector2(x, y);
            }
        }
    }
}
