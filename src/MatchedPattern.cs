using System.Collections.Generic;

/// <summary>
/// A shape found on the board: where, which cells, and the axis bits all its cells share.
/// </summary>
public class MatchedPattern
{
	public Pattern Pattern;
	public int2 Origin;
	public List<int2> PatternMatchedIndices = new List<int2>();
	public int MatchedBits;

	public bool Contains(int x, int y)
	{
		return PatternMatchedIndices.Exists(i => i.x == x && i.y == y);
	}
}
