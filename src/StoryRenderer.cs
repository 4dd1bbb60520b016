/*
 * Drives the visual side of a story by keeping a name-keyed registry of CharacterLoader objects,
 * tweening them on and off screen with DOTween, and passing most other screen requests (dialogue,
 * backgrounds, catalogue, purchase, loading, narration) to panels on the injected MainCanvas. A
 * character must be registered with AddCharacter before any per-name method can find it. A missing
 * name makes those methods log an error, except HideCharacter, which signals OnError. Methods that
 * wait on a tween or on player input return UniRx observables that emit once it finishes, so
 * callers can chain story steps. While enabled, it also serves sprite atlas requests from the
 * asset bundle store and keeps audio sources keyed by id.
 */
using System.Collections.Generic;
using DG.Tweening;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using UniRx;
using Zenject;
using System;

/// <summary>
/// Story renderer.
/// 
/// This class is responsible for handling the visual side of the story. 
/// It supports display and animation of characters, backgrounds and dialogue.
/// </summary>
public class StoryRenderer : MonoBehaviour 
{
    private Dictionary<string, GameObject> gameObjects;
    /// <summary>
    /// Registry of characters by name. AddCharacter fills it and ClearCharacters empties it, and
    /// every per-character method looks names up here.
    /// </summary>
    private Dictionary<string, CharacterLoader> characters;
    /// <summary>
    /// One AudioSource per id, created the first time PlayAudioClip sees that id and added as a
    /// component on this GameObject. Later plays reuse it.
    /// </summary>
    private Dictionary<string, AudioSource> audioSources = new Dictionary<string, AudioSource>();
    [Inject] private PlayFabWrapper playfab;
    [Inject] private AssetBundleDataStore datastore;
    [Inject] private MainCanvas mainCanvas;


    /// <summary>
    /// Creates the two dictionaries before any other method can use them; audioSources is already
    /// initialized at its declaration.
    /// </summary>
    private void Awake()
    {
        gameObjects = new Dictionary<string, GameObject>();
        characters = new Dictionary<string, CharacterLoader>();
    }

