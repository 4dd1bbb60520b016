using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class UpsellUI : MonoBehaviour {
    public Text message;
    public Button purchaseButton;
    public Button closeButton;

    [Inject]
    StoryRenderer storyRenderer;

    [Inject]
    RuntimePlayerData playerData;

    string currency;

    void Awake() {
        this.purchaseButton.OnClickAsObservable().Subscribe(_ => storyRenderer.ShowPurchaseUI(currency == "KE"));
    }

    /// <summary>
    /// Cold: on subscribe, says what is short and shows the modal, with the button that asked for
    /// it disabled. Emits once an inventory refresh brings the balance up to the cost; closing
    /// completes without a value. Either way, or on dispose, the modal hides.
    /// </summary>
    public IObservable<Unit> Setup(uint cost, string currency, string tag, Button button) {
        return Observable.Create<Unit>(observer => {
            this.currency = currency;
            int balance;
            playerData.virtualCurrency.TryGetValue(currency, out balance);
            this.message.text = "You need " + cost + " " + tag + ", you have " + balance;
            var wasInteractable = button.interactable;
            button.interactable = false;
            this.gameObject.SetActive(true);

            var subscription = playerData.virtualCurrency.ObserveAdd()
                .Where(evt => evt.Key == currency && evt.Value >= cost)
                .Take(1)
                .Select(_evt => Unit.Default)
                .TakeUntil(this.closeButton.OnClickAsObservable())
                .Subscribe(observer);
            return Disposable.Create(() => {
                subscription.Dispose();
                button.interactable = wasInteractable;
                this.gameObject.SetActive(false);
            });
        });
    }
}
