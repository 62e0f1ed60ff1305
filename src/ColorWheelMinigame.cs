/*
 * Waits for UI animations to finish, then groups normal, non-destroying board chips by colour and
 * builds a wheel from the colours present. The wheel spins until a touch, which picks the result:
 * draws 0 to 10 give the jackpot, otherwise a random present colour. After the wheel turns to that
 * slice, up to five chips of the colour, or one pre-picked chip per colour on a jackpot, are
 * stored as "target_slots" before base Activate runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;

/// <summary>
/// story progression component: spins a color wheel and targets up to five chips of the color it stops on, or one chip of each color on the jackpot
/// </summary>
public class ColorWheelMinigame : IMinigame
{
    public GameObject ColorWheel;

    /// <summary>
    /// Multicolor marks the jackpot; its slice index is availableColors.Count, matching the
    /// creator, which places the jackpot slice last.
    /// </summary>
    private const ChipColor JACKPOT = ChipColor.Multicolor;
    private ChipColor goTo; 
    private float perPieSize; 

    public override IEnumerator Activate()
    {
        while (CPanel.uiAnimation > 0)
        {
            yield return null;
        }
        
        ColorWheel.SetActive(true);
        List<ChipColor> availableColors = new List<ChipColor>();
        var allChips = currentBoard.GetSlots(true, false, false, true, false);
        
        // ORGANIZE BY COLORS
        // SO WE CAN SELECT FROM THE COLORS
        Dictionary<ChipColor,List<Chip>> sorted = new Dictionary<ChipColor, List<Chip>>(); 
        List<Chip> sortedJackpot = new List<Chip>();

        foreach (Slot s in allChips)
        {
            Chip c = s.Chip;
            if (c.Destroying)
                continue;
            if (!c.Slot)
                continue;
            if (!c.IsNormalChip())
                continue;
            if (!sorted.ContainsKey(c.Color))
            {
                sorted.Add(c.Color,new List<Chip>());
            }
            sorted[c.Color].Add(c);
        }

        // Walking Chip.colors in order keeps availableColors indices equal to slice indices in the
        // wheel.
        foreach (ChipColor color in Chip.colors)
        {
            if (sorted.ContainsKey(color) && sorted[color] != null && sorted[color].Count > 0)
            {
                availableColors.Add(color);
                // One random chip per colour is set aside now as the jackpot's candidate list.
                sortedJackpot.Add(sorted[color][Game.Random.Range(0, sorted[color].Count)]);
            }
        }
        
        ColorWheelCreator creator = ColorWheel.GetComponent<ColorWheelCreator>();
        
        creator.CreateWheel(availableColors);

        this.perPieSize = creator.perSliceAngle;
        
        //SPIN DAT WHEEL OUTSIDE
        yield return StartCoroutine(spinIntro(creator.holder.gameObject));
        
        //SPIN DAT WHEEL OUTSIDE
        while (true)
        {
            // Keeps the wheel turning until the player touches.
            if (!LeanTween.isTweening(creator.holder.gameObject))
                LeanTween.rotateAround(creator.holder.gameObject, Vector3.forward, 12000, 20);

            if (ControlAssistant.IsTouched())
            {
                goTo = Game.Random.Range(0,100) <= 10 ? JACKPOT : availableColors[Game.Random.Range(0,availableColors.Count)];
                LeanTween.cancel(creator.holder.gameObject);
                break;
            }
            yield return null;
        }
        
        // The result is turned into a slice index for the outro spin.
        yield return StartCoroutine(spinOutro(creator.holder.gameObject, goTo == JACKPOT ? availableColors.Count : availableColors.IndexOf(goTo)));
      
        ColorWheel.SetActive(false);
        creator.DestroyWheel();
        
        List<Slot> targetSlots = new List<Slot>();
        // options is the dictionary's own list, so removals below change it directly.
        List<Chip> options = goTo == JACKPOT ? sortedJackpot : sorted[goTo];
        // Picks without replacement; a chip that has lost its slot still uses up a pick, so fewer
        // than five targets can result.
        for (int i = 0; i < 5; i++)
        {
            if (options.Count <= 0)
                break;
            
            Chip chosenOne = options[Game.Random.Range(0, options.Count)];
            if (chosenOne && chosenOne.Slot)
            {
                targetSlots.Add(chosenOne.Slot);
            }
            if (chosenOne)
            {
                options.Remove(chosenOne);
            }
        }
        this.result["target_slots"] = targetSlots;
        yield return base.Activate();
        yield return null;
    }
    
    /// <summary>
    /// Spins 600 degrees over 2 seconds with cubic ease-in and waits on the completion flag.
    /// </summary>
    private IEnumerator spinIntro(GameObject go)
    {
        bool _isSpinIntroCompleted = false;

        LTDescr tween = LeanTween.rotateAround(go, Vector3.forward, 600, 2f).setEase(LeanTweenType.easeInCubic);
        tween.setOnComplete (() => {
            _isSpinIntroCompleted = true;
        });
        while(!_isSpinIntroCompleted)
        {
            yield return null; 
        }
    }
    
    private IEnumerator spinOutro(GameObject go, int finalPosIndex)
    {
        bool _isSpinCompleted = false;
        // Example: slice width 72, index 2 and current z 30 give 360 + 144 - 30 = 474 degrees; the
        // product is truncated to int before subtracting.
        var spinDegree = 360 + ((int) (finalPosIndex * perPieSize) - go.transform.rotation.eulerAngles.z);
         
        LTDescr tween = LeanTween.rotateAround(go, Vector3.forward, spinDegree, 2f).setEase(LeanTweenType.easeOutCubic);
        tween.setOnComplete (() => {
            _isSpinCompleted = true;
        });
        
        //means isSpinCompleted true, the spin is complete
        while(!_isSpinCompleted) 
        {
            yield return null; 
        }
    }
}
