/*
 * Runs a character preset card for PLAYER_CHARACTER. It fills gaps in the card's default character
 * from the manifest, renders it, then chains the card's choices as preset screens, each fed the
 * character the previous screen produced. The final character is rendered, written back to the
 * manifest and the book's runtime data, and reported. Only then is a null next index emitted. The
 * coroutine itself ends after one frame, so completion comes through the observer from the
 * subscription.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;
using Newtonsoft.Json;
using System.Linq;

public class CharacterPresetCardEditor : CardPlayer
{
    [Inject] private AssetBundleDataStore datastore;
    [Inject] private StoryRenderer storyRenderer;

    /// <summary>
    /// Places an asset by its second category. The six body-part categories set the matching field.
    /// Any other category is stored in the default clothing set and replaces an earlier asset of
    /// that category; for example, categories [x, "Hat"] give a default-set entry "Hat" mapped to
    /// the asset's uid.
    /// </summary>
    private void AssignOutfit(CharacterData character, AssetData asset)
    {
        // Creates the default set, under the key the lookup below uses, when the character lacks it.
        character.clothingSets = character.clothingSets ?? new Dictionary<string, Dictionary<string, string>>();
        if (!character.clothingSets.ContainsKey("-L031c_-H4eapwjRY-OQ"))
            character.clothingSets.Add("-L031c_-H4eapwjRY-OQ", new Dictionary<string, string> { { "name", "default" } });
        // Index 1 is read, so the asset needs at least two categories.
        var type = asset.categories[1];
       
        switch (type)
        {
            case "Body": 
                character.Body = asset.uid; break;
            case "Head": 
                character.Head = asset.uid; break;
            case "Eyes":
                character.Eyes = asset.uid; break;
            case "Mouth":
                character.Mouth = asset.uid; break;
            case "Nose":
                character.Nose = asset.uid; break;
            case "Hair":
                character.Hair = asset.uid; break;
            default:
                string assetUid;
                if (character.clothingSets["-L031c_-H4eapwjRY-OQ"].TryGetValue(type, out assetUid))
                {
                    character.clothingSets["-L031c_-H4eapwjRY-OQ"][type] = asset.uid;
                } else
                {
                    character.clothingSets["-L031c_-H4eapwjRY-OQ"].Add(type, asset.uid);
                }
                break;
        }
        Debug.Log(JsonConvert.SerializeObject(character));
    }

    /// <summary>
    /// Sends each body-part asset that the manifest knows to the renderer, skipping unknown ids. It
    /// then rebuilds the clothing sets as one default set holding whichever of Shirt, FaceDeco,
    /// Earrings and Hat are set, sends those assets too, and applies the colour set last.
    /// </summary>
    private void AssignAssetsDefaultCharacter(CharacterData defaultCharacter) {
        if (datastore.manifestData.assets.ContainsKey(defaultCharacter.Body)) {
            storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", datastore.manifestData.assets[defaultCharacter.Body]);
        }
        if (datastore.manifestData.assets.ContainsKey(defaultCharacter.Head)) {
            storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", datastore.manifestData.assets[defaultCharacter.Head]);
        }

        if (datastore.manifestData.assets.ContainsKey(defaultCharacter.Eyes)) {
            storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", datastore.manifestData.assets[defaultCharacter.Eyes]);
        }

        if (datastore.manifestData.assets.ContainsKey(defaultCharacter.Mouth)) {
            storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", datastore.manifestData.assets[defaultCharacter.Mouth]);
        }

        if (datastore.manifestData.assets.ContainsKey(defaultCharacter.Nose)) {
            storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", datastore.manifestData.assets[defaultCharacter.Nose]);
        }
        if (defaultCharacter.Hair != null && datastore.manifestData.assets.ContainsKey(defaultCharacter.Hair)) {
            storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", datastore.manifestData.assets[defaultCharacter.Hair]);
        }

        // Any clothing sets already on the character are discarded here, so after this call only
        // the default set remains.
        defaultCharacter.clothingSets = new Dictionary<string, Dictionary<string, string>>
        {
            { "-L031c_-H4eapwjRY-OQ", new Dictionary<string, string>{ {"name", "default"} } }
        };

        if (defaultCharacter.Shirt != null)
        {
            defaultCharacter.clothingSets["-L031c_-H4eapwjRY-OQ"].Add("Shirt", defaultCharacter.Shirt);
        }
        if (defaultCharacter.FaceDeco != null)
        {
            defaultCharacter.clothingSets["-L031c_-H4eapwjRY-OQ"].Add("FaceDeco", defaultCharacter.FaceDeco);
        }
        if (defaultCharacter.Earrings != null)
        {
            defaultCharacter.clothingSets["-L031c_-H4eapwjRY-OQ"].Add("Earrings", defaultCharacter.Earrings);
        }
        if (defaultCharacter.Hat != null)
        {
            defaultCharacter.clothingSets["-L031c_-H4eapwjRY-OQ"].Add("Hat", defaultCharacter.Hat);
        }

        foreach (var clothingSet in defaultCharacter.clothingSets)
        {
            foreach (var clothing in clothingSet.Value)
            {
                // The "name" entry is a label, not an asset id, so it is not sent to the renderer.
                if (clothing.Value != null && clothing.Key != "name" && datastore.manifestData.assets.ContainsKey(clothing.Value))
                {
                    Debug.Log(clothing.Key + " " + clothing.Value);
                    storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", datastore.manifestData.assets[clothing.Value]);
                }
            }
        }
        storyRenderer.AssignColorSet("PLAYER_CHARACTER", defaultCharacter);
    }

    public override IEnumerator Run(CardData card, IObserver<int?> observer)
    {
        CharacterPresetCardData cardData = (card as CharacterPresetCardData);
        CharacterData characterData = cardData.defaultcharacter;
        characterData.clothingSets = characterData.clothingSets ?? new Dictionary<string, Dictionary<string, string>>();
        // The indexer throws if the manifest has no PLAYER_CHARACTER. Shirt, Earrings and Hat get
        // no fallback from it.
        var dataChar = datastore.manifestData.characters["PLAYER_CHARACTER"];
        characterData.Body = characterData.Body ?? dataChar.Body;
        characterData.Eyes = characterData.Eyes ?? dataChar.Eyes;
        characterData.Mouth = characterData.Mouth ?? dataChar.Mouth;
        characterData.Head = characterData.Head ?? dataChar.Head;
        characterData.Hair = characterData.Hair ?? dataChar.Hair;
        characterData.FaceDeco = characterData.FaceDeco ?? dataChar.FaceDeco;
        characterData.Nose = characterData.Nose ?? dataChar.Nose;
        
        // colorSet is preferred, then colorSets, then the manifest's colour set.
        characterData.colorSet = characterData.colorSet ?? characterData.colorSets ?? dataChar.colorSet;
        
        Debug.Log(JsonConvert.SerializeObject(characterData));
        // A failure while rendering the starting character is only logged, and the card still goes
        // on to the choices.
        try
        {
            AssignAssetsDefaultCharacter(characterData);
            foreach (var set in characterData.clothingSets)
            {
                storyRenderer.AddOutfitToCharacter("PLAYER_CHARACTER", set.Key, set.Value);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
        
        // Folding the choices builds one chain: with choices A and B it is Return(c).SelectMany(A
        // screen).SelectMany(B screen), so each screen waits for the one before it. Aggregate
        // emits that chain once, and SelectMany(c => c) subscribes to it. With no choices, the
        // starting character passes straight through.
        cardData.choices
        .ToObservable()
        .Aggregate(Observable.Return(characterData), (acc, choice) =>
        {
            return acc.SelectMany(character =>
            {
                return storyRenderer.SetupCharacterPresetScreen(character, choice);
            });
        })
        .SelectMany(c => c)
        .Subscribe(character =>
        {
            foreach (var set in character.clothingSets)
            {
                storyRenderer.AddOutfitToCharacter("PLAYER_CHARACTER", set.Key, set.Value);
            }
            storyRenderer.AssignColorSet("PLAYER_CHARACTER", character);
            AssignAssetsDefaultCharacter(character);
            Debug.Log(JsonConvert.SerializeObject(character));
            // Replacing the manifest entry makes later preset cards fall back to this character,
            // and the runtime player character is what ChooseOutfitCardPlayer edits.
            datastore.manifestData.characters["PLAYER_CHARACTER"] = character;
            gameState.BookData.runtimeData.playerCharacter = character;

            eventMessenger.PlayerCharacterCreate(gameState.BookData, character);

            observer.OnNext(null);
            observer.OnCompleted();
            storyRenderer.HideCharacterPresetUI();
        });
        yield return null;
    }

    public class Helper
    {
        public IObservable<CharacterData> character;
        public IList<CharacterData> choices;
    }
}
