/*
 * Turns random plain chips into power-up chips, both on demand and during chip generation. The
 * ActivateShootingStarBoost message starts SpawnBonusChips. That coroutine shuffles slots holding
 * power-0 chips and sends a zap effect at a number of them, then uses and consumes the boost. Each
 * zap replaces its target with a chip of zapReplacePowerId. activeAnimations counts running zaps
 * so Animating stays true until all finish. TransformGeneratedChip separately upgrades newly
 * generated chips at random with spawnChance.
 */
namespace Boosts
{
    using SharedCore;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class ShootingStarBoost : BaseBoost
    {
        private int activeAnimations;
        public static string ActivateShootingStarBoost = "ActivateShootingStarBoost";
        public string CreateAnimationAssetName = "BonusChip_Creation";
        public float initializeChance = 0.05f;
        public int minimumToInitialize = 1;
        public float spawnChance = 0.05f;
        public float zapArcStrength = 0.2f;
        public string zapAssetName = "TargetZap";
        public string zapReplaceChipType = "CherryChip";
        public int zapReplacePowerId = 10;
        public float zapSpeed = 10f;

        public override void Equip()
        {
            base.Equip();
        }

        private bool BoardReady()
        {
            return ((((Board.Active && MonoService<SessionAssistant>.Instance.CurrentSession) && (MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevelView && !MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevelView.WaitingForTransition)) && MonoService<SessionAssistant>.Instance.CurrentSession.Board) && MonoService<SessionAssistant>.Instance.CurrentSession.Board.Loaded);
        }

        private void Awake()
        {
            Messenger.AddListener<Transform>(ActivateShootingStarBoost, new Action<Transform>(this.OnSpawnBonusChips));
        }

        public System.Collections.IEnumerator ZapReplaceChip(Vector3 origin, Chip target)
        {
            this.activeAnimations++;
            // A temporary chip view carries the target's colour and zapReplaceChipType, giving
            // SpawnEffect the look of the replacement.
            ChipViewComponent referenceChipView = new GameObject().AddComponent<ChipViewComponent>();
            referenceChipView.chipColor = target.Color;
            referenceChipView.chipType = this.zapReplaceChipType;
            Board.Active.DoBeamSound();
            GameObject activeZap = Board.Active.SpawnEffect(this.zapAssetName, target.View, referenceChipView);
            yield return StartCoroutine(ColorCollectorAttribute.ZapChaseTarget(origin, activeZap, target, this.zapSpeed, this.zapArcStrength));
            // The target may be gone after the chase, so the replacement runs only if it still
            // exists.
            if (target && target.gameObject)
            {
                Messenger.Broadcast<Chip>(Board.OnChipReplace, target);
                Messenger.Broadcast<Chip>(Board.OnChipReplaceScore, target);
                // The old chip is marked undestroyable and its visual removed before the new chip
                // is created at the same X and Y with the same colour.
                target.MarkUndestroyable();
                target.View.DestroyVisual();
                Chip newChip = Board.Active.CreateChip(target.X, target.Y, target.Color, this.zapReplacePowerId, true);
                if (target && target.View)
                {
                    newChip.View.CloneMovement(target.View);
                }
                // SuperfoodSpawnVisuals is set up and later destroyed only if the new chip lacked
                // it. The wait for CreationVisualsComplete runs either way.
                bool needToSpawnComponent = !newChip.GetComponent<SuperfoodSpawnVisuals>();
                SuperfoodSpawnVisuals spawnVisualComponent = newChip.GetOrAddComponent<SuperfoodSpawnVisuals>();
                if (needToSpawnComponent)
                {
                    spawnVisualComponent.CreateAnimationAssetName = this.CreateAnimationAssetName;
                    spawnVisualComponent.ManualInitialize();
                }
                while (spawnVisualComponent && !spawnVisualComponent.CreationVisualsComplete)
                {
                    yield return 0;
                }
                if (needToSpawnComponent)
                {
                    Destroy(spawnVisualComponent);
                }
            }
            if (target && target.gameObject)
            {
                target.gameObject.Recycle();
            }
            if (activeZap)
            {
                activeZap.Recycle();
            }
            this.activeAnimations--;
        }

        public void OnSpawnBonusChips(Transform source)
        {
            base.StartCoroutine(this.SpawnBonusChips(source));
        }

        public System.Collections.IEnumerator SpawnBonusChips(Transform source)
        {
            // Setting the counter to 1 keeps Animating true while zaps start. Each zap increments
            // it before its first yield, so the final decrement here never drops it to zero early.
            activeAnimations = 1;
            List<Slot> freeSlots = Board.Active.Slots.Where(s => s && s.Chip && s.Chip.PowerId == 0).ToList();
            freeSlots.RandomizeInPlace(Board.Active.Generator.Generator);
            // For example, 30 plain chips at 0.05 give 1.5, truncated to 1, and then max with
            // minimumToInitialize 1 gives 1. With 60 chips the result is 3.
            int count = Mathf.Max(minimumToInitialize, (int) (freeSlots.Count * initializeChance));
            Vector3 sourceBoardPosition = Board.Active.UIToBoard(source.position);
            foreach (Slot s in freeSlots)
            {
                StartCoroutine(ZapReplaceChip(sourceBoardPosition, s.Chip));
                // The count is checked after starting a zap, so at least one zap starts whenever
                // freeSlots is non-empty.
                if ((--count) <= 0)
                {
                    break;
                }
            }
            this.Use();
            this.Consume();
            this.activeAnimations--;
            yield return null;
        }

        public override PieceSpawnRules TransformGeneratedChip(PieceSpawnRules newChip)
        {
            double roll = Board.Active.Generator.Generator.NextDouble();
            // Only chips without a power-up can be upgraded. With spawnChance 0.05, a roll of 0.03
            // gives power id 10 and a roll of 0.2 leaves the chip unchanged.
            if ((newChip.powerupId == 0) && (roll <= this.spawnChance))
            {
                // The rule is cloned before editing so the object passed in stays unchanged.
                newChip = newChip.Clone();
                newChip.powerupId = this.zapReplacePowerId;
            }
            return newChip;
        }

        public override bool Animating
        {
            get
            {
                return (this.activeAnimations > 0);
            }
        }
    }
}
