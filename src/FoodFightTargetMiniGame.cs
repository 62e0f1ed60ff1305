/*
 * Runs a board minigame in which the character shoots one fireball for each unit of food eaten in
 * the current session. Activate first builds per-column data about FoodFightBlock slots.
 * StartMinigame then picks targets, taking cutscene priority targets first and then random columns
 * from the best candidate tier, and PerformEffects starts one ShootFireballAndIgnite coroutine per
 * target. Each fireball flies a curved path and crushes the slots in its column from the target
 * row down to row 0, applying score and damage bonuses. A shared counter, decremented as each
 * fireball finishes, tells PerformEffects when all are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FoodFightTargetMinigame : IMinigame
{
    [Serializable]
    public class FFTMinigameProbability
    {
        public List<float> Distribution = new List<float>();
    }

    public const string TARGET_SLOTS = "target_slots";
    public const string DAMAGE_MULTIPLIER = "damage_multiplier";

    public string[] fireColumnPrefabs;
    public Transform effectHolder;

    public string explosionEffect = "MTLActivate_DozerMinigame";
    public string horizontalEffect = "DozerFireBall_MixM4H";
    public string verticalEffect = "DozerFireBall_MixM4V";

    /// <summary>
    /// Overwritten with the board height in InitializeFoodFightTargets, so the serialized value
    /// never reaches the candidate search.
    /// </summary>
    public int NumberOfTargetRows = 9;
    /// <summary>
    /// Rows counted from a column's first occupied row that go into the lowest frosting tier, as
    /// long as the column has more than one non-FoodFightBlock slot.
    /// </summary>
    public int NumberOfIgnoredRows = 1;

    /// <summary>
    /// Multiplies the value of a FoodFightCollector chip that has an associated block when its slot
    /// is crushed, so a value of 3 becomes 6.
    /// </summary>
    public int DamageMultiplier = 2;

    public float IgnitionSpeed = 0.2f;
    public float CrushSpeed = 0.2f;

    public string ignitePrefab = "DozerFireBall_MixMTL";
    public string fireballPrefab = "DozerFireballFinal";

    public List<FFTMinigameProbability> TargetingProbabilities = new List<FFTMinigameProbability>();

    private TBCharacter _char;
    /// <summary>
    /// Set to the number of targets by PerformEffects and decremented once by each
    /// ShootFireballAndIgnite coroutine after its effects settle.
    /// </summary>
    private int _effectsInProgress = 0;

    /// <summary>
    /// Per column, the count of existing slots that hold no FoodFightBlock, including empty ones.
    /// </summary>
    private int[] _slotsPerCol;

    /// <summary>
    /// Per column, the row of the FoodFightBlock found there, with the matching block in
    /// _foodFightBlocks; a column without one keeps 0 and null.
    /// </summary>
    private int[] _foodFightBlockY;
    private FoodFightBlock[] _foodFightBlocks;

    public GameObject m5Cutscene;

    public float fireballFlySpeed = 7.5f;
    public float fireballMidpointPercent = 0.5f;
    public float fireballWeightStrength = 3.0f;
    public float fireballEasingStrength = 2.0f;
    public float fireballArcStrength = 0.25f;
    public float fireballHideDelay = 0.55f;
    public float fireballZInitialOffset = -10.0f;

    protected override void Awake()
    {
        StopAllCoroutines();
        base.Awake();
    }

    /// <summary>
    /// Must run before FindCandidates and ShootFireballAndIgnite, which index these arrays by
    /// column. If a column has several FoodFightBlocks, the loop keeps the one with the highest y.
    /// </summary>
    private void InitializeFoodFightTargets()
    {
        NumberOfTargetRows = Board.Active.Height;

        _slotsPerCol = new int[Board.Active.Width];

        _foodFightBlockY = new int[Board.Active.Width];
        _foodFightBlocks = new FoodFightBlock[Board.Active.Width];

        for (int x = 0; x < Board.Active.Width; ++x)
        {
            for (int y = 0; y < Board.Active.Height; ++y)
            {
                var slot = Board.Active[x, y];
                if (slot && slot.Block && slot.Block.GetType() == typeof(FoodFightBlock) )
                {
                    _foodFightBlockY[x] = y;
                    _foodFightBlocks[x] = slot.Block as FoodFightBlock;
                }

                if (slot && (!slot.Block || (slot.Block && slot.Block.GetType() != typeof(FoodFightBlock))))
                    ++_slotsPerCol[x];
            }
        }
    }

    /// <summary>
    /// The eaten-food total is read and then zeroed on the session before any effects start, so it
    /// is not carried into a later activation.
    /// </summary>
    public override IEnumerator Activate()
    {
        InitializeFoodFightTargets();

        if (!_char)
            _char = _tbchar;

        _eaten = (TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood;
        (TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood = 0;

        yield return StartCoroutine(StartMinigame(_eaten));
    }

    protected override IEnumerator DoM5Mix(bool unlockMixSlots = true)
    {
        yield return StartCoroutine(base.DoM5Mix(unlockMixSlots));
    }

    /// <summary>
    /// numActivations is the number of fireballs wanted. Targets are picked before the slot damage
    /// rules are reset and the effects run, and the coroutine returns only once the board reports
    /// it is settled.
    /// </summary>
    private IEnumerator StartMinigame(int numActivations)
    {
        var candidates = FindCandidates(numActivations);

        if (candidates.Count < 1)
            yield return null;

        var targetSlots = GetTargetSlots(candidates, numActivations);
        ResetSlotDamageRules();
        if (targetSlots.Count > 0)
        {
            yield return StartCoroutine(PerformEffects(targetSlots));
        }

        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
    }

    /// <summary>
    /// Takes the "PriorityTargets" list from the cutscene persistent data and removes entries from
    /// the front of that same list. An entry whose slot does not exist is removed but uses up no
    /// activation. The ref count leaves only the remaining activations for the random picks.
    /// </summary>
    private void AppendPriorityTargets(List<Slot> targetSlots, ref int numActivations)
    {
        object persistentData;
        if (MonoService<CutSceneManager>.Instance.persistentData.TryGetValue("PriorityTargets", out persistentData))
        {
            var priorityTargets = persistentData as List<int2>;

            if (priorityTargets == null)
                return;

            while (numActivations > 0 && priorityTargets.Count > 0)
            {
                var slot = Board.Active[priorityTargets[0].x, priorityTargets[0].y];

                if (slot)
                {
                    targetSlots.Add(slot);
                    --numActivations;
                }

                priorityTargets.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// After the priority targets, each pass picks a random column key with the board's generator.
    /// It then recomputes candidates, leaving out every column that already holds a target, so at
    /// most one random pick lands in any column. The loop stops early once no column is left.
    /// </summary>
    private List<Slot> GetTargetSlots(Dictionary<int, List<Slot>> candidates, int numActivations)
    {
        var targetSlots = new List<Slot>();

        AppendPriorityTargets(targetSlots, ref numActivations);

        // Get targets
        for (int i = 0; i < numActivations; ++i)
        {
            if (candidates.Count < 1)
                break;

            var cand = candidates[candidates.Keys.ToList()[Board.Active.Generator.Range(0, candidates.Count)]];
            var occupiableSlots = cand;
            // Each column's candidate list is in increasing y order. Leading slots with neither
            // chip nor block are dropped, and the last slot left, the lowest one in the column,
            // becomes the target.
            while (occupiableSlots.Count > 0)
            {
                var occupiableSlot = occupiableSlots.First();

                if (occupiableSlot.Chip == null && occupiableSlot.Block == null )
                {
                    occupiableSlots.RemoveAt(0);
                    continue;
                }

                break;
            }

            if( occupiableSlots.Count == 0 )
            {
                targetSlots.Add(cand[0]);
            }
            else
            {
                targetSlots.Add(occupiableSlots[occupiableSlots.Count - 1]);
            }

            candidates = FindCandidates(numActivations, targetSlots);
        }

        return targetSlots;
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this reads as (slot exists with an
    /// effect-crushable block) or (slot has a chip that can be destroyed or is an effect blocker).
    /// </summary>
    bool CanTargetSlotContents( Slot slot )
    {
        return slot && slot.Block && slot.Block.EffectCrushable() || slot.Chip && (slot.Chip.CanDestroy() || slot.Chip.EffectBlocker);
    }

    /// <summary>
    /// Scans each column that is not excluded, starting at its first row holding a chip or a
    /// non-FoodFightBlock block, and sorts targetable slots into five tiers. The first non-empty
    /// tier in this order is returned, grouped by column: frosting50, frostingMax,
    /// frosting50NotTarget, chips, blocks. The frosting test uses the column's FoodFightBlock
    /// level, not the slot's own contents.
    /// </summary>
    private Dictionary<int, List<Slot>> FindCandidates(int numActivations , List<Slot> slotColsToExclude = null)
    {
        var frosting50 = new List<Slot>();
        var frostingMax = new List<Slot>();
        var frosting50NotTarget = new List<Slot>();
        var chips = new List<Slot>();
        var blocks = new List<Slot>();

        for (int x = 0; x < Board.Active.Width; ++x)
        {
            if (slotColsToExclude != null && slotColsToExclude.Find(s => s.X == x) != null)
                continue;

            var frostingCount = 0;
            var numAvailableSlots = 0;

            int firstYForCol = GetFirstRowForCol(x);

            // column is empty
            if( firstYForCol < 0 )
                continue;

            for (int y = firstYForCol; y < Board.Active.Height; ++y)
            {
                var slot = Board.Active[x, y];

                // Can candidate?
                if (slot)
                {
                    // Counts every existing slot from the first occupied row, targetable or not,
                    // so it measures depth into the column.
                    ++frostingCount;
                    if ( CanTargetSlotContents(slot) )
                    {
                        var block = _foodFightBlocks[slot.X];

                        // Is there frosting in this slot?
                        if (block && block.Level > 0)
                        {
                            // Example with NumberOfIgnoredRows 1 and firstYForCol 2: the slot at y
                            // 2 gives 0 < 1 and goes to frosting50NotTarget when the column has
                            // more than one non-FoodFightBlock slot, while y 3 gives 1 and is not
                            // ignored.
                            bool ignoreSlotDueToRule = (y - firstYForCol < NumberOfIgnoredRows && _slotsPerCol[x] > 1);
                            if (ignoreSlotDueToRule)
                            {
                                frosting50NotTarget.Add(slot);
                            }
                            else if( frostingCount > NumberOfTargetRows )
                            {
                                frostingMax.Add(slot);
                            }
                            else
                            {
                                frosting50.Add(slot);
                            }
                        }
                        else if (slot.Chip && slot.Chip.PowerId == 10)
                        {
                            chips.Add(slot);
                        }
                        else
                        {
                            blocks.Add(slot);
                        }

                        ++numAvailableSlots;
                    }
                }

                // If we have no more Frosting candidates in the last row that should be targetted then proceed to the next
                if (frostingCount >= NumberOfTargetRows && numAvailableSlots > 0)
                    break;
            }
        }

        // Prioritize based on our distribution
        var distributionCandidates = frosting50;

        if (frosting50.Count == 0)
        {
            if (frostingMax.Count > 0)
                distributionCandidates = frostingMax;
            else if (frosting50NotTarget.Count > 0)
                distributionCandidates = frosting50NotTarget;
            else if (chips.Count > 0)
                distributionCandidates = chips;
            else
                distributionCandidates = blocks;
        }

        var candidates = new Dictionary<int, List<Slot>>();

        foreach (var slot in distributionCandidates)
        {
            if (!candidates.ContainsKey(slot.X))
            {
                candidates[slot.X] = new List<Slot>();
            }

            candidates[slot.X].Add(slot);
        }

        return candidates;
    }

    /// <summary>
    /// Returns -1 when the column has no slot with a chip or a non-FoodFightBlock block, and
    /// FindCandidates then skips that column.
    /// </summary>
    int GetFirstRowForCol( int col )
    {
        for( int y = 0; y < Board.Active.Height; ++y )
        {
            Slot slot = Board.Active[col, y];
            if( slot )
            {
                if( (slot.Block && slot.Block.GetType() != typeof(FoodFightBlock) ) || slot.Chip )
                    return y;
            }
        }

        return -1;
    }

    private IEnumerator PerformEffects(List<Slot> targets)
    {
        if (targets == null)
            yield break;

        if (targets.Count < 1)
            yield break;

        // The counter must be set before any fireball starts, because each coroutine decrements it
        // on finishing and the loop below waits for it to reach zero.
        _effectsInProgress = targets.Count;

        for (int i = 0; i < targets.Count; ++i)
        {
            // Only the first fireball receives the pending mix effect, so its extra visual effect
            // spawns once per volley.
            var fireBallMixEffect = (i == 0 ? _mixEffect : string.Empty);
            StartCoroutine(ShootFireballAndIgnite(targets[i], i, targets.Count, fireBallMixEffect));
        }

        while (_effectsInProgress > 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Collects the existing slots in the target column from targetY down to 0. The pending mix
    /// effect's affected slots are also added for whichever fireball reaches this call first, and
    /// the effect is then cleared so later fireballs do not repeat it. The HashSet drops slots that
    /// appear in both sets.
    /// </summary>
    private List<Slot> GetEffectsSlots(int targetX, int targetY)
    {
        var effects = new HashSet<Slot>();

        for (int i = targetY; i >= 0; --i)
        {
            var slot = Board.Active[targetX, i];
            if (slot)
            {
                effects.Add(slot);
            }
        }

        if (!string.IsNullOrEmpty(_mixEffect))
        {
            var mixSlot = Board.Active[targetX, targetY];

            if (mixSlot)
            {
                var slotsToDestroy = GetSlotsToAffect(mixSlot, _mixEffect);
                foreach (var slotToDestroy in slotsToDestroy)
                {
                    effects.Add(slotToDestroy);
                }
            }

            _mixEffect = string.Empty;
        }

        return effects.ToList();
    }

    /// <summary>
    /// The control point is moved sideways from the straight line by distance times
    /// fireballArcStrength. Example: from (0,0) to (4,0) the difference (-4,0) turns into the
    /// perpendicular (0,-4), normalized to (0,-1) and scaled by 4 × 0.25 = 1, so the midpoint (2,0)
    /// becomes (2,1).
    /// </summary>
    private IEnumerator FireballFlyToTarget(Slot target, Transform fireball)
    {
        var initialPosition = fireball.position;
        var previousPosition = fireball.position;
        Vector3 midPoint = Vector3.Lerp(initialPosition, target.transform.position, fireballMidpointPercent);

        float arcStrength = Vector3.Distance(initialPosition, target.transform.position) * fireballArcStrength;
        Vector3 perpendicularLine = initialPosition - target.transform.position;
        perpendicularLine = new Vector3(-perpendicularLine.y, perpendicularLine.x);
        perpendicularLine.Normalize();
        perpendicularLine *= arcStrength;
        midPoint = midPoint - perpendicularLine;

        Debug.DrawLine(initialPosition, midPoint, Color.red, 30);
        Debug.DrawLine(midPoint, target.transform.position, Color.blue, 30);

        AudioAssistant.PlayShotRandomId("dozer_fireball", 0, 3, 0);

        // Flight speed scales with the character's speed. On each step the callback turns the
        // fireball's up axis along its motion in the XY plane, keeping the old z so depth changes
        // do not tilt it.
        yield return fireball.gameObject.WeightedFlyTowardsAtSpeed(midPoint, target.transform.position, fireballFlySpeed * _char.speed, fireballWeightStrength, fireballEasingStrength, () =>
        {
            var rotateTarget = new Vector3(fireball.position.x, fireball.position.y, previousPosition.z);
            fireball.gameObject.transform.up = rotateTarget - previousPosition;
            previousPosition = fireball.position;
        });
    }

    private IEnumerator DestroyAfterTime(GameObject item, float time)
    {
        yield return new WaitForSeconds(time);
        item.Recycle();
    }

    /// <summary>
    /// Because effectHolder is shared, this waits for the effects of every fireball, not only this
    /// one's, and stops after 2.5 seconds of smoothed frame time.
    /// </summary>
    private IEnumerator KeepAliveUntilEffectsDie()
    {
        var maxTimeAlive = 2.5f;
        while (effectHolder.childCount > 0 && maxTimeAlive > 0)
        {
            maxTimeAlive -= Time.smoothDeltaTime;
            yield return null;
        }

        if(maxTimeAlive <= 0)
        {
            Log.Error("There were lingering effects in FoodFightTargetMinigame, make sure they all destroy themselves via animation events.");
        }
    }

    /// <summary>
    /// Projects the character onto the screen and places the fireball on the camera ray through
    /// that point, at the target's distance from the camera plus fireballZInitialOffset, so with
    /// the default -10 it sits 10 units closer to the camera.
    /// </summary>
    private void PositionFireballToCharacterAtBoardZ(Transform fireball, Transform target)
    {
        Vector3 screenFireballPosition = ControlAssistant.controlCamera.WorldToScreenPoint(_char.transform.position);
        Vector3 boardPositionAtFireballZDepth = ControlAssistant.controlCamera.ScreenPointToRay(screenFireballPosition).GetPoint(Vector3.Distance(ControlAssistant.controlCamera.transform.position, target.position) + fireballZInitialOffset);
        fireball.position = boardPositionAtFireballZDepth;
    }  

    private IEnumerator ShootFireballAndIgnite(Slot target, int effectsIndex, int fireballsAmmount, string mixEffect)
    {
        var fireball = ObjectPoolManagerExtension.Retrieve(effectHolder, fireballPrefab).transform;

        // The flight starts at the character's mouth target when one is set, otherwise at the
        // character's own position.
        fireball.position = _char.MouthTarget != null ? _char.MouthTarget.position : _char.transform.position;

        fireball.gameObject.SetActive(true);
        var spriteTransform = fireball.Find("FireballHolder");
        spriteTransform.gameObject.SetActive(true);

        yield return StartCoroutine(FireballFlyToTarget(target, fireball));

        AudioAssistant.PlayShotRandomId("dozer_fireball_impact", 0, 10, 0);

        StartCoroutine(DestroyAfterTime(fireball.gameObject, fireballHideDelay));

        // Get effects (destroyable pieces) from the target slot and below
        var effectsSlots = GetEffectsSlots(target.X, target.Y);

        // Spawn the fire column
        ObjectPoolManagerExtension.Retrieve(effectHolder, fireColumnPrefabs[Mathf.Max(Mathf.Min(target.Y - _foodFightBlockY[target.X] - 1, fireColumnPrefabs.Length - 1), 0)], target.transform.position);

        spriteTransform.gameObject.SetActive(false);

        // Spawn the other norvedex-effects
        if (mixEffect == "M4V")
        {
            ObjectPoolManagerExtension.Retrieve(effectHolder, verticalEffect, target.transform.position);
        }
        else if (mixEffect == "M4H")
        {
            ObjectPoolManagerExtension.Retrieve(effectHolder, horizontalEffect, target.transform.position);
        }
        else if (mixEffect == "MTL" && !string.IsNullOrEmpty(explosionEffect))
        {
            ObjectPoolManagerExtension.Retrieve(effectHolder, explosionEffect, target.transform.position);
        }
        else if (mixEffect == "M5" || IsBurndownActivation)
        {
            // Only the first fireball clears IsBurndownActivation, so the other fireballs in the
            // same volley still see it set.
            if (effectsIndex == 0)
            {
                this.IsBurndownActivation = false;
            }
        }

        // Only the first fireball shakes the camera, sized by the volley: 1-2 Small, 3-5 Medium,
        // 6-8 Large, 9 or more Norvedex.
        ShakeCamera(effectsIndex, fireballsAmmount);

        var effectedSlots = new List<Slot>();
        foreach (var slot in effectsSlots)
        {
            // Block check to make sure this isn't our holes
            if (!slot || ((!slot.Block && !slot.Chip && !slot.Under) || (slot.Block && slot.Block.GetType() == typeof(FoodFightBlock))))
                continue;

            if (mixEffect == "MTL")
            {
                // Spawn the ignite effect
                ObjectPoolManagerExtension.Retrieve(effectHolder, ignitePrefab, slot.transform.position);
            }

            effectedSlots.Add(slot);
        }
        // Scores are set for the whole batch first. Each chip then gets a flat +50 base score and
        // the character's favorite color before its slot is crushed.
        MonoService<ScoreAssistant>.Instance.SetChipsScore(effectedSlots, MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance, _char.FavoriteColor);

        foreach (var slot in effectedSlots)
        {
            if (slot)
            {
                if (slot.Chip)
                {
                    slot.Chip.baseScore += 50;
                    slot.Chip.ScoreColor = _char.FavoriteColor;
                }

                var collector = slot.Chip ? slot.Chip.GetComponent<FoodFightCollector>() : null;
                if (collector && collector.associatedBlock != null)
                {
                    collector.value = collector.value * DamageMultiplier;
                }

                // The effect is broadcast for the slot before Crush runs on it.
                SharedCore.Messenger.Broadcast<int, int>(Board.OnEffect, slot.X, slot.Y);

                Board.Active.Crush(slot.X, slot.Y);
            }
        }

        yield return StartCoroutine(KeepAliveUntilEffectsDie());
        // Decremented only after the effects have settled or the wait has timed out, so
        // PerformEffects holds the minigame open that long.
        _effectsInProgress--;
    }

    /// <summary>
    /// Only the first fireball's call with a positive count broadcasts a shake. The preset name
    /// plus "_" plus SpecialActivationEffectName forms the message.
    /// </summary>
    private void ShakeCamera(int effectsIndex, int fireballsAmmount)
    {
        if (effectsIndex == 0 && fireballsAmmount > 0)
        {
            var cameraPreset = CameraPresets.Small;

            if (fireballsAmmount <= 2)
            {
                cameraPreset = CameraPresets.Small;
            }
            else if (fireballsAmmount <= 5)
            {
                cameraPreset = CameraPresets.Medium;
            }
            else if (fireballsAmmount <= 8)
            {
                cameraPreset = CameraPresets.Large;
            }
            else
            {
                cameraPreset = CameraPresets.Norvedex;
            }

            SharedCore.Messenger.Broadcast<string>(CameraHelper.OnCameraShake, cameraPreset.ToString() + "_" + this.SpecialActivationEffectName);
        }
    }

    /// <summary>
    /// Divides the cutscene's local scale by the board scale, so a board scale of 0.5 doubles it.
    /// </summary>
    public GameObject LoadM5Cutscene()
    {
        var holder = effectHolder.LoadFromPrefab(m5Cutscene);
        holder.transform.localScale *= (1.0f / Board.Active.Scale);
        return holder;
    }
}
