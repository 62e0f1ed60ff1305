/// <summary>
/// Ice over a chip: the chip stays in its slot but cannot be destroyed while covered. Matching
/// that chip, or an effect on the slot, takes one level (at most one hit per session event unless
/// forced); at level 0 the ice breaks and the chip is free. Unlike a block, a match next to it
/// does not hit it.
/// </summary>
public class Ice : Block
{
	public override bool CanBeCrushedByNearSlot()
	{
		return false;
	}
}
