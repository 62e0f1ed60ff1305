/*
 * A board block that holds a prize and releases it when broken. The prize is a chip color, a power
 * id and a count, picked from the board's vault group that matches the block's VaultGroupId. Each
 * absorb lowers Level at most once per session event. At zero, DestroyingRoutine plays the release
 * animation, and after SetOpenAnimationFinished the board's pre-settle step calls
 * OnAnimationSendChipsToTargets. That starts a coroutine that picks target slots, flies one chip
 * to each and replaces each slot's chip with a new prize chip. It then waits for the board to
 * settle and plays the clearance animation, whose Destroy event removes the block. A static list
 * of claimed slots and a static flying-chip counter are shared by all vaults, so regular targeting
 * skips slots another vault has claimed, and each vault waits for every chip in flight.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using SyleRex.TG.Tools;
using UnityEngine.Assertions;
using UnityEngine.Events;
using DG.Tweening;
using Random = UnityEngine.Random;

/// <summary>
/// Serializable prize description; the default constructor gives an Amount of 3, while the vault's
/// fallbacks pass 0.
/// </summary>
[Serializable]
public class VaultBlockPrize
{
    public ChipColor ChipColor;

    public int PowerId;

    public int Amount;

    public VaultBlockPrize(int amount = 3)
    {
        this.Amount = amount;
    }

    /// <summary>
    /// Copies the three fields into a new instance; the constructor's default amount is overwritten
    /// by the copied value.
    /// </summary>
    public VaultBlockPrize Clone()
    {
        return new VaultBlockPrize() {ChipColor = ChipColor, PowerId = PowerId, Amount = Amount};
    }
}

public class VaultBlock : IBlock
{
    [Header("Vault block")]
    [Space(10)]
    public Transform FlyingChipsRoot;
    public Vector3 ChipInitialScale = new Vector3(0.66f, 0.66f, 0.66f);
    
    [Space(10)]
    [Header("Timing Variables")]
    public float SlotPauseDuration = 0.1f;
    public float ChipsFlyDuration = 0.54f;
    /// <summary>
    /// Wait after a chip's flight ends before its target slot receives the new chip.
    /// </summary>
    public float DelayBeforeLandChipToSlot = 0.23f;
    /// <summary>
    /// Passed as the scale-down duration of the flight, during which the target chip is shrunk and
    /// the highlight ends.
    /// </summary>
    public float MinimizeAnimationOnChipTime = 0.35f;

    [Space(10)]
    [Header("Fx Prefab Names")]
    public string TargetChipHighlightPrefabName = "VaultBlockTileHighlight";
    public string VaultAnythingChipObjectName = "VaultAnythingChip";

    [Header("SFX Timings")]
    public float DelayLevel3DamageAudio = 0.11f;
    public float DelayLevel2DamageAudio = 0.11f;
    /// <summary>
    /// Delay for the open sound played when the chips are sent; defaults to 0.
    /// </summary>
    public float DelayChipsFlyAudio;

    private Animator _animator;
    private VaultBlockPrize _myPrize;
    private List<Slot> _vaultLocalTargets = new List<Slot>();
    /// <summary>
    /// Display-only chip shown while the vault opens; it is created without a target and recycled
    /// once the real flying chips launch.
    /// </summary>
    private VaultBlockFlyTowardChip _vaultPlaceHolderPiece;

    //This persists through all vaults.  This will stop overlapping targeting.
    private static List<Slot> _vaultStaticSharedTargets = new List<Slot>();

    /// <summary>
    /// Chips of this vault that are still in flight; each fly coroutine removes its own entry.
    /// </summary>
    private List<VaultBlockFlyTowardChip> _activeFlyingChips = new List<VaultBlockFlyTowardChip>();
    /// <summary>
    /// Static, so it counts the chips of every vault; any vault's Initialize resets it to zero, and
    /// the send coroutine waits until it reaches zero.
    /// </summary>
    private static int _activeFlyingChipCount;
    /// <summary>
    /// Read from and written to the block properties as "VaultGroupId"; selects the vault group the
    /// prize comes from.
    /// </summary>
    protected int _vaultGroupId;
    private int _prizesAmount;
    private bool _vaultFinishedOpenAnimation;
    /// <summary>
    /// -1 means no hit has been recorded; TakeDamage compares this with the session's event count
    /// to allow one hit per event.
    /// </summary>
    protected int _lastHitEventCount = -1;
    // Waits for AnimationEvents OnAnimationSendChipsToTargets to send chips
    private bool _waitToSendChips;
    /// <summary>
    /// True from the start of the send coroutine until the Destroy animation event;
    /// PerformPreSettleOperation waits on it.
    /// </summary>
    private bool _doingPresettleOperations;
    
    public override int BlockingResolutionPriority
    {
        get { return 700; }
    }


    /// <summary>
    /// If the open animation has finished, this starts the send. StartCoroutine runs the send
    /// coroutine up to its first yield at once, so _doingPresettleOperations is already true when
    /// WaitWhile first checks it, and the pre-settle step waits until the vault is destroyed.
    /// Otherwise it waits only if a send is already running.
    /// </summary>
    public override IEnumerator PerformPreSettleOperation()
    {
        if (_vaultFinishedOpenAnimation)
        {
            _vaultFinishedOpenAnimation = false;
            OnAnimationSendChipsToTargets();
        }

        yield return new WaitWhile(() => _doingPresettleOperations);
    }

    public override void Initialize()
    {
        base.Initialize();

        _doingPresettleOperations = false;

        InitializePrizes();

        RefreshSprite();

        // Resets the counter that all vaults share, whenever any vault initializes.
        _activeFlyingChipCount = 0;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Releases this vault's claimed slots from the shared list so that other vaults can target
        // them.
        CleanSharedTargets();
    }

    public override BoardData.BlockData BlockData
    {
        get
        {
            // Only the group id is stored as a property, written as a decimal string.
            return new BoardData.BlockData()
            {
                Id = name,
                Group = GroupId,
                Level = Level,
                Properties = new Dictionary<string, string>()
                {
                    {"VaultGroupId", _vaultGroupId.ToString()},
                }
            };
        }

        set
        {
            base.BlockData = value;

            if (value.Properties != null)
            {
                // Reset before parsing: a missing, empty or unparsable value leaves the id at 0,
                // since int.TryParse writes 0 on failure. With null Properties the previous id is
                // kept.
                _vaultGroupId = 0;
                
                value.Properties.TryGetValue("VaultGroupId", out string groupId);

                if (!string.IsNullOrEmpty(groupId))
                {
                    int.TryParse(groupId, out _vaultGroupId);
                }
            }

            RefreshSprite();
        }
    }

    private void CleanSharedTargets()
    {
        if (_vaultStaticSharedTargets != null && _vaultLocalTargets != null)
        {
            // Removes each shared entry that equals a slot in this vault's local targets.
            _vaultStaticSharedTargets.RemoveAll(slot => _vaultLocalTargets.Contains(slot));
        }
    }

    protected override void LogicalDestroy()
    {
        // Slots are paused only while the block is active, for 0.1 s each with the default
        // SlotPauseDuration.
        if (isActiveAndEnabled == true && gameObject.activeInHierarchy)
        {
            foreach (Slot slot in slots)
            {
                slot.Pause(SlotPauseDuration, false);
            }
        }
        
        base.LogicalDestroy();
    }


    public override void ViewRefreshed()
    {
        // Each view refresh reads the Animator again from the new view and pushes Level and the
        // prize count into it, with enabled turned off around the writes.
        _animator = activeView.GetComponent<Animator>();
        _animator.enabled = false;
        _animator.SetInteger("Level", Level);
        _animator.SetInteger("Prizes", _prizesAmount);
        _animator.enabled = true;
        
    }

    protected override IEnumerator DestroyingRoutine()
    {
        // The Destroy trigger from the view's animation does the actual removal: logical destroy,
        // release of the pre-settle wait, then destruction of the object.
        var events = activeView.GetComponent<AnimationEvents>();
        events.onTrigger += (t) =>
        {
            if (t == "Destroy")
            {
                if (_activeFlyingChips.Any())
                {
                    Debug.LogError("VaultDestoryed with _activeFlyingChips > 0");
                }

                if (_vaultLocalTargets.Any())
                {
                    Debug.LogError("VaultDestoryed with _vaultLocalTargets > 0");
                }

                LogicalDestroy();
                _doingPresettleOperations = false;

                Destroy(gameObject);
            }
        };

        // Arms OnAnimationSendChipsToTargets so the prize is sent once; Level 0 and ReleaseContent
        // start the opening animation.
        _waitToSendChips = true;
        _animator.SetInteger("Level", 0);
        _animator.SetTrigger("ReleaseContent");
        
        yield return null;
    }

    private void InitializePrizes()
    {
        if (Board.Active != null && Board.Active.Data.VaultGroups != null)
        {
            // The prize comes from the active board's vault group with this block's id;
            // GetRandomPrize chooses it.
            VaultBlockGroup _prizeGroup = Board.Active.Data.VaultGroups.Find(vault => vault.Id == _vaultGroupId);
            if (_prizeGroup != null)
            {
                _myPrize = _prizeGroup.GetRandomPrize();
            }
            else
            {
                // A missing group gives a prize of 0 chips, so later code still has a non-null
                // prize.
                _myPrize = new VaultBlockPrize(0);
                Debug.LogError("Vault can't find vault prizes with VaultGroupId: " + _vaultGroupId);
            }

            _prizesAmount = _myPrize.Amount;

            _animator.SetInteger("Prizes", _prizesAmount);
        }
        else
        {
            _myPrize = new VaultBlockPrize(0);
            Log.Error("Board.Active == null && Board.Active.Data.VaultGroups == null");
        }
    }

    public void SetOpenAnimationFinished()
    {
        _vaultFinishedOpenAnimation = true;
    }

    public void CreateVaultPlaceholderChip()
    {
        // The prize is created on demand when this runs before Initialize has set it.
        if (_myPrize == null)
        {
            InitializePrizes();
        }

        // Marks the open animation as finished, which makes the next PerformPreSettleOperation
        // send the chips.
        SetOpenAnimationFinished();

        // A temporary chip only supplies the view and the power id; it is recycled right after the
        // placeholder has copied them.
        Chip chip = GetChip(_myPrize.ChipColor, _myPrize.PowerId, Vector3.zero);
        if (chip)
        {
            GameObject tempObject = FlyingChipsRoot.gameObject.Retrieve(VaultAnythingChipObjectName);
            if (tempObject)
            {
                _vaultPlaceHolderPiece = tempObject.gameObject.GetComponent<VaultBlockFlyTowardChip>();
                if (_vaultPlaceHolderPiece)
                {
                    // Null target: the placeholder is display-only and never flies.
                    _vaultPlaceHolderPiece.Initialize(chip.View, chip.PowerId, null, ChipInitialScale, "Foreground");
                }
                else
                {
                    Log.Error("Can't get VaultBlockFlyTowardChip Component ");
                }
            }

            chip.gameObject.Recycle();
        }
        else
        {
            Log.Error($"Can't get reference chip for Color {_myPrize.ChipColor} PowerId {_myPrize.PowerId}");
        }
    }

    /// <summary>
    /// Places Flying Chips and makes them fly toward vault targets
    /// </summary>
    public void OnCreateFlyingChips()
    {
        if (_myPrize == null)
        {
            InitializePrizes();
        }

        // Fills _vaultLocalTargets with up to _prizesAmount slots and claims them in the shared
        // list; fewer slots than prizes means fewer flying chips.
        GetTargets(_prizesAmount, ref _vaultLocalTargets);

        Chip chip = GetChip(_myPrize.ChipColor, _myPrize.PowerId, Vector3.zero);
        if (chip)
        {
            // One flying chip per target, each carrying the reference chip's view and power id, is
            // counted in both the local list and the static counter.
            for (int targetIndex = 0; targetIndex < _vaultLocalTargets.Count; targetIndex++)
            {
                GameObject tempObject = FlyingChipsRoot.gameObject.Retrieve(VaultAnythingChipObjectName);
                if (tempObject)
                {
                    VaultBlockFlyTowardChip _flyingChip = tempObject.gameObject.GetComponent<VaultBlockFlyTowardChip>();
                    if (_flyingChip)
                    {
                        _flyingChip.Initialize(chip.View, chip.PowerId, _vaultLocalTargets[targetIndex],
                            ChipInitialScale, "Foreground");
                        _activeFlyingChips.Add(_flyingChip);
                        _activeFlyingChipCount++;
                    }
                    else
                    {
                        Log.Error("Can't get VaultBlockFlyTowardChip Component ");
                    }
                }
            }

            chip.gameObject.Recycle();
        }
        else
        {
            Log.Error($"Can't get reference chip for Color {_myPrize.ChipColor} PowerId {_myPrize.PowerId}");
        }
    }


    /// <summary>
    /// Returns chip from ContentAssistant.
    /// </summary>
    public Chip GetChip(ChipColor chipColor, int powerId, Vector3 position)
    {
        string newPrefabName = "None";

        // Power chips use the reference chip's type name, with the requested color appended unless
        // the reference's color is one of the four that can't be colored. Plain chips use
        // "FoodChip" followed by the color's enum name.
        if (powerId > 0)
        {
            Chip referenceChip = MonoService<ContentAssistant>.Instance.ChipById[powerId];

            if (referenceChip == null)
            {
                return null;
            }

            newPrefabName = referenceChip.chipType + ((referenceChip.Color != ChipColor.NonMatching &&
                                                       referenceChip.Color != ChipColor.MatchOnPowerId &&
                                                       referenceChip.Color != ChipColor.JamBarrel &&
                                                       referenceChip.Color != ChipColor.CoffeeSack) // Can't be colored.
                ? chipColor.ToString()
                : String.Empty);
        }
        else
        {
            newPrefabName = "FoodChip" + chipColor;
        }

        // The object is renamed to the prefab name built above before its Chip component is
        // returned.
        GameObject item = MonoService<ContentAssistant>.Instance.GetPooledItem(newPrefabName, position);
        item.name = newPrefabName;
        return item.GetComponent<Chip>();
    }

    public void OnAnimationSendChipsToTargets()
    {
        // Proceeds at most once per DestroyingRoutine; a second call only logs.
        if (_waitToSendChips)
        {
            _waitToSendChips = false;
            StartCoroutine(DoSendChipsAndDestroyVault());
        }
        else
        {
            Debug.LogError("OnAnimationSendChipsToTargets already sent");
        }
    }

    public IEnumerator DoSendChipsAndDestroyVault()
    {
        // Holds the board's pre-settle step until the Destroy animation event clears this flag.
        _doingPresettleOperations = true;

        if (MonoService<AudioAssistant>.Instance)
        {
            MonoService<AudioAssistant>.Instance.ShotDelay("sfx_hmc_vault_open_full_2", DelayChipsFlyAudio);
        }

        OnCreateFlyingChips();
        yield return null; // to allow other block transitions to fire first
        OnAnimationHighlightTargets();

        if (_vaultPlaceHolderPiece)
        {
            // The placeholder is removed once the real chips exist to take its place visually.
            _vaultPlaceHolderPiece.gameObject.Recycle();
        }

        for (int i = 0; i < _activeFlyingChips.Count; i++)
        {
            // Each flight runs as its own coroutine, so all the chips fly at once.
            StartCoroutine(DoOnAnimationSendChipsToTargets(_activeFlyingChips[i]));
        }

        // wait till chips fly to the targets
        yield return new WaitWhile(() => _activeFlyingChipCount > 0);

        // wait till targets will not be settled
        yield return new WaitWhile(() => !Board.GetIsSettled());

        // Claims are released only after every chip has landed and the board has settled, so no
        // other vault picks these slots while they change. PlayClearence leads to the Destroy
        // event.
        CleanSharedTargets();
        _animator.SetTrigger("PlayClearence");
    }

    public void OnAnimationHighlightTargets()
    {
        for (var i = 0; i < _activeFlyingChips.Count; i++)
        {
            if (_activeFlyingChips[i] && _activeFlyingChips[i].Target)
            {
                // The highlight is placed at the target's position, moved 0.01 toward negative z.
                // Its VaultHighlightFx is stored on the flying chip so that the flight can end it.
                GameObject effectObject = _activeFlyingChips[i].Target.gameObject.Retrieve(
                    TargetChipHighlightPrefabName,
                    _activeFlyingChips[i].Target.transform.position + new Vector3(0, 0, -0.01f));
                if (effectObject)
                {
                    var tempHighlight = effectObject.GetComponentInChildren<VaultHighlightFx>(true);

                    // An older highlight still attached to the chip is played out before it is
                    // replaced.
                    if (_activeFlyingChips[i].MyVaultHighlightFx != null)
                    {
                        Debug.LogError("_activeFlyingChips[i].MyVaultHighlightFx there was lingering FX");
                        _activeFlyingChips[i].MyVaultHighlightFx.PlayOutro();
                    }

                    _activeFlyingChips[i].MyVaultHighlightFx = tempHighlight;
                }
            }
        }
    }

    /// <summary>
    /// Flies chip to target.
    /// </summary>
    public IEnumerator DoOnAnimationSendChipsToTargets(VaultBlockFlyTowardChip FlyingChip)
    {
        FlyingChip.VaultTrailEmiter.SetActive(true);

        if (FlyingChip.Target && FlyingChip.Target.Chip)
        {
            // The target's current chip is protected during the flight, so it stays until this
            // coroutine swaps it.
            FlyingChip.Target.Chip.MarkUndestroyable();
        }

        Slot targetSlot = FlyingChip.Target;
        
        if (targetSlot)
        {
            // mimimizeDuration is the scale-down time of the flight. onTrigger shrinks the target
            // chip and plays out the highlight, and the yield waits for the whole flight.
            float mimimizeDuration = MinimizeAnimationOnChipTime;
            //FlyToSlot
            yield return StartCoroutine(FlyingChip.gameObject.FlyTowardsAndScaleToTarget(targetSlot.transform,
                ChipsFlyDuration, blockScaleFactorOnCome: 3f,
                scaleDownDuration: mimimizeDuration,
                onTrigger: () =>
                {
                    if (FlyingChip.Target.Chip)
                    {
                        FlyingChip.Target.Chip.PlayMinimizeAnimation();
                    }

                    if (FlyingChip.MyVaultHighlightFx)
                    {
                        FlyingChip.MyVaultHighlightFx.PlayOutro();
                    }
                }));

            // With the defaults, a chip lands 0.54 s of flight plus 0.23 s after it starts. The
            // old chip is then made destroyable again and recycled, and a new chip with the flying
            // chip's color and power id is created at the slot's coordinates.
            yield return new WaitForSeconds(DelayBeforeLandChipToSlot);
            if (FlyingChip.Target.Chip)
            { 
                FlyingChip.Target.Chip.MarkDestroyable();
            }

            if (targetSlot && targetSlot.Block && !targetSlot.Block.AllowsChipInSlot)
            {
                Debug.LogError("Block targeted");
            }

            if (targetSlot && targetSlot.Chip){
                targetSlot.Chip.gameObject.Recycle();
            }

            Board.Active.CreateChip(targetSlot.X, targetSlot.Y, FlyingChip.primaryView.Value.Color, FlyingChip.PowerId, true);

            // The slot is unclaimed as soon as its chip has been replaced.
            _vaultStaticSharedTargets.RemoveAll(slot => slot == targetSlot);
        }
        else
        {
            Log.Error("targetSlot is null");
        }

        // The list and the counter are updated per chip; when the static counter reaches zero, the
        // waiting send coroutines continue.
        if (FlyingChip)
        {
            _activeFlyingChips.Remove(FlyingChip);
            _activeFlyingChipCount--;
        }

        if (FlyingChip.Target)
        {
            _vaultLocalTargets.Remove(FlyingChip.Target);
        }

        FlyingChip.gameObject.Recycle();
    }

    /// <summary>
    /// Returns vault targets.
    ///   First it takes tutorial targets if there are set.
    ///   Uses amount of tutorial target if not enough - takes regular...
    /// </summary>
    private void GetTargets(int targetsAmount, ref List<Slot> targets)
    {
        // Targets left over from an earlier send are kept and claimed again in the shared list
        // below.
        if (targets.Count > 0)
        {
            Debug.LogError($"_vaultLocalTargets has {_vaultLocalTargets.Count} targets left");
        }

        for (int i = 0; i < targetsAmount; i++)
        {
            // Tutorial targets are read from the cut-scene data "VaultTargets" and consumed from
            // the front, so the stored list shrinks across calls.
            if (MonoService<CutSceneManager>.Instance.persistentData.TryGetValue("VaultTargets", out var result)
                && result is List<int2> tutorialTargets && tutorialTargets.Count > 0)
            {
                int2 targetPos = tutorialTargets[0];
                tutorialTargets.RemoveAt(0);

                Slot slot = Board.Active[targetPos.x, targetPos.y];

                // A null slot decrements i, so the same index is tried again with the next
                // tutorial entry; the entry is still consumed.
                if (slot == null)
                {
                    Debug.LogError("Tutorial Targets.  Slot for the Vault target is a null, skiping the activation for target: " + targetPos);
                    --i;
                }
                else
                {
                    if (slot && slot.Block && !slot.Block.AllowsChipInSlot)
                    {
                        Log.Error("Tutorial Targets. Block was targeted by a vault. Is it OK?");
                    }

                    targets.Add(slot);
                }
                continue;
            }

            // Once no tutorial targets remain, the rest come from regular selection in one call.
            // With 3 prizes and one tutorial slot, i is 1, so 2 regular slots are requested and
            // the loop stops.
            var filteredTargets = GetVaultRegularTargets(targetsAmount - i);
            targets.AddRange(filteredTargets);
            break;
        }

        // Every slot in targets, tutorial or regular, is claimed for all vaults.
        _vaultStaticSharedTargets.AddRange(targets);
    }

    private IEnumerable<Slot> GetVaultRegularTargets(int amount)
    {
        // Candidates are slots that no vault has claimed, that hold a chip not being destroyed,
        // and that have no block or a block that allows a chip.
        var possibleSlots = Board.Active.GetSlots(false, false, false, true, true)
            .Where(slot => 
                !_vaultStaticSharedTargets.Contains(slot) && 
                (slot.Chip && (slot.Chip.Destroying == false) 
                    && (slot.Block == null || slot.Block.AllowsChipInSlot)));
    
        // Uncovered food slots come first, then the standard minigame food order ascending. Next,
        // slots whose chip is not an unmet target color come before those whose chip is. A random
        // value from the board's generator breaks ties. The sequence is lazy and is evaluated when
        // the caller adds it.
        IEnumerable<Slot> filteredTargets = possibleSlots
            .OrderByDescending(s => IsNonCoveredFoodSlot(s))
            .ThenBy(s => IMinigame.StandardFoodOrderForMinigameChip(s))
            .ThenBy(s => IsUnmetTargetChip(s)) // Ensure the chip will contribute towards the goal
            .ThenByDescending(chip => Board.Active.Generator.Range(0, 10000)) // Random target selection
            .Take(amount);

        return filteredTargets;
    }

    private bool IsNonCoveredFoodSlot(Slot s)
    {
        // Block == false uses Unity's object comparison, so a missing or destroyed block counts as
        // uncovered.
        return IsFoodSlot(s) && s.Block == false;
    }
    
    private bool IsFoodSlot(Slot s)
    {
        // A food slot has a destroyable chip and either no block or a block that allows a chip.
        return s && s.Chip && s.Chip.destroyable
            && ((s.Block) ? s.Block.AllowsChipInSlot : true);
    }

    public bool IsUnmetTargetChip(Slot s)
    {
        // True when the chip's color matches any board target whose Count is still above zero.
        return s && s.Chip && Board.Active.Data.Targets
            .Where(target => target.Count > 0)
            .Any(target => target.Color == s.Chip.Color);
    }

    public override int GetHitScore()
    {
        // Hitting the vault adds no score.
        return 0;
    }

    public override int GetClearingScore()
    {
        return base.GetClearingScore();
    }

    public override void AbsorbChips(List<Chip> solution, bool bImmediateCrushChips = false)
    {
        // Any absorbed solution counts as one damage attempt; the chips themselves are ignored.
        TakeDamage();
    }

    public override bool CanAbsorb(Chip solution)
    {
        return true;
    }

    /// <summary>
    /// Crushing has no effect; only absorbing damages the vault.
    /// </summary>
    public override void BlockCrush(bool force)
    {
        //do nothing
        return;
    }

    public override bool EffectCrushable()
    {
        return false;
    }

    private void TakeDamage(bool isForceDamage = false)
    {
        // No damage once the board's burn-down has started.
        if (Board.BurnDownStartedOnThisBoard)
        {
            return;
        }

        // One hit per session event: two absorbs during event 5 lower Level once, unless forced. A
        // vault that is already destroying ignores all hits.
        if (destroying || (_lastHitEventCount == MonoService<SessionAssistant>.Instance.CurrentSession.EventCount && !isForceDamage))
        {
            return;
        }

        _lastHitEventCount = MonoService<SessionAssistant>.Instance.CurrentSession.EventCount;

        Level--;

        // At 0 the destroy routine starts and destroying blocks further hits; above 0 the animator
        // gets the new Level and a hit sound plays.
        if (Level == 0)
        {
            destroying = true;
            StartCoroutine(DestroyingRoutine());
        }
        else if (Level > 0)
        {
            _animator.SetInteger("Level", Level);

            PlayHitSound();
        }
    }

    public void PlayHitSound()
    {
        if (MonoService<AudioAssistant>.Instance)
        {
            // The clip depends on the Level left after the hit, 2 or 1; any other level plays
            // nothing.
            if (Level == 2)
            {
                MonoService<AudioAssistant>.Instance.ShotDelay("sfx_hmc_vault_hit_hmc", DelayLevel3DamageAudio);
            }
            else if (Level == 1)
            {
                MonoService<AudioAssistant>.Instance.ShotDelay("sfx_hmc_vault_hit_dial", DelayLevel3DamageAudio);
            }
        }
    }

    public override bool CanBeCrushedByNearSlot()
    {
        return true;
    }
}
