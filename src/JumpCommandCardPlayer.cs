/// <summary>
/// Runs an unconditional jump card, whose next card is the index that labelToIndex holds for the
/// card's label.
/// </summary>
public class JumpCommandCardPlayer : CardPlayer
{
    public JumpCommandCardPlayer() { }

    public override int? GetNext(CardData card)
    {
        var jumpCommand = card as JumpCommandCardData;
        return gameState.labelToIndex[jumpCommand.label];
    }
}
