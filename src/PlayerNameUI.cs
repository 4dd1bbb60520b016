/*
 * Asks for the player's name in an input field that unfolds vertically, and emits the text when
 * the complete button is pressed. Hide folds the field back and deactivates the object. The
 * complete button is shown only while the field holds at least one character.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class PlayerNameUI : MonoBehaviour {
    public InputField input;
    public Button completeButton;

    public void Awake() {
        var transform = this.input.transform.parent;
        transform.localScale = new Vector3(1, 0, 1);
        this.completeButton.gameObject.SetActive(false);
        this.input.OnValueChangedAsObservable().Subscribe(text => {
            if (text.Length > 0) {
                this.completeButton.gameObject.SetActive(true);
            } else {
                this.completeButton.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Activates the panel and starts the unfold as soon as it is called, not on subscribe. The
    /// stream emits input.text on the first click and then completes.
    /// </summary>
    public IObservable<string> Setup(float transitionTime = .2f) {
        this.gameObject.SetActive(true);

        var transform = this.input.transform.parent;
        this.input.text = string.Empty;

        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOScaleY(1, transitionTime));
        return this.completeButton.OnClickAsObservable().Take(1).Select(_x => input.text);
    }

    public IObservable<Unit> Hide(float transitionTime = .2f) {
        return Observable.Create<Unit>(observer => {
            var transform = this.input.transform.parent;
            // The object is deactivated only after the fold finishes, and then Unit is emitted.
            transform.DOScaleY(0, transitionTime).OnComplete(() => {
                this.gameObject.SetActive(false);
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            });
            return Disposable.Empty;
        });
    }
}
