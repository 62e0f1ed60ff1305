/*
 * Links a slot to the slot at targetID on the active board, shows orientation markers on both, and
 * on request moves the source's chip there. Slot.Initialize(board) calls it after falling
 * directions are set, which the destination marker reads.
 */
using UnityEngine;

public class SlotTeleport : MonoBehaviour
{
    public Slot slot;
    public Slot target;
    public Coord targetID;

    /// <summary>
    /// Needs child transforms named TeleportSource and TeleportDestination; with no slot at
    /// targetID the component removes itself.
    /// </summary>
    public void Initialize()
    {
        if (!enabled || !Board.Active)
            return;

        slot = GetComponent<Slot>();
        slot.SlotTeleport = this;
        target = Board.Active[targetID.x, targetID.y];

        if (target)
        {
            slot.teleportTarget = true;

            var srcRotation = slot.transform.Find("TeleportSource");
            srcRotation.gameObject.SetActive(true);
            srcRotation.localEulerAngles = slot.GravityDirection.MirrorSide().GetDirectionRotation();

            var destRotation = target.transform.Find("TeleportDestination");
            destRotation.gameObject.SetActive(true);
            destRotation.localEulerAngles = target.FallingDirection.MirrorSide().GetDirectionRotation();
            Debug.LogWarningFormat("set rotations to: {2}=>{0} and {3}=>{1}", slot.GravityDirection, target.FallingDirection, slot.name, target.name);
        }
        else
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// Fails when the target holds a chip or block; otherwise the Chip setter places the chip and
    /// clears the source slot.
    /// </summary>
    public bool TryTeleport()
    {
        if(!target.Chip && !target.Block)
        {
            Debug.LogFormat("teleport {0}=>{1}", slot.name, target.name);
            target.Chip = slot.Chip;
            return true;
        }

        return false;
    }
}
