/*
 * Scales this object uniformly by the ratio of the current screen width to the reference width, in
 * edit mode too.
 */
using UnityEngine;
using UniRx.Triggers;
using UniRx;

[ExecuteInEditMode]
public class ReferenceScaleUI : MonoBehaviour {
    public Vector2 referenceScale = new Vector2(750, 1334);

    /// <summary>
    /// With match 0, as used below, only the width factor counts: width 1500 against 750 gives 2,
    /// whatever the height.
    /// </summary>
    private float GetScale(int width, int height, Vector2 scalerReferenceResolution, float scalerMatchWidthOrHeight) {
        return Mathf.Pow(width / scalerReferenceResolution.x, 1 - scalerMatchWidthOrHeight) *
               Mathf.Pow(height / scalerReferenceResolution.y, scalerMatchWidthOrHeight);
    }

    void Start() {
        // Recomputes the uniform scale only when the screen width changes, until this object is
        // destroyed.
        Observable.EveryFixedUpdate().Select(_update => {
            return Screen.width;
        }).DistinctUntilChanged().TakeUntilDestroy(this.gameObject).Subscribe(width => {
            Debug.Log(width);
            var scale = this.GetScale(width, Screen.height,
                referenceScale, 0f);
            transform.localScale = new Vector3(scale, scale, scale);
        });
    }
}
