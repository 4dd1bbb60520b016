/*
 * Loads what a reading session needs from PlayFab and asset bundles and writes it into the
 * injected shared stores. Store catalogue, book list, cover textures and per-book and per-chapter
 * player data are fetched as observables and written into AssetBundleDataStore, StoreCatalogueData
 * and GameState. A chapter load picks the chapter id from saved progress and validates its token
 * to get a bundle URL. It then fetches chapter player data and loads the bundle at the same time;
 * the manifest is parsed from the bundle and characters are built from the manifest. Most methods
 * work by side effect, so later steps read what earlier ones wrote.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UniRx;
using UnityEngine.Advertisements;
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Linq;
using Zenject;

public class DataPipeline
{
    /// <summary>
    /// Zenject fills these fields after construction, so the constructor can use none of them.
    /// </summary>
    [Inject] private AsyncProcessor asyncProcessor;
    [Inject] private AssetBundleLoader assetbundleLoader;
    [Inject] private AssetBundleDataStore datastore;
    [Inject] private CharacterLoader.Factory factory;
    [Inject] private StoryRenderer storyRenderer;
    [Inject] private PlayFabWrapper playfab;
    [Inject] private GameState gameState;
    [Inject] private RuntimePlayerData playerData;
    [Inject] private StoreCatalogueData catalogStore;

    public DataPipeline()
    {
        // Ads are set up once here so LoadChapter can show an interstitial later.
        Advertisement.Initialize ("YOUR_UNITY_ADS_GAME_ID");
    }

    public bool CanPurchaseItem(uint cost, string currency) {
        return playerData.virtualCurrency[currency] - cost >= 0;
    }

    public IObservable<Unit> LoadStoreCatalogue()
    {
        return Observable.WhenAll(
            LoadCatalogue().Select(_ => Unit.Default),
            LoadStore("sales").Select(_ => Unit.Default)
        );
    }

    public IObservable<GetCatalogItemsResult> LoadCatalogue()
    {   
        // Replaces the catalogue contents with this result, keyed by item id; clearing first keeps
        // items dropped from the catalogue from lingering after an earlier load.
        return playfab.GetCatalog().Select(result => {
            //clear the store first
            catalogStore.catalogItems.Clear();
            result.Catalog.Aggregate(catalogStore.catalogItems, (acc, item) => {
                acc.Add(item.ItemId, item);
                return acc;
            });
            return result;    
        });
    }

    public IObservable<GetStoreItemsResult> LoadStore(string storeId) {
        // The shared storeItems map holds only the most recently loaded store, since it is cleared
        // each time, so loading a second store id replaces the first.
        return playfab.GetStoreItems(storeId).Select(result => {
            catalogStore.storeItems.Clear();
            result.Store.Aggregate(catalogStore.storeItems, (acc, item) => {
                acc.Add(item.ItemId, item);
                return acc;
            });
            return result;
        });
    }

    public IObservable<bool> LoadUserInventoryData()
    {
        // Starts the inventory fetch and returns an observable that completes at once with no
        // value, so subscribers are not told when the fetch ends.
        playfab.FetchUserInventory();
        return Observable.Empty<bool>();
    }

    public IObservable<bool> LoadUserData()
    {
        // Emits true for each inventory result, discarding the result itself.
        return playfab.GetUserInventory().Select(_ => true);
    }

    IEnumerator Download(string url, IObserver<Texture2D> observer) {
		// The observer gets exactly one texture and then completion; the using block disposes the
		// request after the texture is handed on.
		using (WWW www = new WWW(url)) {
            yield return www;
            observer.OnNext(www.texture);
            observer.OnCompleted();
        }
    }

    public IObservable<Texture2D> DownloadBookCovers(string url) {
        return Observable.Create<Texture2D>(
            observer => {
                // Each subscription starts its own download on the async processor's coroutine
                // runner; the empty disposable means unsubscribing does not stop it.
                asyncProcessor.StartCoroutine(
                    Download(url, observer)
                );
                return Disposable.Empty;
            }
        );            
    }

    public IObservable<bool[]> LoadBookCatalogue() {
        // Unload(true) also destroys objects already loaded from the old bundle, so a reload drops
        // the previous catalogue bundle fully before fetching again.
        if(datastore.bundles.ContainsKey("bookcatalogue")) {
            Debug.Log("Removed book catalogue");
            datastore.bundles["bookcatalogue"].Unload(true);
            datastore.bundles.Remove("bookcatalogue");
        }
        

        return Observable.WhenAll(
            LoadBookCatalogueManifest().SelectMany(_result => {
                return datastore.catalogueData.books
                .ToObservable()
                .SelectMany(
                    book => 
                        DownloadBookCovers(book.bookCover).SelectMany(
                            texture => {
                                // Covers share the asset store with bundle assets, keyed by book
                                // id, and replace any earlier cover for that book.
                                if(!datastore.store.ContainsKey(book.id)) {
                                    datastore.store.Add(book.id, texture);
                                } else {
                                    datastore.store[book.id] = texture;
                                }
                                // A book's user data is fetched only after its cover has arrived.
                                return LoadUserBookData(book);
                            }
                        )
                );
            })
        );
    }

    public IObservable<AssetBundle> LoadAssetBundleFromURL(string url) {
        return ObservableWWW.LoadFromCacheOrDownload(url)
        .SelectMany(assetBundle => {
            // All assets are loaded asynchronously and then registered by name in the shared
            // store, which is where LoadChapterManifest later finds "manifest".
            var assetPromise = assetBundle.LoadAllAssetsAsync();            
            return assetPromise.AsAsyncOperationObservable().Select(request => {
                var assetCount = request.allAssets.Length;
                for(var i = 0; i < assetCount; ++i) {
                    var asset = request.allAssets[i];
                    // A later bundle's asset replaces an earlier one of the same name.
                    if(!datastore.store.ContainsKey(asset.name)) {
                        datastore.store.Add(asset.name, asset);
                    } else {
                        datastore.store[asset.name] = asset;
                    }
                }            
                // A bundle loaded again replaces the entry of the same name.
                datastore.bundles[assetBundle.name] = assetBundle;
                return assetBundle;
            });
        });
    }

    public IObservable<AssetBundle> LoadAssetsFromCDN(string key) {
        // The storage key is first resolved to a download URL, then loaded like any other bundle.
        return playfab.GetDownloadUrl(
            key
        ).SelectMany(url => {
            return LoadAssetBundleFromURL(url);
        });
    }

    //Loads the list of books of the reader
    public IObservable<bool> LoadBookCatalogueManifest() {
        return playfab.GetTitleData(
            new List<string>() {"bookCatalogueData"}
        ).Select(
            (result) => {
                // The value under "bookCatalogueData" is JSON for the whole book list; a missing
                // key throws inside Select, so the observable ends in an error.
                datastore.catalogueData = JsonConvert.DeserializeObject<BookCatalogueData>(
                    result.Data["bookCatalogueData"]
                );
                return true;
            }
        );
    }

    //Loads the player's data for the whole book and saves it in the book
    public IObservable<bool> LoadUserBookData(BookData book) {
        return playfab.GetUserData(
            new List<string>(){ book.id }
        ).Select(
            (e) => {
                Debug.Log("Loaded Book Player Data:" + book.id);
                // A null or empty id, or no saved record, gives the book fresh RuntimeBookData
                // instead of stored progress.
                if(!string.IsNullOrEmpty(book.id) && e.Data.ContainsKey(book.id)) {
                    //save the player data for book
                    book.runtimeData =  JsonConvert.DeserializeObject<RuntimeBookData>(e.Data[book.id].Value);                
                } else {
                    book.runtimeData = new RuntimeBookData();
                }            
                return true;            
            }
        );
    }

    //Loads the player's data for the the chapter
    public IObservable<bool> LoadUserChapterData(string chapterId) {
        uint? version = null;
        RuntimeChapterData chapterData = null;

        return playfab.GetUserData(
            new List<string>() {
                chapterId
            }, version
        ).Select(
            (e) => {
                Debug.Log("Loaded Player Data");
                // If deserialising fails, the chapter starts with fresh data, as with none stored.
                if(e.Data.ContainsKey(chapterId)) { //load stored data
                    try{
                        // version stays null in this method, so this test always passes and any
                        // stored record is deserialised and stamped with the returned DataVersion.
                        if(version == null || (version != null && e.DataVersion > version)) {                            
                            chapterData = JsonConvert.DeserializeObject<RuntimeChapterData>(e.Data[chapterId].Value);                    
                            chapterData.version = e.DataVersion;                   
                        }
                    } catch(Exception ex) {
                        Debug.LogException(ex);
                    }                    
                } else {
                    //create new if no current data is found
                    chapterData = new RuntimeChapterData() {
                        id = chapterId
                    };
                }
                // Chapter data is set on the game state before the result is emitted, so
                // LoadChapter's Do step can read gameState.ChapterData.
                gameState.SetPlayerChapterData(chapterData ?? new RuntimeChapterData() { id = chapterId });
                return true;
            }
        );
    }

	IEnumerator LoadAssets(string chapterId, IObserver<bool> observer) {
		// Emits true only after the loader's coroutine has finished loading the chapter's assets.
		yield return asyncProcessor.StartCoroutine(
			assetbundleLoader.LoadAssets(
				chapterId
			)
		);
		observer.OnNext(true);
        observer.OnCompleted();
	}

	public IObservable<bool> LoadChapterManifest() {
		// Needs the chapter bundle loaded so "manifest" is in the store; a failure is logged and
		// ends the chapter's loading.
		try {
			// Parses synchronously at call time; the store entry must be a TextAsset holding the
			// manifest JSON.
			datastore.manifestData = JsonConvert.DeserializeObject<ManifestData>(
				((TextAsset)datastore.store["manifest"]).text
			);	
		} catch(Exception e) {
			Debug.LogException(e);
			throw;
		}

		// All work is done before returning; the returned observable completes with no value.
		return Observable.Empty<bool>();
	}

	public IObservable<bool> LoadChapterAssets(string url) {
		return LoadAssetBundleFromURL(url).Select(
			assetBundle => {
                // The bundle is kept on the current book, so gameState.BookData must already be
                // set, as LoadLatestUserChapterFromBook does before calling LoadChapter.
                gameState.BookData.chapterBundle = assetBundle;
                return true;
            }
		);
	}

    public IObservable<string> LoadLatestUserChapterFromBook(BookData book) {
        string chapterId = string.Empty;
        if(book.runtimeData != null) {
           if(book.runtimeData.currentChapterFinished) {
                //get the next chapter based on book order
                //iterate thru book
                for(int i = 0; i < book.chapters.Count - 1; ++i) {
                    var chapter = book.chapters[i];                    
                    if(chapter.id == book.runtimeData.currentChapter) {
                        //if not found end on this iteration then set the next chapter
                        chapterId = book.chapters[i + 1].id;
                        break;
                    }
                }

                //no next chapter found
                if(string.IsNullOrEmpty(chapterId)) {
                    // Thrown synchronously at call time, not as an observable error.
                    throw new Exception("No next chapter found");
                }                
            } else {
                chapterId = book.runtimeData.currentChapter;
            }            
        } else {
            // With no saved data the book starts at its first chapter; First throws if the book
            // has no chapters.
            chapterId = book.chapters.First().id;
        }
        // Book and chapter id are recorded before loading, since LoadChapterAssets and
        // GenerateCharacters read gameState.BookData.
        gameState.SetPlayerBookData(book, chapterId);
        return LoadChapter(chapterId).Select(_ => chapterId);            
    }

	public IObservable<bool[]> LoadChapter(string chapterId) {
        Debug.Log("Begin Loading: " + chapterId);
		return 
		playfab.ValidateChapterToken(chapterId).Select( url => {
			// An empty URL from token validation ends the load with an error before either stage
			// starts.
			if(string.IsNullOrEmpty(url)) {
                throw new Exception("Invalid URL");
            } else {
                return url;
            }			
		})
		.SelectMany(
            url => {            
                // Runs alongside dataStage; the ad check reads the ChapterData that
                // LoadUserChapterData has just set.
                IObservable<bool> playerDataStage = LoadUserChapterData(chapterId).Do(_result => {                
                    if(gameState.BookData.chapters[0].id == gameState.ChapterData.id) {
                        //no interstitial for the first chapter
                        return ;
                    }
					// An empty currentCard, with no saved card in the chapter, shows an
					// interstitial; resuming mid-chapter skips it.
					if(string.IsNullOrEmpty(
						gameState.ChapterData.currentCard
					)) {
						Advertisement.Show();
					}
                });

				// Select rather than SelectMany: the manifest parse and character generation run
				// synchronously in this order once the bundle arrives, and the observables they
				// return are never subscribed. The order matters because the manifest comes from
				// the bundle and the characters come from the manifest.
				IObservable<bool> dataStage = LoadChapterAssets(
					url
				).Select(
					//Load manifest data
					_ => LoadChapterManifest()
				).Select(
					//Create the characters
					_ => GenerateCharacters()
				).Select(_ => {
					// Called last, once the new manifest and its characters are in place.
					gameState.GenerateLabelToIndex();
					return true;
				});

                // Emits both stage results as an array once both have completed; an error in
                // either fails the whole load.
                return Observable.WhenAll(
                    playerDataStage,
                    dataStage
                );
            }
		);
	}

	public IObservable<bool> GenerateCharacters() {
		//generate player character template
		var characters = datastore.manifestData.characters;
        // The manifest always gets a PLAYER_CHARACTER entry, empty if the book defines none, so
        // the lookups below cannot miss.
        if(!characters.ContainsKey("PLAYER_CHARACTER")) {
            characters.Add("PLAYER_CHARACTER", new CharacterData());
        } 	
        //default values to their respective manifest-designed character traits
		if(gameState.BookData.runtimeData.playerCharacter != null) {
			var playerCharacter = gameState.BookData.runtimeData.playerCharacter;
			var manifestPlayerCharacter = characters["PLAYER_CHARACTER"];				
			// Saved traits override the manifest's only where non-null. For example, saved Hair
			// set and saved Eyes null keeps the saved Hair and the manifest Eyes. Shirt, Hat,
			// Earrings, name and the other fields come from the manifest alone.
			manifestPlayerCharacter.Body = playerCharacter.Body ?? manifestPlayerCharacter.Body;
			manifestPlayerCharacter.Eyes = playerCharacter.Eyes ?? manifestPlayerCharacter.Eyes;
			manifestPlayerCharacter.Mouth = playerCharacter.Mouth ?? manifestPlayerCharacter.Mouth;
			manifestPlayerCharacter.Head = playerCharacter.Head ?? manifestPlayerCharacter.Head;
			manifestPlayerCharacter.Hair = playerCharacter.Hair ?? manifestPlayerCharacter.Hair;
			manifestPlayerCharacter.FaceDeco = playerCharacter.FaceDeco ?? manifestPlayerCharacter.FaceDeco;
			manifestPlayerCharacter.Nose = playerCharacter.Nose ?? manifestPlayerCharacter.Nose;
			manifestPlayerCharacter.clothingSets = playerCharacter.clothingSets ?? manifestPlayerCharacter.clothingSets;							
			manifestPlayerCharacter.colorSet = playerCharacter.colorSet ?? manifestPlayerCharacter.colorSet;	
			// The merged manifest object itself becomes the saved player character, so both
			// references share one instance and later edits to either show in both.
			gameState.BookData.runtimeData.playerCharacter = manifestPlayerCharacter;
		} else {
			gameState.BookData.runtimeData.playerCharacter = characters["PLAYER_CHARACTER"];					
		}
		
		// Each manifest character, the player included, gets a loader from the factory, registered
		// on the renderer under its key.
		foreach(var kvp in datastore.manifestData.characters) {
			//Load the character as default
			storyRenderer.AddCharacter(
				kvp.Key,
				factory.Create(kvp.Value)
			);	
		}

		// All work is done synchronously; the returned observable completes with no value.
		return Observable.Empty<bool>();
	}		
}
