using System.Collections.Generic;
using UniRx;

/// <summary>
/// The game's events over the EventMessenger: a raiser for each thing that happens, and each event
/// type as a stream.
/// </summary>
public class GameEventMessengerWrapper
{
    private readonly EventMessenger messenger;
    private readonly List<GameEvent> raising = new List<GameEvent>();

    public GameEventMessengerWrapper(EventMessenger messenger)
    {
        this.messenger = messenger;
    }

    /// <summary>
    /// Listens only while subscribed: the listener is added on subscribe and removed on dispose.
    /// Events being raised when it subscribes are not delivered (the messenger would hand them to a
    /// listener added mid-raise): the picker that a home press reopens must not close on that press.
    /// </summary>
    public IObservable<T> EventStream<T>() where T : GameEvent
    {
        return Observable.Create<T>(observer =>
        {
            var earlier = raising.ToArray();
            EventMessenger.EventDelegate<T> listener = e =>
            {
                if (Array.IndexOf(earlier, e) < 0)
                {
                    observer.OnNext(e);
                }
            };
            messenger.AddListener(listener);
            return Disposable.Create(() => messenger.RemoveListener(listener));
        });
    }

    private void Raise<T>(T e) where T : GameEvent
    {
        raising.Add(e);
        try
        {
            messenger.Raise(e);
        }
        finally
        {
            raising.Remove(e);
        }
    }

    public void RunCard(BookData book, RuntimeChapterData chapter, string cardId, int index)
    {
        Raise(new RunCard { book = book, chapter = chapter, cardId = cardId, index = index });
    }

    public void StartChapter(BookData book, RuntimeChapterData chapter)
    {
        Raise(new StartChapter { book = book, chapter = chapter });
    }

    public void FinishChapter(BookData book, RuntimeChapterData chapter)
    {
        Raise(new FinishChapter { book = book, chapter = chapter });
    }

    public void ChapterChoice(BookData book, RuntimeChapterData chapter, string cardId, string choice)
    {
        Raise(new ChapterChoice { book = book, chapter = chapter, cardId = cardId, choice = choice });
    }

    public void OutfitChoice(BookData book, string cardId, CharacterData character, string choiceName)
    {
        Raise(new OutfitChoice { book = book, cardId = cardId, character = character, choiceName = choiceName });
    }

    public void PlayerCharacterCreate(BookData book, CharacterData character)
    {
        Raise(new CreateCharacter { book = book, character = character });
    }

    public void ChoosePlayerName(string name, BookData book)
    {
        Raise(new PlayerNameEvent { book = book, name = name });
    }

    public void RestartBook(BookData book)
    {
        Raise(new RestartBookEvent { book = book });
    }

    public void DisplayChapterModal(BookData book)
    {
        Raise(new DisplayChapterModal { book = book });
    }

    public void PauseEvent()
    {
        Raise(new HomeButtonEvent());
    }
}
