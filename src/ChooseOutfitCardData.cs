using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using System.Linq;

/// <summary>
/// Card letting the reader pick an outfit for the given gender.
/// </summary>
public class ChooseOutfitCardData : CardData {
    public string choiceName;
    public string gender;
	public IList<OutfitChoiceData> choices;
}

public class OutfitChoiceData {
    public string name;
    public string jumpTo;
    public int price;
	public IDictionary<string,string> outfits;
	
	/// <summary>
	/// Any JSON key not matched to a field lands here and becomes an outfit entry.
	/// </summary>
	[JsonExtensionData]
    IDictionary<string, JToken> _additionalData;

    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
		// Each leftover key/value becomes outfits[key] = value as text; with no extra keys the
		// outfit is empty.
		outfits = _additionalData?.ToDictionary(p=> p.Key, p=>p.Value.ToString()) ?? new Dictionary<string, string>();
    }
}
