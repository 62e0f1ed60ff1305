using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Responsible for animating the dropping of Chips between adjacent Slots. Performed at the end of every cycle upong any Chip-containing Slot. 
/// Subject to change --- The recursive refill animation operates in the same manner as a call to FallProcessor.ProcessFalls() 
/// </summary>
public class FallProcessor
{
	private Board _board = null;
	private int _numFalling = 0;
	private Func<Board, IEnumerable<Slot>> _slotPrioritizationFunc = null;
	private bool _leftToRightSlotIteration = true;

	private FallProcessor()
	{}

	public FallProcessor(Board board)
	{
		_board = board;
		// Default order is highest Y first, then the oldest chip, then lower X.
		_slotPrioritizationFunc = ByRowSlotResidenceTimePrioritizer;
	}

	public IEnumerable<Slot> PositionalSlotPrioritizer(Board board)
	{
		for (int x = 0; x < board.Width; x++)
		{
			for (int y = board.Height - 1; y >= 0; y--)
			{
				yield return board[x, y];
			}
		}
	}

	public IEnumerable<Slot> SlotResidenceTimePrioritizer(Board board)
	{
		// Unity's bool conversion drops destroyed or null slots before sorting.
		return board.Slots.Where(slot => slot)
				.OrderBy(slot => slot.SetChipTimestamp)
				.ThenByDescending(slot => slot.Y)
				.ThenByDescending(slot => slot.X);
	}

	public IEnumerable<Slot> ByRowSlotResidenceTimePrioritizer(Board board)
	{
		return board.Slots.Where(slot => slot)
            .OrderByDescending(slot => slot.Y)
            .ThenBy(slot => slot.SetChipTimestamp)
            .ThenBy(slot => slot.X);
	}

	/// <summary>
	/// Alternates row direction on each pass. The flip runs only after the iterator is fully
	/// enumerated, so a pass stopped early keeps the old direction.
	/// </summary>
	public IEnumerable<Slot> FlipFlopPositionalSlotPrioritizer(Board board)
	{
		for (int y = board.Height - 1; y >= 0; y--)
		{
			if (_leftToRightSlotIteration)
			{
				for (int x = 0; x < board.Width; x++)
				{
					yield return board[x, y];
				}
			}
			else
			{
				for (int x = board.Width - 1; x >= 0; x--)
				{
					yield return board[x, y];
				}
			}
		}
		_leftToRightSlotIteration = !_leftToRightSlotIteration;
	}


	// Processes the "fall" of a Slot iff: gravity setting; contains chip; is enabled
	// By default, slots are processed in the order that new Matchcard appear, but can use alternative sorting algorithms
	public void ProcessFalls()
	{
		if (Slot.IsGravityEnabledGlobal && _slotPrioritizationFunc != null)
		{
			// Order decides which chip claims a contested empty slot. GetNextSlot rejects slots
			// that already hold a chip.
			foreach (Slot slot in _slotPrioritizationFunc(_board))
			{
				if ((slot != null) && slot.Enabled)
				{
					GravityReaction(slot);
				}
			}
		}
	}

	// Implementation of slot behavior when the player's objective does not involve dropping a Chip.
    // Targets that do not require a chip to drop must be dropped via a  chip's associated DropChipCollector (DropChipCollectorDispatcher)
	protected void GravityReaction(Slot slot)
	{
		if (!slot)
        {
            return;
        }

        if (!slot.Gravity)
        {
            return;
        }

        if (!slot.Chip)
        {
        	return;
        }

		foreach (var dropChipCollector in slot.Chip.DropChipCollectors)
		{
			// A successful collect uses up this chip's move for the pass.
			if (dropChipCollector.TryCollect())
			{
				return;
			}
		}	

		// The chip stays put and is retried on a later pass.
		if (slot.Chip.View.ViewNotReadyToFall)
        {
            return;
        }
		if(slot.teleportTarget && slot.SlotTeleport.enabled && slot.SlotTeleport.TryTeleport())
		{
			return;
		}
        var sastre = GetNextSlot(slot);

        if (sastre)
        {
        	slot.Chip.IsFalling = true;
            sastre.SetChip(slot.Chip);
            
			// Since the chip is moving in the same direction as the last time the chip dropped, 
			// the ChipMover must've slid the chip left/right
			if (sastre != slot[slot.GravityDirection])
			{
				// Only a diagonal slide flips the preference, so the next chip without fall
				// history tries the other side first.
				slot.PreferToDropChipLeft = !slot.PreferToDropChipLeft;
			}
        }
        else
        {
			slot.Chip.IsFalling = false;
            return;
        }
	}

