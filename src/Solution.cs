using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One match resolved on the board: its chips, the shape that found them, and where the chip it
/// creates goes.
/// </summary>
public class Solution
{
	public Board Board;
	public MatchedPattern MatchedPattern;
	public List<Chip> Chips = new List<Chip>();
	public ChipColor Color = ChipColor.Empty;
	/// <summary>Cell of the chip the match creates; a reactor may move it.</summary>
	public int2 CreatedChipPosition;

	public Solution(Board board, MatchedPattern matchedPattern)
	{
		Board = board;
		MatchedPattern = matchedPattern;
	}

	/// <summary>Centre of the cells' bounding box, in board coordinates.</summary>
	public Vector2 CenterOfBounds()
	{
		if (Chips.Count == 0)
			return MatchedPattern == null ? Vector2.zero : new Vector2(MatchedPattern.Origin.x, MatchedPattern.Origin.y);
		return new Vector2((Chips.Min(c => c.X) + Chips.Max(c => c.X)) / 2f, (Chips.Min(c => c.Y) + Chips.Max(c => c.Y)) / 2f);
	}
}
