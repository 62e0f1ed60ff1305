using System.Linq;

/// <summary>
/// Clobbered version of the matched chip reactor that forces all of the coffee sack chips
/// to collapse onto a single point when they merge.
/// </summary>
public class CoffeeSackMatchReactor : MatchedChipReactor
{
	/// <summary>
	/// Iterate the list of involved chips in the solution and get their CoffeeSackAttribute. Have
	/// them all merge to the same place by setting a reference to this location.
	/// </summary>
	/// <remarks>
	/// The winning target is the following:
	/// 1) The chip that was swapped by the user.
	/// 2) The chip that fell the most recently.
	/// 3) The middle chip in the solution.
	/// </remarks>
	public override void DoPostMatchSpawn(Solution solution)
	{
		// Rule 1 - get the swtapped chip if there is one. Always try this first.
		Chip target = solution.Chips.FirstOrDefault(chip => chip.swapping);

		// Rule 2 - Look for the most recent falling chip in the solution, take a random one
		// if there are multiple chips that fell at the same time
		if(target == null)
		{
			// Max over a non-empty solution always matches at least one chip. This collects every
			// chip sharing the latest fall time.
			var fellLast = solution.Chips.Where(chip => chip.View.LastFellTime == solution.Chips.Max(fallenChip => fallenChip.View.LastFellTime)).ToList();

			// The winner is also given itself as MergeTarget, and that is what makes it the single
			// sack that spawns the bean.
			if(fellLast.Any())
			target = fellLast[_chip.Board.Generator.Range(0, fellLast.Count())];
			else
			target = solution.Chips[_chip.Board.Generator.Range(0, solution.Chips.Count)];
		}

		// Apply the combine
		for(int i=0; i < solution.Chips.Count; ++i)
		solution.Chips[i].GetComponent<CoffeeSackAttribute>().MergeTarget = target;

		// Do NOT call the base; we don't need to spawn a new chip since the 
		// combining chips will do that later (see CoffeeSackAttribute).
	}
}