	public static Slot GetNextSlot(Slot slot)
	{
		Slot nextSlot = slot[slot.GravityDirection];

		// Default: drop chip straight down
		if (nextSlot && !nextSlot.Chip && !nextSlot.Block && nextSlot.Gravity)
		{
			if (slot && slot.Chip)
			{
				slot.Chip.FellDirection = Chip.RecentlyFellDirection.Down;
			}
			return nextSlot;
		}

		// If block or paused, don't slide
		if (nextSlot && nextSlot.Paused)
		{
			return null;
		}

		// Start from preferred direction if this chip has fallen before
		bool preferLeft = slot && slot.Chip && slot.Chip.FellDirection != Chip.RecentlyFellDirection.None ? 
			(slot.Chip.FellDirection == Chip.RecentlyFellDirection.Right) : slot.PreferToDropChipLeft;

		nextSlot = Slide(slot, preferLeft);
		if (nextSlot)
		{
			if (slot && slot.Chip)
			{
				slot.Chip.FellDirection = (preferLeft) ? Chip.RecentlyFellDirection.Right : Chip.RecentlyFellDirection.Left;
			}
			return nextSlot;
		}

		// Check other direction
		nextSlot = Slide(slot, !preferLeft);
		if (nextSlot)
		{
			if (slot && slot.Chip)
			{
				slot.Chip.FellDirection = (!preferLeft) ? Chip.RecentlyFellDirection.Right : Chip.RecentlyFellDirection.Left;
			}
			return nextSlot;
		}

		// No movement
		return null;
	}

	// Basically GetNextSlot, but only detects a chip instead of an emtpy slot.
	public static Slot GetNextNeighborSlotWithChip(Slot slot)
	{
		Slot nextSlot = slot[slot.GravityDirection];

		// If paused, don't slide
		if (nextSlot && nextSlot.Paused)
		{
			return null;
		}

		// Straight Down (Default)
		if (nextSlot && nextSlot.Chip && !nextSlot.Block && nextSlot.Gravity)
		{
			return nextSlot;
		}

		// Unlike GetNextSlot, Paused is checked before straight down, and only the slot's
		// preference is used, not the chip's history.
		Slot chipDetectedSlot = DetectNeighboringDiagonalSlotWithChip(slot, slot.PreferToDropChipLeft) ??
			DetectNeighboringDiagonalSlotWithChip(slot, !slot.PreferToDropChipLeft);

		return chipDetectedSlot;
	}

	public void Reset()
	{
		_leftToRightSlotIteration = true;
	}
	
	public static Slot Slide(Slot slot, bool left)
	{
		// Left uses the clockwise 45° neighbour; right uses the counter-clockwise one.
		Slot diagonalDestination = (left == true) ? slot[slot._cw45Side] : slot[slot._ccw45Side];

		// We found a block, or nothing to fall on, or the slot has no gravity
		if (!diagonalDestination || diagonalDestination.Chip)
		{
			return null;
		}
		if(!diagonalDestination.Gravity)
		{
			return null;
		}

		// Are we sliding beneath a platform?
		if (!diagonalDestination._shadow)
		{
			return null;
		}

		// Do we have a platform?
		if (diagonalDestination.GetChipShadow())
		{
			return null;
		}

		return diagonalDestination;
	}

	public static Slot DetectNeighboringDiagonalSlotWithChip(Slot slot, bool left)
	{
		Slot diagonalDestination = (left == true) ? slot[slot._cw45Side] : slot[slot._ccw45Side];

		if(diagonalDestination && diagonalDestination.Chip && diagonalDestination.Gravity && diagonalDestination._shadow && !diagonalDestination.GetChipShadow())
		{
			return diagonalDestination;
		}
		return null;
	}
}
