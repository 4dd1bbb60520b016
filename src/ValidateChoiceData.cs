/*
 * Plain data for a choice check: ownership, whether a purchase was handled, and the amount needed.
 */
using UniRx;

public class ValidateChoiceData
{
    public bool ownsChoice;
    public bool handledPurchase;
    public uint amountNeeded;
}
