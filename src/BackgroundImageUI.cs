/*
 * Keeps a cache of background images, built from either a sprite or a texture and keyed by name,
 * and switches, fades, moves and scales them with DOTween. SetupBackground builds one copy of the
 * matching template under this transform per name. ShowBackground activates a copy and hides the
 * one recorded in previousBackground, a field that the hide and clear methods also reset.
 * MoveBackground and HideBackground return UniRx streams that finish when their tweens complete,
 * so callers can chain on them. A name must be set up before it is shown or moved.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundImageUI : MonoBehaviour
{
    public RectTransform backgroundTemplate;
    public RectTransform backgroundRawTemplate;
    /// <summary>
    /// Every background built so far, keyed by the name given to SetupBackground; the two templates
    /// are never added.
    /// </summary>
    public Dictionary<string, RectTransform> loadedBackgrounds = new Dictionary<string, RectTransform>();
    /// <summary>
    /// Name of the background ShowBackground last activated; empty when none is shown, once a hide
    /// has started, or after clearing.
    /// </summary>
    public string previousBackground = string.Empty;
    public void SetupBackground(string name, UnityEngine.Object sprite, float scale, float x, float y)
    {
        // A name that is already built is only repositioned, and only when it isn't the one
        // currently shown; the new sprite and scale are ignored.
        if (loadedBackgrounds.ContainsKey(name))
        {
            if (previousBackground != name)
            {
                loadedBackgrounds[name].anchoredPosition = new Vector2(-loadedBackgrounds[name].rect.width * x, -loadedBackgrounds[name].rect.height * y);
            }
            return;
        }

        // Copies made from an inactive template start inactive, so nothing appears until
        // ShowBackground activates it.
        backgroundTemplate.gameObject.SetActive(false);
        backgroundRawTemplate.gameObject.SetActive(false);

        // Zero, negative and NaN scales fail the comparison and become 1; positive infinity passes
        // it and is reset just below.
        scale = scale > 0 ? scale : 1f;
        if (Single.IsInfinity(scale))
        {
            scale = 1f;
        }

        // Only an object of exactly type Sprite takes the Image path; anything else is cast to
        // Texture2D for a RawImage, and that cast throws if the object isn't one.
        if (sprite.GetType() == typeof(Sprite)) {
            var image = Instantiate(backgroundTemplate, this.transform);
            Image imageUI = image.GetComponent<Image>();
            imageUI.sprite = (Sprite)sprite;
            image.localScale = new Vector3(scale, scale, scale);
            // Offsets are fractions of the unscaled rect, applied as negatives: x = 0.25 on a
            // 1600-wide rect puts anchoredPosition.x at -400.
            image.anchoredPosition = new Vector2(-image.rect.width * x, -image.rect.height * y);
            loadedBackgrounds.Add(name, image);
        } else {
            var image = Instantiate(backgroundRawTemplate, this.transform);
            RawImage imageUI = image.GetComponent<RawImage>();
            // Texture backgrounds start fully transparent; MoveBackground's fade brings them to
            // full opacity.
            imageUI.GetComponent<CanvasGroup>().alpha = 0;
            imageUI.texture = (Texture2D)sprite;
            imageUI.SetNativeSize();
            // Height is fitted to the screen and width follows the texture's aspect, so a
            // 2048x1024 texture on a 1080-high screen becomes 2160x1080. This replaces the native
            // size set on the line before.
            imageUI.rectTransform.sizeDelta = new Vector2(((float)imageUI.texture.width / imageUI.texture.height) * Screen.height, Screen.height);
            image.localScale = new Vector3(scale, scale, scale);
            image.anchoredPosition = new Vector2(-image.rect.width * x, -image.rect.height * y);
            loadedBackgrounds.Add(name, image);
        }
    }

    public void ShowBackground(string name, bool fastForward = false)
    {
        if (!loadedBackgrounds.ContainsKey(name))
        {
            throw new Exception("Background " + name + " does not exist");
        }
        
        Debug.Log(name + ":" + previousBackground);
        if (name != this.previousBackground)
        {
            // With fastForward the old background is deactivated at once; otherwise it fades out
            // over 0.2 seconds.
            if (!String.IsNullOrEmpty(this.previousBackground))
            {
                if (fastForward)
                {
                    loadedBackgrounds[previousBackground].gameObject.SetActive(false);
                } else
                {
                    // Subscribing runs the hide immediately, and the hide clears
                    // previousBackground, so the new name has to be recorded after this call.
                    this.HideBackground(this.previousBackground).Subscribe();
                }
                
            }
            loadedBackgrounds[name].gameObject.SetActive(true);
            this.previousBackground = name;
        }
    }

    public IObservable<Unit> MoveBackground(string name, float x, float y, float scale, float time)
    {
        scale = scale > 0 ? scale : 1f;
        if (Single.IsInfinity(scale))
        {
            scale = 1f;
        }

        // An unknown name throws here, before any stream is built.
        RectTransform background = loadedBackgrounds[name];
        CanvasGroup canvasGroup = background.GetComponent<CanvasGroup>();
        // Uses the same fraction-of-rect rule as SetupBackground.
        var targetPosition = new Vector2(-background.rect.width * x, -background.rect.height * y);
        // Emits once both parts finish. The fade and the move run one after the other, taking
        // twice the time, while the scale runs alongside them for one time. The empty disposables
        // mean unsubscribing does not stop the tweens.
        return Observable.WhenAll(
            Observable.Create<Unit>(observer =>
            {
                canvasGroup.DOFade(1f, time).OnComplete(() =>
                {
                    DOTween.To(() => background.anchoredPosition, res => background.anchoredPosition = res, targetPosition, time).OnComplete(() =>
                    {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    });
                });
                return Disposable.Empty;
            }),
            Observable.Create<Unit>(observer =>
            {
                background.DOScale(new Vector3(scale, scale, scale), time).OnComplete(() =>
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                });
                return Disposable.Empty;
            })
        );
    }

    public IObservable<Unit> HideBackground(string name)
    {
        return Observable.Create<Unit>(obs =>
        {
            // An unknown name completes immediately without tweening.
            if (!loadedBackgrounds.ContainsKey(name))
            {
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
            } else
            {
                loadedBackgrounds[name].GetComponent<CanvasGroup>().DOFade(0f, 0.2f).OnComplete(() =>
                {
                    loadedBackgrounds[name].gameObject.SetActive(false);
                    obs.OnNext(Unit.Default);
                    obs.OnCompleted();
                });
                // Cleared when the fade starts, not when it ends.
                this.previousBackground = string.Empty;
            }

            return Disposable.Empty;
        });
    }

    public void ClearAllBackgrounds()
    {
        foreach(var kvp in this.loadedBackgrounds)
        {
            // Destroy takes effect at the end of the frame, but the dictionary is emptied right
            // away, so a later setup rebuilds each name.
            Destroy(kvp.Value.gameObject);
        }
        this.previousBackground = string.Empty;
        this.loadedBackgrounds.Clear();
    }
}
