using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class ShockMinigame
{
    /// <summary>Longest wait for the highlights' clear animations before they are cleared here.</summary>
    public float MaximumWaitForClearanceTime = 4f;

    private readonly List<SugarShockTileHighlight> _highlights = new List<SugarShockTileHighlight>();
    private readonly List<SugarShockLightning> _bolts = new List<SugarShockLightning>();
    private int _highlightsShowing;

    /// <summary>
    /// Below the threshold, one bolt leaves the character and chains through
    /// SlotsToShockPerSuperFoodEaten slots per food eaten, in priority order, within
    /// LightningChainingDuration. From the threshold on, the whole board is shocked: it is split
    /// into SuperShockBoltCount groups around points spread along the middle row, and a big bolt
    /// chains through each group from a random starter, PauseBetweenSuperShockBolts apart. The
    /// shocked slots are then cleared and crushed by their highlights. The session stays paused
    /// throughout.
    /// </summary>
    IEnumerator StartMinigame()
    {
        yield return StartCoroutine(base.Activate());
        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = true;
        ResetSlotDamageRules();

        if (_eaten >= SuperShockSuperFoodEatenThreshold)
        {
            foreach (var group in GetSuperShockGroups())
            {
                var chain = new List<Slot>();
                var starter = group.PopStarterIndex();
                if (starter < 0)
                {
                    continue;
                }
                var first = currentBoard[starter];
                chain.Add(first);
                chain.AddRange(group.TargetSlotIndices.Select(i => currentBoard[i]).OrderBy(slot => ProximityScore(slot, first.X, first.Y, true)));
                StartCoroutine(ShockChain(chain, true));
                yield return new WaitForSeconds(PauseBetweenSuperShockBolts);
            }
            yield return new WaitForSeconds(LightningChainingDuration);
        }
        else
        {
            var targets = GetCandidates(_eaten * SlotsToShockPerSuperFoodEaten).Where(slot => slot).ToList();
            yield return StartCoroutine(ShockChain(targets, false));
        }

        yield return new WaitForSeconds(LightningArrivalTime);
        foreach (var bolt in _bolts)
        {
            bolt.SetToClear(false);
        }
        foreach (var highlight in _highlights)
        {
            highlight.AdvanceToClearance();
        }

        // Each highlight crushes its slot and recycles itself from its clear animation; any still
        // showing when the wait runs out is cleared here.
        float waitStart = Time.time;
        while (_highlightsShowing > 0 && Time.time < waitStart + MaximumWaitForClearanceTime)
        {
            yield return 0;
        }
        foreach (var highlight in _highlights.ToList())
        {
            if (highlight.isActiveAndEnabled)
            {
                highlight.CrushSlot();
                highlight.AnimationsEnded();
            }
        }
        _highlights.Clear();
        _bolts.Clear();

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;
    }

    /// <summary>
    /// A bolt from the character to the first slot, then one from each slot to the next, spread
    /// evenly over LightningChainingDuration. Each slot reached gets a highlight.
    /// </summary>
    private IEnumerator ShockChain(List<Slot> chain, bool bigPower)
    {
        float interval = chain.Count > 0 ? LightningChainingDuration / chain.Count : 0f;
        Slot previous = null;
        foreach (var slot in chain)
        {
            var bolt = LightningBoltPrefab.Retrieve().GetComponent<SugarShockLightning>();
            if (previous)
            {
                bolt.Initialize(previous.transform.position, slot.transform.position, bigPower);
            }
            else
            {
                bolt.Initialize(_tbchar.VisualFxAnchorPoint ? _tbchar.VisualFxAnchorPoint : _tbchar.gameObject, slot.transform.position, bigPower);
            }
            _bolts.Add(bolt);

            var highlight = ShockTileHighlightPrefab.Retrieve().GetComponent<SugarShockTileHighlight>();
            _highlightsShowing++;
            var local = highlight;
            highlight.Initialize(slot, true, true, null, () =>
            {
                _highlights.Remove(local);
                _highlightsShowing--;
            });
            _highlights.Add(highlight);
            StartCoroutine(DoPopSfx());

            previous = slot;
            yield return new WaitForSeconds(interval);
        }
    }

    /// <summary>
    /// Every slot with a chip, block or under, grouped by the nearest of SuperShockBoltCount
    /// centres taken along the middle row.
    /// </summary>
    private List<BoltGroup> GetSuperShockGroups()
    {
        var centres = new List<int>();
        for (int i = 0; i < SuperShockBoltCount; i++)
        {
            int centre = ClosestIndex(currentBoard, (int)((i + 0.5f) * currentBoard.Width / SuperShockBoltCount), currentBoard.Height / 2, true);
            if (centre >= 0 && !centres.Contains(centre))
            {
                centres.Add(centre);
            }
        }

        var groups = centres.Select(c => new BoltGroup()).ToList();
        for (int i = 0; i < currentBoard.Slots.Length; i++)
        {
            var slot = currentBoard[i];
            if (!slot || !(slot.Chip || slot.Block || slot.Under) || groups.Count == 0)
            {
                continue;
            }
            int nearest = 0;
            for (int g = 1; g < centres.Count; g++)
            {
                if (ProximityScore(slot, currentBoard[centres[g]].X, currentBoard[centres[g]].Y, false) < ProximityScore(slot, currentBoard[centres[nearest]].X, currentBoard[centres[nearest]].Y, false))
                {
                    nearest = g;
                }
            }
            groups[nearest].TargetSlotIndices.Add(i);
        }
        return groups;
    }
}
