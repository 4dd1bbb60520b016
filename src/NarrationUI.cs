/*
 * Shows a narration panel that fades in, unfolds vertically and types out its text, then waits for
 * a click before reporting done. Hide reverses the fade and the fold and deactivates the object.
 * Awake collapses the text's parent to zero height and makes the panel transparent, which is also
 * the state Hide leaves behind.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;
using Unit = UniRx.Unit;
using DG.Tweening;
using Debug = UnityEngine.Debug;

public class NarrationUI : MonoBehaviour {
    public Text text;
    /// <summary>
    /// Read from this object in Awake, so a CanvasGroup must be present.
    /// </summary>
    CanvasGroup canvasGroup;

    [Inject]
    StoryRenderer storyRenderer;

    public void Awake() {
        var transform = this.text.transform.parent;
        transform.localScale = new Vector3(1, 0, 1);
        this.canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
        this.canvasGroup.alpha = 0;
    }

    public IObservable<Unit> Setup(string dialogue, float transitionTime) {
        // Runs as soon as Setup is called, before anything subscribes, unlike the tween below.
        this.storyRenderer.SetupTapToContinue();
        return Observable.Create<Unit>(observer => {
                this.gameObject.SetActive(true);

                var transform = this.text.transform.parent;
                this.text.text = string.Empty;

                // The three steps run one after another, so the reveal takes three times
                // transitionTime; 0.5 gives 1.5 seconds.
                var sequence = DOTween.Sequence();
                sequence.Append(this.canvasGroup.DOFade(1, transitionTime));
                sequence.Append(transform.DOScaleY(1, transitionTime));
                sequence.Append(this.text.DOText(dialogue, transitionTime));
                sequence.OnComplete(() => {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                });
                return Disposable.Empty;
            })
            .SelectMany(_ => Observable.EveryUpdate()
                .Where(_update => Input.GetMouseButtonDown(0))
                .Take(1)
                .Select(_click => Unit.Default));
    }

    public IObservable<Unit> Hide(float transitionTime) {
        return Observable.Create<Unit>(observer => {
            var transform = this.text.transform.parent;
            // The fade and the fold run together, and only the fold signals completion.
            this.canvasGroup.DOFade(0, transitionTime);
            transform.DOScaleY(0, transitionTime).OnComplete(() => {
                this.gameObject.SetActive(false);
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            });
            return Disposable.Empty;
        });
    }
}
