/*
 * Fades a loading panel in or out and reports the end of the fade as an observable that emits true
 * once and then completes. Show activates the object as soon as it is called, then on subscribe
 * resets alpha to 0 and fades to 1. Hide fades from the current alpha and deactivates the object
 * when the stream terminates.
 */
using DG.Tweening;
using UnityEngine;
using UniRx;

public class LoadingScreenUI : MonoBehaviour {
    public CanvasGroup loadingImagePanel;

    internal IObservable<bool> Show(float time) {
        gameObject.SetActive(true);
        return Observable.Create<bool>(observer => {
            loadingImagePanel.alpha = 0f;
            loadingImagePanel.DOFade(1f, time).OnComplete(() => {
                observer.OnNext(true);
                observer.OnCompleted();
            });
            // With an empty disposable, unsubscribing does not stop a running fade.
            return Disposable.Empty;
        });
    }

    internal IObservable<bool> Hide(float time) {
        return Observable.Create<bool>(observer => {
            loadingImagePanel.DOFade(0f, time).OnComplete(() => {
                observer.OnNext(true);
                observer.OnCompleted();
            });
            return Disposable.Empty;
        }).DoOnTerminate(() => gameObject.SetActive(false));
    }
}
