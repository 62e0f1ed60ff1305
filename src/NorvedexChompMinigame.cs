/*
 * Runs a chomp minigame that clears board slots based on how many super foods were eaten. Activate
 * stores the eaten count in _eaten and waits for the board to settle. StartMinigame then pauses
 * the session, picks the slots to crush and starts HighlightTilesCoroutine in parallel with the
 * character's take-off. Once the highlighting coroutine sets its shared flag, ShakeAndBreak waits
 * for the ShakeKey message or a timeout, shakes the camera, and crushes the highlighted slots in
 * timed batches. The character then lands back at its start point and the session is unpaused. The
 * ShakeKey listener is added in OnEnable and removed in OnDisable, and it only sets _readyToShake.
 */
using UnityEngine;
using System.Collections;
using System;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections.Generic;
using SharedCore;
using System.Linq;

public class NorvedexChompMinigame : IMinigame
{
    protected const string ShakeKey = "ShakeThatThing";
    protected const string HighlightOutroAnimKey = "BeginOutro";

    public float NorvedexChompChipDestructionDuration = 1.5f; //commentary says 1.5 seconds to destroy all chips
    public float OmegaChompChipDestructionDuration = 2f; //commentary says 2 seconds to destroy all chips

    public int SlotsToCrushPerFoodEaten = 3; //3 chips per superfood eaten

    public float HighlightAppearanceDuration = 1f; //commentary says 1 seconds for highlight appearance
    public int HighlighttAppearanceBatchingDenominator = 10; //commentary says do it 10 at a time
    public int ChipDestructionBatchingDenominator = 9; //commentary says do it 9 at a time
    public Vector3 ChompLocationOffset = Vector3.down; //chomp location should be under (y-1) the lowest, left-most chip that is not empty

    public float TakeOffDuration = 0.5f;
    public float LandingDuration = 1f;

    /// <summary>
    /// Both curves are reused across runs: DoTakeOff and DoLanding overwrite StartPoint and
    /// EndPoint before each flight.
    /// </summary>
    public Vector3AdditiveCurveInterpolator TakeOffCurve;
    public Vector3AdditiveCurveInterpolator LandingCurve;

    /// <summary>
    /// When at least this many super foods are eaten, GetCandidates returns every eligible slot.
    /// ShakeAndBreak takes its longer branch once the candidate count reaches this value times
    /// SlotsToCrushPerFoodEaten, which is 15 with the defaults.
    /// </summary>
    public int OmegaChompSuperFoodEatenThreshold = 5;

    /// <summary>
    /// DoCameraShake picks the entry whose SuperFoodThreshold equals the eaten count clamped to
    /// 0..5. If no entry matches, there is no shake.
    /// </summary>
    public List<ShakeParameters> ChompShakeParameters;

    public GameObject TileHighlightPrefab;
    public GameObject highlightsParent;

    /// <summary>
    /// Seconds, summed from Time.smoothDeltaTime, that ShakeAndBreak waits for the ShakeKey message
    /// before going ahead without it.
    /// </summary>
    protected float MaximumWaitToShakeTime = 4;

    private Vector3 _characterStartPosition;
    protected bool _readyToShake;
	private AudioSource myShakeSound;

    [Serializable]
    public class ShakeParameters
    {
        public int SuperFoodThreshold;
        public ShakePreset ShakeVariables;
    }

    /// <summary>
    /// Links a highlighted slot to the Animator on its highlight instance, so the outro trigger can
    /// fire when that slot is crushed.
    /// </summary>
    protected class SlotAnimatorPair
    {
        public Slot Slot;
        public Animator Animator;

        private SlotAnimatorPair() { }
        public SlotAnimatorPair(Slot slot, Animator animator)
        {
            this.Slot = slot;
            this.Animator = animator;
        }
    }

    protected void OnEnable()
    {
        Messenger.AddListener(ShakeKey, SetReadyToShake);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Messenger.RemoveListener(ShakeKey, SetReadyToShake);
    }

    protected void SetReadyToShake()
    {
        _readyToShake = true;
    }

