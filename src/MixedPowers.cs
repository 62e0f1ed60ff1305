/// <summary>
/// PowerIds of the chips left by mixing two power-ups: M4M (a line with a line) and FM4L (food
/// with a line). They lie outside the ids a pattern or the meter creates.
/// </summary>
public static class MixedPowers
{
	public const int M4M = 40;
	public const int FM4L = 41;
}
