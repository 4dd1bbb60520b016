/*
 * Runs an outfit choice card. It resets the player's clothing set keyed by this card's id and
 * shows the choices. When one is picked, it stores a copy of its outfits under that key, renders
 * and reports it, and emits the label index to jump to, or null. The coroutine polls every frame
 * until the choice stream completes, then disposes the subscription.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Zenject;

public class ChooseOutfitCardPlayer : CardPlayer
{
    [Inject] private AssetBundleDataStore datastore;
    [Inject] private StoryRenderer storyRenderer;

    public override IEnumerator Run(CardData card, IObserver<int?> observer)
    {
        ChooseOutfitCardData cardData = (card as ChooseOutfitCardData);
        var outfitChoices = cardData.choices;

        CharacterData playerCharacter = gameState.BookData.runtimeData.playerCharacter;
        
        var selectedOutfit = new Dictionary<string, string>();
        // Because the card id is the key, replaying the card empties its earlier outfit instead of
        // adding a second set.
        if (playerCharacter.clothingSets.ContainsKey(cardData.id))
        {
            playerCharacter.clothingSets[cardData.id] = selectedOutfit;
        } else
        {
            playerCharacter.clothingSets.Add(cardData.id, selectedOutfit);
        }
        
        bool isDone = false;
        var disposer = storyRenderer.DisplayOutfitChoices(card.id, outfitChoices)
            .DoOnCompleted(() => isDone = true)
            .Subscribe(
            result =>
            {
                playerCharacter.clothingSets[cardData.id] =  new Dictionary<string, string>(result.outfits); //a deep copy of results
                storyRenderer.AddOutfitToCharacter("PLAYER_CHARACTER", cardData.id, playerCharacter.clothingSets[cardData.id]);
                eventMessenger.OutfitChoice(gameState.BookData, card.id, playerCharacter, result.name);

                int jumpIndex = -1;
                // If jumpTo is empty or not a known label, the card continues to the next one.
                // TryGetValue writes jumpIndex in either case.
                if (!string.IsNullOrEmpty(result.jumpTo) && gameState.labelToIndex.TryGetValue(result.jumpTo, out jumpIndex))
                {
                    observer.OnNext(jumpIndex);
                } else
                {
                    observer.OnNext(null);
                }
                observer.OnCompleted();
            },
            err => Debug.LogError(err));

        while (!isDone) 
        {
            yield return null;
        }
        disposer.Dispose();
    }
}
