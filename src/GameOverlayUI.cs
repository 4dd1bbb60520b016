using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

/// <summary>
/// Shown while a chapter plays: the home button, which leaves the chapter, and the tap hint.
/// </summary>
public class GameOverlayUI : MonoBehaviour {
    public Button homeButton;
    public CanvasGroup tapToContinue;

    [Inject]
    GameEventMessengerWrapper eventMessenger;

    void Awake() {
        this.homeButton.OnClickAsObservable().Subscribe(_ => eventMessenger.PauseEvent());
    }

    public void Activate() {
        this.gameObject.SetActive(true);
        DisableTapToContinue();
    }

    public void Deactivate() {
        this.gameObject.SetActive(false);
    }

    public void EnableTapToContinue() {
        this.tapToContinue.gameObject.SetActive(true);
        this.tapToContinue.alpha = 0;
        this.tapToContinue.DOFade(1, 0.5f);
    }

    public void DisableTapToContinue() {
        this.tapToContinue.gameObject.SetActive(false);
    }
}
