/*
 * A music asset's name and the URL it is fetched from.
 */
using UnityEngine;

public class MusicAssetData {
	public string name;
	public string url;
}
