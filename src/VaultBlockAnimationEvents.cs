/*
 * Forwards the vault block animation's chip-swap and open-finished events to the linked
 * VaultBlock.
 */
using UnityEngine;

public class VaultBlockAnimationEvents : MonoBehaviour 
{
    public VaultBlock VaultBlock;

    public void OnAnimationSwapChipColors()
    {
        VaultBlock.CreateVaultPlaceholderChip();
    }

    public void OnAnimationHighlightTargets()
    {
    }

    public void OnAnimationSendChipsToTargets()
    {
    }

    public void OnEmptyOpenAnimationFinished()
    {
        VaultBlock.SetOpenAnimationFinished();
    }
}
