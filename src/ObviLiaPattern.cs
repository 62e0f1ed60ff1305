using System.Collections.Generic;

/// <summary>
/// The named algorithms that widen a found match. "LinearFillWithIntersections" adds every row or
/// column run of three or more sharing the match's bits that crosses a matched cell;
/// "MatchingLine" adds such runs through the search's centre cell; "FloodFill" adds every cell
/// connected to the match (or to the centre) that shares its bits.
/// </summary>
public static class ObviLiaPattern
{
	public static Pattern.AdditionalMatchingAlgorithm LookupAdditionalMatchingAlgorithm(string key)
	{
		switch (key)
		{
			case "LinearFillWithIntersections":
				return (grid, match) =>
				{
					foreach (var cell in match.PatternMatchedIndices.ToArray())
						AddLines(grid, match, cell.x, cell.y);
				};
			case "FloodFill":
				return (grid, match) =>
				{
					foreach (var cell in match.PatternMatchedIndices.ToArray())
						Flood(grid, match, cell.x, cell.y);
				};
			case "MatchingLine":
				return (grid, match) => AddLines(grid, match, match.Origin.x, match.Origin.y);
			default:
				return null;
		}
	}

	public static Pattern.ReverseMatchingAlgorithm LookupReverseMatchingAlgorithm(string key)
	{
		switch (key)
		{
			case "MatchingLine":
			case "LinearFillWithIntersections":
				return (grid, match, x, y) => AddLines(grid, match, x, y);
			case "FloodFill":
				return (grid, match, x, y) => Flood(grid, match, x, y);
			default:
				return null;
		}
	}

	static bool Shares(IMatchable2DArray grid, MatchedPattern match, int x, int y)
	{
		if (x < 0 || y < 0 || x >= grid.Width || y >= grid.Height)
			return false;
		return (grid.GetMatchable(x, y).MatchingMask & match.MatchedBits) != 0;
	}

	static void Add(MatchedPattern match, int x, int y)
	{
		if (!match.Contains(x, y))
			match.PatternMatchedIndices.Add(new int2(x, y));
	}

	/// <summary>Adds the row and the column run through (x,y) when three or more cells long.</summary>
	static void AddLines(IMatchable2DArray grid, MatchedPattern match, int x, int y)
	{
		if (!Shares(grid, match, x, y))
			return;
		int left = x, right = x, down = y, up = y;
		while (Shares(grid, match, left - 1, y)) left--;
		while (Shares(grid, match, right + 1, y)) right++;
		while (Shares(grid, match, x, down - 1)) down--;
		while (Shares(grid, match, x, up + 1)) up++;
		if (right - left >= 2)
			for (int i = left; i <= right; i++) Add(match, i, y);
		if (up - down >= 2)
			for (int j = down; j <= up; j++) Add(match, x, j);
	}

	static void Flood(IMatchable2DArray grid, MatchedPattern match, int x, int y)
	{
		if (!Shares(grid, match, x, y))
			return;
		var open = new Stack<int2>();
		open.Push(new int2(x, y));
		Add(match, x, y);
		while (open.Count > 0)
		{
			var cell = open.Pop();
			foreach (var next in grid.GetInBoundsNeighborIndices(cell))
			{
				if (!match.Contains(next.x, next.y) && Shares(grid, match, next.x, next.y))
				{
					Add(match, next.x, next.y);
					open.Push(next);
				}
			}
		}
	}
}
