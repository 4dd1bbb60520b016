/*
 * Shows the player-name prompt and waits for a name. It then reports the name through the event
 * messenger and hides the prompt.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;


public class PlayerNameCardPlayer : CardPlayer
{

    [Inject]
    private StoryRenderer storyRenderer;

    public PlayerNameCardPlayer() { }

    public override IEnumerator RunCard(CardData card)
    {
        // The true argument makes a stream error throw when the coroutine resumes, rather than
        // being kept on the instruction.
        var playerName = storyRenderer.ShowPlayerName(0.2f).ToYieldInstruction(true);

        yield return playerName;

        eventMessenger.ChoosePlayerName(playerName.Result, gameState.BookData);

        yield return storyRenderer.HidePlayerName(0.2f).ToYieldInstruction();
    }
}
