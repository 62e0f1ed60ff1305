/// <summary>
/// A basket minigame target with a color, chip absorption, a collection count and completion.
/// </summary>
public interface IBasketMinigameTargetable
{
    ChipColor Color { get; set; }
    bool CanAbsorb(Chip chip);
    bool IsCompleted();
    void CollectTarget(int targets);
    int GetLevel();
}
