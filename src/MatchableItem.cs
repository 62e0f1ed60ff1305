using System.Collections.Generic;

/// <summary>
/// What a board cell offers for matching: a bit mask of the axes (colours and the like) it can
/// match on. Two cells match on the bits they share.
/// </summary>
public class MatchableItem : IMatchable
{
	/// <summary>The empty cell: it shares no bit with anything.</summary>
	public static readonly MatchableItem NullMatchable = new MatchableItem();

	public int MatchingMask { get; private set; }

	public void SetMatchableAxes(List<int> matchableValues)
	{
		MatchingMask = ConvertIntListToMatchableAxis(matchableValues);
	}

	public static int ConvertIntToMatchableAxis(int axis)
	{
		return axis < 0 ? 0 : 1 << axis;
	}

	public static int ConvertIntListToMatchableAxis(List<int> axes)
	{
		int mask = 0;
		if (axes != null)
			foreach (var axis in axes)
				mask |= ConvertIntToMatchableAxis(axis);
		return mask;
	}

	/// <summary>The lowest axis in the mask, or -1 for an empty mask.</summary>
	public static int ConvertBitMaskToInt(int mask)
	{
		for (int axis = 0; axis < 32; axis++)
			if ((mask & (1 << axis)) != 0)
				return axis;
		return -1;
	}
}
