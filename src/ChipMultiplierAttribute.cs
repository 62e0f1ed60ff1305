/*
 * Delays the chip's destruction. LockChipDestruction pauses the chip's slot for
 * Multiplier.MultipliedChipSlotPauseDuration, waits that long, then marks the lock finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChipMultiplierAttribute : ChipAttribute
{
	public override bool ImplementChipLockDestruction { get { return true; } }

	//[Semi-]Template method
	public override IEnumerator LockChipDestruction(bool crushedByMatch=false)
	{
		_chipLockDestructionFinished = false;

		if (selfSlot)
		{
			selfSlot.Pause(Multiplier.MultipliedChipSlotPauseDuration, false);
		}

		yield return new WaitForSeconds(Multiplier.MultipliedChipSlotPauseDuration);
		FinishCrushStartOperation();
		yield return null;
	}

	public void FinishCrushStartOperation()
	{
		_chipLockDestructionFinished = true;
	}
	
	public override void OnRecycle()
	{
		base.OnRecycle();
		// After the base reset, the attribute removes itself from the chip.
		Destroy(this);
	}
}
