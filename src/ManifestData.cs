/*
 * Chapter manifest deserialised from JSON. Named dictionaries fill the characters and the asset
 * and choice lists directly. Every other property lands in _additionalData, and once
 * deserialisation ends the "cards" array there is turned into typed card objects. Each raw card
 * becomes the class its "type" string maps to, and CardIndexMap then records each card's position
 * by id for lookups by card id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ManifestData
{
	public Dictionary<string, CharacterData> characters { get; set; }
	public Dictionary<string, AssetData> assets { get; set; }
	public Dictionary<string, BackgroundAssetData> backgroundAssets { get; set; }
	public Dictionary<string, MusicAssetData> musicAssets { get; set; }
	public List<BaseChoiceData> choices { get; set; }			
	public List<CardData> Cards { get; private set; }
	public Dictionary<string, int> CardIndexMap { get; private set; }

	/// <summary>
	/// Maps each card "type" string to an assembly-qualified type name, which Type.GetType resolves
	/// to the class the card is deserialised into.
	/// </summary>
	private static Dictionary<string, string> cardTypeMapping = new Dictionary<string,string> {
		{"BackgroundEditor", typeof(BackgroundCardData).AssemblyQualifiedName},				
		{"ChooseOutfitGroup", typeof(ChooseOutfitCardData).AssemblyQualifiedName},						
		{"CreateCharacterCardEditor", typeof(CreateCharacterCardData).AssemblyQualifiedName},				
		{"CharacterDialogueEditor", typeof(DialogueCardData).AssemblyQualifiedName},		
		{"ExitAnimationEditor", typeof(ExitAnimationCardData).AssemblyQualifiedName},
		{"GotoCardEditor", typeof(GotoCardData).AssemblyQualifiedName},				
		{"JumpCommandEditor", typeof(JumpCommandCardData).AssemblyQualifiedName},				
		{"LabelCommandEditor", typeof(LabelCommandCardData).AssemblyQualifiedName},				
		{"PlayMusicEditor", typeof(PlayMusicCardData).AssemblyQualifiedName},				
		{"RemoveImageEditor", typeof(RemoveImageCardData).AssemblyQualifiedName},	
		{"StopMusicEditor", typeof(StopMusicCardData).AssemblyQualifiedName},
		{"WaitEditor", typeof(WaitCardData).AssemblyQualifiedName},				
		{"TitleCardEditor", typeof(TitleCardData).AssemblyQualifiedName},				
		{"NarrationCardEditor", typeof(NarrationCardData).AssemblyQualifiedName},		
		{"SetBookPropertyEditor", typeof(SetBookPropertyCardData).AssemblyQualifiedName},		
		{"ShakeCommandEditor", typeof(ShakeCardData).AssemblyQualifiedName},	
		{"CharacterPresetEditor", typeof(CharacterPresetCardData).AssemblyQualifiedName},			
		{"PlayerNameCardEditor", typeof(PlayerNameCardData).AssemblyQualifiedName}
	};
	
	[JsonExtensionData]
	IDictionary<string, JToken> _additionalData;

	[OnDeserialized]
	void OnDeserialized(StreamingContext context)
	{
		// Each raw card becomes the card data type its "type" maps to.
		Cards = _additionalData["cards"].Select(card => (CardData)card.ToObject(Type.GetType(cardTypeMapping[(string)card["type"]]))).ToList();
		// Maps each card id to its position in Cards; for example cards with ids a then b give a→0
		// and b→1, and a repeated id makes ToDictionary throw.
		CardIndexMap = Cards.Select((card, index) => new { card.id, index }).ToDictionary(x => x.id, x => x.index);
	}
}
