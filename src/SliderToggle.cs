/*
 * Keeps a toggle value, a slider, a background color and on/off labels in step, in edit mode too.
 * Clicking the button flips the value, and dragging the slider sets it by rounding. Every change
 * of value redraws all the visuals.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[ExecuteInEditMode]
public class SliderToggle : MonoBehaviour {
    public GameObject onText;
    public GameObject offText;

    public Image backgroundImage;
    public BoolReactiveProperty toggle;
    public Slider slider;

    public Color onColor;
    public Color offColor;
    public Button toggleButton;

    private void Awake() {
        // The handler reads this.toggle when clicked, so it acts on the property created below,
        // not on the serialized one.
        this.toggleButton.OnClickAsObservable().Subscribe(_ => {
            this.toggle.Value = !this.toggle.Value;
        });
        this.toggle = new BoolReactiveProperty();
        this.toggle.Subscribe(val => {
            this.slider.value = val ? 1 : 0;
            this.backgroundImage.color = val ? this.onColor : this.offColor;
            this.onText.SetActive(val);
            this.offText.SetActive(!val);
        });
        this.slider.OnValueChangedAsObservable().Subscribe(val => {
            // Rounds the slider to 0 or 1, so 0.6 means on. Forcing the notify snaps the slider
            // back to exactly 0 or 1 even when the value stays the same.
            this.toggle.SetValueAndForceNotify(Mathf.RoundToInt(val) == 1);
        });
    }
}
