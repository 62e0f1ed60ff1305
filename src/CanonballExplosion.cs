/*
 * Places a width by height rectangle of board cells so that it covers a target cell, then crushes
 * it outward from the middle. Every origin whose rectangle still covers the target is scored by
 * how many slots have an Under, then by slot count, then randomly. The centre is one cell for odd
 * width or a 2x2 block for even width. ActivateBomb crushes the centre at once, then one ring per
 * delay by Chebyshev distance, removing each crushed slot from the same slots list the constructor
 * filled. GetCenterOfExplosion reads that list, so its value is taken before activation.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;

public class CanonballExplosion
{
     /// <summary>
     /// Static, so each constructor overwrites the delay for every instance.
     /// </summary>
     public static float _delayBetweanCrushing = 0.3f;
     public static readonly string ImpactName = "FrankImpact";
     public static readonly string ImpactTileName = "FrankImpact_TileGlow";
     /// <summary>
     /// Score for one candidate placement; the byte casts where it is filled keep only the low 8
     /// bits of each count.
     /// </summary>
     public struct BestBoxData
     {
         public byte UPSCount;
         public byte SlotsCount;

         public BestBoxData(byte underslotAmmount,byte slotAmmount)
         {
             UPSCount = underslotAmmount;
             SlotsCount = slotAmmount;
         }
     }

    public CanonballExplosion(int x,int y,int width,int height,float delayBetweanCrushing,Transform effectHolder)
    {
        _effectHolder = effectHolder;
        _targetX = x;
        _targetY = y;
        _delayBetweanCrushing = delayBetweanCrushing;
        slots = GetAffectedSlots(_targetX,_targetY,width,height);
    }

    private int _targetX;
    private int _targetY;
    private int2 _bestCenter;
    private Transform _effectHolder;


    
    private List<Slot> slots = new List<Slot>();
    private List<int2> _centerOfExplosion = new List<int2>();
    
    /// <summary>
    /// Example: width 3 gives one centre at origin plus (1,1); width 4 gives offsets 1 to 2 on each
    /// axis, four cells. loops follows width alone, so it also sets how many centre rows there are.
    /// </summary>
    public List<Slot> GetAffectedSlots(int x,int y, int width,int height)
    {
        _bestCenter = FindBestPlacingPoint(_targetX, _targetY, width, height);

        int loops = width % 2 == 0 ? 2 : 1;

        for (int i = 0; i < loops; i++)
        {
            for (int j = 0; j < loops; j++)
            {
                int2 center = new int2( _bestCenter.x + ((width-1) / 2)+i, _bestCenter.y + ((height-1) / 2)+j);
                
                _centerOfExplosion.Add(center);
            }
        }

        return Board.Active.GetSlotRectangle(_bestCenter.x, _bestCenter.y, width, height).ToList();
    }

    /// <summary>
    /// This method finds cannon firing position
    /// </summary>
    public int2 FindBestPlacingPoint(int x, int y, int width, int height)
    { 
        Dictionary<int2, BestBoxData> areas = new Dictionary<int2, BestBoxData>();

        // Origins range from the target minus size plus one up to the target, clamped at 0: target
        // x 5 with width 3 tries x 3 to 5, target x 1 tries 0 to 1.
        var xrange = Mathf.Clamp(x - width + 1, 0, x);
        var yrange = Mathf.Clamp(y - height + 1, 0, y);
        
                   for (int i = xrange; i < x + 1; i++)
        {
            for (int j = yrange; j < y + 1; j++)
            {
                int2 position = new int2(i, j);
                var slotRectangle = Board.Active.GetSlotRectangle(i, j, width, height);

                areas[position] = new BestBoxData(
                    (byte) slotRectangle.Count(slot => slot.Under), 
                    (byte) slotRectangle.Count());
            }
        }
    
        // Prefers most slots with an Under, then most slots, then a random draw from the board
        // generator. For non-negative x and y the target itself is always scored, so First has an
        // entry.
        _bestCenter = areas.OrderByDescending(box => box.Value.UPSCount).ThenByDescending(box => box.Value.SlotsCount)
            .ThenBy(slot => Board.Active.Generator.Range(0, 10000)).First().Key;
         
        return _bestCenter;
    }


    [System.Diagnostics.DebuggerHidden]
    public  IEnumerator ActivateBomb(System.Action OnComplete = null)
    {
        var slotsList = slots;

        int i = 1;
        
        // The big impact effect spawns at the explosion centre before the centre cells are
        // crushed.
        ObjectPoolManagerExtension.Retrieve(_effectHolder, ImpactName, GetCenterOfExplosion());
        
        AudioAssistant.Shot("sfx_cascade_pop", volume: 1f);

        foreach (var cosList in _centerOfExplosion)
        {
            var slot = Board.Active[cosList.x, cosList.y];
                
            if (slot)
            {
                CrushSlotWithEffectAndScore(slot);
                slotsList.Remove(slot);
            }
        }
        
        
        // Centre cells are removed from the list once crushed, so the loop ends after the
        // outermost ring, for example 2 × 0.15 s for a 5×5 area.
        while(i<9&&slotsList.Count>0)
        {
            yield return new WaitForSeconds(_delayBetweanCrushing);
            
            var slotsToAffect = new List<Slot>();

            // Search for targetedSlots
            HashSet<Slot> addedToAffect = new HashSet<Slot>();

            // A slot joins ring i when its Chebyshev distance to any centre cell equals i; the
            // HashSet keeps a slot from being added twice when it matches several centres.
            for (int j = 0; j < slotsList.Count; j++)
            {
                foreach (int2 cosList in _centerOfExplosion)
                {
                    if (addedToAffect.Contains(slotsList[j]) == false)
                    {
                        var distanceFromCenter = Mathf.Max(
                            Mathf.Abs(cosList.x - slotsList[j].X),
                            Mathf.Abs(cosList.y - slotsList[j].Y));

                        if (distanceFromCenter == i)
                        {
                            addedToAffect.Add(slotsList[j]);
                            slotsToAffect.Add(slotsList[j]);
                        }
                    }
                }
            }


            // Each slot in the ring plays its own pop sound and leaves the list so later rings
            // skip it.
            foreach (var slot in slotsToAffect)
            {
                if (slot)
                {
                    AudioAssistant.Shot("sfx_cascade_pop", volume: 1f);
                    CrushSlotWithEffectAndScore(slot);
                    slotsList.Remove(slot);
                }
            }
            i++;
        }
        
        // Called after the last ring or after the ring limit is reached; StartMinigame waits for
        // it.
        OnComplete?.Invoke();
    }
    
    /// <summary>
    /// Score is awarded only when a chip is present, using the current character's favourite colour
    /// or ChipColor.Random. The tile glow sits 0.01 towards negative z from the slot.
    /// </summary>
    private void CrushSlotWithEffectAndScore(Slot slot)
    {
        if (slot)
        {
            IMinigame.ChangeSuperFoodIfNeed(slot);

            ObjectPoolManagerExtension.Retrieve(_effectHolder, ImpactTileName,
                slot.transform.position + new Vector3(0f, 0f, -0.01f));

            if (slot.Chip)
            {
                MonoService<ScoreAssistant>.Instance.SetChipScore(slot,
                    MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance,
                    MonoService<CutSceneManager>.Instance.CurrentCharacter
                        ? MonoService<CutSceneManager>.Instance.CurrentCharacter.FavoriteColor
                        : ChipColor.Random);
            }

            slot.CrushSlot(false, false, true);
        }
    }
    
    public Vector3 GetCenterOfExplosion()
    {
        return Board.Active.GetBoardWorldPositionForCoordinatesUnrounded(slots);
    }
}
