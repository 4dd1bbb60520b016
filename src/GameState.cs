/*
 * Holds the current book, chapter and label-to-card-index table for a running game; the injected
 * datastore's manifest must be loaded before GenerateLabelToIndex, and ClearGameState resets
 * everything.
 */
using System.Collections.Generic;
using Zenject;

public class GameState {
    [Inject]
    public AssetBundleDataStore datastore;
    [Inject]
    private GameEventMessengerWrapper eventMessenger;

    public readonly Dictionary<string, int> labelToIndex = new Dictionary<string, int>();

    public RuntimeChapterData ChapterData { get; private set; }
    public BookData BookData { get; private set; }
    public ManifestData ManifestData { get; private set; }

    /// <summary>
    /// Records the card index of each card whose type is exactly LabelCommandCardData; a repeated
    /// label, or a second call without clearing, makes Add throw.
    /// </summary>
    public void GenerateLabelToIndex() {
        ManifestData data = this.datastore.manifestData;
        for (int i = 0; i < data.Cards.Count; i++) {
            CardData card = data.Cards[i];
            if (card.GetType() == typeof(LabelCommandCardData)) {
                LabelCommandCardData labelCard = card as LabelCommandCardData;
                this.labelToIndex.Add(labelCard.label, i);
            }
        }
    }

    public void SetPlayerChapterData(RuntimeChapterData chapterData) {
        this.ChapterData = chapterData;
    }

    /// <summary>
    /// Creates the book's runtime data if missing, then records the current chapter id.
    /// </summary>
    public void SetPlayerBookData(BookData bookData, string chapterId) {
        this.BookData = bookData;
        if (bookData.runtimeData == null) {
            bookData.runtimeData = new RuntimeBookData();
        }
        bookData.runtimeData.currentChapter = chapterId;
    }

    public void ClearGameState() {
        this.labelToIndex.Clear();
        this.ChapterData = null;
        this.BookData = null;
        this.ManifestData = null;
    }
}
