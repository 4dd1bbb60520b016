/*
 * Card payload types deserialised from chapter manifest JSON, each holding one card's fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CardData {
    public string id;
    public string parentId;
    public int index;
}

public class BackgroundCardData : CardData {
	public string assetId;
	public float scale;
	public float normalizedX;
	public float normalizedY;
	public float duration;
}
