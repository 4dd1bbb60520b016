/*
 * Creates the player for a card by looking up the card's exact runtime type in a fixed table and
 * having the DI container instantiate the mapped class, so its injected fields are filled. A card
 * type not in the table logs an error and gets a plain CardPlayer, whose RunCard waits one frame
 * and whose GetNext returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class CardPlayerFactory : IFactory<CardData, CardPlayer>
{
    private readonly DiContainer container;

    /// <summary>
    /// Keys are matched by exact type, so a subclass of a listed card data type falls through to
    /// the fallback. Character preset cards map to CharacterPresetCardEditor.
    /// </summary>
    static readonly Dictionary<Type, Type> typeMapping = new Dictionary<Type, Type>
    {
        { typeof(BackgroundCardData), typeof(BackgroundCardPlayer) },
        { typeof(ChooseOutfitCardData), typeof(ChooseOutfitCardPlayer) },
        { typeof(CreateCharacterCardData), typeof(CreateCharacterCardPlayer) },
        { typeof(DialogueCardData), typeof(DialogueCardPlayer) },
        { typeof(ExitAnimationCardData), typeof(ExitAnimationCardPlayer) },
        { typeof(GotoCardData), typeof(GotoCardPlayer) },
        { typeof(JumpCommandCardData), typeof(JumpCommandCardPlayer) },
        { typeof(LabelCommandCardData), typeof(LabelCommandCardPlayer) },
        { typeof(NarrationCardData), typeof(NarrationCardPlayer) },
        { typeof(PlayMusicCardData), typeof(PlayMusicCardPlayer) },
        { typeof(RemoveImageCardData), typeof(RemoveImageCardPlayer) },
        { typeof(SetBookPropertyCardData), typeof(SetBookPropertyCardPlayer) },
        { typeof(ShakeCardData), typeof(ShakeCardPlayer) },
        { typeof(StopMusicCardData), typeof(StopMusicCardPlayer) },
        { typeof(TitleCardData), typeof(TitleCardPlayer) },
        { typeof(WaitCardData), typeof(WaitCardPlayer) },
        { typeof(CharacterPresetCardData), typeof(CharacterPresetCardEditor) },
        { typeof(PlayerNameCardData), typeof(PlayerNameCardPlayer) },
    };

    /// <summary>
    /// The container is kept so that each Create call builds a fresh player with its dependencies
    /// injected.
    /// </summary>
    public CardPlayerFactory(DiContainer container)
    {
        this.container = container;
    }

    public CardPlayer Create(CardData cardData)
    {
        if (typeMapping.ContainsKey(cardData.GetType()))
        {
            return (CardPlayer)container.Instantiate(typeMapping[cardData.GetType()]);
        }
        else
        {
            Debug.LogError("Could not find type " + cardData.GetType());
            return container.Instantiate<CardPlayer>();
        }
    }
}
