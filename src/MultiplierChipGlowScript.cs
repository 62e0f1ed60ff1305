/*
 * Forwards the unlock-chip destruction call to the assigned multiplier attribute so it finishes
 * its crush start operation.
 */
using UnityEngine;

public class MultiplierChipGlowScript : MonoBehaviour {
    public ChipMultiplierAttribute ChipMultiplierAttribute;
    public void OnUnlockChipDestructin()
    {
        ChipMultiplierAttribute.FinishCrushStartOperation();
    }
}
