using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The board's match grid: one IMatchable per cell, searched for the match shapes. A shape
/// matches where all its cells share at least one of its axis bits.
/// </summary>
public class MatchProcessor : IMatchProcessor
{
	IMatchable[,] _cells = new IMatchable[0, 0];

	public int Width { get; private set; }
	public int Height { get; private set; }

	public void InitializeMatchableArray(int width, int height)
	{
		Width = width;
		Height = height;
		_cells = new IMatchable[width, height];
		for (int x = 0; x < width; x++)
			for (int y = 0; y < height; y++)
				_cells[x, y] = MatchableItem.NullMatchable;
	}

	public IMatchable GetMatchable(int x, int y)
	{
		if (x < 0 || y < 0 || x >= Width || y >= Height)
			return MatchableItem.NullMatchable;
		return _cells[x, y] ?? MatchableItem.NullMatchable;
	}

	public void SetMatchable(int x, int y, IMatchable matchableItem)
	{
		if (x < 0 || y < 0 || x >= Width || y >= Height)
			return;
		_cells[x, y] = matchableItem ?? MatchableItem.NullMatchable;
	}

	public IEnumerable<int2> GetInBoundsNeighborIndices(int2 focalIndex)
	{
		if (focalIndex.x > 0) yield return new int2(focalIndex.x - 1, focalIndex.y);
		if (focalIndex.x < Width - 1) yield return new int2(focalIndex.x + 1, focalIndex.y);
		if (focalIndex.y > 0) yield return new int2(focalIndex.x, focalIndex.y - 1);
		if (focalIndex.y < Height - 1) yield return new int2(focalIndex.x, focalIndex.y + 1);
	}

	/// <summary>The shape placed with its origin at (x,y), or null where it does not match.</summary>
	MatchedPattern TryMatch(Pattern pattern, int x, int y)
	{
		int bits = pattern.MatchingMask;
		foreach (var cell in pattern.Cells)
		{
			bits &= GetMatchable(x + cell.x, y + cell.y).MatchingMask;
			if (bits == 0)
				return null;
		}
		var match = new MatchedPattern { Pattern = pattern, Origin = new int2(x, y), MatchedBits = bits };
		foreach (var cell in pattern.Cells)
			match.PatternMatchedIndices.Add(new int2(x + cell.x, y + cell.y));
		return match;
	}

	/// <summary>
	/// Shapes are tried by priority; a shape whose cells are taken by an earlier consuming match is
	/// skipped, so a five in a row is not also reported as threes.
	/// </summary>
	IList<MatchedPattern> Collect(Pattern[] patterns, IEnumerable<int2> origins, System.Action<Pattern, MatchedPattern> widen)
	{
		var result = new List<MatchedPattern>();
		var taken = new HashSet<long>();
		var originList = origins.ToList();
		foreach (var pattern in patterns.OrderBy(p => p.Priority))
		{
			foreach (var origin in originList)
			{
				var match = TryMatch(pattern, origin.x, origin.y);
				if (match == null || match.PatternMatchedIndices.Any(i => taken.Contains(Key(i))))
					continue;
				if (result.Any(r => r.Pattern == pattern && r.Origin.x == origin.x && r.Origin.y == origin.y))
					continue;
				widen(pattern, match);
				if (pattern.ConsumesCells)
					foreach (var i in match.PatternMatchedIndices)
						taken.Add(Key(i));
				result.Add(match);
			}
		}
		return result;
	}

	static long Key(int2 i)
	{
		return ((long)i.x << 32) | (uint)i.y;
	}

	public IList<MatchedPattern> FindMatchedPatterns(Pattern[] patterns)
	{
		var origins = new List<int2>();
		for (int y = 0; y < Height; y++)
			for (int x = 0; x < Width; x++)
				origins.Add(new int2(x, y));
		return Collect(patterns, origins, (pattern, match) =>
		{
			if (pattern.AdditionalMatching != null)
				pattern.AdditionalMatching(this, match);
		});
	}

	/// <summary>
	/// Only placements covering (x,y). With doReverseAdditionalMatching the match is widened from
	/// (x,y) by the shape's reverse algorithm instead of its additional one.
	/// </summary>
	public IList<MatchedPattern> FindMatchedPatternsAroundPosition(Pattern[] patterns, int x, int y, bool doReverseAdditionalMatching)
	{
		var origins = patterns.SelectMany(p => p.Cells).Select(c => new int2(x - c.x, y - c.y));
		return Collect(patterns, origins, (pattern, match) =>
		{
			if (!match.Contains(x, y))
				return;
			if (doReverseAdditionalMatching && pattern.ReverseMatching != null)
				pattern.ReverseMatching(this, match, x, y);
			else if (pattern.AdditionalMatching != null)
				pattern.AdditionalMatching(this, match);
		}).Where(m => m.Contains(x, y)).ToList();
	}

	/// <summary>
	/// Whether an item with this mask placed at (x,y) would complete any of the shapes. The cell
	/// is restored afterwards.
	/// </summary>
	public bool CheckForPotentialPatternMatch(Pattern[] patterns, int x, int y, int matchingMask)
	{
		if (x < 0 || y < 0 || x >= Width || y >= Height)
			return false;
		var previous = _cells[x, y];
		var probe = new MatchableItem();
		probe.SetMatchableAxes(Enumerable.Range(0, 32).Where(axis => (matchingMask & (1 << axis)) != 0).ToList());
		_cells[x, y] = probe;
		try
		{
			foreach (var pattern in patterns)
				foreach (var cell in pattern.Cells)
					if (TryMatch(pattern, x - cell.x, y - cell.y) != null)
						return true;
			return false;
		}
		finally
		{
			_cells[x, y] = previous;
		}
	}
}
