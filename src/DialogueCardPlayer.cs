/*
 * Plays one dialogue card. It shows the speaker when the speaker changes, displays the line with
 * the player's name filled in, and waits for the first answer. A chosen label that maps to a card
 * index is reported as a chapter choice and becomes the next index, and anything else reports
 * null. Before reporting, ShouldHide checks the card that plays next to decide whether to hide the
 * character and the dialogue box.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

public class DialogueCardPlayer : CardPlayer
{
    [Inject]
    private readonly InputSystem input;

    [Inject]
    private StoryRenderer storyRenderer;

    [Inject]
    AssetBundleDataStore datastore;

    /// <summary>
    /// Speaker of the last finished dialogue card, kept across cards so that a repeated speaker is
    /// not shown again.
    /// </summary>
    string previousCharacter;

    public DialogueCardPlayer() { }

    /// <summary>
    /// index is the position of the card that plays next. If that card is not dialogue, or lies
    /// past the end, both the character and the box hide and previousCharacter is cleared. A
    /// dialogue card by another speaker hides both but keeps previousCharacter, and the same
    /// speaker hides nothing.
    /// </summary>
    IObservable<Unit> ShouldHide(DialogueCardData dialogue, int index)
    {
        var next = index < datastore.manifestData.Cards.Count ? datastore.manifestData.Cards[index] : null;
        if (next?.GetType() == typeof(DialogueCardData))
        {
            var nextDialogue = next as DialogueCardData;

            if (dialogue.character != nextDialogue.character)
            {
                return Observable.Merge(storyRenderer.HideCharacter(dialogue.character, dialogue.direction, dialogue.transitionTime),
                    storyRenderer.HideDialogue(dialogue.transitionTime));
            }
        }
        else
        {
            previousCharacter = string.Empty;
            return Observable.Merge(storyRenderer.HideCharacter(dialogue.character, dialogue.direction, dialogue.transitionTime),
                    storyRenderer.HideDialogue(dialogue.transitionTime));
        }

        return Observable.ReturnUnit();
    }

    public override IEnumerator Run(CardData card, IObserver<int?> observer)
    {
        var dialogue = card as DialogueCardData;
        
        Debug.Log($"{previousCharacter} {dialogue.character}");

        if(previousCharacter != dialogue.character)
        {
            // A failure to show the character is logged, and the line still plays.
            try
            {
                // With hideCharacter set, the line plays without showing the speaker.
                if(dialogue.hideCharacter == false)
                    storyRenderer.ShowCharacter(dialogue.character, dialogue.clothingSet, dialogue.eyeExpressionSet, dialogue.mouthExpressionSet, dialogue.direction, dialogue.transitionTime);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        var character = datastore.manifestData.characters[dialogue.character];

        // The player character's name comes from the runtime property player_name, and other
        // speakers use their manifest name. A non-empty nameOverride replaces either.
        var name = dialogue.character == "PLAYER_CHARACTER" ? gameState.BookData.runtimeData.properties["player_name"] : character.name;

        // Every [playername] is replaced. For example, "Hi [playername]" with player_name Ada
        // becomes "Hi Ada".
        var dialogueText = dialogue.dialogue.Contains("[playername]") ? dialogue.dialogue.Replace("[playername]", gameState.BookData.runtimeData.properties["player_name"]) : dialogue.dialogue;

        // Only the first emitted value is kept, and it is read below as a label.
        var jumpTo = storyRenderer.DisplayDialogue(card.id, dialogueText, dialogue.options, string.IsNullOrEmpty(dialogue.nameOverride) ? name : dialogue.nameOverride, dialogue.transitionTime)
                          .Take(1)
                          .DoOnError(err =>
                          {
                              Debug.LogException(err);
                          })
                          .ToYieldInstruction();

        yield return jumpTo;

        // Set before ShouldHide runs, so ShouldHide clearing it when the next card is not dialogue
        // is the value that stays.
        previousCharacter = dialogue.character;

        var index = -1;

        // A label missing from labelToIndex takes the plain path, as if no option was chosen.
        if (!String.IsNullOrEmpty(jumpTo.Result) && gameState.labelToIndex.TryGetValue(jumpTo.Result, out index))
        {
            eventMessenger.ChapterChoice(gameState.BookData, gameState.ChapterData, card.id, jumpTo.Result);
            // Hiding is decided by the jump target card, not by the card that follows in the list.
            yield return ShouldHide(dialogue, index).ToYieldInstruction();
            observer.OnNext(index);
        }
        else
        {
            Debug.Log("no index found");
            // With no jump, the card checked is the one after this card's own index.
            yield return ShouldHide(dialogue, card.index + 1).ToYieldInstruction();
            observer.OnNext(null);
        }

        observer.OnCompleted();
    }
}
