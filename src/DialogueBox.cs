using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class DialogueBox : MonoBehaviour {
    public Text text;
    public Text nameText;
    public GameObject choicePanel;
    public Button choiceTemplate;

    [Inject]
    StoryRenderer storyRenderer;

    [Inject]
    PlayFabWrapper playFab;

    [Inject]
    GameState gameState;

    [Inject]
    RuntimePlayerData playerData;

    readonly List<GameObject> choiceInstances = new List<GameObject>();

    /// <summary>
    /// One button per option, copied from the template. Each stream emits the option's jumpTo on
    /// click and removes the buttons, since a same-speaker next card keeps the box open.
    /// </summary>
    public List<IObservable<string>> CreateChoices(string cardId, IList<DialogueOptions> options) {
        ClearChoices();
        this.choiceTemplate.gameObject.SetActive(false);
        var clicks = new List<IObservable<string>>();
        foreach (var option in options) {
            var choice = Instantiate(this.choiceTemplate, this.choiceTemplate.transform.parent);
            choice.gameObject.SetActive(true);
            choiceInstances.Add(choice.gameObject);
            // Owned paid options show no cost, as outfits do.
            var label = option.label;
            if (option.price > 0 && !playerData.readOnlyData.ContainsKey(cardId + ":" + option.label)) {
                label += " (" + option.price + " gems)";
            }
            choice.GetComponentInChildren<Text>().text = label;
            clicks.Add(choice.OnClickAsObservable()
                .SelectMany(_click => option.price > 0 ? ValidateChoice(cardId, option, choice) : Observable.Return(option.jumpTo))
                .Do(_jumpTo => ClearChoices()));
        }
        return clicks;
    }

    /// <summary>
    /// A paid option is asked of the server. When it is not owned the upsell is shown and nothing
    /// is chosen; once the reader can pay, the server is asked again.
    /// </summary>
    IObservable<string> ValidateChoice(string cardId, DialogueOptions option, Button choice) {
        return playFab.ValidateChoice(gameState.BookData.id, gameState.ChapterData.id, cardId, option.label)
            .SelectMany(result => {
                if (result.ownsChoice || result.handledPurchase) {
                    playFab.FetchUserInventory();
                    return Observable.Return(option.jumpTo);
                }
                Debug.Log("Does not own choice: " + option.label);
                return storyRenderer.SetupUpsellPurchaseModal((uint)option.price, "GE", "gems", choice)
                    .SelectMany(_paid => ValidateChoice(cardId, option, choice));
            });
    }

    public void ClearChoices() {
        foreach (var choiceInstance in choiceInstances) {
            Destroy(choiceInstance);
        }
        choiceInstances.Clear();
    }
}
