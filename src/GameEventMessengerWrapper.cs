using UniRx;
using Zenject;

/// <summary>
/// The game's events over the EventMessenger: a raiser for each thing that happens, and each event
/// type as a stream.
/// </summary>
public class GameEventMessengerWrapper
{
    private readonly EventMessenger messenger;

    public GameEventMessengerWrapper(EventMessenger messenger)
    {
        this.messenger = messenger;
    }

    /// <summary>
    /// Listens only while subscribed: the listener is added on subscribe and removed on dispose.
    /// </summary>
    public IObservable<T> EventStream<T>() where T : GameEvent
    {
        return Observable.Create<T>(observer =>
        {
            EventMessenger.EventDelegate<T> listener = observer.OnNext;
            messenger.AddListener(listener);
            return Disposable.Create(() => messenger.RemoveListener(listener));
        });
    }

    public void RunCard(BookData book, RuntimeChapterData chapter, string cardId, int index)
    {
        messenger.Raise(new RunCard { book = book, chapter = chapter, cardId = cardId, index = index });
    }

    public void StartChapter(BookData book, RuntimeChapterData chapter)
    {
        messenger.Raise(new StartChapter { book = book, chapter = chapter });
    }

    public void FinishChapter(BookData book, RuntimeChapterData chapter)
    {
        messenger.Raise(new FinishChapter { book = book, chapter = chapter });
    }

    public void ChapterChoice(BookData book, RuntimeChapterData chapter, string cardId, string choice)
    {
        messenger.Raise(new ChapterChoice { book = book, chapter = chapter, cardId = cardId, choice = choice });
    }

    public void OutfitChoice(BookData book, string cardId, CharacterData character, string choiceName)
    {
        messenger.Raise(new OutfitChoice { book = book, cardId = cardId, character = character, choiceName = choiceName });
    }

    public void PlayerCharacterCreate(BookData book, CharacterData character)
    {
        messenger.Raise(new CreateCharacter { book = book, character = character });
    }

    public void ChoosePlayerName(string name, BookData book)
    {
        messenger.Raise(new PlayerNameEvent { book = book, name = name });
    }

    public void RestartBook(BookData book)
    {
        messenger.Raise(new RestartBookEvent { book = book });
    }

    public void DisplayChapterModal(BookData book)
    {
        messenger.Raise(new DisplayChapterModal { book = book });
    }

    public void PauseEvent()
    {
        messenger.Raise(new HomeButtonEvent());
    }
}
