/// <summary>
/// Chip subtype that adds nothing to the base Chip behavior.
/// </summary>
public class FoodChip : Chip {
}
