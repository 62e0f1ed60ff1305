/*
 * Drives a board chip that, when crushed alone or mixed with a partner, fires animated zaps at
 * other chips and then crushes them or turns them into powerups. PerformMix picks the partner (a
 * random eligible chip when none is given), sets a mode from the partner's chip type, and launches
 * one ZapAndCrush or ZapAndReplace coroutine per target with a short stagger between launches.
 * Each of these runs ZapAnimation, which flies a particle zap through ZapChaseTarget or
 * ZapStaticGameObject and tilts the hit chip before the board is changed. The launched coroutines
 * share an activeEffects counter, and PerformMix waits for it to reach zero before crushing the
 * powerups it created and releasing its own chip.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SharedCore;

public class ColorCollectorAttribute : ChipAttribute
{
    /// <summary>
    /// Distance in world units within which a zap counts as having reached a moving target, so its
    /// particles are stopped.
    /// </summary>
    private const float MinimumParticleFollowDistance = 0.005f;

    #region Editor
    public GameObject zapPrefab;
    public GameObject chipTiltPrefab;
    /// <summary>
    /// The four delays below are the waits between launching one zap coroutine and the next, or
    /// between crushing the created powerups, so the effects are staggered rather than all starting
    /// together.
    /// </summary>
    public float ZapReplaceContinueDelay = 0.0125f;
    public float ZapCrushContinueDelay = 0.025f;
    public float CrushReplacedChipContinueDelay = 0.025f;
    public float CrushAllSlotContinueDelay = 0.0125f;
    public float ZapSpeed = 10f;
    public float CrushAllSlotPauseDuration = 0.1f;
    public float AdditionalSlotPauseForMixingSlots = 0.25f;
    /// <summary>
    /// Chips whose PowerId appears here are never zapped in any mode; by default this is the m5
    /// power.
    /// </summary>
    public int[] ChipsIdToSkipedByZipZap = new int[] { (int)StockPowers.m5 };

    public float CrushPowerupSlotPauseDuration;
    public float CrushRegularSlotPauseDuration;

    /// <summary>
    /// Partner power ids that CanMix accepts.
    /// </summary>
    public List<int> MixablePowerIds = new List<int>();

    public float zapArcStrength = 0.2f;
    #endregion

    /// <summary>
    /// Chosen in PerformMix from the partner's chipType: "M5" gives ExplodeAll, "M4V" or "M4H"
    /// gives VH, "MTL" gives PowerMigration, and anything else stays Normal.
    /// </summary>
    private enum MixType : int { Normal, VH, ExplodeAll, PowerMigration }
    private MixType mode = MixType.Normal;

    public override bool ImplementsCrushStart { get { return true; } }
    
    /// <summary>
    /// Runs the full Mix with no partner chip and keeps _crushStartOperationsFinished false until
    /// it completes.
    /// </summary>
    public override IEnumerator CrushStart(bool crushedByMatch = false)
    {
        _crushStartOperationsFinished = false;
        yield return StartCoroutine(Mix(null, new Vector2(Self.X, Self.Y)));
        _crushStartOperationsFinished = true;
    }

    public override bool CanMix(Chip secondary)
    {
        return MixablePowerIds.Contains(secondary.PowerId);
    }

    void BroadcastChipScored(Chip chip)
    {
        if (chip) BroadcastChipScored(chip, new Vector2(chip.X, chip.Y));
    }      

    /// <summary>
    /// Broadcasts an effect summary only when ConsolidateScoreCallout is set and Board.MarkScored
    /// accepts the chip, so a chip the board rejects produces no summary.
    /// </summary>
    void BroadcastChipScored(Chip chip, Vector2 location)
    {
        if (ConsolidateScoreCallout)
        {
            if (Board.MarkScored(chip))
            {
                EffectMessageData effectData = new EffectMessageData();
                effectData.EffectChip = chip;
                effectData.Position = location;
                effectData.RegisterAffectedChip(chip);
                
                Messenger.Broadcast(Board.OnEffectSummary, MyBoard, effectData);
            }
        }
    }

    /// <summary>
    /// Flies the zap along an arc to a chip that may still be falling, re-aiming on each pass until
    /// the target stops falling, and afterwards settles the target back into its slot.
    /// </summary>
    public static IEnumerator ZapChaseTarget(Vector3 zapOriginate, GameObject activeZap, Chip target, float zapSpeed, float zapArcStrength)
    {
        // This fixes the blocker not returning to moving mode and never finishing the fall bug
        bool wasBlock = false;
        if (target)
        {
            // The target is marked undestroyable for the whole chase; the crush and replace
            // coroutines set destroyable back to true before acting on it.
            target.MarkUndestroyable();
            if (target.Slot.Block)
            {
                wasBlock = true;
            }
        }

        activeZap.transform.position = zapOriginate;
        ParticleSystem[] particles = activeZap.GetComponentsInChildren<ParticleSystem>();

        float currentZapSpeed = zapSpeed;
        // Each pass slows the zap by 20 percent, but never below half the start speed: with 10 the
        // passes run at 10, 8, 6.4, 5.12 and then 5 from there on.
        float minimumZapSpeed = zapSpeed / 2f;
        ReferenceValue<bool> stopped = new ReferenceValue<bool>(false);

        System.Action stopParticleEmissionIfMinDistance = null;
        do
        {
            ReferenceValue<Vector3> midPoint = new ReferenceValue<Vector3>((target.transform.position + activeZap.transform.position) / 2);

            float distanceToTravel = Vector3.Distance(target.transform.position, activeZap.transform.position);
            // The midpoint is pushed sideways and upward by distance times zapArcStrength to make
            // the path bend; with a distance of 2 and strength 0.2 it moves 0.4 units away from
            // the zap's side and 0.4 units up.
            float arcStrength = distanceToTravel * zapArcStrength;

            midPoint.Value = midPoint.Value + new Vector3((midPoint.Value.x < activeZap.transform.position.x) ? -arcStrength : arcStrength, arcStrength);

            // The delegate is rebuilt on every pass and shares the stopped flag with the per-frame
            // callback, so particles are stopped once when the zap meets a moving target and not
            // stopped again.
            stopParticleEmissionIfMinDistance = () =>
            {
                if (target == null || target.View == null || (target.View.MovingOrAboutToStart && !stopped.Value && Vector3.Distance(activeZap.transform.position, target.transform.position) <= MinimumParticleFollowDistance))
                {
                    stopped.Value = true;
                    foreach (ParticleSystem particle in particles)
                        if (particle) particle.Stop();
                }

            };

            // Flight time is the length of the two legs through the midpoint divided by the
            // current speed, so the zap keeps a constant average speed whatever the distance.
            float flightTime = (Vector2.Distance(activeZap.transform.position, midPoint.Value) + Vector2.Distance(midPoint.Value, target.transform.position)) / currentZapSpeed;
            yield return activeZap.WeightedFlyTowards(midPoint, target.transform, flightTime, 2, 3, () =>
            {
                // Runs each frame of the flight: if particles were stopped but the target has
                // pulled away again, emission restarts; otherwise the stop check runs.
                if (stopped.Value && Vector3.Distance(activeZap.transform.position, target.transform.position) > MinimumParticleFollowDistance)
                {
                    stopped.Value = false;
                    foreach (ParticleSystem particle in particles)
                        particle.Play();
                }
                else
                {
                    stopParticleEmissionIfMinDistance.Invoke();
                }
            });

            stopParticleEmissionIfMinDistance.Invoke();

            currentZapSpeed *= 0.8f;
            if (currentZapSpeed < minimumZapSpeed) currentZapSpeed = minimumZapSpeed;
        } while (target && target.View && target.View.FallingOrAboutToStart);

        if (target)
        {
            // A target that sat on a blocked slot gets its matchability restored; any other target
            // has its view snapped to its slot so it does not keep moving.
            if (wasBlock)
            {
                target.RestoreMatchability();
            }
            else if (target.View)
            {
                target.View.StopMovementAndSnapToSlot();
            }
        }
        

        if (!stopped.Value)
        {
            foreach (ParticleSystem particle in particles)
                particle.Stop();
        }
    }

    /// <summary>
    /// A single arc flight to an object that does not move, with no speed decay and no re-aiming;
    /// particles stop once the flight finishes.
    /// </summary>
    public static IEnumerator ZapStaticGameObject(Vector3 zapOriginate, GameObject activeZap, GameObject target, float zapSpeed, float zapArcStrength)
    {
        activeZap.transform.position = zapOriginate;
        ParticleSystem[] particles = activeZap.GetComponentsInChildren<ParticleSystem>();

        float currentZapSpeed = zapSpeed;
        ReferenceValue<Vector3> midPoint = new ReferenceValue<Vector3>((target.transform.position + activeZap.transform.position) / 2);

        float distanceToTravel = Vector3.Distance(target.transform.position, activeZap.transform.position);
        float arcStrength = distanceToTravel * zapArcStrength;

        midPoint.Value = midPoint.Value + new Vector3((midPoint.Value.x < activeZap.transform.position.x) ? -arcStrength : arcStrength, arcStrength);

        float flightTime = (Vector2.Distance(activeZap.transform.position, midPoint.Value) + Vector2.Distance(midPoint.Value, target.transform.position)) / currentZapSpeed;
        yield return activeZap.WeightedFlyTowards(midPoint, target.transform, flightTime, 2, 3);
        foreach (ParticleSystem particle in particles)
            if (particle) particle.Stop();
    }

    IEnumerator ZapAnimation(Chip slotTarget, System.Action onTilt = null)
    {
        // In ExplodeAll mode the effect is spawned against this chip's view instead of the
        // target's view.
        GameObject activeZap = mode == MixType.ExplodeAll ? SpawnEffectPrefab(zapPrefab, transform.position, Self.View, Self.View) : SpawnEffectPrefab(zapPrefab, transform.position, slotTarget ? slotTarget.View : null, slotTarget ? slotTarget.View : null);
        
        yield return StartCoroutine(ZapChaseTarget(transform.position, activeZap, slotTarget, ZapSpeed, zapArcStrength));
        
        // The target's slot is read before the tilt and paused while it plays, so the chip is held
        // still; onTilt runs just before the tilt starts.
        if (slotTarget && slotTarget.Slot)
        {
            Slot caughtSlot = slotTarget.Slot;
            caughtSlot.Paused = true;
            if (onTilt != null) onTilt();
            yield return StartCoroutine(ChipTilt(slotTarget));
            caughtSlot.Paused = false;
        }

        activeZap.Recycle();
    }

    IEnumerator ZapAnimation(Slot slotTarget)
    {
        GameObject activeZap = mode == MixType.ExplodeAll ? SpawnEffectPrefab(zapPrefab, transform.position, Self.View, Self.View) : SpawnEffectPrefab(zapPrefab, transform.position, null, null);
        yield return StartCoroutine(ZapStaticGameObject(transform.position, activeZap, slotTarget.gameObject, ZapSpeed, zapArcStrength));

        if (slotTarget.Chip)
        {
            slotTarget.Paused = true;
            yield return StartCoroutine(ChipTilt(slotTarget.Chip));
            slotTarget.Paused = false;
        }

        activeZap.Recycle();
    }
    
    /// <summary>
    /// Each frame copies the rotation and scale of the tilt prefab's "Chip" child onto the target
    /// view and keeps the prefab on the chip, until the prefab deactivates or the view is gone.
    /// </summary>
    IEnumerator ChipTilt(Chip slotTarget)
    {
        if (slotTarget == null) yield break;
        GameObject targetView = slotTarget.View.gameObject;
        
        if (!targetView) yield break;
        
        GameObject chipTiltHolder = SpawnEffectPrefab(chipTiltPrefab, targetView.transform.position, slotTarget.View, slotTarget.View);

        Transform chipTilt = chipTiltHolder.transform.Find("Chip");

        while (chipTilt && chipTiltHolder.gameObject.activeSelf && targetView)
        {
            targetView.transform.rotation = chipTilt.rotation;
            targetView.transform.localScale = chipTilt.localScale;
            if (slotTarget)
            {
                chipTiltHolder.transform.position = slotTarget.transform.position;
            }
            yield return null;
        }
    }

    /// <summary>
    /// activeEffects goes up before the first yield, so the count is already raised when
    /// StartCoroutine returns to the launch loop in PerformMix, and it goes down only after the
    /// crush.
    /// </summary>
    IEnumerator ZapAndCrush(Chip slotTarget, ReferenceValue<int> activeEffects)
    {
        activeEffects.Value++;

        // With VFX disabled the whole method runs without yielding and the chip is crushed at
        // once.
        if (!MonoService<Game>.Instance.disableVFX)
            yield return StartCoroutine(ZapAnimation(slotTarget));

        if (slotTarget)
        {
            slotTarget.destroyable = true;
            BroadcastChipScored(slotTarget);
            selfSlot.Pause(CrushRegularSlotPauseDuration);
            // The target's slot is captured before Crush so the cleared-slot pause is applied to
            // that slot after the crush.
            Slot slotToPause = null;
            if (slotTarget && slotTarget.Slot)
                slotToPause = slotTarget.Slot;

            MyBoard.Crush(slotTarget.X, slotTarget.Y, true);

            if (slotToPause != null)
                slotToPause.Pause(ClearedSlotPauseDuration);
        }

        // Compound sound
        AudioAssistant.ShotMatchCascade("cascade_match", 0.6f, 1);

        activeEffects.Value--;
    }

    /// <summary>
    /// Used in ExplodeAll mode for slots that hold a block but no chip; the zap flies to the slot's
    /// own object.
    /// </summary>
    IEnumerator ZapAndCrush(Slot slotTarget, ReferenceValue<int> activeEffects)
    {
        activeEffects.Value++;

        if (!MonoService<Game>.Instance.disableVFX)
            yield return StartCoroutine(ZapAnimation(slotTarget));

        if (slotTarget)
        {   
            BroadcastChipScored(slotTarget.Chip);
            selfSlot.Pause(CrushRegularSlotPauseDuration);
            MyBoard.Crush(slotTarget.X, slotTarget.Y, true);
            slotTarget.Pause(ClearedSlotPauseDuration);
        }

        // Compound sound
        AudioAssistant.ShotMatchCascade("cascade_match", 0.6f, 1);

        activeEffects.Value--;
    }

    /// <summary>
    /// Turns the target into a powerup of type replaceWith and adds the new chip to target, the
    /// list that PerformMix crushes once every zap has finished.
    /// </summary>
    IEnumerator ZapAndReplace(Chip slotTarget, ReferenceValue<int> activeEffects, string replaceWith, List<Chip> target, bool pauseSlotOnReplace, System.Collections.Generic.IList<Slot> affectedSlots)
    {
        activeEffects.Value++;

        // OnChipReplace is broadcast when the tilt begins if VFX is on, and at once otherwise, so
        // it always fires before the chip is replaced.
        if (!MonoService<Game>.Instance.disableVFX)
            yield return StartCoroutine(ZapAnimation(slotTarget, 
            () =>
            {
                if (slotTarget)
                    Messenger.Broadcast(Board.OnChipReplace, slotTarget);
            }));
        else if (slotTarget)
            Messenger.Broadcast(Board.OnChipReplace, slotTarget);

        if (slotTarget)
        {
            slotTarget.destroyable = true;
            target.Add(MyBoard.AddPowerup(slotTarget.X, slotTarget.Y, replaceWith));
            // Slots paused here are added to affectedSlots and remain paused until PerformMix
            // unpauses them after all effects end.
            if (pauseSlotOnReplace)
            {
                affectedSlots.Add(MyBoard[slotTarget.X, slotTarget.Y]);
                MyBoard[slotTarget.X, slotTarget.Y].Paused = true;
            }
        }

        string soundName = "m4_create";

        // Later checks win, so a name containing "MTL" plays mtl_create even if it also contains
        // "M4"; a name that matches none keeps m4_create.
        if (replaceWith.Contains("M4")) soundName = "m4_create";
        if (replaceWith.Contains("M5")) soundName = "m5_create";
        if (replaceWith.Contains("MTL")) soundName = "mtl_create";

        AudioAssistant.Shot(soundName, 1, 1);

        activeEffects.Value--;
    }

    /// <summary>
    /// Holds an extra delayDestruction count while the activation view's effect finishes, then
    /// gives both slots an added pause before unpausing them; the mix slot is left alone when the
    /// partner was picked at random.
    /// </summary>
    IEnumerator UnblockAfterEffect(Slot selfSlotLocal, Slot mixSlotLocal, bool bRandomChip, GameObject m5ActivateView)
    {
        Self.delayDestruction++;
        yield return StartCoroutine(BlockForEffect(m5ActivateView, null, 10));
        if (selfSlotLocal)
        {
            selfSlotLocal.Pause(AdditionalSlotPauseForMixingSlots);
            selfSlotLocal.Paused = false;
        }
        if (!bRandomChip && mixSlotLocal)
        {
            mixSlotLocal.Pause(AdditionalSlotPauseForMixingSlots);
            mixSlotLocal.Paused = false;
        }
        Self.delayDestruction--;
    }

    /// <summary>
    /// Pauses both slots and holds delayDestruction for the whole mix; each early or normal exit
    /// releases that count once.
    /// </summary>
    protected override IEnumerator PerformMix(Chip secondary, Vector2 mixToLocation)
    {
        Self.delayDestruction++;
        if (selfSlot) selfSlot.Paused = true;
        if (MixSlot) MixSlot.Paused = true;

        GameObject m5ActivateView = null;
        if (!MonoService<Game>.Instance.disableVFX)
            yield return StartCoroutine(BlockForEffect(KickoffVisualMixEffects(), () =>
            {
                m5ActivateView = KickoffVisualCrushEffectAroundMidpoint();
            }, 10));

        Self.Matching = true;  // we take that we take power up match like normal match and outcome from match should override previous

        Animator m5ActivateAnimator = null;
        if (!MonoService<Game>.Instance.disableVFX)
        {
            m5ActivateAnimator = m5ActivateView.GetComponent<Animator>();
            yield return StartCoroutine(BlockForEffect(m5ActivateView, null, 10));
        }

        bool bRandomChip = false;
        if (secondary == null)
        {
            // Candidates for a random partner exclude chips already matching or destroying,
            // non-matching colors, jam barrels, coffee sacks and null matchables.
            Slot[] chips = MyBoard.GetSlots(true, false, false, true).Where(x => !x.Chip.Matching && !x.Chip.Destroying && x.Chip.Color != ChipColor.NonMatching && x.Chip.Color != ChipColor.JamBarrel && x.Chip.Color != ChipColor.CoffeeSack && x.Chip.Matchable != MatchableItem.NullMatchable).ToArray();
            
            // With no candidate the activation animation is finished, the slots are unpaused and
            // this chip is scored and removed without firing any zaps.
            if (chips.Length == 0)
            {
                if (m5ActivateAnimator)
                    m5ActivateAnimator.SetBool("Done", true);
                yield return StartCoroutine(BlockForEffect(m5ActivateView, null, 10));
                if (selfSlot) selfSlot.Paused = false;
                if (MixSlot) MixSlot.Paused = false;
                Self.delayDestruction--;

                if (Self)
                {
                    BroadcastChipScored(Self, mixToLocation);
                    Self.ParentRemove();
                }

                yield break;
            }

            // Colors with more than three chips on the board are preferred: with five red and two
            // blue candidates only red slots can be chosen, and the full list is used only if no
            // color reaches four.
            Slot[] amountFilteredChips = chips.Where(x => chips.Count(y => y.Chip.Color == x.Chip.Color) > 3).ToArray();
            secondary = (amountFilteredChips.Length > 0) ? GetRandomChip(amountFilteredChips) : GetRandomChip(chips);
            bRandomChip = true;
        }

        if (Self)
        {
            BroadcastChipScored(Self, mixToLocation);
            Self.ParentRemove();
        }

        // A random partner stays on the board and is zapped like any other chip of its color; only
        // a partner given by the caller is scored and removed here.
        if (!bRandomChip && secondary)
        {
            BroadcastChipScored(secondary, mixToLocation);
            secondary.ParentRemove();
        }

        mode = MixType.Normal;
        if (secondary.chipType == "M5") mode = MixType.ExplodeAll;
        if (secondary.chipType == "M4V" || secondary.chipType == "M4H") mode = MixType.VH;
        if (secondary.chipType == "MTL") mode = MixType.PowerMigration;

        ReferenceValue<int> activeEffects = new ReferenceValue<int>(0);
        List<Chip> target = new List<Chip>();
        List<Slot> pausedSlots = new List<Slot>();
        
        if (mode == MixType.ExplodeAll)
        {
            // Every slot with a chip or a block is targeted, ordered by column X ascending and
            // then by Y descending within each column.
            Slot[] allSlots = MyBoard.GetSlots(false, false, false, true).Where((Slot slot) => slot.Chip || slot.Block).OrderBy((Slot slot) => slot.X).ThenByDescending((Slot slot) => slot.Y).ToArray();

            foreach (Slot slot in allSlots)
            {
                if (slot.Chip == Self || (secondary && slot.Chip && secondary == slot.Chip)) continue;
                if (slot.Chip && ChipsIdToSkipedByZipZap.Contains(slot.Chip.PowerId)) continue;

                if (slot.Chip) StartCoroutine(ZapAndCrush(slot.Chip, activeEffects));
                else StartCoroutine(ZapAndCrush(slot, activeEffects));
                yield return new WaitForSeconds(CrushAllSlotContinueDelay);
            }
        }
        else
        {
            IEnumerable<Slot> allSlots = MyBoard.GetSlots(false, false, false, true);

            foreach (Slot slot in allSlots)
            {
                // Skips empty slots, this chip, a caller-given partner, and chips that are
                // matching, destroying or not destroyable.
                if (!slot || !slot.Chip || slot.Chip == Self || ((slot.Chip == secondary) && !bRandomChip) || slot.Chip.Matching || slot.Chip.Destroying || slot.Chip.destroyable == false)
                {
                    continue;
                }

                
                if (slot.Chip.Color != secondary.Color)
                    continue;
                    
                if (slot.Chip && ChipsIdToSkipedByZipZap.Contains(slot.Chip.PowerId))
                    continue;

                // In VH and PowerMigration modes, chips with the m0 or m3 power are replaced
                // rather than crushed: VH picks M4V or M4H with even odds, and PowerMigration
                // copies the partner's chipType.
                if (mode == MixType.VH || mode == MixType.PowerMigration)
                {
                    if (slot.Chip.PowerId == (int)StockPowers.m0 ||
                        slot.Chip.PowerId == (int)StockPowers.m3)
                    {
                        string powerType = mode == MixType.PowerMigration ? secondary.chipType : (MyBoard.Generator.Range(0f, 1f) > 0.5f) ? "M4V" : "M4H";

                        StartCoroutine(ZapAndReplace(slot.Chip, activeEffects, powerType, target, true, pausedSlots));
                        yield return new WaitForSeconds(ZapReplaceContinueDelay);

                        continue;
                    }
                }

                StartCoroutine(ZapAndCrush(slot.Chip, activeEffects));
                yield return new WaitForSeconds(ZapCrushContinueDelay);
            }
        }

        if (m5ActivateAnimator)
            m5ActivateAnimator.SetBool("Done", true);
        // Started without waiting, so slot unpausing runs alongside the wait for the zap
        // coroutines below.
        StartCoroutine(UnblockAfterEffect(selfSlot, MixSlot, bRandomChip, m5ActivateView));

        // Waits until every launched ZapAndCrush or ZapAndReplace has decremented the shared
        // counter.
        while (activeEffects.Value > 0)
        {
            yield return null;
        }

        MonoService<SessionAssistant>.Instance.CurrentSession.EventCounter();

        foreach (Slot slot in pausedSlots)
        {
            slot.Paused = false;
        }

        // Created powerups are crushed one at a time, skipping any already destroyed, with a pause
        // on each slot and a delay between crushes.
        foreach (Chip chip in target)
        {
            if (chip && !chip.Destroying)
            {
                if (chip.Slot)
                    chip.Slot.Pause(CrushPowerupSlotPauseDuration);

                BroadcastChipScored(chip);
                MyBoard.Crush(chip.X, chip.Y, true);
                yield return new WaitForSeconds(CrushReplacedChipContinueDelay);
            }
        }

        Self.delayDestruction--;
        Self.Matching = false;
    }

    /// <summary>
    /// The generator's float result is truncated to an int to pick a slot index.
    /// </summary>
    Chip GetRandomChip(Slot[] slots)
    {
        int index = (int)MyBoard.Generator.Range(0f, (float)slots.Length);
        return slots[index].Chip;
    }
}
