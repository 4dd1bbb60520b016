/*
 * Card naming the background image to remove.
 */
using UnityEngine;

public class RemoveImageCardData : CardData
{
    public string selectedBackground;
}
