/*
 * A character's part and clothing asset names, colours and outfits, deserialised from manifest
 * JSON and overlaid with the player's saved choices.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CharacterData
{
    public string Body;
    public string Eyes;
    public string FaceDeco;
    public string Head;
    public string Hair;
    public string Mouth;
    public string Nose;
    public string Shirt;
    public string Hat;
    public string Earrings;
    public string name;
	public string description;
	public string gender;
	public Dictionary<string, JToken> colorSet;
	public Dictionary<string, JToken> colorSets;
	public Dictionary<string, Dictionary<string, string>> clothingSets;
    /// <summary>
    /// Receives every JSON property that matches no field here, so unknown keys are kept rather
    /// than dropped.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JToken> additionalData;     
}

public class ColorSetData {
	public Dictionary<string, string> colors;
}
