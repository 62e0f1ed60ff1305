/*
 * Block that marks absorbed chips with a score multiplier. A solution qualifies when one of its
 * chips sits orthogonally next to the block's first slot and no wall stands on that side, and the
 * board also has a matching goal or a basket or food-fight collector. Each newly marked chip gets
 * its slot paused and a glow spawned. alreadyMultiplied keeps a chip from being marked twice by
 * the same block until the board next starts settling, when the set is cleared. Color and the four
 * walls round-trip through the BlockData properties and are shown by the child view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;

public class Multiplier : IBlock
{
    public string sfx_activation = "sfx_multiplier_activate";
    public string sfx_crush = "multiplier_crush";

    public ChipColor color = ChipColor.Purple;
    /// <summary>
    /// Cleared when the board is about to settle, so chips can be multiplied again in the next
    /// resolution.
    /// </summary>
    public HashSet<Chip> alreadyMultiplied = new HashSet<Chip>();

    private Animator anim;

    [Header("Timing")]
    [Space(10)]
    public float multipliedChipSlotPauseDuration = 1f;
    public float BubbleCalloutDelay = 0.5f;


    /// <summary>
    /// Static copy shared by every multiplier; each Awake overwrites it with that instance's
    /// inspector value, and ApplyMultiplierEffectToChip reads this copy.
    /// </summary>
    public static float MultipliedChipSlotPauseDuration = 1f;

    public string MultiplierChipGlow = "MultiplierChipGlow";

    //has left wall
    bool wallLeft = false;
    //has right wall
    bool wallRight = false;
    //has top wall
    bool wallTop = false;
    //has bottom wall
    bool wallBottom = false;

    public MultiplierView MultiplierViewChild;
    protected override void Awake()
    {
        MultipliedChipSlotPauseDuration = multipliedChipSlotPauseDuration;
        // Clamps the delay, so a delay of 1.5 with a pause of 1 becomes 1.
        if (BubbleCalloutDelay > MultipliedChipSlotPauseDuration)
        {
            Debug.LogError("[Multiplier] BubbleCalloutDelay Can't be > MultipliedChipSlotPauseDuration. Fixing by clamping to the MultipliedChipSlotPauseDuration");
            BubbleCalloutDelay = MultipliedChipSlotPauseDuration;
        }
        base.Awake();
    }
    public override BoardData.BlockData BlockData
    {
        get
        {
            // Color is stored as its integer value in string form, and each wall as "1" or "0".
            return new BoardData.BlockData
            {
                Id = this.name,
                Group = this.GroupId,
                Level = this.Level,
                Properties = new Dictionary<string, string>() 
				{
					{ "Color", ((int)this.color).ToString() }, 
					{ "Left", wallLeft?"1":"0" }, 
					{ "Right", wallRight?"1":"0" }, 
					{ "Top", wallTop?"1":"0" }, 
					{ "Bottom", wallBottom?"1":"0" }, 
				} 
            };
        }
        set
        {
            // The base setter applies group and level first, then the properties below override
            // color and walls.
            base.BlockData = value;
            if (value.Properties != null)
            {
                string stringColor;
                value.Properties.TryGetValue("Color", out stringColor);

                string stringLeft;
                value.Properties.TryGetValue("Left", out stringLeft);

                string stringRight;
                value.Properties.TryGetValue("Right", out stringRight);

                string stringTop;
                value.Properties.TryGetValue("Top", out stringTop);

                string stringBottom;
                value.Properties.TryGetValue("Bottom", out stringBottom);

                // A missing Color entry gives null, which Convert.ToInt32 turns into 0; a missing
                // wall entry reads as false.
                this.color = (ChipColor)Convert.ToInt32(stringColor);
                this.wallLeft = stringLeft == "1";
                this.wallRight = stringRight == "1";
                this.wallTop = stringTop == "1";
                this.wallBottom = stringBottom == "1";
                RefreshSprite();
            }
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        RefreshSprite();

        if (MultiplierViewChild)
        {
            anim = MultiplierViewChild.anim;
            if (anim)
            {
                // Switches the animator off and back on within the same call.
                anim.enabled = false;
                anim.enabled = true;
            }
        }
    }

    public override void RefreshSprite(SpriteRenderer targetSpriteToReplace = null, Sprite[] spriteList = null)
    {
        // Looks up the child view lazily on the first refresh.
        if (MultiplierViewChild == null)
        {
            MultiplierViewChild = GetComponentInChildren<MultiplierView>();
        }
        if (MultiplierViewChild)
        {
            // Does not call the base method, so sprite and layout selection never run for a
            // multiplier.
            MultiplierViewChild.wallLeftView.SetActive(wallLeft);
            MultiplierViewChild.wallRightView.SetActive(wallRight);
            MultiplierViewChild.wallTopView.SetActive(wallTop);
            MultiplierViewChild.wallBottomView.SetActive(wallBottom);
            MultiplierViewChild.broadcaster.primaryColor.Value = this.color;
        }
        else
        {
            Log.Error("There no MultiplierViewChild");
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    protected override void LogicalDestroy()
    {
        // Only an active, enabled block runs the base destruction, so an inactive one keeps its
        // slots and leaves goals unchanged.
        if (isActiveAndEnabled && gameObject.activeInHierarchy)
            base.LogicalDestroy();
    }

    protected override IEnumerator DestroyingRoutine()
    {
        return null;
    }

    public override void BlockCrush(bool force)
    {
        AudioAssistant.Shot("multiplier_crush");
    }

    public override bool CanBeCrushedByNearSlot()
    {
        return false;
    }

    private bool RelativePositionBlockedByWallOrTooFar(int2 chipPosition)
    {
        // Only the first slot counts as the multiplier's position.
        int2 multiplierRootPosition = int2.Preallocated[slots[0].X, slots[0].Y];
        int relativeXdist = Mathf.Abs(chipPosition.x - multiplierRootPosition.x);
        int relativeYdist = Mathf.Abs(chipPosition.y - multiplierRootPosition.y);

        // Only a Manhattan distance of exactly 1 counts as adjacent; anything else, diagonals
        // included, counts as blocked. With the root at (3,4), a chip at (3,3) has a smaller y, so
        // wallTop decides.
        if (relativeXdist + relativeYdist == 1)
        {
            if (chipPosition.x < multiplierRootPosition.x)      //chip is to the left of the multiplier
            {
                return wallLeft;
            }
            else if (chipPosition.x > multiplierRootPosition.x)  //chip is to the right of the multiplier
            {
                return wallRight;
            }
            else if (chipPosition.y < multiplierRootPosition.y)  //chip is on top of the multiplier
            {
                return wallTop;
            }
            else if (chipPosition.y > multiplierRootPosition.y)  //chip is on bottom of the multiplier
            {
                return wallBottom;
            }
        }
        return true;
    }

    public override bool CanAbsorb(Chip chip)
    {
        // Refuses chips while this block is destroying, and chips flagged to ignore absorption or
        // not destroyable.
        return !destroying && chip.destroyable && !chip.IgnoreAbsorb;
    }

    public bool CanAbsorbForSolution(Chip chip)
    {
        return CanAbsorb(chip) && !RelativePositionBlockedByWallOrTooFar(int2.Preallocated[chip.X, chip.Y]);
    }

    public override void AbsorbChips(List<Chip> solution, bool bImmediateCrushChips = false)
    {
        if (solution == null || solution.Count == 0) return;
        //Check if chip is in wall direction
        if (solution.Any(c => CanAbsorbForSolution(c)))
        {
            // Once any one chip qualifies, every chip in the solution is considered below. The
            // chips count when the board has a goal for the first chip's color and power, any
            // active absorber is a basket, or any chip is headed to a food-fight or basket
            // collector.
            bool isCorrectCollector = Board.Active.HasTarget(solution[0].Color, solution[0].PowerId)
                || Board.Active.ActiveAbsorbers.Any(b => (b as BasketBlock) != null)
                || solution.Any(c => c.Collector is FoodFightCollector || c.Collector is BasketCollector);

            if (isCorrectCollector)
            {
                bool hasAnimationPlayed = false;
                foreach (Chip chip in solution)
                {
                    // Skips chips that are destroyed, protected by a block, or already multiplied
                    // by this block.
                    if (chip && !chip.ProtectedByBlock() && !alreadyMultiplied.Contains(chip))
                    {
                        alreadyMultiplied.Add(chip);
                        chip.MultipliersTagged.Add(this);
                        hasAnimationPlayed = true;

                        ApplyMultiplierEffectToChip(chip.Slot);
						chip.gameObject.AddPooledComponent<ChipMultiplierAttribute>();
                    }
                }

                // The callout is requested whenever the collector check passes, even if no chip
                // was newly marked.
                ScoreAssistant.Instance.BubbleMultiplierScoreCallout(solution, BubbleCalloutDelay);

                // The activation animation and sound play only when at least one chip was newly
                // marked.
                if (hasAnimationPlayed)
                {
                    if (anim) anim.SetTrigger("Activate");
                    AudioAssistant.Shot(sfx_activation);
                }
            }
        }
    }

    private void ApplyMultiplierEffectToChip(Slot slot)
    {
        if (slot)
        {
            // The glow is placed at the slot, offset by -0.01 on z.
            gameObject.Retrieve(MultiplierChipGlow, slot.transform.position + new Vector3(0f, 0f, -0.01f));
            // Uses the shared static duration, not this instance's field.
            slot.Pause(MultipliedChipSlotPauseDuration, false);
        }
    }

    protected override void ReactToBoardAboutToSettle(Board board)
    {
        // The base call registers this block as a settle blocker while it is destroying.
        base.ReactToBoardAboutToSettle(board);

        //Clear the list after everything is settled
        alreadyMultiplied.Clear();
    }

    public override int AbsorbPriority()
    {
        // Higher than the base value of 0.
        return 100;
    }
}
