/*
 * Base for every card player. RunCardObservable marks the card as current, reports it, and wraps
 * Run in an observable. Run waits for RunCard on the async processor, then emits GetNext's index
 * and completes.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenject;
using UniRx;

public class CardPlayer {
    public class CardPlayerFactory : Factory<CardData, CardPlayer> {}

    [Inject] protected GameEventMessengerWrapper eventMessenger;
    [Inject] protected GameState gameState;
    [Inject] private AsyncProcessor asyncProcessor;

    public virtual IEnumerator Run(CardData card, IObserver<int?> observer) {
        yield return asyncProcessor.StartCoroutine(RunCard(card));
        
        Debug.Log("On Complete Run: " + this.GetType());
        // The default GetNext gives null, meaning no jump; an override can return an index to jump
        // to.
        observer.OnNext(GetNext(card));
        observer.OnCompleted();
    }

    public virtual IEnumerator RunCard(CardData card) {
        yield return null;
    }

    public virtual int? GetNext(CardData card) {
        return null;
    }

    public IObservable<int?> RunCardObservable(CardData card, int index) {
        gameState.ChapterData.currentCard = card.id;
        eventMessenger.RunCard(gameState.BookData, gameState.ChapterData, card.id, index);
        return Observable.FromCoroutine<int?>(observer => {
            // The coroutine factory runs only on subscription, so the index is written onto the
            // card then, not when the observable is built.
            card.index = index;
            return Run(card, observer);
        });
    }

    public virtual void SkipBehavior(CardData card) {}
}