    public void HideLoadingBackground()
    {
        mainCanvas.loadingBackgroundImage.SetActive(false);
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means atlas requests are only answered while
    /// this component is enabled.
    /// </summary>
    void OnEnable()
    {
        SpriteAtlasManager.atlasRequested += RequestAtlas;
    }
     
    void OnDisable()
    {
        SpriteAtlasManager.atlasRequested -= RequestAtlas;
    }
     
    /// <summary>
    /// Hands Unity the atlas stored under the requested name. The cast assumes the datastore entry
    /// is already loaded and is a SpriteAtlas.
    /// </summary>
    void RequestAtlas(string atlas, Action<SpriteAtlas> callback)
    {
        Debug.Log("REquest: " + atlas);
        callback((SpriteAtlas)datastore.store[atlas]);
    }

    /// <summary>
    /// Reparents the character onto the second canvas at 0.75 scale and hides it until
    /// ShowCharacter. Dictionary.Add throws if the name is already registered.
    /// </summary>
    public void AddCharacter(string name, CharacterLoader character)
    {
        character.transform.SetParent(mainCanvas.secondCanvas.transform);
        character.transform.localScale = new Vector3(.75f, .75f, .75f);
        Debug.Log("Add Character: " + name);
        characters.Add(name, character);
        character.gameObject.SetActive(false);

    }

    /// <summary>
    /// Outfit and expression sets are applied only when outfit is non-empty; the two expression
    /// arguments are passed on even when null.
    /// </summary>
    public void ShowCharacter(string name, string outfit = null, string eyeExpressionSet = null, string mouthExpressionSet = null, string direction = "Left", float transitionTime = 0f)
    {
        Debug.Log("show character");

        if (characters.ContainsKey(name))
        {
            characters[name].gameObject.SetActive(true);
            if (!string.IsNullOrEmpty(outfit))
            {
                characters[name].SetClothingSet(outfit);
                characters[name].SetEyeExpressionSet(eyeExpressionSet);
                characters[name].SetMouthExpressionSet(mouthExpressionSet);
            }

            // "Left" or an empty direction keeps x scale positive and starts at (-969,133). Any
            // other value mirrors the sprite (x = -0.75) and starts at (542,133). For example,
            // "Right" with transitionTime 0.5 starts at (542,133) with scale zero and ends half a
            // second later at (0,217) with scale (-0.75,0.75,0.75).
            Vector3 scaleValue = new Vector3(.75f, .75f, .75f);
            if (string.IsNullOrEmpty(direction) || direction == "Left")
            {
                scaleValue.x = Mathf.Abs(scaleValue.x);
                characters[name].transform.localPosition = new Vector3(-969f, 133f, 0);
            }
            else
            {
                scaleValue.x = -Mathf.Abs(scaleValue.x);
                characters[name].transform.localPosition = new Vector3(542f, 133f, 0);
            }

            CharacterLoader character = characters[name];

            CanvasGroup cg = character.GetComponent<CanvasGroup>();
            cg.alpha = 0;
            cg.DOFade(1f, transitionTime);
            // Scale is zeroed so the DOScale below grows the character from nothing while the fade
            // and move run alongside it.
            character.transform.localScale = Vector3.zero;
            character.transform.DOLocalMove(new Vector3(0, 217, 0), transitionTime);

            // The sequence holds only the scale tween; the fade and the move run as separate
            // tweens over the same time.
            Sequence animationSequence = DOTween.Sequence();
            animationSequence.Append(character.transform.DOScale(scaleValue, transitionTime));
            return;
        }
        Debug.LogError("Unable to find character: " + name);
    }

    /// <summary>
    /// Destroys every registered character's GameObject, then clears the dictionary after the loop
    /// so the collection isn't changed while it is being enumerated.
    /// </summary>
    public void ClearCharacters()
    {
        foreach (KeyValuePair<string, CharacterLoader> entry in characters)
        {
            GameObject.Destroy(entry.Value.gameObject);
        }
        characters.Clear();
    }

    public void ClearBackgrounds()
    {
        mainCanvas.backgroundImageUI.ClearAllBackgrounds();
    }

    /// <summary>
    /// Default colors are re-applied after the outfit is added.
    /// </summary>
    public void AddOutfitToCharacter(string name, string outfitName, Dictionary<string, string> outfitData)
    {
        if (characters.ContainsKey(name))
        {
            characters[name].AddOutfit(outfitName, outfitData);
            characters[name].SetDefaultColors();
            return;
        }
        Debug.LogError("Unable to find character: " + name);
    }

    /// <summary>
    /// Assigning an asset resets both expression sets to "Neutral".
    /// </summary>
    public void AssignCharacterAsset(string name, AssetData asset)
    {
        if (characters.ContainsKey(name))
        {
            characters[name].AssignAsset(asset);
            characters[name].SetEyeExpressionSet("Neutral");
            characters[name].SetMouthExpressionSet("Neutral");
            return;
        }
        Debug.LogError("Unable to find character: " + name);
    }

    public void AssignColorSet(string name, CharacterData character)
    {
        if (characters.ContainsKey(name))
        {
            characters[name].AssignColorSet(character);
            return;
        }
        Debug.LogError("Unable to find character: " + name);
    }

    /// <summary>
    /// Sets the world position, unlike the show and hide tweens, which work in local coordinates.
    /// </summary>
    public void MoveCharacter(string name, Vector3 position)
    {
        if (characters.ContainsKey(name))
        {
            characters[name].gameObject.transform.position = position;
            return;
        }
        Debug.LogError("Unable to find character: " + name);
    }

    /// <summary>
    /// Because of Observable.Create, nothing animates until the result is subscribed. On subscribe,
    /// the character fades out, moves to x -969 ("Left" or empty) or 542, at y 217, and shrinks to
    /// zero. When the scale tween completes, it deactivates the character and emits a single Unit
    /// before completing. Disposing the subscription does not stop the tweens.
    /// </summary>
    public IObservable<Unit> HideCharacter(string name, string direction = "Left", float transitionTime = 0f)
    {
        Debug.Log("hide character");
        return Observable.Create<Unit>(observer =>
        {
            if (characters.ContainsKey(name))
            {
                CharacterLoader character = characters[name];

                CanvasGroup cg = character.GetComponent<CanvasGroup>();
                cg.DOFade(0f, transitionTime);
                if (string.IsNullOrEmpty(direction) || direction == "Left")
                {
                    character.transform.DOLocalMove(new Vector3(-969, 217, 0), transitionTime);
                }
                else
                {
                    character.transform.DOLocalMove(new Vector3(542, 217, 0), transitionTime);
                }

                Sequence animationSequence = DOTween.Sequence();
                animationSequence.Append(character.transform.DOScale(Vector3.zero, transitionTime));
                animationSequence.OnComplete(() =>
                {
                    character.gameObject.SetActive(false);
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                }
                );
                return Disposable.Empty;
            }
            observer.OnError(new Exception("Unable to find character: " + name));
            return Disposable.Empty;
        });
    }


    public void AddBackground(string id, GameObject gameObject)
    {
    }

    public IObservable<OutfitChoiceData> DisplayOutfitChoices(string cardId, IList<OutfitChoiceData> choices)
    {
        return mainCanvas.outfitSelectionUI.DisplayChoices(cardId, choices);
    }

    public void HideOutfitChoices()
    {
        mainCanvas.outfitSelectionUI.gameObject.SetActive(false);
    }
    
    public IObservable<AssetData> DisplayCharacterCreation(IDictionary<string, IList<AssetData>> assets)
    {
        return mainCanvas.characterCreationUI.GenerateAssetChoices(assets);
    }

    public void HideCharacterCreation()
    {
        mainCanvas.characterCreationUI.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Opens the box with its text cleared, alpha at 0 and content y-scale at 0.5. The sequence
    /// then fades in, restores the y-scale, and types the text with DOText, each step lasting
    /// transitionTime in turn. With 0.4, the text finishes at 1.2 seconds.
    /// </summary>
    public IObservable<string> DisplayDialogue(string cardId, string text, IList<DialogueOptions> options, string characterName, float transitionTime = 0f)
    {
        mainCanvas.dialogueBox.gameObject.SetActive(true);

        Transform contentTransform = mainCanvas.dialogueBox.text.transform.parent;

        mainCanvas.dialogueBox.nameText.text = characterName;
        mainCanvas.dialogueBox.text.text = string.Empty;
        CanvasGroup cg = mainCanvas.dialogueBox.GetComponent<CanvasGroup>();
        cg.alpha = 0f;

        Vector3 scale = contentTransform.localScale;
        scale.y = .5f;
        contentTransform.localScale = scale;

        Sequence animationSequence = DOTween.Sequence();
        animationSequence.Append(cg.DOFade(1f, transitionTime));
		animationSequence.Append(contentTransform.DOScaleY(1f, transitionTime));
        animationSequence.Append(mainCanvas.dialogueBox.text.DOText(text, transitionTime));
        // The result starts as an empty stream. With options, the choice panel fades in as a
        // fourth step and each option's click stream is merged in, so the result emits whatever
        // string an option produces.
        IObservable<string> clicks = Observable.Empty<string>();
        if (options != null)
        {
            CanvasGroup cgc = mainCanvas.dialogueBox.choicePanel.GetComponent<CanvasGroup>();
            cgc.alpha = 0f;
            animationSequence.Append(cgc.DOFade(1f, transitionTime));
            List<IObservable<string>> clickedOptions = mainCanvas.dialogueBox.CreateChoices(cardId, options);
            foreach (var option in clickedOptions)
            {
                clicks = Observable.Merge(clicks, option);
            }
        }
        else
        {
            // Without options, the frame stream is delayed by three transition times, so the mouse
            // button is only checked after about that long. The result emits one empty string on
            // the first click after that and then completes.
            SetupTapToContinue();
            clicks = Observable.EveryUpdate()
                .Delay(TimeSpan.FromSeconds(transitionTime*3))
                .Where(_update => Input.GetMouseButtonDown(0))
                .Take(1)
                .Select(arg => string.Empty);
        }
        return clicks;
    }

    /// <summary>
    /// If there is no click within 5 seconds, TakeUntil lets the hint be enabled, and the next
    /// click then disables it. A click within those 5 seconds cancels the chain before the hint
    /// appears. Disabling the dialogue box ends the chain. It is subscribed here, not returned, so
    /// it runs on its own.
    /// </summary>
    public void SetupTapToContinue()
    {
        Observable.ReturnUnit()
            .Delay(TimeSpan.FromSeconds(5))
            .TakeUntil(Observable.EveryUpdate()
                .Where(_update => Input.GetMouseButtonDown(0))
                .Take(1))
            .Do(_ => EnableInactiveHint())
            .SelectMany(_ => 
                Observable.EveryUpdate()
                .Where(_update => Input.GetMouseButtonDown(0))
                .Take(1)
                .Do(_x => DisableInactiveHint()))
            .TakeUntilDisable(mainCanvas.dialogueBox)
            .Subscribe();
    }

    /// <summary>
    /// A zero or negative time hides the box and clears choices at once, returning a Unit that is
    /// already complete.
    /// </summary>
    public IObservable<Unit> HideDialogue(float transitionTime = 0f)
    {
        if (transitionTime <= 0f)
        {
            mainCanvas.dialogueBox.gameObject.SetActive(false);
            mainCanvas.dialogueBox.ClearChoices();
            return Observable.ReturnUnit();
        }
        else
        {
            // Deferred until subscribed. It first shrinks the content y-scale to 0.5 and then
            // fades out, each over transitionTime, which reverses the order DisplayDialogue opens
            // in. Then it deactivates, clears choices and emits once.
            return Observable.Create<Unit>(observer =>
            {
            Transform contentTransform = mainCanvas.dialogueBox.text.transform.parent;

                mainCanvas.dialogueBox.text.text = string.Empty;
                CanvasGroup cg = mainCanvas.dialogueBox.GetComponent<CanvasGroup>();
                Sequence animationSequence = DOTween.Sequence();
                animationSequence.Append(contentTransform.DOScaleY(.5f, transitionTime));
                animationSequence.Append(cg.DOFade(0f, transitionTime));
                animationSequence.OnComplete(() =>
                {
                    mainCanvas.dialogueBox.gameObject.SetActive(false);
                    mainCanvas.dialogueBox.ClearChoices();
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                }
                );
                return Disposable.Empty;
            });
        }
    }

    /// <summary>
    /// Logs the home-screen event through PlayFab on every call; the event stream is subscribed and
    /// its result ignored.
    /// </summary>
    public IObservable<BookData> SetupBookCatalogue(BookCatalogueData data)
    {
        playfab.WritePlayerEvent("game_home_screen").Subscribe();
        return mainCanvas.bookCatalogueUI.SetupCatalogue(data);
    }

    public IObservable<BookData> DisplayChapterLoadModal(BookData data, bool nextChapter = false)
    {
        return mainCanvas.chapterLoadModalUI.Setup(data, nextChapter);
    }

    /// <summary>
    /// Showing the catalogue also logs the home-screen event and removes the loading background
    /// image.
    /// </summary>
    public void ShowBookCatalogue()
    {
        playfab.WritePlayerEvent("game_home_screen").Subscribe();
        mainCanvas.bookCatalogueUI.gameObject.SetActive(true);
        HideLoadingBackground();
    }

    public void HideBookCatalogue()
    {
        mainCanvas.bookCatalogueUI.gameObject.SetActive(false);
    }

    public IObservable<Unit> ShowNarration(string dialogue, float transitionTime = 0)
    {
        return mainCanvas.narrationUI.Setup(dialogue, transitionTime);
    }

    public IObservable<Unit> HideNarration(float transitionTime = 0)
    {
        return mainCanvas.narrationUI.Hide(transitionTime);
    }

    public IObservable<Unit> ShowTitle(string dialogue, float transitionTime = 0)
    {
        return mainCanvas.titleUI.Setup(dialogue, transitionTime);
    }

    public IObservable<Unit> HideTitle(float transitionTime = 0)
    {
        return mainCanvas.titleUI.Hide(transitionTime);
    }

    /// <summary>
    /// The Do only logs each result as it passes through to the caller's subscription.
    /// </summary>
    public IObservable<string> ShowPlayerName(float transitionTime = .2f)
    {
        return mainCanvas.playerNameUI.Setup(transitionTime).Do(
            res => {
                Debug.Log("got result " + res);
            }
        );
    }

    public IObservable<Unit> HidePlayerName(float transitionTime = .2f)
    {
        return mainCanvas.playerNameUI.Hide(transitionTime);
    }

    /// <summary>
    /// Logs the loading-screen event before showing the loading screen.
    /// </summary>
    public IObservable<bool> ShowLoadingScreen(float time)
    {
        playfab.WritePlayerEvent("game_loading_screen").Subscribe();
        return mainCanvas.loadingScreenUI.Show(time);
    }

    public IObservable<bool> HideLoadingScreen(float time)
    {
        return mainCanvas.loadingScreenUI.Hide(time);
    }

    public void SetupPurchaseUI(StoreCatalogueData data)
    {
        mainCanvas.purchaseScreenUI.Setup(data);
    }

    /// <summary>
    /// Logs the store-tap event before opening the purchase screen.
    /// </summary>
    public void ShowPurchaseUI(bool keys)
    {
        playfab.WritePlayerEvent("IAP_Store_Tap").Subscribe();
        mainCanvas.purchaseScreenUI.Show(keys);
    }

    public void HidePurchaseUI()
    {
        mainCanvas.purchaseScreenUI.Hide();
    }

    /// <summary>
    /// The background panel receives the reciprocal of scale. For example, scale 2 is passed as
    /// 0.5.
    /// </summary>
    public void SetupBackgroundImage(string name, UnityEngine.Object sprite, float scale, float x, float y)
    {
        mainCanvas.backgroundImageUI.SetupBackground(name, sprite, 1 / scale, x, y);
    }

    public IObservable<CharacterData> SetupCharacterPresetScreen(CharacterData defaultCharacter, IList<CharacterData> characterChoices)
    {
        return mainCanvas.characterPresetUI.SetupChoiceScreen(defaultCharacter, characterChoices);
    }

    public void ShowCharacterPresetUI()
    {
        mainCanvas.characterPresetUI.gameObject.SetActive(true);
    }

    public void HideCharacterPresetUI()
    {
        mainCanvas.characterPresetUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scale is passed inverted here too, the same way as in SetupBackgroundImage.
    /// </summary>
    public IObservable<Unit> MoveBackground(string name, float x, float y, float scale, float time)
    {
        return mainCanvas.backgroundImageUI.MoveBackground(name, x, y, 1 / scale, time);
    }

    public void ShowBackgroundImage(string name, bool fastForward = false)
    {
        mainCanvas.backgroundImageUI.ShowBackground(name, fastForward);
    }

    public IObservable<Unit> HideBackgroundImage(string name)
    {
        return mainCanvas.backgroundImageUI.HideBackground(name);
    }

    /// <summary>
    /// On the first call for an id, a source is created with this clip and loop flag. Later calls
    /// with the same id replay that source and ignore the new clip and isLooping arguments.
    /// </summary>
    public void PlayAudioClip(string id, AudioClip clip, bool isLooping)
    {
        AudioSource source = null;

        if (!audioSources.TryGetValue(id, out source))
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = isLooping;

            audioSources.Add(id, source);
        }

        source.Play();
    }

    /// <summary>
    /// Unlike the character methods, an unknown id throws instead of logging.
    /// </summary>
    public void StopAudioClip(string id)
    {
        AudioSource source = null;

        if (!audioSources.TryGetValue(id, out source))
        {
            // fail we have no audio source
            throw new Exception("No audio source found for: " + id);
        }

        source.Stop();
    }

    public IObservable<Unit> SetupUpsellPurchaseModal(uint cost, string currency, string tag, Button button)
    {
        return mainCanvas.upsellUI.Setup(cost, currency, tag, button);
    }

    public void ShowAccountSettings()
    {
        mainCanvas.accountScreenUI.gameObject.SetActive(true);
    }

    public void HideAccountSettings()
    {
        mainCanvas.accountScreenUI.gameObject.SetActive(false);
    }

    public void ActivateGameOverlayUI()
    {
        mainCanvas.gameOverlayUI.Activate();
    }

    public void DeactivateGameOverlayUI()
    {
        mainCanvas.gameOverlayUI.Deactivate();
    }

    /// <summary>
    /// Called by SetupTapToContinue after 5 idle seconds; DisableInactiveHint below is called on
    /// the next click.
    /// </summary>
    public void EnableInactiveHint()
    {
        mainCanvas.gameOverlayUI.EnableTapToContinue();
    }
    
    public void DisableInactiveHint()
    {
        mainCanvas.gameOverlayUI.DisableTapToContinue();
    }
}
