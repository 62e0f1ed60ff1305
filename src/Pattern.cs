using System.Collections.Generic;

/// <summary>
/// A match shape ready for searching: the cells it covers (origin first), and the algorithms that
/// widen a found match. The additional one grows the match from its cells; the reverse one grows it
/// from the cell a search was centred on.
/// </summary>
public class Pattern
{
	public delegate void AdditionalMatchingAlgorithm(IMatchable2DArray grid, MatchedPattern match);
	public delegate void ReverseMatchingAlgorithm(IMatchable2DArray grid, MatchedPattern match, int x, int y);

	public readonly PatternData Data;
	public readonly AdditionalMatchingAlgorithm AdditionalMatching;
	public readonly ReverseMatchingAlgorithm ReverseMatching;

	/// <summary>Covered cells relative to the origin, the origin (0,0) first.</summary>
	public readonly List<int2> Cells = new List<int2>();

	/// <summary>For a near-miss shape, the two cells (relative to the origin) to swap; else empty.</summary>
	public readonly List<int2> SwapCells = new List<int2>();

	public string Name { get { return Data.Name; } }
	public int Priority { get { return Data.Priority; } }
	public int MatchingMask { get { return Data.MatchingMask; } }
	public int PostCollapseChipCreationId { get { return Data.PostCollapseChipCreationId; } }
	public bool ConsumesCells { get { return Data.ConsumesCells; } }

	public Pattern(PatternData data, AdditionalMatchingAlgorithm additionalMatching, ReverseMatchingAlgorithm reverseMatching)
	{
		Data = data;
		AdditionalMatching = additionalMatching;
		ReverseMatching = reverseMatching;
		Cells.Add(new int2(0, 0));
		foreach (var offset in data.Offsets)
			Cells.Add(new int2(offset[0], offset[1]));
		if (data.SwapOffsets != null)
			foreach (var offset in data.SwapOffsets)
				SwapCells.Add(new int2(offset[0], offset[1]));
	}
}
