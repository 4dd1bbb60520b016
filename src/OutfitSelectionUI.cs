/*
 * Presents outfit choices as cloned buttons, each with a small preview of the player's character,
 * and emits the one the player confirms. Selecting a button updates the name and cost display and
 * arms the shared confirm button. A free outfit is emitted as soon as it is confirmed. A priced
 * one is first checked through PlayFabWrapper, then either emitted or sent to an upsell purchase
 * modal. Only the most recently selected button counts, and the first result ends the stream; then
 * every clone is destroyed and the panel hidden.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class OutfitSelectionUI : MonoBehaviour {
    public Transform mainPanel;
    public OutfitChoiceButton outfitButtonTemplate;
    public Button selectionButton;
    public Text outfitName;
    public GameObject costPanel;

    [Inject]
    RuntimePlayerData playerData;

    [Inject]
    StoryRenderer storyRenderer;

    [Inject]
    PlayFabWrapper playFab;

    [Inject]
    GameState gameState;

    [Inject]
    AssetBundleDataStore datastore;
    
    [Inject]
    CharacterLoader.Factory factory;

    readonly List<GameObject> choiceInstances = new List<GameObject>();

    /// <summary>
    /// Builds a character from the current book's player character and registers the outfit under
    /// its name. Before that, it adds a "name" entry to the choice's own outfits collection. The
    /// character is then parented to the button at quarter scale, and any exception reaches
    /// DisplayChoices, which logs it.
    /// </summary>
    void CreateCharacterOutfitPreview(GameObject choiceInstance, OutfitChoiceData outfitData) {
        var character = factory.Create(gameState.BookData.runtimeData.playerCharacter);
        outfitData.outfits.Add("name", outfitData.name);
        character.AddOutfit(outfitData.name, outfitData.outfits);
        character.transform.SetParent(choiceInstance.transform, true);
        character.transform.localPosition = Vector3.zero;
        character.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        character.SetClothingSet(outfitData.name);
        var characterRTransform = character.transform as RectTransform;
        // Replaces the zeroed local position with a fixed offset inside the button.
        characterRTransform.anchoredPosition = new Vector2(-2f,18f);
    }

    public IObservable<OutfitChoiceData> DisplayChoices(string cardId, IList<OutfitChoiceData> choices) {
        // The same panel is reused on every call, so texts, cost panel and confirm button are
        // reset here.
        this.outfitName.text = "Choose your outfit";
        this.selectionButton.interactable = false;
        this.selectionButton.GetComponentInChildren<Text>(true).text = "Continue";
        this.costPanel.SetActive(false);
        this.gameObject.SetActive(true);
        // The template stays hidden; only its clones, placed under the same parent, are shown.
        this.outfitButtonTemplate.gameObject.SetActive(false);
        return choices.ToObservable().SelectMany(choice => {
                var choiceButton = Instantiate(this.outfitButtonTemplate,
                    outfitButtonTemplate.transform.parent);
                choiceButton.gameObject.SetActive(true);
                var choiceButtonInstance = choiceButton.GetComponent<Button>();
                choiceInstances.Add(choiceButton.gameObject);
                // If the preview fails, the error is logged and the button still appears and can
                // be chosen.
                try {
                    CreateCharacterOutfitPreview(choiceButton.gameObject, choice);
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
                if (choice.price > 0) {
                    choiceButton.premium.gameObject.SetActive(true);
                } else {
                    choiceButton.premium.gameObject.SetActive(false);
                }
                return choiceButtonInstance.OnClickAsObservable().Select(_click => {
                    selectionButton.interactable = true;
                    selectionButton.GetComponentInChildren<Text>().text = "This is the one";
                    outfitName.text = choice.name;
                    // The cost shows only for priced outfits whose key cardId:name is absent from
                    // the player's read-only data; card c1 and outfit red look up "c1:red". The
                    // server check below still runs for every priced outfit.
                    if (choice.price > 0 && !playerData.readOnlyData.ContainsKey(cardId + ":" + choice.name)) {
                        Debug.Log(choice.price);
                        costPanel.SetActive(true);
                        costPanel.GetComponentInChildren<Text>().text =
                            choice.price.ToString();
                    } else {
                        costPanel.SetActive(false);
                    }

                    // Take(1) allows one confirm per selection; selecting another button replaces
                    // this stream through Switch below.
                    return selectionButton.OnClickAsObservable().Take(1).SelectMany(_x => {
                        if (choice.price > 0) {
                            // Folds one step over a single item, starting from a stream holding
                            // null, so the body below runs once with lastResult null. The
                            // resulting nested observable is flattened by the SelectMany at the
                            // end.
                            return Observable.Return(Observable.Return<OutfitChoiceData>(null))
                                .Aggregate(Observable.Return<OutfitChoiceData>(null), (acc, val) => acc.SelectMany(lastResult => {
                                    if (lastResult == null) {
                                        return playFab.ValidateChoice(gameState.BookData.id, gameState.ChapterData.id,
                                                cardId, choice.name)
                                            .SelectMany(result => {
                                                // If the choice is owned or its purchase was
                                                // handled, the inventory is fetched again and the
                                                // choice is emitted. Otherwise the upsell modal
                                                // opens and its result maps to null, which Take(1)
                                                // below passes on as the final value.
                                                if (result.ownsChoice || result.handledPurchase) {
                                                    Debug.Log("Already owns choice");
                                                    playFab.FetchUserInventory();
                                                    return Observable.Return(choice);
                                                }
                                                else {
                                                    Debug.Log("Does not owns choice");
                                                    return storyRenderer.SetupUpsellPurchaseModal((uint)choice.price, "GE", "gems",
                                                            choiceButtonInstance)
                                                        .Select(_res => (OutfitChoiceData)null);
                                                }
                                            }).DoOnError(err => {
                                                UnityEngine.Debug.LogError(err);
                                            });
                                    }
                                    Debug.Log("acc");
                                    return acc;
                                }))
                                .SelectMany(result => result);
                        }
                        else {
                            return Observable.Return(choice);
                        }
                    });
                });
            })
            .Switch()
            .Take(1)
            .TakeUntilDisable(this.gameObject)
            .DoOnTerminate(() => {
                foreach (var choiceInstance in choiceInstances) {
                    GameObject.Destroy(choiceInstance);
                }

                choiceInstances.Clear();
                this.gameObject.SetActive(false);
            });
    }
}
