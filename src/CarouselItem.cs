/*
 * Keeps this item's LayoutElement preferred width equal to the width of the ScrollRect passed to
 * Setup.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class CarouselItem : MonoBehaviour {
    public void Setup(ScrollRect parent) {
        // Polls Screen.width every fixed step and only passes on changes, so the width is applied
        // once at start and again after each resize, until this object is destroyed.
        Observable.EveryFixedUpdate().Select(_update => {
            return Screen.width;
        }).DistinctUntilChanged().TakeUntilDestroy(gameObject).Subscribe(_width => {
            var parentRectTransform = parent.transform as RectTransform;
            var parentWidth = parentRectTransform.rect.width;
            // Reuses an existing LayoutElement, or adds one the first time.
            var layoutElement = gameObject.GetComponent<LayoutElement>();
            if (layoutElement == null) {
                layoutElement = gameObject.AddComponent<LayoutElement>();
            }
            layoutElement.preferredWidth = parentWidth;
        });
    }
}
