/// <summary>
/// Card with no fields beyond the shared card data.
/// </summary>
public class ShakeCardData : CardData {
}
