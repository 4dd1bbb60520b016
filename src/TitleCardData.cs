/*
 * Card holding a title string.
 */
using UnityEngine;

public class TitleCardData : CardData {
	public string title;
}
