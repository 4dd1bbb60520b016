/*
 * Wires up the toolbar. Home raises a pause event through the messenger. Gem and key labels track
 * the player's currency dictionary. The purchase buttons open the store through the story
 * renderer, passing true for keys and false for gems. Settings opens the account screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class ToolbarPanel : MonoBehaviour
{
    [Inject]
    private GameEventMessengerWrapper eventMessenger;

    [Inject]
    private RuntimePlayerData playerData;

    [Inject]
    private StoryRenderer storyRenderer;

    public Button homeButton;
    public Text gems;
    public Text keys;
    public Button purchaseGemsButton;
    public Button purchaseKeysButton;
    public Button settingsButton;

    void Start()
    {
        homeButton.OnClickAsObservable().Subscribe(_ => eventMessenger.PauseEvent());

        // The label starts at the current GE balance, so that entry must already exist in the
        // dictionary. It then shows each value added under GE; ObserveAdd ignores replacement of
        // an existing entry.
        this.gems.SubscribeToText(playerData.virtualCurrency.ObserveAdd()
            .Where(evt => evt.Key == "GE")
            .Select(e => e.Value).StartWith(
               playerData.virtualCurrency["GE"]
            ));

        this.keys.SubscribeToText(playerData.virtualCurrency.ObserveAdd()
            .Where(evt => evt.Key == "KE")
            .Select(e => e.Value).StartWith(
               playerData.virtualCurrency["KE"]
            ));

        this.playerData.virtualCurrency.ObserveAdd().Subscribe(evt =>
        {
            Debug.Log("Data changed");
            Debug.Log(evt.Key + " evt" + (evt.Value));
        });

        purchaseGemsButton.OnClickAsObservable().Subscribe(_ => storyRenderer.ShowPurchaseUI(false));


        purchaseKeysButton.OnClickAsObservable().Subscribe(_ => storyRenderer.ShowPurchaseUI(true));

        settingsButton.OnClickAsObservable().Subscribe(_ => storyRenderer.ShowAccountSettings());
    }
}
