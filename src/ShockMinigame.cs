/*
 * Chooses which board slots a shock effect hits. GetCandidates takes tutorial priority coordinates
 * first. If there are none, it takes the single best slot by the initial PriorityScore, then fills
 * the rest by the later score, skipping duplicates. PriorityScore puts each slot in a numbered
 * band and adds a random value from the board generator to break ties. ClosestIndex and
 * ProximityScore measure Manhattan distance to a board address. BoltGroup holds slot indices from
 * which random starting points are drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class ShockMinigame : IMinigame
{
    public const string JamUniqueId = "Jam";
    public const int JamBarrelPowerId = 33;
    public const int MarshmallowPowerId = 30;

    /// <summary>
    /// PowerIds from 1 to 9 inclusive count as bonus chips in PriorityScore.
    /// </summary>
    public const int BonusChipMinPowerId = 1;
    public const int BonusChipMaxPowerId = 9;
    
    public GameObject ShockTileHighlightPrefab;
    public GameObject LightningBoltPrefab;

    public int SlotsToShockPerSuperFoodEaten = 3;
    public int SuperShockSuperFoodEatenThreshold = 5;

    public float LightningChainingDuration = 1f;
    public float PauseBetweenSuperShockBolts = 0.25f;
    public float LightningArrivalTime = 0.1f;

    /// <summary>
    /// Set whenever GetCandidates skips the initial best pick, either because tutorial targets were
    /// consumed or because a total of zero was requested.
    /// </summary>
    protected bool _tutorialTargetsAssigned;

    public int SuperShockBoltCount = 5;

    public override IEnumerator Activate()
    {
        _eaten = (TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood;
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        yield return StartCoroutine(StartMinigame());
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        yield return null;
    }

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
    /// The initial scoring ranks a jam barrel 1, just behind a jam layer. The ordered list is
    /// deferred and draws new random tie-breaks when enumerated. For example, with no tutorial data
    /// and a total of 3, it returns the first pick plus the two best other slots.
    /// </summary>
    private List<Slot> GetCandidates(int total = 1)
    {
        int originalTotal = total;
        var filteredCandidates = new List<Slot>();
        var first = currentBoard.GetSlots().OrderBy(slot => PriorityScore(slot, true)).FirstOrDefault();
        var orderedCandidates = currentBoard.GetSlots().OrderBy(slot => PriorityScore(slot, false));
        
        GetTutorialPriorityCandidates(filteredCandidates, ref total);
        if (total == originalTotal && total > 0)
        {
            filteredCandidates.Add(first);
            --total;
        }
        else
        {
            _tutorialTargetsAssigned = true;
        }
        
        foreach (var consideredCandidate in orderedCandidates)
        {
            if (total <= 0) break;
            if(!filteredCandidates.Contains(consideredCandidate))
            {
                total--;
                filteredCandidates.Add(consideredCandidate);
            }
        }

        return filteredCandidates;
    }

    private IEnumerator DoPopSfx(int min = 1, int max = 3)
    {
        // Integer Random.Range excludes max, so the defaults give 1 or 2 pops, and each pop is
        // followed by a wait of 1 or 2 frames.
        var count = Random.Range(min, max);
        while (count > 0)
        {
            var vol = Random.Range(0.7f, 1f);
            AudioAssistant.Shot("sfx_cascade_pop", vol, 0);
            var wait = Random.Range(0,2);
            while (wait > 0)
            {
                yield return null;
                wait--;
            }

            yield return null;
            count--;
        }
    }

    /// <summary>
    /// Lower scores rank first. A jam under-layer scores 0, a jam barrel 1 initially and 0 later, a
    /// block or marshmallow 2, a bonus chip 3, any other chip 4, a present but empty slot 9, and a
    /// missing slot 10. The checks run in order, so a slot with jam underneath scores 0 whatever it
    /// holds.
    /// </summary>
    protected float PriorityScore(Slot slot, bool initial)
    {
        float priority = 9;
        if (!slot)
        {
            priority = 10;
        }
        else if (slot.Under && slot.Under.gameObject.name == JamUniqueId)
        {
            priority = 0;
        }
        else if (slot.Chip && slot.Chip.PowerId == JamBarrelPowerId)
        {
            priority = initial ? 1 : 0;
        }
        else if (slot.Block || (slot.Chip && slot.Chip.PowerId == MarshmallowPowerId))
        {
            priority = 2;
        }
        else if (slot.Chip && slot.Chip.PowerId >= BonusChipMinPowerId && slot.Chip.PowerId <= BonusChipMaxPowerId)
        {
            priority = 3;
        }
        else if (slot.Chip)
        {
            priority = 4;
        }

        return priority + currentBoard.Generator.Value;
    }

    protected float ProximityScore(Slot slot, int addressX, int addressY, bool randomized)
    {
        return Mathf.Abs(addressX - slot.X) + Mathf.Abs(addressY - slot.Y) + (randomized ? currentBoard.Generator.Value : 0.0f);
    }    
    
    /// <summary>
    /// Returns the Slots index of the nearest present slot, or -1 on an empty board. Because the
    /// comparison is strict, the earliest index wins ties when randomization is off. Despite its
    /// name, highestRating tracks the lowest distance.
    /// </summary>
    protected int ClosestIndex(Board board, int addressX, int addressY, bool randomized)
    {
        int best = -1;

        float highestRating = float.MaxValue;
        for(var i = 0; i < board.Slots.Length; i++)
        {
            if(!board[i])
            {
                continue;
            }
            
            var rating = Mathf.Abs(addressX - board[i].X) + Mathf.Abs(addressY - board[i].Y) + (randomized ? board.Generator.Value : 0.0f);
            if(rating < highestRating)
            {
                highestRating = rating;
                best = i;
            }
        }

        return best;
    }

    protected class BoltGroup
    {
        public List<int> TargetSlotIndices;

        public BoltGroup()
        {
            TargetSlotIndices = new List<int>();
        }

        /// <summary>
        /// Removes a random index using UnityEngine.Random rather than the board generator; returns
        /// -1 once the group is empty.
        /// </summary>
        public int PopStarterIndex()
        {
            if(TargetSlotIndices.Any())
            {
                var idx = UnityEngine.Random.Range(0, TargetSlotIndices.Count);
                var target = TargetSlotIndices[idx];
                TargetSlotIndices.RemoveAt(idx);
                return target;
            }
            
            return -1;
        }
    }
}
