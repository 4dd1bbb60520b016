using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class CharacterLoader
{
    /// <summary>
    /// The colour set as category → element → colour string, e.g. Hair → Base → "#6B3A1E". A
    /// character without a colour set has no colours.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> ParseColors(Dictionary<string, JToken> colorSet)
    {
        if (colorSet == null)
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }
        return colorSet.ToDictionary(pair => pair.Key, pair => pair.Value.ToObject<Dictionary<string, string>>());
    }
}
