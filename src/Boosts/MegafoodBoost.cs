/*
 * Makes the next superfood spawn with power id 90 and charges the boost when a chip with that id
 * is destroyed. Equip installs the spawn override, and the first call to that override removes it
 * and starts waiting for the destroy. Destroy events arrive through a Messenger listener that
 * lives from Awake to OnDestroy. Reequip restores the override only while that wait is still
 * pending.
 */
namespace Boosts
{
    using SharedCore;
    using System;
    using UnityEngine;

    public class MegafoodBoost : BaseBoost
    {
        public bool isWaitingForTheChipDestroy;

        public void Awake()
        {
            Messenger.AddListener<Chip>(Board.OnChipDestroy, new Action<Chip>(this.OnChipDestroyed));
        }

        public override void Equip()
        {
            if (base.IsSelected)
            {
                base.Equip();
                SuperfoodCreator.OverrideGetSuperfoodPowerIdToSpawn = new Func<int>(this.GetMegafoodPowerId);
            }
        }

        public int GetMegafoodPowerId()
        {
            // Unequip clears isWaitingForTheChipDestroy, so the flag must be set after it.
            // Removing the override here limits the boost to one spawn.
            this.Unequip();
            this.isWaitingForTheChipDestroy = true;
            return 90;
        }

        public void OnChipDestroyed(Chip chip)
        {
            // Only a destroyed chip with the same power id 90 counts, and only while waiting. The
            // flag is then cleared so later id-90 chips are ignored.
            if (this.isWaitingForTheChipDestroy && (chip.PowerId == 90))
            {
                this.Use();
                this.isWaitingForTheChipDestroy = false;
                Debug.LogWarning("Megafood destroyed");
            }
        }

        public void OnDestroy()
        {
            Messenger.RemoveListener<Chip>(Board.OnChipDestroy, new Action<Chip>(this.OnChipDestroyed));
        }

        public override void Reequip()
        {
            // If the spawned chip has not been destroyed yet, the override is put back.
            if (this.isWaitingForTheChipDestroy)
            {
                this.Equip();
            }
        }

        public override void Unequip()
        {
            base.Unequip();
            this.isWaitingForTheChipDestroy = false;
            SuperfoodCreator.OverrideGetSuperfoodPowerIdToSpawn = null;
        }

        public override void Use()
        {
            bool burnDownStartedOnThisBoard = false;
            // Each link is null-checked, so Use still works without an active session or board. In
            // that case the boost is consumed.
            if (((MonoService<SessionAssistant>.Instance != null) && (MonoService<SessionAssistant>.Instance.CurrentSession != null)) && (MonoService<SessionAssistant>.Instance.CurrentSession.Board != null))
            {
                burnDownStartedOnThisBoard = MonoService<SessionAssistant>.Instance.CurrentSession.Board.BurnDownStartedOnThisBoard;
            }
            base.Use();
            // Consumption is skipped when the board reports that burn-down has started on it.
            if (!burnDownStartedOnThisBoard)
            {
                base.Consume();
            }
            SuperfoodCreator.OnPerformPreSettleOperationFinished = delegate {
                Messenger.Broadcast(BoostsAssistant.OnEquipNextBoost);
            };
        }
    }
}
