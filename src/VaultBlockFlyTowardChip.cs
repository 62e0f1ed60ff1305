/*
 * A chip that flies from a vault block toward a target slot, carrying a power id and an optional
 * highlight effect. Initialize sets these fields and the sprite layer before the base setup; on
 * recycle the highlight plays its outro.
 */
using UnityEngine;

public class VaultBlockFlyTowardChip : ChipColorBroadcaster
{
    public Slot Target;

    public int PowerId;

    public GameObject VaultTrailEmiter;

    public VaultHighlightFx MyVaultHighlightFx;

    public void Initialize(ChipViewComponent chipView, int chipPowerId, Slot target, Vector3 initialScale, string spriteLayer = "Foreground")
    {
        PowerId = chipPowerId;
        Target = target;
        SpriteLayer = spriteLayer;
        transform.localScale = initialScale;

        Initialize(chipView);
    }

    public void SetHighlightFx(bool visible)
    {
        if (MyVaultHighlightFx)
        {
            MyVaultHighlightFx.gameObject.SetActive(visible);
        }
    }

    public override void OnRetrieve()
    {
        base.OnRetrieve();
    }

    public override void OnRecycle()
    {
        base.OnRecycle();
        if (MyVaultHighlightFx != null)
        {
            // The effect is told to play out and the reference is dropped, so a reused chip
            // doesn't hold an earlier effect or target.
            MyVaultHighlightFx.PlayOutro();
            MyVaultHighlightFx = null;
        }

        Target = null;
    }
}
