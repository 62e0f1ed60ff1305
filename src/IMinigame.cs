/*
 * Base Unity component for a character's minigame during a match: it runs the end-of-match
 * burndown, resolves two-chip mixes, and offers slot-ordering helpers. InitiateMix must run before
 * any mix work, because it records the mix chips, their slots and the midpoint, and derives the
 * mix effect string and norvedex flag that DoM5Mix and ZapAndCreateFood read. Burndown and the M5
 * mix both set the session's IsPaused while they run, clear it before their final wait for the
 * board to settle, and write their food count into the session's eatenFood. Update destroys the
 * component once the session stops playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class IMinigame : MonoBehaviour
{
    /// <summary>
    /// Board of the current session, captured in Awake.
    /// </summary>
    protected Board currentBoard;
    protected TBCharacter _tbchar;
    /// <summary>
    /// Food count built up by DoM5Mix and copied into the session's eatenFood; burndown resets it
    /// to 0.
    /// </summary>
    protected int _eaten;
    protected string _mixEffect;
    protected bool _isBurndownActivation;
    /// <summary>
    /// Holds the running DoM5Mix while InitiateMix waits on it, and is null otherwise.
    /// </summary>
    protected Coroutine _m5MixCoroutine;

    public string SpecialActivationEffectName;
    public Dictionary<string, object> result = new();

    [Config("Delay between superfood collection in burndown and M5.")]
    public static float SuperfoodCollectDelay = 0.0125f;

    [Config("Delay between superfood spawns in burndown.")]
    public static float SuperfoodReplaceDelayBurndown = 0.1f;

    [Config("Delay between superfood spawns in m5.")]
    public static float SuperfoodReplaceDelayM5Mix = 0.0125f;
    /// <summary>
    /// Flight speed passed to every burndown zap.
    /// </summary>
    public static float EndGameSequenceZapSpeed = 10f;
    public bool IsBurndownActivation { get => _isBurndownActivation; set => _isBurndownActivation = value; }

    /// <summary>
    /// Mix chips and slots are set by InitiateMix; the slots are kept separately so DoM5Mix can
    /// still unpause them.
    /// </summary>
    private Chip mixChipA;
    private Chip mixChipB;
    private Slot mixSlotA;
    private Slot mixSlotB;
    private bool isNorvedexMix;
    /// <summary>
    /// Zap origin for the M5 mix, taken from InitiateMix's position argument.
    /// </summary>
    protected Vector3 mixMidPoint = Vector3.zero;
    protected virtual void Awake()
    {
        StopAllCoroutines();
        currentBoard = MonoService<SessionAssistant>.Instance.CurrentSession.Board;
    }

    protected virtual void OnDisable()
    {
        StopAllCoroutines();
    }

    public void Update()
    {
        // Remove the minigame once the session is no longer being played
        if (!MonoService<SessionAssistant>.Instance.IsPlaying)
        {
            // Destroying the object also runs OnDisable, which stops any burndown or mix sequence
            // still in progress.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Spends each remaining move on one zap from the move counter that turns a random plain chip
    /// into SuperFood. Once every zap has landed, it crushes all unprotected SuperFood one at a
    /// time, then the remaining power-ups. For example, with 5 moves and 3 candidate chips, three
    /// zaps run, moves drop from 5 to 2, and the loop stops because no candidates are left.
    /// </summary>
    public virtual IEnumerator ActivateBurndown()
    {
        List<Chip> validChips = new();
        List<Slot> slots = Board.Active.GetSlots(true, false, false, true).ToList();

        for (int i = 0; i < slots.Count; i++)
        {
            // Candidates are plain chips (PowerId 0) that are not under a block, are matchable and
            // are not already being destroyed.
            if (slots[i].Chip.PowerId == 0 &&
                !slots[i].Chip.ProtectedByBlock() &&
                slots[i].Chip.Matchable != MatchableItem.NullMatchable &&
                !slots[i].Chip.Destroying)
            {
                validChips.Add(slots[i].Chip);
            }
        }

        // A new GameObject carries only the favorite color and SuperFood type for the zap to copy.
        ChipViewComponent referenceChipView = new GameObject().AddComponent<ChipViewComponent>();
        referenceChipView.chipColor = TBSessionAssistant.Instance.CurrentCharacter.FavoriteColor;
        referenceChipView.chipType = nameof(SuperfoodAttribute.ChipType.SuperFood);

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = true;
        Vector3 zapOrigin = MovesCounterLocator.GetMoveCounterInFieldSpace();

        // The zap's completion callback decrements this counter; the lambda captures the local
        // variable, so the wait below sees each decrement.
        int zapsInFlight = 0;

        while (MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount > 0)
        {
            if (validChips.Count < 1)
            {
                // There are None left - halt early
                break;
            }

            // Pick a random endgame-option Chip...
            Chip chip = validChips[Game.Random.Range(0, validChips.Count)];
            if (chip)
            {
                chip.MarkUndestroyable();
                zapsInFlight++;
                // Zap it from the move counter and turn it into a superfood...
                StartCoroutine(Board.Active.PerformZapAndCreateSuperfood(zapOrigin, chip, referenceChipView,
                    referenceChipView, null, (int)SuperfoodAttribute.ChipType.SuperFood, false,
                    EndGameSequenceZapSpeed, () => zapsInFlight--));
                // Each pass removes one candidate, so the loop ends after at most as many passes
                // as there were candidates, even if moves remain.
                validChips.Remove(chip);

                // Burn down a move
                MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount--;
            }
            else
            {
                // A chip that tests false as a Unity object is dropped without spending a move.
                validChips.Remove(chip);
            }
            yield return new WaitForSeconds(SuperfoodReplaceDelayBurndown);
        }

        // Wait for all zaps to finish
        while (zapsInFlight > 0)
        {
            yield return new WaitForSeconds(0.25f);
        }

        ((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood = 0;
        _eaten = 0;

        // Collect SuperFoods going away...
        List<Chip> superfoodChips = new();
        // Slots are read again because the zaps have changed the chips on them.
        slots = Board.Active.GetSlots(true, false, false, true).ToList();

        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i].Chip.PowerId == (int)SuperfoodAttribute.ChipType.SuperFood &&
                !slots[i].Chip.ProtectedByBlock())
            {
                superfoodChips.Add(slots[i].Chip);
            }
        }

        foreach (Chip chip in superfoodChips)
        {
            Board.Active.Crush(chip.X, chip.Y, true);
            yield return new WaitForSeconds(SuperfoodCollectDelay);
        }


        // Collect any PowerUps
        List<Chip> powerupChips = new();
        slots = Board.Active.GetSlots(true, false, false, true).ToList();

        for (int i = 0; i < slots.Count; i++)
        {
            // PowerId 0 is excluded by the first test, and 10 and 20 are excluded explicitly;
            // these chips stay on the board.
            if (slots[i].Chip.PowerId > 0 &&
                slots[i].Chip.PowerId != 10 &&
                slots[i].Chip.PowerId != 20 &&
                !slots[i].Chip.ProtectedByBlock())
            {
                powerupChips.Add(slots[i].Chip);
            }
        }

        foreach (Chip chip in powerupChips)
        {
            // Power-ups are crushed in a single pass with no delay, unlike the SuperFood above.
            Board.Active.Crush(chip.X, chip.Y, true);
        }

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;

        // The coroutine only finishes once the board reports it is settled.
        yield return StartCoroutine(Utils.WaitFor(() => Board.Active.GetIsSettled(), 0.5f));
    }

    public virtual IEnumerator Initiate(Character character)
    {
        // The cast throws InvalidCastException if the character is not a TBCharacter.
        _tbchar = (TBCharacter)character;
        yield return 0;
    }

    /// <summary>
    /// Resets the session's eaten food to 0 and confirms activation; ActivateMix runs this by
    /// default.
    /// </summary>
    public virtual IEnumerator Activate()
    {
        ((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood = 0;
        // Confirm that the character ability was activated
        SharedCore.Messenger.Broadcast(TBSessionAssistant.TBEvents.CharacterAbilityActivationConfirmed);
        yield return null;
    }
    /// <summary>
    /// Reads both chips, so neither may be null. isNorvedexMix depends on PowerId alone, while the
    /// effect name comes from the chipType strings.
    /// </summary>
    protected void InitializeMixEffectString(Chip a, Chip b)
    {
        // Chip types are joined and then SuperFood and NorvedexFood are stripped, so the other
        // partner's type names the effect. For example, SuperFood + M4H gives "M4H", SuperFood +
        // SuperFood gives "SuperFood", NorvedexFood + M5 gives "M5", and SuperFood + NorvedexFood or
        // NorvedexFood + NorvedexFood gives "NorvedexFood".
        isNorvedexMix = a.PowerId == (int)SuperfoodAttribute.ChipType.NorvedexFood || b.PowerId == (int)SuperfoodAttribute.ChipType.NorvedexFood;
        _mixEffect = a.chipType + b.chipType;
        _mixEffect = _mixEffect.Replace(nameof(SuperfoodAttribute.ChipType.SuperFood), string.Empty);
        if (_mixEffect == string.Empty)
        {
            _mixEffect = nameof(SuperfoodAttribute.ChipType.SuperFood);
            return;
        }
        _mixEffect = _mixEffect.Replace(nameof(SuperfoodAttribute.ChipType.NorvedexFood), string.Empty);
        if (_mixEffect == string.Empty)
        {
            _mixEffect = nameof(SuperfoodAttribute.ChipType.NorvedexFood);
        }
    }
    /// <summary>
    /// Records the mix and derives its effect. For example, SuperFood + M5 gives "M5", which runs
    /// DoM5Mix to the end. Any other effect sets eatenFood directly and unpauses both mix slots.
    /// </summary>
    public virtual IEnumerator InitiateMix(Character character, Chip a, Chip b, Vector3 position)
    {
        _tbchar = (TBCharacter)character;
        mixChipA = a;
        mixSlotA = a ? a.Slot : null;
        mixChipB = b;
        mixSlotB = b ? b.Slot : null;
        mixMidPoint = position;

        InitializeMixEffectString(a, b);

        if (_mixEffect == nameof(SuperfoodAttribute.ChipType.M5))
        {
            _m5MixCoroutine = StartCoroutine(DoM5Mix());
            // Yielding the Coroutine object waits until DoM5Mix has completed.
            yield return _m5MixCoroutine;
            _m5MixCoroutine = null;
        }
        else
        {
            // Food credited for a non-M5 mix: 7 for NorvedexFood, 3 for SuperFood, 1 for anything
            // else. This path reads both chips' slots, so a and b must be non-null.
            ((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood = _mixEffect == nameof(SuperfoodAttribute.ChipType.NorvedexFood) ? 7 : _mixEffect == 
                nameof(SuperfoodAttribute.ChipType.SuperFood) ? 3 : 1;
            mixChipA.Slot.Paused = false;
            mixChipB.Slot.Paused = false;
        }
    }

    public virtual IEnumerator ActivateMix()
    {
        yield return StartCoroutine(Activate());
    }

    /// <summary>
    /// Turns the chip in one slot into SuperFood, or NorvedexFood in a norvedex mix. The shared
    /// counter is raised before the zap and lowered after it, so DoM5Mix can wait for every
    /// concurrent zap through one ReferenceValue.
    /// </summary>
    protected IEnumerator ZapAndCreateFood(Vector3 zapOriginate, Slot slot, SharedCore.ReferenceValue<int> activeEffects)
    {
        activeEffects.Value++;

        var gameObject = new GameObject();
        ChipViewComponent referenceChipView = gameObject.AddComponent<ChipViewComponent>();
        referenceChipView.chipColor = TBSessionAssistant.Instance.CurrentCharacter.FavoriteColor;

        referenceChipView.chipType = isNorvedexMix ? nameof(SuperfoodAttribute.ChipType.NorvedexFood) : nameof(SuperfoodAttribute.ChipType.SuperFood);


        // The zap runs as a coroutine owned by Board.Active, and this method waits for it before
        // lowering the counter.
        yield return Board.Active.StartCoroutine(Board.Active.PerformZapAndCreateSuperfood(zapOriginate,
            slot.Chip, slot.Chip.View, referenceChipView, null, isNorvedexMix ? (int)SuperfoodAttribute.ChipType.NorvedexFood : (int)SuperfoodAttribute.ChipType.SuperFood,
            forceContinuousTransition: true));


        activeEffects.Value--;
    }

    /// <summary>
    /// Plays the M5 crush effect from mixChipA's SuperfoodAttribute and turns every favorite-color
    /// chip into food, counting what is eaten. It then collects the food and crushes other
    /// power-ups. For example, 4 favorite-color chips with one under a block give _eaten 3, or 9 in
    /// a norvedex mix.
    /// </summary>
    protected virtual IEnumerator DoM5Mix(bool unpauseMixSlots = true)
    {
        SuperfoodAttribute superfoodAttribute = null;
        Animator m5CrushAnimator = null;

        if (mixChipA)
        {
            superfoodAttribute = mixChipA.GetComponent<SuperfoodAttribute>();
            if (superfoodAttribute)
            {
                GameObject m5CrushEffect = superfoodAttribute.KickoffVisualCrushEffectAroundMidpoint();
                if (m5CrushEffect)
                {
                    m5CrushAnimator = m5CrushEffect.GetComponent<Animator>();
                    if (m5CrushAnimator)
                    {
                        yield return StartCoroutine(ChipAttribute.BlockForEffect(m5CrushAnimator.gameObject));
                    }
                }
            }
        }
        // Two fixed updates pass between the crush effect and the board scan.
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();

        List<Chip> chips = new();
        List<Slot> slots = Board.Active.GetSlots(false, false, false, true).ToList();

        for (int i = 0; i < slots.Count; i++)
        {
            // Unlike the burndown scans, this one checks for a missing chip before reading its
            // properties.
            if (slots[i].Chip &&
                slots[i].Chip.Color == _tbchar.FavoriteColor &&
                slots[i].Chip.Matchable != MatchableItem.NullMatchable &&
                !slots[i].Chip.Destroying)
            {
                chips.Add(slots[i].Chip);
            }
        }

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = true;
        _eaten = 0;

        Vector3 mixWorldPosition = mixMidPoint;
        SharedCore.ReferenceValue<int> activeEffects = new(0);
        List<Slot> superfoods = new();
        List<Slot> powerups = new();
        foreach (Chip chip in chips)
        {
            if (!chip.ProtectedByBlock())
            {
                // Each unprotected chip counts 1, or 3 in a norvedex mix. Protected chips are still
                // converted or crushed but add nothing.
                _eaten += isNorvedexMix ? 3 : 1;
            }
            // Only PowerId 0 or 10 chips are turned into food. Existing SuperFood and NorvedexFood are
            // collected as they are, and every other power-up is crushed at the end without a
            // delay.
            if (chip.PowerId == 0 || chip.PowerId == 10)
            {
                chip.MarkUndestroyable();
                superfoods.Add(chip.Slot);
                // Zaps start one after another, spaced by SuperfoodReplaceDelayM5Mix, and all run
                // at the same time.
                StartCoroutine(ZapAndCreateFood(mixWorldPosition, chip.Slot, activeEffects));
                yield return new WaitForSeconds(SuperfoodReplaceDelayM5Mix);
            }
            else if (chip.PowerId == (int)SuperfoodAttribute.ChipType.SuperFood || chip.PowerId == (int)SuperfoodAttribute.ChipType.NorvedexFood)
            {
                superfoods.Add(chip.Slot);
            }
            else
            {
                powerups.Add(chip.Slot);
            }
        }

        // Passing false lets an override keep the mix slots paused.
        if (unpauseMixSlots && mixSlotA)
        {
            mixSlotA.Paused = false;
        }
        if (unpauseMixSlots && mixSlotB)
        {
            mixSlotB.Paused = false;
        }

        if (m5CrushAnimator)
        {
            // Signals the crush animation to finish once every zap has been started.
            m5CrushAnimator.SetBool("Done", true);
        }

        // Checked every frame until the last ZapAndCreateFood has lowered the counter.
        while (activeEffects.Value > 0)
        {
            yield return 0;
        }
        foreach (Slot slot in superfoods)
        {
            slot.CrushSlot(createPowerup: false);
            yield return new WaitForSeconds(SuperfoodCollectDelay);
        }

        foreach (Slot slot in powerups)
        {
            slot.CrushSlot(createPowerup: false);
        }

        // The session is credited with at least 1 food, even when every matching chip was
        // protected or none matched.
        if (_eaten == 0)
        {
            ((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood = 1;
        }
        else
        {
            ((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood = _eaten;
        }
        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;

        // Both mix chips give back one delayDestruction count once the sequence is done.
        if (mixChipA)
        {
            mixChipA.delayDestruction--;
        }
        if (mixChipB)
        {
            mixChipB.delayDestruction--;
        }

        yield return StartCoroutine(Utils.WaitFor(() => Board.Active.GetIsSettled(), 0f));
    }

    public virtual IEnumerator HandlePreactivationMixEvents()
    {
        yield return null;
    }

    protected void ResetSlotDamageRules()
    {
        // The return values are discarded; only the calls' effects on the session matter.
        MonoService<SessionAssistant>.Instance.CurrentSession.EventCounter();
        MonoService<SessionAssistant>.Instance.CurrentSession.GetMovementId();
    }

    /// <summary>
    /// An empty or null effect gives an empty list, and so does any effect other than M4V, M4H or
    /// MTL. M4V and M4H return the target's column or row, sorted from the target outward.
    /// </summary>
    public virtual List<Slot> GetSlotsToAffect(Slot target, string mixEffect)
    {
        // This local list shadows the public result field.
        List<Slot> result = new();

        if (string.IsNullOrEmpty(mixEffect))
        {
            return result;
        }
        else if (mixEffect == nameof(SuperfoodAttribute.ChipType.M4V))
        {
            result = Board.Active.GetVerticalSlotsSortedFromEpicenter(target.X, target.Y, false).ToList();
        }
        else if (mixEffect == nameof(SuperfoodAttribute.ChipType.M4H))
        {
            result = Board.Active.GetHorizontalSlotsSortedFromEpicenter(target.X, target.Y, false).ToList();
        }
        else if (mixEffect == nameof(SuperfoodAttribute.ChipType.MTL))
        {
            // MTL uses the pattern of the favorite-color MTL prefab.
            GameObject prefab = MonoService<ContentAssistant>.Instance.GetPrefab(ResourceCategory.MTL, $@"MTL{_tbchar.FavoriteColor}");
            PatternBombAttribute bombAttribute = prefab.GetComponent<PatternBombAttribute>();
            foreach (DamageBehaviour detail in bombAttribute.damageDetails)
            {
                // Each offset is Location plus origin, added to the target position. For example,
                // Location (1,0) with origin (0,-1) at target (3,4) gives slot (4,3); the int
                // casts truncate toward zero.
                Vector2 xy = detail.Location + bombAttribute.origin;
                Slot slotAdd = Board.Active[target.X + (int)xy.x, target.Y + (int)xy.y];
                // Positions that return no slot are skipped.
                if (slotAdd)
                {
                    result.Add(slotAdd);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Ranks a slot for food: plain chip 0, PowerId 10 gives 1, PowerId 1 to 9 gives 2, and any
    /// other chip or an empty slot gives 3.
    /// </summary>
    public static int StandardFoodOrderForMinigameChip(Slot slot)
    {
        if (slot.Chip && slot.Chip.PowerId == 0)
        {
            return 0;
        }

        return StandardOrderForMinigameChip(slot) + 1;
    }

    /// <summary>
    /// PowerId 10 gives 0, PowerId 1 to 9 gives 1, and everything else gives 2, including plain
    /// chips, an empty slot and ids above 10.
    /// </summary>
    public static int StandardOrderForMinigameChip(Slot slot)
    {
        if (slot.Chip && slot.Chip.PowerId == 10)
        {
            return 0;
        }
        if (slot.Chip && slot.Chip.PowerId > 0 && slot.Chip.PowerId < 10)
        {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// A slot with both a block and a chip gets the standard order 0 to 2; every other slot gets
    /// 10, which is above all of those.
    /// </summary>
    public int BlockOrderForMinigame(Slot slot)
    {
        if (slot.Block && slot.Chip)
        {
            return StandardOrderForMinigameChip(slot);
        }

        return 10;
    }

    /// <summary>
    /// Only a SuperFood chip is replaced, by a new favorite-color chip at the same position whose
    /// power id comes from the board generator's Range(6, 8). A null slot or a slot without a chip
    /// is left alone.
    /// </summary>
    public static void ChangeSuperFoodIfNeed(Slot slot)
    {
        if (slot && slot.Chip && slot.Chip.PowerId == (int)SuperfoodAttribute.ChipType.SuperFood)
        {
            int powerId = Board.Active.Generator.Range(6, 8);
            Board.Active.CreateChip(slot.X, slot.Y, TBSessionAssistant.Instance.CurrentCharacter.FavoriteColor, powerId);
        }
    }
}
