/*
 * Card with no fields beyond the shared card data.
 */
using UnityEngine;

public class PlayerNameCardData : CardData {
}
