/*
 * Runs a character-creation card. It resolves the card's asset keys to manifest assets, shows the
 * creation screen, and applies each pick both to the player character data and to the character on
 * screen. When the screen completes, looks still unset are filled from the manifest's player
 * character and the outfits are pushed to the renderer. The result is then stored in the manifest
 * and in the book's runtime data, and the creation event is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class CreateCharacterCardPlayer : CardPlayer
{
    [Inject]
    AssetBundleDataStore datastore;

    [Inject]
    StoryRenderer storyRenderer;

    public CreateCharacterCardPlayer() { }

    /// <summary>
    /// The second category picks the slot. An asset whose second category is Hair sets Hair, and
    /// any other second category is written into the default clothing set under that name. An asset
    /// with fewer than two categories throws here.
    /// </summary>
    void AssignOutfit(CharacterData character, AssetData asset)
    {
        var category = asset.categories[1];

        switch (category)
        {
            case "Body":
                    character.Body = asset.uid;
                break;
            case "Head":
                    character.Head = asset.uid;
                break;
            case "Eyes":
                    character.Eyes = asset.uid;
                break;
            case "Mouth":
                    character.Mouth = asset.uid;
                break;
            case "Nose":
                    character.Nose = asset.uid;
                break;
            case "Hair":
                    character.Hair = asset.uid;
                break;
            default:
                character.clothingSets["-L031c_-H4eapwjRY-OQ"][category] = asset.uid;
                break;
        }
    }

    public override IEnumerator RunCard(CardData card)
    {
        var createCharacterCard = card as CreateCharacterCardData;

        // Maps each group's key list to the matching manifest assets, keeping the group names.
        var assets = createCharacterCard
            .assets
            .Select(kvp => new KeyValuePair<string, IList<AssetData>>(kvp.Key, kvp.Value.Select(assetKey => datastore.manifestData.assets[assetKey]).ToList()))
            .ToDictionary(p => p.Key, p => p.Value);

        // An existing player character is edited in place. Otherwise a new one starts with only
        // the default clothing set, whose name entry is default.
        CharacterData characterData = gameState.BookData.runtimeData.playerCharacter ?? new CharacterData
        {
            name = "PLAYER_CHARACTER",
            clothingSets = new Dictionary<string, Dictionary<string, string>>()
            {
                {"-L031c_-H4eapwjRY-OQ", new Dictionary<string, string>()
                    {
                        { "name", "default" }
                    }
                }
            }
        };

        var isDone = false;

        // isDone is set only when the creation stream completes, which releases the wait loop
        // below.
        var disposable = storyRenderer.DisplayCharacterCreation(assets).DoOnCompleted(() => isDone = true).Subscribe(result =>
        {
            // A null pick changes neither the data nor the display.
            if(result == null) return;

            AssignOutfit(characterData, result);
            storyRenderer.AssignCharacterAsset("PLAYER_CHARACTER", result);
        }); 

        storyRenderer.ShowCharacter("PLAYER_CHARACTER", null, null, null, "Left", 0f);
        
        // move left
        storyRenderer.MoveCharacter("PLAYER_CHARACTER", new Vector3(-1.03f, 2.33f));

        // Checks once per frame until the creation screen finishes.
        while (!isDone)
            yield return null;

        var loadedCharacter = datastore.manifestData.characters["PLAYER_CHARACTER"];

        // Picks made on screen win, and only fields still null take the manifest value.
        characterData.Body = characterData.Body ?? loadedCharacter.Body;
        characterData.Eyes = characterData.Eyes ?? loadedCharacter.Eyes;
        characterData.Mouth = characterData.Mouth ?? loadedCharacter.Mouth;
        characterData.Head = characterData.Head ?? loadedCharacter.Head;
        characterData.Hair = characterData.Hair ?? loadedCharacter.Hair;
        characterData.FaceDeco = characterData.FaceDeco ?? loadedCharacter.FaceDeco;
        characterData.Nose = characterData.Nose ?? loadedCharacter.Nose;
        characterData.colorSet = characterData.colorSet ?? loadedCharacter.colorSet;

        // Merges only into clothing sets the player data already has. Missing entries are added
        // and chosen ones are kept, while sets found only in the manifest are not copied.
        foreach (var keyVal in loadedCharacter.clothingSets)
        {
            if (characterData.clothingSets.ContainsKey(keyVal.Key))
            {
                foreach (var subKeyVal in keyVal.Value)
                {
                    if (!characterData.clothingSets[keyVal.Key].ContainsKey(subKeyVal.Key))
                    {
                        characterData.clothingSets[keyVal.Key].Add(subKeyVal.Key, subKeyVal.Value);
                    }
                }
            }
        }

        foreach (var keyVal in characterData.clothingSets)
        {
            storyRenderer.AddOutfitToCharacter("PLAYER_CHARACTER", keyVal.Key, keyVal.Value);
        }

        // Both stores hold the same object, so later edits through either one show in the other.
        datastore.manifestData.characters["PLAYER_CHARACTER"] = characterData;
        gameState.BookData.runtimeData.playerCharacter = characterData;

        eventMessenger.PlayerCharacterCreate(gameState.BookData, characterData);

        storyRenderer.HideCharacter("PLAYER_CHARACTER", "Left", 0f);

        // The pick subscription stays open until the character has been hidden.
        disposable.Dispose();
    }
}
