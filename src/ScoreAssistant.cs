/*
 * Keeps the running game score and turns board events into score gains and floating score bubbles.
 * Awake subscribes a handler for each Messenger event and OnDestroy removes the same set, so the
 * two lists must change together. Most handlers compute a value, add it to the observable Score
 * and then start TryBubble, which spreads bubbles over frames using a counter that Update zeroes
 * each frame. Matched solutions are scaled by a cascade multiplier tied to the session's swap
 * event. The first solution of a swap uses 1, and each later solution in that swap uses one more,
 * up to MaxCascadeMultiplier.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;

[PrefabAttribute("ScoreAssistant")]
public class ScoreAssistant : MonoService<ScoreAssistant> {
    private const int MaxBubblesPerFrame = 5;
    /// <summary>
    /// Counts TryBubble attempts in the current frame, including waiting coroutines that retry;
    /// Update resets it to zero.
    /// </summary>
    private int CurrentFrameBubbles = 0;
    [Serializable]
    public struct ScoreBubbleSize {
        /// <summary>
        /// ScaleForScore treats this as an inclusive upper bound.
        /// </summary>
        public int maxScore;
        public float scale;
    }

    public ScoreBubbleSize[] scoreScales;
    public int ChipBaseScoreOnMatch = 25;
    public float ChipMatchExponentiationBase = 2f;
    public int ChipBaseScoreOnClearance = 100;
    public SharedCore.ObservableValue<int> Score = new SharedCore.ObservableValue<int>(0);
    /// <summary>
    /// Scale returned when no scoreScales entry has a maxScore at or above the score.
    /// </summary>
    public float maxScaleFallback = 2;
    /// <summary>
    /// A value of zero or less disables the cap.
    /// </summary>
    public int MaxCascadeMultiplier = 8;

    /// <summary>
    /// The multiplier for the next solution within the same swap; it becomes 2 right after the
    /// first solution of a swap.
    /// </summary>
    private int _cascadeMultiplier = 1;
    /// <summary>
    /// -1 marks that no swap has been recorded yet.
    /// </summary>
    private int _currentSwapEvent = -1;

    /// <summary>
    /// Score a player gets for replacing a chip with one from backpack/floor
    /// </summary>
    [Header(("Scores"))]
    [Space(10)]
    public int ScoreForChipReplace = 1000;

    /// <summary>
    /// Additional offset for accessory score bubble placement. Needed because position
    /// parameters difference from target ones.
    /// </summary>
    public Vector3 AccessoryScoreOffset = new Vector3(0, 1.56597f, 0);

    /// <summary>
    /// If true - score for a single solution containing more than one groups 
    /// will be represented with single score bubble.
    /// </summary>
    [Header("Preferences")]
    [Space(10)]
    [Tooltip(" If true - block score will be represented by the single bubble instead of multiple bubbles.")]
    public bool IsConsolidateBlockScoreCallout = true;

    // Chip bubbles.
    public static string OnScoreBubbling => $"{typeof(Chip)}.OnScoreBubbling";

    /// <summary>
    /// Compares against the live session value on each read, so any change to the session's
    /// SwapEvent starts a new cascade.
    /// </summary>
    private bool IsNewSwapEvent => _currentSwapEvent != SessionAssistant.Instance.CurrentSession.SwapEvent;

    // UnityMonoService methods.
    protected override void Awake() {
        base.Awake();
        SubcribeScoreListeners();
    }

    protected virtual void OnDestroy() {
        // Must remove exactly what SubcribeScoreListeners added, with the same message names and
        // handlers.
        UnsubcribeScoreListeners();
    }

    protected void Update() {
        // Update runs before coroutines resume after a yield, so bubbles that were held back count
        // again from zero in the next frame.
        CurrentFrameBubbles = 0;
    }

    private void SubcribeScoreListeners() {
        SharedCore.Messenger.AddListener<Solution>(Board.OnMatchedSolution, MatchedSolutionScoreListener);
        SharedCore.Messenger.AddListener<Board, EffectMessageData>(Board.OnEffectSummary, EffectSummary);
        SharedCore.Messenger.AddListener<Board>(Board.OnBoardCreated, ResetSwapEvent);
        // Both this message and OnChipDestroy route to the same handler; Board.MarkScored decides
        // whether a given call actually scores.
        SharedCore.Messenger.AddListener<Chip>(OnScoreBubbling, ChipCollectedScoreListener);
        SharedCore.Messenger.AddListener<Chip>(Board.OnChipDestroy, ChipCollectedScoreListener);
        SharedCore.Messenger.AddListener<Chip>(Board.OnChipReplaceScore, OnChipReplaced);
        SharedCore.Messenger.AddListener<Under>(Board.OnUnderHit, OnUnderHit);
        SharedCore.Messenger.AddListener<Under>(Board.OnUnderDestroy, OnUnderCrush);
        SharedCore.Messenger.AddListener<IBlock, int>(Board.OnBlockHit, OnBlockHit);
        SharedCore.Messenger.AddListener<IBlock>(Board.OnBlockDestroy, OnBlockCrush);
        SharedCore.Messenger.AddListener<CharacterAccessory>("AccessoryScored", OnAccessoryScored);
    }

    private void UnsubcribeScoreListeners() {
        SharedCore.Messenger.RemoveListener<Solution>(Board.OnMatchedSolution, MatchedSolutionScoreListener);
        SharedCore.Messenger.RemoveListener<Board, EffectMessageData>(Board.OnEffectSummary, EffectSummary);
        SharedCore.Messenger.RemoveListener<Board>(Board.OnBoardCreated, ResetSwapEvent);
        SharedCore.Messenger.RemoveListener<Chip>(OnScoreBubbling, ChipCollectedScoreListener);
        SharedCore.Messenger.RemoveListener<Chip>(Board.OnChipDestroy, ChipCollectedScoreListener);
        SharedCore.Messenger.RemoveListener<Chip>(Board.OnChipReplaceScore, OnChipReplaced);
        SharedCore.Messenger.RemoveListener<Under>(Board.OnUnderHit, OnUnderHit);
        SharedCore.Messenger.RemoveListener<Under>(Board.OnUnderDestroy, OnUnderCrush);
        SharedCore.Messenger.RemoveListener<IBlock, int>(Board.OnBlockHit, OnBlockHit);
        SharedCore.Messenger.RemoveListener<IBlock>(Board.OnBlockDestroy, OnBlockCrush);
        SharedCore.Messenger.RemoveListener<CharacterAccessory>("AccessoryScored", OnAccessoryScored);
    }

    private void ResetSwapEvent(Board board) {
        // After a board is created, the next solution counts as a new swap whenever the session's
        // SwapEvent is not -1.
        _currentSwapEvent = -1;
    }

    public void OnAccessoryScored(CharacterAccessory accessory) {
        // Awards 50 per target, e.g. a totalTarget of 4 gives 200. The offset moves the bubble
        // from the transform's position to where it should appear.
        int scores = accessory.totalTarget * 50;
        GenericBubblingAndAddScore(accessory.transform.position + AccessoryScoreOffset, scores);
    }

    private void ChipCollectedScoreListener(Chip chip) {
        if (Board.MarkScored(chip)) {
            var scores = chip.Score();
            if (scores > 0) {
                // The multiplier is applied only after the positive check, so chips with no base
                // score never bubble.
                scores = chip.ApplyMultiplier(scores);
                Score.Value += scores;
                // The bubble uses ScoreColor unless it is Empty, and otherwise the chip's own
                // color; the chip's UniqueId is passed as the bubble id.
                StartCoroutine(TryBubble(scores, Board.Active.WorldPositionForCoordinates(new Vector2(chip.X, chip.Y)), chip.ScoreColor != ChipColor.Empty ? chip.ScoreColor : chip.Color, chip.UniqueId));
            }
        }
    }

    /// <summary>
    /// Plays bubbles for the chip multipliers in a solution that are contributing to the score.
    /// </summary>
    /// <param name="solution">Chips in solution</param>
    /// <param name="delay">Delay before doing this</param>
    public void BubbleMultiplierScoreCallout(List<Chip> solution, float delay) {
        StartCoroutine(DoBubbleMultiplierScoreCallout(solution, delay));
    }

    private IEnumerator DoBubbleMultiplierScoreCallout(List<Chip> solution, float delay) {
        yield return new WaitForSeconds(delay);
        // One callout position is computed for the whole solution from all chip slots before any
        // chip is processed.
        Vector3 position = Board.Active.GetBoardWorldPositionForCoordinates(solution.Select(c => c.Slot));
        foreach (var chip in solution) {
            // Applies the same per-chip scoring as ChipCollectedScoreListener, guarded by the same
            // MarkScored check.
            if (chip && Board.MarkScored(chip)) {
                var scores = chip.Score();
                if (scores > 0) {
                    scores = chip.ApplyMultiplier(scores);
                    Score.Value += scores;
                    StartCoroutine(TryBubble(scores, Board.Active.WorldPositionForCoordinates(new Vector2(chip.X, chip.Y)), chip.ScoreColor != ChipColor.Empty ? chip.ScoreColor : chip.Color, chip.UniqueId));
                }
            }
            // The UsedInMultiplierScore flag limits each chip to one multiplier callout, even if
            // it appears in later solutions.
            if (chip.MultiplierCount > 0 && !chip.UsedInMultiplierScore) {
                chip.UsedInMultiplierScore = true;
                Multiplier multiplier = chip.MultipliersTagged.GetRandom();
                if (multiplier) {
                    FoodFightCollector ffCollector = chip.Collector as FoodFightCollector;
                    // Example: a FoodFightCollector with value 3 and TotalLogicalClones 2 gives 6
                    // clones, so a CollectionValue of 10 shows ApplyMultiplier(60). Any other
                    // collector counts as 1 before the clone factor.
                    int totalBoardClones = (ffCollector == null) ? 1 : ffCollector.value;
                    totalBoardClones = totalBoardClones * chip.Collector.TotalLogicalClones;
                    // The callout id prefers the chip's SolutionId when it is positive, and
                    // otherwise uses the randomly picked multiplier's id.
                    MultiplierCallout.Create(chip.ApplyMultiplier(chip.CollectionValue * totalBoardClones), position, multiplier.color, chip.SolutionId > 0 ? chip.SolutionId : multiplier.UniqueId);
                }
            }
        }

    }

    private void OnUnderHit(Under under) {
        if (under) {
            GenericBubblingAndAddScore(under.slot.transform.position, under.GetHitScore());
        }
    }

    private void OnUnderCrush(Under under) {
        if (under) {
            GenericBubblingAndAddScore(under.slot.transform.position, under.GetClearingScore());
        }
    }

    private void OnBlockCrush(IBlock block) {
        if (block) {
            GenericBubblingAndAddScore(Board.Active.GetBoardWorldPositionForCoordinates(block.slots), block.GetClearingScore());
        }
    }

    private void OnBlockHit(IBlock block, int damage) {
        if (block) {
            // Hit score scales with damage. With consolidation on, the block's UniqueId is passed
            // so that repeated hits share one callout id; otherwise -1 is used.
            GenericBubblingAndAddScore(Board.Active.GetBoardWorldPositionForCoordinates(block.slots), block.GetHitScore() * damage, IsConsolidateBlockScoreCallout ? block.UniqueId : -1);
        }
    }

    private void GenericBubblingAndAddScore(Vector3 worldPosition, int scores, int scoreId = -1) {
        // Zero or negative scores are ignored entirely, with no score change and no bubble.
        if (scores > 0) {
            Score.Value += scores;
            Vector3 scoresPosition = worldPosition;
            StartCoroutine(TryBubble(scores, scoresPosition, ChipColor.White, scoreId));
        }
    }

    private IEnumerator TryBubble(int scores, Vector3 scoresPosition, ChipColor color, int scoreId = -1) {
        // The post-increment compares the old count, so in one frame calls seeing 0 through 5 pass
        // and the seventh waits. Each waiting coroutine increments again every time it retries.
        while (CurrentFrameBubbles++ > MaxBubblesPerFrame) { yield return 0; }
        ScoreBubble.Bubbling( scores, scoresPosition, color, scoreId);
    }

    private void EffectSummary(Board board, EffectMessageData data) {
        var scoreAdd = data.Scores.Sum();                       // calculating added score from effect
        // Each affected chip adds ChipBaseScoreOnClearance plus its own score, e.g. three chips
        // scoring 0, 0 and 50 give 3 * 100 + 50 = 350 with the defaults.
        var scores = data.Scores.Count * ChipBaseScoreOnClearance + scoreAdd;
        // With no affected chips and no score, the effect's multiplier is never applied and no
        // bonus bubble appears.
        if (scores <= 0) {                                           // if no score -> no money :(
            return;
        }
        scores = data.EffectChip.ApplyMultiplier(scores);
        var worldPos = board.WorldPositionForCoordinates(data.Position);
        if (data.ContainedScoreBonusChip) {                             // score callout for score bonus chips
            ScoreBubble.BonusBubble(worldPos);
        }
        Score.Value += scores;                                          // actual addition
        StartCoroutine(TryBubble(scores, worldPos, data.EffectChip.Color, data.EffectChip.UniqueId));    // appearing score for the effect
    }

    private void UpdateCascadeMultiplier() {
        if (IsNewSwapEvent) {
            _currentSwapEvent = SessionAssistant.Instance.CurrentSession.SwapEvent;
            _cascadeMultiplier = 1;
        }
        // Tracing one swap: the first solution scored with 1, so the reset followed by this
        // increment gives 2. The next solution then uses 2 and leaves 3, and so on.
        _cascadeMultiplier++;
        if (MaxCascadeMultiplier > 0 && _cascadeMultiplier > MaxCascadeMultiplier) {
            _cascadeMultiplier = MaxCascadeMultiplier;
        }
    }

    public float ScaleForScore(int score) {

        float scale = maxScaleFallback;

        int min = -1;
        // Picks the entry with the smallest maxScore that is still at or above score, e.g. entries
        // {100, 1} and {500, 1.5} give 1.5 for 250, 1 for 50 and maxScaleFallback for 600.
        for (int i = 0; i < scoreScales.Length; i++) {
            if (score <= scoreScales[i].maxScore) {
                if (min > scoreScales[i].maxScore || min < 0) {
                    min = scoreScales[i].maxScore;
                    scale = scoreScales[i].scale;
                }
            }
        }

        return scale;
    }

    public int CalculateScoreForSolution(Solution solution, out int bonusScore) {
        // A solution from a new swap uses 1 without touching the stored multiplier;
        // MatchedSolutionScoreListener updates it afterwards.
        int cascadeMultiplier = IsNewSwapEvent ? 1 : _cascadeMultiplier;

        // The exponent is the chip count minus 3, clamped to 0..2. With defaults 25 and 2, three
        // chips give 25 each, four give 50, and five or more give 100.
        int nonBonusChipsScroreMultiplier = (int)(ChipBaseScoreOnMatch * Mathf.Pow(ChipMatchExponentiationBase, Mathf.Max(Mathf.Min(2, solution.Chips.Count - 3), 0)));
        var nonContributingChipsCount = solution.Chips.Sum(c => c.ProtectedByBlock() || !c.CountInScore() ? 1 : 0);
        // Chips protected by a block or excluded by CountInScore add nothing. Example: four chips
        // with one protected at cascade 2 give 2 * 50 * 3 = 300.
        int scores = cascadeMultiplier * (nonBonusChipsScroreMultiplier * (solution.Chips.Count - nonContributingChipsCount));
        bonusScore = solution.Chips.Sum(i => i.ProtectedByBlock() || !i.CountInScore() ? 0 : i.Score());
        // Bonus is reported through the out parameter and is also part of the returned total; it
        // is not scaled by the cascade.
        scores += bonusScore;
        var multiplier = solution.Chips.Max(c => c.MultiplierCount);
        // Only the largest MultiplierCount among the chips is applied, not the sum over all chips.
        scores = Chip.ApplyMultiplier(scores, multiplier);           // and we also boost score here with multipliers
        return scores;
    }

    public int CalculateScoreForSolution(Solution solution) {
        return CalculateScoreForSolution(solution, out _);
    }

    private void MatchedSolutionScoreListener(Solution solution) {
        var score = CalculateScoreForSolution(solution, out int bonusScore);
        Score.Value += score;
        if (solution.Chips.Count > 0) {
            solution.Color = solution.Chips.FirstOrDefault().Color;
        }
        var worldPos = solution.Board.WorldPositionForCoordinates(solution.CenterOfBounds());
        if (solution.Chips.Any(c => !c.ProtectedByBlock() && c.PowerId == Chip.SpecialId.ScoreBonus)) {
            ScoreBubble.BonusBubble(worldPos);
        }
        // This bubble is shown directly, so it skips TryBubble's per-frame limit and carries no
        // score id.
        ScoreBubble.Bubbling(score, worldPos, solution.Color);
        // Runs after scoring, so this solution used the old multiplier and the increase affects
        // only later solutions of the swap.
        UpdateCascadeMultiplier();
    }

    // Set score of chip. Chip can be empty.
    public void SetChipScore(Slot slot, int setScore, ChipColor scoreColor) {
        // Slots without a chip are skipped, so a list can mix empty and filled slots.
        if (!slot || !slot.Chip) {
            return;
        }

        slot.Chip.baseScore = setScore;
        slot.Chip.ScoreColor = scoreColor;
    }

    public void SetChipsScore(List<Slot> slots, int setScore, ChipColor scoreColor) {
        foreach (Slot slot in slots) {
            SetChipScore(slot, setScore, scoreColor);
        }
    }

    public void OnChipReplaced(Chip chip) {
        // A ScoreForChipReplace of zero or less turns this reward off completely, including its
        // bubble.
        if (chip && ScoreForChipReplace > 0) {
            Score.Value += ScoreForChipReplace;
            StartCoroutine(TryBubble(ScoreForChipReplace, Board.Active.WorldPositionForCoordinates(new Vector2(chip.X, chip.Y)), chip.ScoreColor != ChipColor.Empty ? chip.ScoreColor : chip.Color, -1));
        }
    }
}
