/// <summary>
/// PowerIds of the plain food pieces: a normal chip and the special (score bonus) chip.
/// </summary>
public static class ChipPowers
{
	public const int Normal = 0;
	public const int Special = Chip.SpecialId.ScoreBonus;
}
