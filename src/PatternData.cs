using System.Collections.Generic;

/// <summary>
/// The data of a match shape: cell offsets from an unlisted origin cell, the axes it matches on,
/// its priority (lower is found first), the power id of the chip a match creates, the names of
/// its extra matching algorithms, whether its cells are then taken from later shapes, and for a
/// near-miss shape the two cells whose swap completes it.
/// </summary>
public class PatternData
{
	public string Name;
	public List<int[]> Offsets;
	public int MatchingMask;
	public int Priority;
	public int PostCollapseChipCreationId;
	public string AdditionalMatchingAlgorithmKey;
	public string ReverseMatchingAlgorithmKey;
	public bool ConsumesCells;
	public List<int[]> SwapOffsets;

	public PatternData(string name, List<int[]> offsets, int matchingMask, int priority, int postCollapseChipCreationId, string additionalMatchingAlgorithmKey, string reverseMatchingAlgorithmKey, bool consumesCells, List<int[]> swapOffsets = null)
	{
		Name = name;
		Offsets = offsets;
		MatchingMask = matchingMask;
		Priority = priority;
		PostCollapseChipCreationId = postCollapseChipCreationId;
		AdditionalMatchingAlgorithmKey = additionalMatchingAlgorithmKey;
		ReverseMatchingAlgorithmKey = reverseMatchingAlgorithmKey;
		ConsumesCells = consumesCells;
		SwapOffsets = swapOffsets;
	}
}
