/*
 * Keeps every enabled drop-combine chip in a static set. IsAnyActions reports pending work when a
 * merge is counted in MergingCounter or any tracked chip is marked as in the drop slot.
 */
using System.Linq;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;

public class DropCombineChip : Chip {

	static HashSet<DropCombineChip> AllDropCobinableChips = new HashSet<DropCombineChip>();
	public static int MergingCounter = 0;
	public static bool IsAnyActions() {
		return MergingCounter != 0 || AllDropCobinableChips.Any(cdp => cdp.isInTheDropSlot);
	}

	protected override void OnEnable() {
		base.OnEnable();
		AllDropCobinableChips.Add(this);
	}

	protected override void OnDisable() {
		base.OnDisable();
		AllDropCobinableChips.Remove(this);
		// Clearing the flag on disable stops a pooled chip from carrying the in-slot mark into its
		// next use.
		isInTheDropSlot = false;
	}

	public bool isInTheDropSlot;

	public void ReachTheDropSlot() {
		isInTheDropSlot = true;
	}

	/// <summary>
	/// A chip in the drop slot is destroyable even if destroyable is false. Otherwise it refuses
	/// while falling or about to fall.
	/// </summary>
	public override bool CanDestroy(bool forceDestroy = false) {
		if(isInTheDropSlot) return true;
		if(!destroyable) return false;
		if(!isInTheDropSlot && View.FallingOrAboutToStart) return false;
		return true;
	}
}