    public override IEnumerator Activate()
    {
        _eaten = (TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood;
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0f));
        yield return base.Activate();
        yield return StartCoroutine(StartMinigame());
        // Waiting for the board to settle again means Activate only finishes after the board has
        // settled from the crushed slots.
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0f));
        yield return null;
    }

    IEnumerator StartMinigame()
    {
        // The session stays paused for the whole sequence and is unpaused after landing, or early
        // if the character is gone after take-off.
        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = true;
        ResetSlotDamageRules();
        var candidates = GetCandidates(_eaten);

        List<SlotAnimatorPair> highlightedCandidates = new List<SlotAnimatorPair>();
        ReferenceValue<bool> highlightingDone = new ReferenceValue<bool>();
        // This coroutine is not yielded, so highlights appear while the character takes off. It
        // fills highlightedCandidates in place and sets highlightingDone when it finishes.
        StartCoroutine(HighlightTilesCoroutine(candidates, highlightedCandidates, highlightingDone));

        _characterStartPosition = _tbchar.transform.position;
        var takeoffEndPoint = CalculateChompPoint();
        
        yield return DoTakeOff(_tbchar.transform.position, takeoffEndPoint, TakeOffDuration);

        // If the character was destroyed during take-off, the session is unpaused here and the
        // rest of the sequence is skipped.
        if (!_tbchar)
        {
            MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;
            yield break;
        }

        // Polling the flag ensures ShakeAndBreak gets the complete highlighted list.
        while (!highlightingDone.Value)
            yield return 0;

        yield return ShakeAndBreak(highlightedCandidates);

        yield return DoLanding(_tbchar.transform.position, _characterStartPosition, LandingDuration);

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;
    }

    protected IEnumerator HighlightTilesCoroutine(List<Slot> candidates, List<SlotAnimatorPair> highlightedCandidates, ReferenceValue<bool> highlightingDone)
    {
        int candidatesCount = candidates.Count;
        int count = 0;
        // With 25 candidates and a denominator of 10, skipCount is 2 and interval is 2*1/25 =
        // 0.08s, with a wait after every second highlight. With fewer than 10 candidates,
        // skipCount is 0 and each highlight waits 1/n seconds, so the whole pass takes
        // HighlightAppearanceDuration.
        int skipCount = candidates.Count / HighlighttAppearanceBatchingDenominator;

        var interval = Mathf.Max(1, (float)skipCount) * HighlightAppearanceDuration / candidatesCount;

        foreach (var candidate in candidates)
        {
            if (TileHighlightPrefab == null)
            {
                Debug.LogError("Trying to instantiate a null game object!");
                continue;
            }
            if (candidate == null) continue;
            GameObject highlight = Instantiate(TileHighlightPrefab, (highlightsParent ?? gameObject).transform); //have to instantiate the prefab
            highlight.transform.position = candidate.transform.position;
            var animator = highlight.GetComponentInChildren<Animator>();
            candidate.HasHighlight = true;
            highlightedCandidates.Add(new SlotAnimatorPair(candidate, animator));

            // The wait comes after the highlight is created, so the first highlight appears at
            // once. A null candidate skips both the wait and the count.
            if (skipCount == 0 || count % skipCount == 0)
            {
                    yield return new WaitForSeconds(interval);
            }
            count++;
        }
        highlightingDone.Value = true;
    }
    private Vector3 CalculateChompPoint()
    {
        // Orders by Y descending, then X ascending, so it takes the slot with the largest Y and,
        // among those, the smallest X.
        var bottomLeft = currentBoard.GetSlots(false, false, false, true, false).OrderByDescending(slot => slot.Y).ThenBy(slot => slot.X).First();
        var chomp = bottomLeft.transform.position + ChompLocationOffset;
        return chomp;
    }

    IEnumerator ShakeAndBreak(List<SlotAnimatorPair> candidates)
    {
        var candidatesCount = candidates.Count;
        var time = 0.0f;
        int count = 0;
        int skipCount = candidates.Count / ChipDestructionBatchingDenominator;

        // Leaves the loop on whichever comes first, the ShakeKey message or
        // MaximumWaitToShakeTime.
        while (!_readyToShake && time < MaximumWaitToShakeTime)
        {
            time += Time.smoothDeltaTime;
            yield return 0;
        }

        DoCameraShake(_eaten);

        // Each branch uses its own sounds and total duration. Both crush the same way, but this
        // branch sets the score before each wait, while the other branch sets it after.
        if (candidatesCount >= OmegaChompSuperFoodEatenThreshold * SlotsToCrushPerFoodEaten)
        {
            AudioAssistant.Shot("sfx_grgmeg_l_clear", .8f, 0);
			myShakeSound = MonoService<AudioAssistant>.Instance.ShotHandle("sfx_grgmeg_l_shake", 1f, 0, 1f, false); //L

            // With 30 candidates, skipCount is 30/9 = 3 and interval is 3*2/30 = 0.2s. Waits fall
            // at counts 0, 3, …, 27, ten in all, for 2s in total.
            var interval = Mathf.Max(1, (float)skipCount) * OmegaChompChipDestructionDuration / candidatesCount;

            for (int i = 0; i < candidatesCount; i++)
            {
                MonoService<ScoreAssistant>.Instance.SetChipScore(candidates[i].Slot, MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance, _tbchar.FavoriteColor);

                if (skipCount == 0 || count % skipCount == 0)
                {
                    yield return new WaitForSeconds(interval);
                }
                count++;
                ChangeSuperFoodIfNeed(candidates[i].Slot);
                candidates[i].Slot.CrushSlot(false, false, true, false); //boost chips, normal chips, destroy blocks
                // Fires the outro on this slot's own highlight at the moment the slot is crushed.
                candidates[i].Animator.SetTrigger(HighlightOutroAnimKey);
            }


        }
        else
        {
            AudioAssistant.Shot("sfx_grgmeg_hilight", .8f, 0);
			myShakeSound = MonoService<AudioAssistant>.Instance.ShotHandle("sfx_grgmeg_l_shake", .8f, 0, 1f, false);

            var interval = Mathf.Max(1, (float)skipCount) * NorvedexChompChipDestructionDuration / candidatesCount;

            for (int i = 0; i < candidatesCount; i++)
            {
                if (skipCount == 0 || count % skipCount == 0)
                {
                    yield return new WaitForSeconds(interval);
                }
                count++;
                MonoService<ScoreAssistant>.Instance.SetChipScore(candidates[i].Slot, MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance, _tbchar.FavoriteColor);
                ChangeSuperFoodIfNeed(candidates[i].Slot);
                candidates[i].Slot.CrushSlot(false, false, true, false); //boost chips, normal chips, destroy blocks
                candidates[i].Animator.SetTrigger(HighlightOutroAnimKey);
            }
        }
		// Once every slot is crushed, the looping shake sound is stopped and its object destroyed
		// after 0.1s.
		if (myShakeSound != null)
		{
			myShakeSound.Stop();
			Destroy(myShakeSound.gameObject, 0.1f);
			myShakeSound = null;
		}
	}

	IEnumerator DoLanding(Vector3 startPosition, Vector3 endPosition, float duration)
	{
		MonoService<AudioAssistant>.Instance.ShotDelay("sfx_grgmeg_jump_from", 0.35f, 1f, 1);
		// Passing false ends the maintained activation animation that DoTakeOff turned on with
		// true.
		Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, false);
        LandingCurve.StartPoint = startPosition;
        LandingCurve.EndPoint = endPosition;

        float time = 0.0f;

        // The clamp stops the loop before Interpolate(1) is reached, so the exact end position is
        // set after the loop. The loop also ends early if the character is destroyed.
        while (_tbchar && time < duration)
        {
            _tbchar.transform.position = LandingCurve.Interpolate(time / duration);
            time += Time.smoothDeltaTime;
            if (time > duration)
                time = duration;

            yield return 0;
        }
        if (_tbchar)
            _tbchar.transform.position = endPosition;
        // This runs even when the character was destroyed during landing.
        MonoService<SessionAssistant>.Instance.CurrentSession.EventCounter();
	}

    IEnumerator DoTakeOff(Vector3 startPosition, Vector3 endPosition, float duration)
    {
        Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, true);

        TakeOffCurve.StartPoint = startPosition;
        TakeOffCurve.EndPoint = endPosition;

        float time = 0.0f;

        while (_tbchar && time < duration)
        {
            _tbchar.transform.position = TakeOffCurve.Interpolate(time / duration);
            time += Time.smoothDeltaTime;
            if (time > duration)
                time = duration;

            yield return 0;
        }

        if (_tbchar)
            _tbchar.transform.position = endPosition;
    }

    /// <summary>
    /// total starts as the eaten count. Below the threshold it becomes the slot budget, for example
    /// 2 eaten gives 6 slots. Tutorial targets are taken first. If none were taken, the best slot
    /// under initial scoring is added. The rest of the budget is filled from the non-initial
    /// ordering, skipping duplicates.
    /// </summary>
    List<Slot> GetCandidates(int total = 1)
    {
        if (total >= OmegaChompSuperFoodEatenThreshold)
        {
            var result = currentBoard.GetSlots(false, false, false, true, true)
                    .RandomizeOrder().ToList();

            return result;
        }

        total *= SlotsToCrushPerFoodEaten;
        // The two orderings differ only for donuts, which rank 2 under initial scoring and 1
        // otherwise. Each OrderBy evaluates Generator.Value afresh, so highestPriority need not be
        // the first entry in list.
        var highestPriority = currentBoard.GetSlots(false, false, false, true, true).OrderBy(slot => ChompPriorityScore(slot, true)).FirstOrDefault();
        var list = currentBoard.GetSlots(false, false, false, true, true)
          .OrderBy(slot => ChompPriorityScore(slot, false)).ToList();

        var result2 = new List<Slot>();

        var startingCount = total;

        GetTutorialPriorityCandidates(result2, ref total);
        
        // total still equal to startingCount means no tutorial target was added.
        if (total == startingCount && total > 0 && !result2.Contains(highestPriority))
        {
            result2.Add(highestPriority);
            total--;
        }

        foreach (var candidate in list)
        {
            if (total <= 0)
                break;

            if (!result2.Contains(candidate))
            {
                total--;
                result2.Add(candidate);
            }
        }

        return result2;
    }

    private float ChompPriorityScore(Slot slot, bool initial)
    {
        // Lower scores are crushed first. The tiers are: brown chip 1, donut 2 or 1, block or
        // Under 3, bonus chip 4, other chip 5, slot without a chip 9, missing slot 10.
        var score = 9f;

        if (!slot)
            score = 10f;
        else
        if (slot.Chip && slot.Chip.Color == ChipColor.Brown) //chips that are not matchable
            score = 1f;
        else
        if (slot.Chip && slot.Chip.PowerId == (int)NorvedexChipId.Donut) //donuts
            score = initial ? 2 : 1;
        else
        if (slot.Block || slot.Under)
            score = 3f;
        else
        if (slot.Chip && slot.Chip.IsBonusChip) //boost chips
            score = 4f;
        else
        if (slot.Chip)
            score = 5f;


        // If Generator.Value is below 1, it only reorders slots within the same tier.
        return score + currentBoard.Generator.Value; //score but add a random seed
    }

    /// <summary>
    /// Consumes coordinates from the front of the shared PriorityTargets list, removing each one so
    /// it is not used again. A coordinate with no slot on Board.Active is dropped without using up
    /// the budget.
    /// </summary>
    private static void GetTutorialPriorityCandidates(List<Slot> result, ref int total)
    {
        object data;
        if (MonoService<CutSceneManager>.Instance.persistentData.TryGetValue("PriorityTargets", out data))
        {
            var targets = data as List<int2>;
            if (targets == null)
                return;

            while (total > 0 && targets.Count > 0)
            {
                var slot = Board.Active[targets[0].x, targets[0].y];
                if (slot)
                {
                    result.Add(slot);
                    total--;
                }
                targets.RemoveAt(0);
            }
        }
    }

    public void DoCameraShake(int superfoodActivations)
    {
        // The count is clamped to 0..5, so 7 eaten uses threshold 5 and a negative count uses 0.
        int shakeValue = Mathf.Max(0, Mathf.Min(5, superfoodActivations));
        var sequence = ChompShakeParameters.FirstOrDefault(shakePrs => shakePrs.SuperFoodThreshold == shakeValue);
        if (sequence != null)
        {
            CameraHelper.Shake(sequence.ShakeVariables);
        }
    }
}
