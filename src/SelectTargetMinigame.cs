/*
 * Picks target slots for a flying character's minigame and animates the character as it marks
 * them. Candidates are found in a fixed order: tutorial priority coordinates, then slots along the
 * downward paths below drop-chip collectors, then other chip or crushable-block slots. Each picked
 * slot, together with the slots on its path down, goes into _affectedSlotsSAE, so later picks skip
 * them. The take-off, fly-by and landing coroutines move _tbchar along configurable curves. As the
 * character passes a candidate, HightLightTargets spawns overlay effects that ripple out over the
 * slots that GetSlotsToAffect returns for the current mix effect. Activate waits for the board to
 * settle before and after StartMinigame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class SelectTargetMinigame : IMinigame
{
    public const string TARGET_SLOTS = "target_slots";
    
    /// <summary>
    /// Each flight overwrites StartPoint and EndPoint, so these curves only supply the path shape
    /// that Interpolate samples over the range 0 to 1.
    /// </summary>
    public Vector3AdditiveCurveInterpolator FlyCurve;
    public Vector3AdditiveCurveInterpolator TakeOffCurve;
    public Vector3AdditiveCurveInterpolator LandingCurve;

    public float PauseDurationBetweenFlybys = 0.25f;
    public float FlightEndpointsXOffset = 0.25f;
    public float TakeOffEndPointHeight = 0.3f;
    public float TakeOffDuration = 0.5f;
    public float LandingStartHeight = 0.2f;
	public float LandingDuration = 1f;
    /// <summary>
    /// Scales the ripple delay in DoSelectAnimation, which is LandingDuration * multiplier / 9;
    /// with the defaults that is 1 * 0.9 / 9 = 0.1 seconds.
    /// </summary>
    [Range(0.01f, 1.00f)]
    public float SelectionSpeedMultiplier = 0.9f;
    
    public float TakeoffLandPauseDuration;
    
    private Vector3 _characterStartPosition;
    
    /// <summary>
    /// Entries are only ever added in this class, so targets and their downward paths stay excluded
    /// from every later candidate search.
    /// </summary>
    private HashSet<Slot> _affectedSlotsSAE = new HashSet<Slot>();
    /// <summary>
    /// Keeps a slot from getting a second overlay effect when ripples from several targets reach
    /// it.
    /// </summary>
    private HashSet<Slot> _affectedSlotsFX = new HashSet<Slot>();

    [Header("Effects")]
	public Transform effectHolder;
	public GameObject SelectedOverlayFxPrefab;

    private bool rotated = false;

    /// <summary>
    /// Turns the character back 180 degrees around Y if it was left rotated.
    /// </summary>
    private void OnDestroy()
    {
        if (rotated)
        {
            _tbchar.transform.Rotate(0,180,0);
        }
    }

    /// <summary>
    /// Reads the eaten-food data from the current TBSession before any waiting.
    /// </summary>
    public override IEnumerator Activate(){
        _eaten = (TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood;
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        yield return StartCoroutine(StartMinigame());
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        yield return null;
    }
    
    /// <summary>
    /// Gives a sort key where lower comes first. A collector whose path down contains a drop target
    /// gets 0 plus the path length, and one without gets 100 plus the length. A slot with no
    /// DropChipCollector gets 1000. For example, a collector with 4 slots below it, one of them a
    /// drop target, gets 4; with no drop target it gets 104.
    /// </summary>
    private static int OrderThenByDropHeight(Slot slot)
    {
        if (slot.Chip.GetComponent<DropChipCollector>() != null)
        {
            var slotsBelow = slot.FollowPathDown();
            var firstDropIndex = slotsBelow.FindIndex(pathSlot => pathSlot.DropTarget);
            return (firstDropIndex >= 0 ? 0 : 100) + slotsBelow.Count;
        }
        return 1000;
    }

    /// <summary>
    /// Static, so it is shared by all instances; HighlightBestCell clears this slot's background
    /// before painting the next one.
    /// </summary>
    private static Slot previousHighlight = null;

    /// <summary>
    /// Takes coordinates from the front of the stored list and removes each one, even when no slot
    /// exists there. The shared list is consumed across calls. For example, with total 2 and the
    /// list [(1,1) missing, (2,3), (4,0)], it adds (2,3) and (4,0), sets total to 0 and empties the
    /// list.
    /// </summary>
    private static void GetTutorialPriorityCandidates(List<Slot> result, ref int total)
    {
        if (MonoService<CutSceneManager>.Instance.persistentData.TryGetValue("PriorityTargets", out var value) &&
            value is List<int2> list)
        {
            while (total > 0 && list.Count > 0)
            {
                var slot = Board.Active[list[0].x, list[0].y];
                if (slot)
                {
                    result.Add(slot);
                    --total;
                }

                list.RemoveAt(0);
            }
        }
    }
    
    /// <summary>
    /// Raw candidates are picked, and recorded in _affectedSlotsSAE, for the full total before the
    /// tutorial entries take their share; the raw picks then fill whatever count remains.
    /// </summary>
    private List<Slot> GetCandidates(int total = 1)
    {
        var rawCandidates = GetRawSortedCandidateSlots(total);
        List<Slot> filteredCandidates = new List<Slot>();
        GetTutorialPriorityCandidates(filteredCandidates, ref total);
        foreach (var consideredCandidate in rawCandidates)
        {
            if (total <= 0) break;
            total--;
            filteredCandidates.Add(consideredCandidate);
        }

        return filteredCandidates;
    }

    /// <summary>
    /// Targets slots beneath drop-chip collectors first, then falls back to a food-order ranking of
    /// the remaining slots.
    /// </summary>
    private List<Slot> GetRawSortedCandidateSlots(int total)
    {
        var orderedCandidates = new List<Slot>();
        // This is a deferred LINQ query. Each time it is enumerated, in the loops below, it runs
        // again and draws fresh random tie-break keys from the board generator. Collectors whose
        // path reaches a drop target come first, then higher Y, then higher CollectionValue.
        var chipCollectors = Board.Active.GetSlots(allowChip: true, allowBlock: false, allowUnder: false)
            .Where(slot => slot && slot.Chip.DropChipCollectors != null && slot.Chip.DropChipCollectors.Length > 0 && !_affectedSlotsSAE.Contains(slot))
            .OrderByDescending(slot => slot.FollowPathDown().Any(slotBelow => slotBelow.DropTarget))
            .ThenByDescending(slot => slot.Y)
            .ThenByDescending(slot => slot.Chip.CollectionValue)
            .ThenBy(randSlot => Board.Active.Generator.Range(0, 1000));
        
        List<Slot> slotsUnderDropChips = new List<Slot>();
        // Walks the paths depth by depth, so shallow slots under every collector come before
        // deeper ones. For example, with collector A (path length 3) and collector B (path length
        // 1), the order is A[0], B[0], A[1], A[2].
        for (int i = 0; i < chipCollectors.Select(chipColl => chipColl.FollowPathDown().Count()).DefaultIfEmpty(0).Max(); i++)
        {
            foreach (var chipColl in chipCollectors)
            {
                if (i < chipColl.FollowPathDown().Count())
                {
                    var slotUnderDropChip = chipColl.FollowPathDown()[i];
                    if (!chipCollectors.Contains(slotUnderDropChip) &&
                        !slotsUnderDropChips.Contains(slotUnderDropChip) &&
                        !_affectedSlotsSAE.Contains(slotUnderDropChip)
                    )
                    {
                        // Only slots holding a chip or a crushable block can be targets.
                        if (slotUnderDropChip.Chip || (slotUnderDropChip.Block && slotUnderDropChip.Block.EffectCrushable()))
                            slotsUnderDropChips.Add(chipColl.FollowPathDown()[i]);
                    }
                }
            }
        }

        // Keeps any slot with a chip, or a slot with a crushable block that is neither a collector
        // nor already listed under one.
        var otherSlots = Board.Active.GetSlots(false, false, false, true, false).Where(slot => slot && (slot.Chip || (slot.Block && slot.Block.EffectCrushable() && !slotsUnderDropChips.Contains(slot) && !chipCollectors.Contains(slot))));
        // On each pass, the first unaffected slot under drop chips wins, otherwise the best-ranked
        // other slot. Marking it as affected makes the next pass skip it and its path. The loop
        // stops early when nothing is left.
        for (int count = 0; count < total; count++)
        {
            var target = slotsUnderDropChips.Where(slot => !_affectedSlotsSAE.Contains(slot)).FirstOrDefault();
            if (!target)
            {
                var candidatesOrder = otherSlots.Where(slot => !_affectedSlotsSAE.Contains(slot))
                    .OrderBy(s => StandardFoodOrderForMinigameChip(s))
                    .ThenBy(slot => Board.Active.Generator.Range(0, 10000));
                target = candidatesOrder.FirstOrDefault();
            }

            if (target)
            {
                orderedCandidates.Add(target);
                AddSlotAndAllSlotsUnderToAffectedCollection(target);
            }
            else break;
        }

        return orderedCandidates;
    }

    /// <summary>
    /// Chips with PowerId 20 on the path are not marked, so they remain available to later
    /// searches.
    /// </summary>
    private void AddSlotAndAllSlotsUnderToAffectedCollection(Slot targetSlot)
    {
        if(targetSlot)
        {
            _affectedSlotsSAE.Add(targetSlot);
            var slotsUnder = targetSlot.FollowPathDown();
            foreach(var slotUnder in slotsUnder)
            {
                if(!slotUnder.Chip || slotUnder.Chip.PowerId != 20) _affectedSlotsSAE.Add(slotUnder);
            }
        }
    }

    /// <summary>
    /// Each frame advances along FlyCurve by elapsed time over the duration. Every candidate the
    /// character has passed in its direction of travel is highlighted, flashed and dropped from the
    /// list. The flyby sound plays every frame: the "b" sound when fewer than 3 slots were passed
    /// that frame, including frames with none. The loop also ends if _tbchar is destroyed.
    /// </summary>
    IEnumerator DoFlyBy(IGrouping<int, Slot> slotGroup, Vector3 startPosition, Vector3 endPosition, float flightDuration)
    {
        Messenger.Broadcast("RudyFlyBy", true);

        var leftToRight = startPosition.x < endPosition.x;

        List<Slot> candidates = slotGroup.ToList();

        FlyCurve.StartPoint = startPosition;
        FlyCurve.EndPoint = endPosition;
        
        float time = 0;
        while (_tbchar && time < flightDuration)
        {
            _tbchar.transform.position = FlyCurve.Interpolate(time/flightDuration);
            time += Time.smoothDeltaTime;
            // After clamping, the loop condition fails, so the curve is never sampled at exactly
            // 1; the end position is snapped after the loop instead.
            if(time > flightDuration) time = flightDuration;
            
            var passedCandidates = new List<Slot>();
            for (var index = 0; index < candidates.Count; index++)
            {
                if ((leftToRight && candidates[index].transform.position.x < _tbchar.transform.position.x) ||
                    (!leftToRight && candidates[index].transform.position.x > _tbchar.transform.position.x))
                    passedCandidates.Add(candidates[index]);
            }

            foreach (var candidate in passedCandidates)
            {
                HightLightTargets(candidate);
                candidates.Remove(candidate);
                if (candidate.Chip)
                    candidate.Chip.View.Flashing(MonoService<SessionAssistant>.Instance.CurrentSession.EventCount);
            }

            if (passedCandidates.Count < 3)
                AudioAssistant.Shot("rudy_flyby_target_b", 1f, 25);
            else
                AudioAssistant.Shot("rudy_flyby_target_a", 1f, 25);

            yield return 0;
        }
        if (_tbchar)
            _tbchar.transform.position = endPosition;
        Messenger.Broadcast("RudyFlyBy", false);
    }

    /// <summary>
    /// Once the character reaches the end point, turns on SetMaintainActivationAnimation; DoLanding
    /// turns it off again before moving.
    /// </summary>
    IEnumerator DoTakeOff(Vector3 startPosition, Vector3 endPosition, float duration)
    {
        TakeOffCurve.StartPoint = startPosition;
        TakeOffCurve.EndPoint = endPosition;

        float time = 0;
        while (_tbchar && time < duration)
        {
            _tbchar.transform.position = TakeOffCurve.Interpolate(time / duration);
	    
            time += Time.smoothDeltaTime;
            if (time > duration) time = duration;

            yield return 0;
        }

        if (_tbchar)
            _tbchar.transform.position = endPosition;
        Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, true);
    }

    /// <summary>
    /// After the character reaches the ground, it calls EventCounter on the current session.
    /// </summary>
    IEnumerator DoLanding(Vector3 startPosition, Vector3 endPosition, float duration)
    {
        Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, false);
        
        LandingCurve.StartPoint = startPosition;
        LandingCurve.EndPoint = endPosition;

        float time = 0;
        while (_tbchar && time < duration)
        {
            _tbchar.transform.position = LandingCurve.Interpolate(time / duration);
            
            time += Time.smoothDeltaTime;
            if (time > duration) time = duration;

            yield return 0;
        }
        
        if (_tbchar)
            _tbchar.transform.position = endPosition;
        MonoService<SessionAssistant>.Instance.CurrentSession.EventCounter();
    }

    /// <summary>
    /// The target gets its overlay at once, and the rest of its affected area is highlighted over
    /// time.
    /// </summary>
    private void HightLightTargets(Slot target)
    {
        HightlightSlotWithFxIfNeed(target);
        var targets = GetSlotsToAffect(target, _mixEffect);

        StartCoroutine(DoSelectAnimation(targets, target));
    }

    /// <summary>
    /// Highlights targets ring by ring at Chebyshev distance 1 through 7 from the source, waiting
    /// between rings. For example, a source at (3,3) and a target at (5,4) give max(2,1) = 2, so
    /// the target lights in the second ring. Slots at distance 0, or beyond 7, are never removed or
    /// lit here. This keeps the loop running all seven rings when they are present.
    /// </summary>
    IEnumerator DoSelectAnimation(List<Slot> targets, Slot source)
    {
        int i = 1;
        float delayBetweanSelections = (LandingDuration * SelectionSpeedMultiplier / 9f);
        yield return new WaitForSeconds(delayBetweanSelections);
        while (i < 8 && targets.Count > 0)
        {
            var _turnTargets = new List<Slot>();
            for (int j = 0; j < targets.Count; j++)
            {
                var ratio = Mathf.Max(Mathf.Abs(source.X - targets[j].X), Mathf.Abs(source.Y - targets[j].Y));
                if ( ratio == i)
                {
                    _turnTargets.Add(targets[j]);
                }
            }
            foreach (var slot in _turnTargets)
            {
                if(slot)
                {
                    if(slot.Chip || slot.Block)
                    {
                        // Chips with PowerId 20 are removed from the list without getting an
                        // overlay.
                        if(!slot.Chip || slot.Chip.PowerId != 20) {HightlightSlotWithFxIfNeed(slot);}
                    }
                    targets.Remove(slot);
                }
            }

            i++;
            yield return new WaitForSeconds(delayBetweanSelections);
        }
    }

    /// <summary>
    /// Spawns at most one overlay per slot, placed at the slot's world position under effectHolder.
    /// </summary>
    protected void HightlightSlotWithFxIfNeed(Slot target)
    {
        if (target && !_affectedSlotsFX.Contains (target)) {
            effectHolder.LoadFromPrefab (SelectedOverlayFxPrefab,  target.transform.position);
            _affectedSlotsFX.Add (target);
        }
    }
    
    /// <summary>
    /// An empty mix effect or "M5" gives the target plus its path down. "M4V" and "M4H" give its
    /// column or row, ordered from the target outward. "MTL" applies the offset pattern of the
    /// prefab picked by the character's FavoriteColor. Any other string yields an empty list.
    /// </summary>
    public override List<Slot> GetSlotsToAffect(Slot target, string mixEffect)
	{
		List<Slot> result = new List<Slot>();
		if (string.IsNullOrEmpty(mixEffect) || mixEffect == "M5")
		{
			result.Add(target);
			result.AddRange (target.FollowPathDown());
        }
        else if (mixEffect == "M4V")
        {
            result = Board.Active.GetVerticalSlotsSortedFromEpicenter(target.X, target.Y).ToList();
        }
        else if (mixEffect == "M4H")
        {
            result = Board.Active.GetHorizontalSlotsSortedFromEpicenter(target.X, target.Y).ToList();
        }
        else if (mixEffect == "MTL")
		{
			var pfPattern = MonoService<ContentAssistant>.Instance.GetPrefab(ResourceCategory.MTL, "MTL" + _tbchar.FavoriteColor);
			var mtlEffect = pfPattern.GetComponent<PatternBombAttribute>();
			foreach(var behaviour in mtlEffect.damageDetails)
			{
				// Each pattern offset is shifted by the prefab's origin and then added to the
				// target's coordinates; slots that do not exist are skipped.
				var loc = (Vector2)behaviour.Location + mtlEffect.origin;
				var slot = Board.Active[(int)target.X + (int)loc.x, (int)target.Y + (int)loc.y];
				if(slot) result.Add(slot);
			}
		}

        return result;
	}

    /// <summary>
    /// Loops forever, repainting the best candidate yellow every 0.1 seconds. Since each
    /// GetCandidates call records its pick as affected, successive ticks move to different slots.
    /// </summary>
    public IEnumerator HighlightBestCell()
    {
        while (true)
        {
            if (previousHighlight)
            {
                previousHighlight.RemoveBackgroundColor();
            }
            var candidate = GetCandidates();
            if (candidate.Count > 0)
            {
                candidate[0].SetBackgroundColor(Color.yellow);
                previousHighlight = candidate[0];
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
}
