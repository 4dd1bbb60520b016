/*
 * Runs the reading loop after each login. It loads the book and store catalogues and lets the
 * reader pick a book. For that book it buys chapter access, loads the chapter, finds the card to
 * resume from, and plays until the chapter ends or the home button is pressed. Each pick runs in
 * its own inner pipeline. When that pipeline ends, normally or with an error, it hides the loading
 * screen, shows the catalogue again, and calls ClearRuntimeData to unload the chapter bundle, drop
 * sprite entries and reset the game state. Collaborators arrive through Zenject field injection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Zenject;
using UniRx;
using Newtonsoft.Json;
public class LoadAssetTests : MonoBehaviour
{
    [Inject]
    PlayFabWrapper playfab;

    [Inject]
    private DataPipeline datapipeline;

    [Inject]
    private ChapterPlayer player;

    [Inject]
    private AsyncProcessor asyncProcessor;

    /// <summary>
    /// Shared game state holding the chosen book and chapter data. It is set on each pick and
    /// cleared in ClearRuntimeData.
    /// </summary>
    [Inject]
    GameState state;

    /// <summary>
    /// Holds the loaded bundles, the sprite store, the atlas keys, the catalogue data and the
    /// manifest's CardIndexMap, all of which this class reads or prunes.
    /// </summary>
    [Inject]
    private AssetBundleDataStore dataStore;

    /// <summary>
    /// Source of HomeButtonEvent, which ends chapter play, and of the chapter modal shown
    /// afterwards.
    /// </summary>
    [Inject]
    GameEventMessengerWrapper eventMessenger;

    [Inject]
    StoryRenderer storyRenderer;

    [Inject]
    private StoreCatalogueData storeCatalogData;

    /// <summary>
    /// Resets what a played chapter left behind, so the next pick starts with nothing loaded. It
    /// hides the story UI, unloads the chapter bundle, removes sprite entries and clears the game
    /// state last.
    /// </summary>
    public void ClearRuntimeData()
    {
        Debug.Log("Clear runtime data");
        storyRenderer.ClearCharacters();
        storyRenderer.ClearBackgrounds();
        // Hides that return observables are subscribed but not awaited, so the rest of the reset
        // goes on at once.
        storyRenderer.HideNarration(.01f).Subscribe();
        storyRenderer.HideCharacterCreation();
        storyRenderer.HideCharacterPresetUI();
        storyRenderer.HidePurchaseUI();
        storyRenderer.HidePlayerName(0.2f).Subscribe();
        storyRenderer.HideDialogue(0.01f)
                     .Subscribe();
        storyRenderer.HideCharacterCreation();
        storyRenderer.HideOutfitChoices();

        // The bundle is unloaded only when a book with a loaded chapter bundle is set. The bundle
        // is removed from the store's bundle map by its name, then Unload(true) also destroys the
        // assets loaded from it.
        if (state.BookData != null && state.BookData.chapterBundle != null) {
            Debug.Log("Unload chapter bundle");
            dataStore.bundles.Remove(state.BookData.chapterBundle.name);
            state.BookData.chapterBundle.Unload(true);
        }

        // Remove Atlas Sprites
        var nullStoreSprites = dataStore.store.Where(arg => arg.Value == null).Select(arg => arg.Key).ToList();
        // The removal list joins the null-valued sprite entries with every recorded atlas key.
        var keysList = nullStoreSprites.Concat(dataStore.spriteAtlasKeys).ToList();
        for (int i = 0; i < keysList.Count; i++) {
            var key = keysList[i];
            dataStore.store.Remove(key);
        }

        // The atlas key list is cleared only after its entries are gone, so it starts empty for
        // the next chapter.
        dataStore.spriteAtlasKeys.Clear();

        // Game state is cleared last, because the bundle step above still reads state.BookData.
        state.ClearGameState();
    }


	/// <summary>
	/// Coroutine form of chapter play. It schedules the loading-screen hide for two seconds later
	/// without waiting for it, runs the chapter coroutine on the AsyncProcessor, and then signals
	/// the observer.
	/// </summary>
	public IEnumerator PlayChapter(string chapterId, int startingIndex, IObserver<Unit> observer){

        Observable.ReturnUnit().Delay(System.TimeSpan.FromSeconds(2))
                  .SelectMany(_ => storyRenderer.HideLoadingScreen(1.0f))
                  .Subscribe();

		// Start playing the chapter.
        yield return asyncProcessor.StartCoroutine(player.PlayChapter(chapterId, startingIndex));

		// Tell Views the Chapter finished.
		observer.OnNext(Unit.Default);
		// Completion follows the single OnNext, so subscribers see exactly one value.
		observer.OnCompleted();
	}

    /// <summary>
    /// Builds the observable used for play. It emits one Unit per executed card and completes when
    /// the chapter stream ends or a HomeButtonEvent arrives. When it terminates, it brings back the
    /// loading screen and removes the overlay.
    /// </summary>
    public IObservable<Unit> PlayChapterObservable(string chapterId, int startIndex)
    {


        // This runs when the method is called, not when the result is subscribed, so the overlay
        // appears before play starts.
        storyRenderer.ActivateGameOverlayUI();
        // Chapter play starts only once this emits, which happens after a two-second delay and the
        // one-second hide of the loading screen.
        var hidingLoading = Observable.ReturnUnit().Delay(System.TimeSpan.FromSeconds(2)).SelectMany(_ => storyRenderer.HideLoadingScreen(1.0f));

        return hidingLoading.SelectMany(
                    (_) => player.PlayChapterObservable(chapterId, startIndex))
                             .Select((card) =>
                             {
                                 Debug.Log("Executed Card: " + card.id + " " + card.GetType());
                                 return Unit.Default;
                             })
                            .TakeUntil(eventMessenger.EventStream<HomeButtonEvent>())
                            .DoOnTerminate(() =>
                            {
                                // Runs on completion, including the home-button cut-off, and on
                                // error.
                                storyRenderer.ShowLoadingScreen(0.7f).Subscribe();
                                storyRenderer.DeactivateGameOverlayUI();
                            });
    }


	// Use this for initialization
	private void Start () {
		// Runs again on every login event, building another catalogue pipeline each time, until
		// this object is destroyed.
		playfab.EventStream<LoginEvent>()
               .TakeUntilDestroy(this.gameObject)
               .Subscribe(_ => {
                   // Inventory loading is called before, and apart from, the catalogue loads,
                   // which do not wait for it.
                   datapipeline.LoadUserInventoryData();

                   // WhenAll waits for both catalogue loads to finish before the book catalogue is
                   // shown. The store branch also builds the purchase UI from the loaded store
                   // data.
                   Observable.WhenAll(
                                 datapipeline.LoadBookCatalogue()
                                             .Select((_e) => Unit.Default),
                                 datapipeline.LoadStoreCatalogue().Select(_e =>
                                 {
                                     storyRenderer.SetupPurchaseUI(storeCatalogData);
                                     return Unit.Default;
                                 })
                                
                             )
                              .SelectMany((_e) =>
                             {
                                 // SetupBookCatalogue emits the books the reader picks. Null picks
                                 // are dropped, and each remaining pick starts its own purchase,
                                 // load and play sequence.
                                 var showBookCatalogueObservable = storyRenderer.SetupBookCatalogue(dataStore.catalogueData)
                                                                                .Where((book) => book != null)
                                                                                .SelectMany((BookData book) =>
                                                                                {
                                                                                    // Chapter access is bought first, and everything
                                                                                    // after it runs only once this call emits a result.
                                                                                    return playfab.PurchaseChapterAccess(book.purchaseChapterState)
                                                                                                  .SelectMany(_result =>
                                                                                                  {
                                                                                                      storyRenderer.HideBookCatalogue();
                                                                                                      // The book and chapter are set in shared state
                                                                                                      // before loading, because the resume logic below
                                                                                                      // reads state.ChapterData.
                                                                                                      state.SetPlayerBookData(book, book.purchaseChapterState);
                                                                                                      if (book.runtimeData != null) {
                                                                                                          // Resets the finished flag that FinishChapter in the
                                                                                                          // database bridge sets when a chapter ends.
                                                                                                          book.runtimeData.currentChapterFinished = false;
                                                                                                      }
                                                                                                      // initialized the pause
                                                                                                      AudioListener.pause = (PlayerPrefs.GetInt("Audio", 1) == 0);


                                                                                                      // Audio is paused only when the "Audio" pref holds
                                                                                                      // 0, since it defaults to 1. The loading screen
                                                                                                      // shows while the chapter loads, and once both
                                                                                                      // finish, the chapter id is passed on.
                                                                                                      return Observable.WhenAll(
                                                                                                                      storyRenderer.ShowLoadingScreen(.7f),
                                                                                                                      datapipeline.LoadChapter(book.purchaseChapterState)
                                                                                                                                  .Select(_res => true)
                                                                                                                  )
                                                                                                                  .Select(_ev => book.purchaseChapterState);
                                                                                                  })
                                                                                                  .SelectMany((chapterId) =>
                                                                                                 {
                                                                                                     // Chapter_Play is logged with the book and chapter
                                                                                                     // ids before the card players are prepared.
                                                                                                     Debug.Log("Completed Loading Chapter:" + chapterId);
                                                                                                     // Player Enters Chapter
                                                                                                     playfab.WritePlayerEvent("Chapter_Play", new Dictionary<string, object>() {
                                                                                          {"BookName", book.name},
                                                                                          {"BookId", book.id},
                                                                                          {"ChapterId", chapterId}
                                                                                      }).Subscribe();

                                                                                                     player.LoadCardPlayers();

                                                                                                     Debug.Log("starting card: " + state.ChapterData.currentCard);
                                                                                                     // A restart always starts at 0. Otherwise a current
                                                                                                     // card listed in CardIndexMap gives the resume
                                                                                                     // index: for example, a card mapped to 7 resumes at
                                                                                                     // 7 unless the chapter is finished, in which case
                                                                                                     // play restarts at 0.
                                                                                                     var cardIndex = 0;


                                                                                                     // If restart book set index to 0 and then set the bool to false;
                                                                                                     if (book.restartBook)
                                                                                                     {
                                                                                                         cardIndex = 0;
                                                                                                         // The restart flag is consumed, so the next entry
                                                                                                         // resumes from the saved card.
                                                                                                         book.restartBook = false;
                                                                                                     }
                                                                                                     // If Player Prefs is announced and has not completed chapter, set index to that.
                                                                                                     else if (!string.IsNullOrEmpty(state.ChapterData.currentCard) && dataStore.manifestData.CardIndexMap.ContainsKey(state.ChapterData.currentCard))
                                                                                                     {
                                                                                                         cardIndex = state.ChapterData != null && !state.ChapterData.isFinished && !string.IsNullOrEmpty(state.ChapterData.currentCard) ? dataStore.manifestData.CardIndexMap[state.ChapterData.currentCard] : 0;
                                                                                                     }
                                                                                                     // Start at zero, unable to find current card.
                                                                                                     else
                                                                                                     {
                                                                                                         // Reached when currentCard is empty or not in the
                                                                                                         // map, so play starts from card 0.
                                                                                                         Debug.LogError("Unable to find current card: " + state.ChapterData.currentCard + " starting book from beginning.");
                                                                                                     }

                                                                                                     return PlayChapterObservable(chapterId, cardIndex)
                                                                                                                                 .DoOnTerminate(() =>
                                                                                                                                 {
                                                                                                                                     // Runs when play ends for any reason: the loading
                                                                                                                                     // screen is hidden at once, the catalogue and
                                                                                                                                     // chapter modal come back, and runtime data is
                                                                                                                                     // cleared.
                                                                                                                                     storyRenderer.HideLoadingScreen(0).Subscribe();
                                                                                                                                     storyRenderer.ShowBookCatalogue();
                                                                                                                                     eventMessenger.DisplayChapterModal(book);
                                                                                                                                     ClearRuntimeData();
                                                                                                                                 });
                                                                                                 })
                                                                                                 .Catch((Exception err) =>
                                                                                                 {
                                                                                                     // A failed pick is logged and the catalogue comes back, so
                                                                                                     // the reader can pick again.
                                                                                                     Debug.LogException(err);
                                                                                                     storyRenderer.HideLoadingScreen(0).Subscribe();
                                                                                                     storyRenderer.ShowBookCatalogue();
                                                                                                     ClearRuntimeData();
                                                                                                     // Returning Empty ends only this pick's sequence, so
                                                                                                     // the catalogue stream stays alive for further
                                                                                                     // picks.
                                                                                                     return Observable.Empty<Unit>();
                                                                                                 });
                                                                                });
                                 return showBookCatalogueObservable;
                             })
                             .Subscribe((_next) => { }, (err) =>
                             {
                                 // Errors that reach this point, such as a failed catalogue load,
                                 // end this login's pipeline and are only logged.
                                 Debug.LogException(err);
                             });
               });
	}
}
