using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Pages through the active CarouselItems of a horizontal scroll view: the index follows the
/// reader's swipe once it settles, and the scroll snaps to the index.
/// </summary>
public class Carousel : MonoBehaviour {
    public ScrollRect scrollRect;
    public IntReactiveProperty carouselIndex = new IntReactiveProperty();

    readonly HashSet<CarouselItem> setUpItems = new HashSet<CarouselItem>();

    /// <summary>
    /// Counts the panels now shown, sizing each new one to the scroll view.
    /// </summary>
    int PanelCount() {
        var items = this.scrollRect.GetComponentsInChildren<CarouselItem>();
        foreach (var item in items) {
            if (setUpItems.Add(item)) {
                item.Setup(this.scrollRect);
            }
        }
        return items.Length;
    }

    void Awake() {
        // Snapping sets the position, which comes back here as the same index.
        this.scrollRect.OnValueChangedAsObservable()
            .Throttle(TimeSpan.FromSeconds(0.1))
            .TakeUntilDestroy(this.gameObject)
            .Subscribe(position => {
                var last = PanelCount() - 1;
                if (last >= 0) {
                    this.carouselIndex.Value = Math.Clamp(Mathf.RoundToInt(position.x * last), 0, last);
                }
            });

        // An index past the last panel snaps to the end.
        this.carouselIndex.TakeUntilDestroy(this.gameObject).Subscribe(index => {
            var last = PanelCount() - 1;
            this.scrollRect.horizontalNormalizedPosition = last > 0 ? Math.Clamp((float)index / last, 0f, 1f) : 0f;
        });
    }
}
