/*
 * A board block that takes chips of its collect color, loses health from hits, and can stay locked
 * until linked blocks are destroyed. The BlockData setter reads the sequence ids and countdown and
 * subscribes to Messenger destroy channels; each linked destruction counts down until the block
 * unlocks. Enabling a view triggers one-frame-deferred setup of the label, animator, event hooks
 * and sorting layers. AbsorbChips tags chips with a BasketCollector aimed at this block, and
 * CollectBegin/CollectEnd keep a counter that DestroyingRoutine waits on before playing the
 * destroy animation. A separate _level counter serves the minigame interface and is not tied to
 * Level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using TMPro;

public class BasketBlock : IBlock, IBasketMinigameTargetable {
    /// <summary>
    /// The setter discards its value, so the minigame color always comes from CollectType.
    /// </summary>
    ChipColor IBasketMinigameTargetable.Color { get => CollectType; set { } }

    bool IBasketMinigameTargetable.CanAbsorb(Chip chip) {
        return CanAbsorb(chip);
    }

    bool IBasketMinigameTargetable.IsCompleted() {
        // Reads only _level, which is copied from Level at view initialization and lowered by
        // CollectTarget, so completion is independent of the block's real health.
        return _level < 1;
    }

    void IBasketMinigameTargetable.CollectTarget(int target) {
        // Subtracts from _level only; Level and the health label stay unchanged.
        _level -= target;
    }

    Animator anim;
    public float ShrinkTarget = 1f;
    public ChipColor CollectType = ChipColor.Multicolor;

    public string crush_effect;

    public TextMeshPro healthLabel;

    public string sequenceId = string.Empty;
    public string linkedSequenceId = string.Empty;
    public int countdown = 1;

    public string ChipRelayerName = "SlotFront";
    public int ChipRelayerValue = 4;

    public bool IsDestroying => destroying;

    bool enabledInSequence = true;
    public bool EnabledInSequence {
        get {
            return enabledInSequence;
        }
        set {
            enabledInSequence = value;
            if(anim) {
                anim.SetBool("Activate", enabledInSequence);
            }
        }
    }

    public Vector3 Target {
        get {
            // Resolved through activeView on every read, with no caching.
            return activeView.transform.FindDeep("Target").position;
        }
    }

    /// <summary>
    /// Session event count of the last accepted hit; TakeDamage ignores further unforced hits in
    /// the same event.
    /// </summary>
    int lastHitEventCount = 0;

    /// <summary>
    /// Guards against subscribing twice, since both OnEnable and the BlockData setter call
    /// TryListening.
    /// </summary>
    bool hasLinkedListener;

    public override BoardData.BlockData BlockData {
        get {
            return new BoardData.BlockData {
                Id = name,
                Group = GroupId,
                Level = Level,
                Properties = new Dictionary<string,string> {
                    {"SequenceId", sequenceId},
                    {"LinkedSequenceId", linkedSequenceId},
                    {"Countdown", countdown.ToString()}
                }
            };
        }
        set {
            // Unsubscribes while linkedSequenceId still holds the old ids; once the new value is
            // read, the old channel names could no longer be rebuilt for removal.
            RemoveLinkedDestroyListener();

            base.BlockData = value;
            
            if(null != value.Properties) {
                // TryGetValue leaves the out value null when a key is missing; the next lines turn
                // null ids into empty strings and keep the previous countdown.
                value.Properties.TryGetValue("SequenceId", out sequenceId);
                value.Properties.TryGetValue("LinkedSequenceId", out linkedSequenceId);

                string countdownText;
                value.Properties.TryGetValue("Countdown", out countdownText);

                sequenceId = null == sequenceId ? string.Empty : sequenceId;
                linkedSequenceId = null == linkedSequenceId ? string.Empty : linkedSequenceId;
                countdown = null == countdownText ? countdown : countdownText.ToInt();
            }

            // No linked ids means the block starts active; any linked id keeps it locked until the
            // countdown runs out.
            EnabledInSequence = linkedSequenceId == string.Empty;

            TryListening();
            
            UpdateHealthLabel();
        }
    }

    public override void Initialize() {
        base.Initialize();
        
        // Marks the current event as already hit, so damage arriving in the same event as
        // initialization is ignored.
        lastHitEventCount = MonoService<SessionAssistant>.Instance.CurrentSession.EventCount;
    }

    int collecting = 0;
    /// <summary>
    /// Counts overlapping collections: Crush turns on only on the first begin (and not while
    /// destroying) and off only when the count falls back to zero, so two begins and one end leave
    /// it on.
    /// </summary>
    public void CollectBegin() {
        if(collecting == 0 && !destroying) {
            anim.SetBool("Crush", true);
        }
        collecting++;
    }

    public void CollectEnd() {
        collecting--;
        if(collecting == 0) {
            anim.SetBool("Crush", false);
        }
    }

    protected override void LinkedInitializeImplementation() {
        UpdateHealthLabel();
        RefreshSprite();
    }

    public override void ViewRefreshed() {
        base.ViewRefreshed();
        EnabledInSequence = linkedSequenceId == string.Empty;
    }

    Coroutine initializeNextFrame;
    /// <summary>
    /// Stops any pending deferred setup so only the most recently enabled view is initialized.
    /// </summary>
    public void ViewEnabled(GameObject viewEnabled) {
        if(null != initializeNextFrame) {
            StopCoroutine(initializeNextFrame);
        }
        initializeNextFrame = StartCoroutine(NextFrameInitialize(viewEnabled));
    }

    IEnumerator NextFrameInitialize(GameObject viewEnabled) {
        // Waits one frame before searching the view's children.
        yield return null;

        if(viewEnabled != null) {
            var broadcaster = viewEnabled.GetComponentInChildren<ChipColorBroadcaster>();
            if(broadcaster) {
                broadcaster.primaryColor.Value = CollectType;
            }
            healthLabel = viewEnabled.GetComponentInChildren<TextMeshPro>(true);
            UpdateHealthLabel();

            anim = viewEnabled.GetComponentInChildren<Animator>();

            var events = viewEnabled.GetComponentInChildren<AnimationEvents>();
            if(events) {
                // Clearing the handlers first stops repeated enables from stacking handlers; only
                // the "decrement" animation event is handled, and it refreshes the label.
                events.onTrigger = null;
                events.onTrigger += (string trigger) => {
                    switch(trigger) {
                        case "decrement" : {
                            UpdateHealthLabel();
                            break;
                        }
                    }
                };
            }

            EnabledInSequence = linkedSequenceId == string.Empty;

            AdjustLayers();
            
            var floatwrapper = viewEnabled.GetComponent<FloatWrapper>();
            if(floatwrapper) {
                ShrinkTarget = floatwrapper.IAmAFloat;
            }
        }

        // Runs even when the view is null, so the minigame counter is always reset to Level.
        _level = Level;

        initializeNextFrame = null;
    }

    protected override void Awake() {
        base.Awake();

        // Includes inactive children so views that are enabled later still report through
        // ViewEnabled.
        var loadOnEnables = GetComponentsInChildren<LoadOnEnable>(true);

        foreach (var loadOnEnable in loadOnEnables) {
            loadOnEnable.onEnableListener += ViewEnabled;
        }
    }

    public void UpdateHealthLabel() {
        if(healthLabel) {
            healthLabel.text = Level + "";
        }
    }

    protected override void OnEnable() {
        base.OnEnable();

        TryListening();

        // Each enable clears the chips that were excluded from later solutions.
        _chipsNotBeAbsorbed.Clear();
    }

    protected virtual void TryListening() {
        if(linkedSequenceId != string.Empty && !hasLinkedListener) {
            hasLinkedListener = true;
            
            // Ids are separated by '|'; "a|b" subscribes to "BasketBlock.Destroy.a" and
            // "BasketBlock.Destroy.b", and each broadcast on either channel counts down once.
            var linkedIds = linkedSequenceId.Split('|');
            foreach (var id in linkedIds)
            {
                Messenger.AddListener("BasketBlock.Destroy." + id, OnLinkedItemDestroyed);
            }
        }
    }

    protected override void OnDisable() {
        base.OnDisable();

        RemoveLinkedDestroyListener();
    }

    void OnLinkedItemDestroyed() {
        if(!EnabledInSequence) {
            // Counts down only while locked; at zero or below the block unsubscribes and unlocks,
            // so a countdown of 2 needs two broadcasts.
            if((--countdown) <= 0) {
                RemoveLinkedDestroyListener();
                EnabledInSequence = true;
            }
        }
    }

    private void RemoveLinkedDestroyListener() {
        if(hasLinkedListener) {
            hasLinkedListener = false;
            var linkedIds = linkedSequenceId.Split('|');
            foreach (var id in linkedIds)
            {
                Messenger.RemoveListener("BasketBlock.Destroy." + id, OnLinkedItemDestroyed);
            }
        }
    }

    protected override IEnumerator DestroyingRoutine() {
        // Interrupt eating chips
        destroying = true;
        // Setting destroying first makes CanAbsorb and CollectBegin refuse new chips; the loop
        // then waits for collections already running to end.
        while(collecting > 0) {
            yield return 0;
        }

        anim.SetBool("Destroy", true);

        AudioAssistant.Shot("BlockCrush");

        // Polls every frame until base layer 0 enters the "Destroy" state, then destroys the block
        // logically, runs the base routine and removes the GameObject.
        while(!anim.GetCurrentAnimatorStateInfo(0).IsName("Destroy")) {
            yield return 0;
        }
        LogicalDestroy();
        yield return base.DestroyingRoutine();
        Destroy(gameObject);
    }

    public override bool EffectCrushable() {
        return false;
    }

    public void TakeDamage(int amount, bool isForceDamage = false) {
        // Only one hit per session event counts unless isForceDamage is set; the event count is
        // recorded before the destroying check.
        if(lastHitEventCount == MonoService<SessionAssistant>.Instance.CurrentSession.EventCount && !isForceDamage) {
            return;
        }
        lastHitEventCount = MonoService<SessionAssistant>.Instance.CurrentSession.EventCount;
        
        if(destroying || gameObject == null) {
            return;
        }
        Level -= amount;

        // Clamps overkill: Level 2 hit for 3 gives -1, then 0, which takes the destroy path.
        if(Level < 0) {
            Level = 0;
        }
        UpdateHealthLabel();
        
        if(Level == 0) {
            // Broadcasts on sequenceId before destruction starts, so blocks linked to that id
            // count down.
            if(sequenceId != string.Empty) {
                Messenger.Broadcast("BasketBlock.Destroy." + sequenceId);
            }
            StartCoroutine(DestroyingRoutine());
        } else if(Level > 0) {
            AudioAssistant.Shot("BlockHit");
            // Only hits the block survives play the hit sound and broadcast OnBlockHit with the
            // damage amount.
            Messenger.Broadcast(Board.OnBlockHit, (IBlock)this, amount);
        }
    }

    public override void BlockCrush(bool force) {
    }

    /// <summary>
    /// Chips already sent to this basket by the food-plus-special path; any later solution
    /// containing one is skipped in full until OnEnable or BasketBlockAbsorbChip clears the set.
    /// </summary>
    HashSet<Chip> _chipsNotBeAbsorbed = new HashSet<Chip>();
    public override bool CanAbsorb(Chip chip) {
        if (destroying) {
            return false;
        }
        // A locked block absorbs nothing.
        if (chip.ProtectedByBlock() || !chip.destroyable || chip.IgnoreAbsorb || !EnabledInSequence) {
            return false;
        }
        // Multicolor baskets accept every color, and NonMatching chips are accepted by any basket.
        if (CollectType == ChipColor.Multicolor || CollectType == chip.Color || chip.Color == ChipColor.NonMatching) {
            return true;
        }
        return false;
    }

    public override void AbsorbChips(List<Chip> solution, bool bImmediateCrushChips = false) {
        // If any chip in the solution was excluded earlier, nothing in the solution is absorbed.
        if(solution.Any(chip => _chipsNotBeAbsorbed.Contains(chip))) {
            return;
        }

        // have SuperFood|NorvedexFood
        if (solution.Any(chip => chip.chipType == "SuperFood" || chip.chipType == "NorvedexFood"))
        {
            // have M5|M4V|M4H|MTL
            if (solution.Any(chip => chip.chipType == "MTL") || solution.Any(chip => chip.chipType == "M5") || solution.Any(chip => chip.chipType == "M4V") || solution.Any(chip => chip.chipType == "M4H"))
            {
                // Reached only when the solution holds SuperFood or NorvedexFood together with
                // MTL, M5, M4V or M4H; every absorbable chip is recorded for exclusion, and food
                // chips are never crushed immediately.
                foreach (Chip chip in solution)
                {
                    if (CanAbsorb(chip))
                    {
                        // SuperFood and NorvedexFood are absorbed without being crushed immediately
                        if (chip.chipType == "SuperFood" || chip.chipType == "NorvedexFood")
                        {
                            _chipsNotBeAbsorbed.Add(chip);
                            ChipAbsorption(chip, false);
                        }
                        // other chips can immediately be absorbed
                        else
                        {
                            _chipsNotBeAbsorbed.Add(chip);
                            ChipAbsorption(chip, bImmediateCrushChips);
                        }
                    }
                }

                return;
            }
        }

        // Default path: each absorbable chip is absorbed and follows the immediate-crush flag.
        foreach (Chip chip in solution) {
            if (CanAbsorb(chip)) {
                ChipAbsorption(chip, bImmediateCrushChips);
            }
        }
    }

    public void BasketBlockAbsorbChip(Chip chip, bool bImmediateCrushChips = false, int additionalChipCopies = 0) {
        // Direct absorption clears the exclusion set and the chip's IgnoreAbsorb flag and skips
        // CanAbsorb.
        _chipsNotBeAbsorbed.Clear();
        chip.IgnoreAbsorb = false;
        ChipAbsorption(chip, bImmediateCrushChips, additionalChipCopies);
    }

    private void ChipAbsorption(Chip chip, bool bImmediateCrushChips = false, int additionalChipCopies = 0)
    {
        // Protected chips are skipped. Otherwise the chip gets one collector entry per basket, and
        // repeat calls add to its Copies: absorbing the same chip with 1 and then 2 extra copies
        // leaves one entry with Copies 3.
        if (!chip.ProtectedByBlock())
        {
            SuperfoodCollector superfoodCollector = chip.GetComponent<SuperfoodCollector>();

            BasketCollector collector = chip.GetOrAddComponent<BasketCollector>();
            if (superfoodCollector)
            {
                collector.foodBeingEatenPrefab = superfoodCollector.foodBeingEatenPrefab;
            }
            if (!collector.targets.Any(target => target.Target == this))
            {
                collector.targets.Add(new BasketCollectorTarget() { Copies = additionalChipCopies, Target = this });
            }
            else
            {
                collector.targets.Find(target => target.Target == this).Copies += additionalChipCopies;
            }
            // Clone counts come from chip.Collector before the new collector is set as the chip's
            // override.
            collector.numOfClones = chip.Collector.numOfClones;
            collector.extraCloneCount = chip.Collector.extraCloneCount;
            chip.CollectorOverride = collector;

            if (bImmediateCrushChips)
            {
                Board.Crush(chip.X, chip.Y, true, true);
            }
        }
    }

    public override bool CanBeCrushedByNearSlot() {
        return false;
    }

    protected override void ReduceTargetCount() {
        // Tries the "Basket" target and, only if that reports false, the target named after this
        // block; "AnyBlock" is always reduced, matching MatchesTarget.
        if(!Board.ReduceTargetCount(ChipColor.Random, -1, "Basket")) {
            Board.ReduceTargetCount(ChipColor.Random, -1, name);
        }

        Board.ReduceTargetCount(ChipColor.Random, -1, "AnyBlock");
    }

    public override bool MatchesTarget(string targetType) {
        return targetType == "AnyBlock" || targetType == "Basket" || targetType == name;
    }

    /// <summary>
    /// Get the score that should be added to the board's total score when this object is
    /// destroyed as a result of a clearing
    /// </summary>
    /// <returns>The clearing score</returns>
    public override int GetClearingScore()
    {
        // Example: InitialHealth 3 and a hit score of 50 give 150.
        return InitialHealth * GetHitScore();
    }

    bool isLayerAdjusted = false;
    protected virtual void AdjustLayers() {
        if(isLayerAdjusted) {
            return;
        }

        var renderers = GetComponentsInChildren<Renderer>(true);

        var width = Board.Active != null ? Board.Active.Width : 9;

        // Picks the slot with the highest Y, breaking ties by the lowest X.
        var targetSlot = slots[0];
        if(slots.Count > 1) {
            foreach (var slot in slots) {
                if(slot.Y > targetSlot.Y || (slot.Y == targetSlot.Y && slot.X < targetSlot.X)) {
                    targetSlot = slot;
                }
            }
        }

        // Example: width 9 and slot X=2, Y=3 give ((30 + 7) * 10) = 370, added to every renderer's
        // sortingOrder and to ChipRelayerValue; isLayerAdjusted stops it being added twice.
        var layer = ((targetSlot.Y * 10) + (width - targetSlot.X)) * 10;
        foreach (var renderer in renderers) {
            renderer.sortingOrder += layer;
        }

        ChipRelayerValue += layer;
        isLayerAdjusted = true;
    }

    private int _level;
    /// <summary>
    /// Returns the minigame counter, not Level.
    /// </summary>
    public int GetLevel()
    {
        return _level;
    }
}
