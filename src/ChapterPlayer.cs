/*
 * Plays one chapter's manifest cards in order, either as an observable that runs one card per
 * repeated pass or as a coroutine that loops over the card list. Both look up a player in
 * cardPlayers by each card's runtime type, so LoadCardPlayers must run before either. Cards before
 * start go through SkipBehavior instead of running. After a card runs, an index it emits becomes
 * the next position, and null moves play on by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public class ChapterPlayer
{
    private readonly AssetBundleDataStore datastore;
    private readonly CardPlayer.CardPlayerFactory cardPlayerFactory;
    private readonly AsyncProcessor asyncProcessor;

    /// <summary>
    /// Keyed by a card's concrete type, so one player serves every card of that type.
    /// </summary>
    private Dictionary<Type, CardPlayer> cardPlayers;
    private GameEventMessengerWrapper eventMessenger;
    private readonly GameState state;
    private StoryRenderer storyRenderer;

    public ChapterPlayer(AssetBundleDataStore datastore, CardPlayer.CardPlayerFactory cardPlayerFactory,
        AsyncProcessor asyncProcessor, GameEventMessengerWrapper eventMessenger, StoryRenderer storyRenderer, GameState state)
    {
        this.datastore = datastore;
        this.cardPlayerFactory = cardPlayerFactory;
        this.asyncProcessor = asyncProcessor;
        this.eventMessenger = eventMessenger;
        this.storyRenderer = storyRenderer;
        this.state = state;
    }

    public void LoadCardPlayers()
    {
        // Rebuilt on each call, so players made by an earlier call are dropped.
        cardPlayers = new Dictionary<Type, CardPlayer>();

        var manifestCards = datastore.manifestData.Cards;

        foreach (var card in manifestCards)
        {
            // Only the first card of each type reaches the factory. For example, three dialogue
            // cards give one dialogue player, created from the first of them.
            if (!cardPlayers.ContainsKey(card.GetType()))
            {
                cardPlayers.Add(card.GetType(), cardPlayerFactory.Create(card));
            }
        }
    }

    public IObservable<CardData> PlayChapterObservable(string chapterId, int start = 0)
    {
        return Observable.Create<CardData>(observer =>
        {
            storyRenderer.ActivateGameOverlayUI();

            // The start event is sent only for a fresh play, so resuming mid-chapter does not
            // report a start.
            if(start == 0)
                eventMessenger.StartChapter(state.BookData, state.ChapterData);

            var cards = datastore.manifestData.Cards;

            // Replays the effects of earlier cards without running them. For example, start 3
            // skips cards 0, 1 and 2.
            for (var i = 0; i < start; i++)
            {
                var card = cards[i];
                cardPlayers[card.GetType()].SkipBehavior(card);
            }

            // Set one below start so that the first pass's increment lands on start.
            var index = start - 1;
            // Written while a card runs inside SelectMany and read at the top of the next pass,
            // which carries a jump target from one pass to the next.
            int? nextCard = null;

            // Each pass begins from a single null seed, picks an index, emits the card to the
            // subscriber and runs it. RepeatSafe then subscribes again for the next pass.
            var disposable = Observable.Return<int?>(null)
                        .Select(_ =>
                        {
                            // A jump target replaces the plain step. For example, nextCard 5 sets
                            // index to 5 whatever index was before.
                            if (nextCard.HasValue)
                            {
                                index = nextCard.Value;
                                UnityEngine.Debug.Log("Setting index: " + index);
                            }
                            else
                            {
                                index++;
                            }

                            if (index >= cards.Count - 1)
                            {
                                UnityEngine.Debug.Log("Chapter Data: " + state.ChapterData.id);
                                storyRenderer.DeactivateGameOverlayUI();
                                eventMessenger.FinishChapter(state.BookData, state.ChapterData);

                                observer.OnCompleted();

                                // No card is run after the finish, and the empty pass ends the repeat.
                                return null;
                            }
                            else
                            {
                                observer.OnNext(cards[index]);
                            }

                            return cards[index];
                        })
                        .Where(card => card != null)
                        .SelectMany(card =>
                        {
                            var cardPlayer = cardPlayers[card.GetType()];
                            // The index passed is the one picked for this pass. Each value the
                            // card emits overwrites nextCard, so its last value steers the next
                            // pass.
                            return cardPlayer.RunCardObservable(card, index).Select(cardIndex =>
                            {
                                nextCard = cardIndex;
                                return cardIndex;
                            });
                        })
                        .RepeatSafe().Subscribe();

            return disposable;

        });
    }

    public IEnumerator PlayChapter(string chapterId, int start = 0)
    {
        var cards = datastore.manifestData.Cards;

        for (var i = 0; i < start; i++)
        {
            var card = cards[i];
            cardPlayers[card.GetType()].SkipBehavior(card);
        }

        for (var i = start; i < cards.Count; i++)
        {
            var card = cards[i];

            // The yield below waits for the card to finish before Result is read.
            var nextCard = cardPlayers[card.GetType()].RunCardObservable(card, i).ToYieldInstruction();

            if (nextCard.HasError)
            {
                UnityEngine.Debug.LogException(nextCard.Error);
            }

            yield return nextCard;

            if (nextCard.Result.HasValue)
            {
                // One less, since the loop's i++ then runs: a jump to 5 runs card 5 next.
                i = nextCard.Result.Value - 1;
            }
        }

        // Reached once i passes the last card, by stepping or by a jump to an index at or beyond
        // the count.
        eventMessenger.FinishChapter(state.BookData, state.ChapterData);
    }
}
