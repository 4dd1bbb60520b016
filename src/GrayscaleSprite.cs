using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Tints this object's image toward grey by effectAmount: 0 leaves its colour, 1 is fully grey.
/// </summary>
public class GrayscaleSprite : MonoBehaviour {
    public FloatReactiveProperty effectAmount = new FloatReactiveProperty();

    void Awake() {
        // A fresh property per object, so a copy made by Instantiate holds none of the template's
        // subscribers.
        this.effectAmount = new FloatReactiveProperty(this.effectAmount.Value);
        var graphic = GetComponent<Graphic>();
        var baseColor = graphic.color;
        this.effectAmount.TakeUntilDestroy(this.gameObject).Subscribe(amount => {
            graphic.color = Color.Lerp(baseColor, Color.grey, amount);
        });
    }
}
