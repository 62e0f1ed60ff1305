/*
 * Base for board blocks that occupy one or more slots. It links the block to those slots, copies
 * its data into them, and picks a sprite or layout view from the shape the slots form. Initialize
 * copies the block data into each slot and refreshes the visuals. LogicalDestroy reports the
 * block, lowers goal counts and releases the slots. While a block is destroying, it registers with
 * the board as a settle blocker when the about-to-settle message arrives, and
 * PerformPreSettleOperation then waits until logical destruction or a timeout.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SharedCore;

public abstract class IBlock : MonoBehaviour, IBoardSettleBlocker
{
    /// <summary>
    /// Set by subclasses; while true, RequestDestroyBlock does nothing and the block registers
    /// itself as a settle blocker.
    /// </summary>
    protected bool destroying;
    /// <summary>
    /// Set by LogicalDestroy; ends the wait loop in PerformPreSettleOperation.
    /// </summary>
    protected bool isLogicalyDestroyed;
    public BlockCollector BlockCollector;
    /// <summary>
    /// Shared by every block instance; each Awake takes the current value and increments it, so ids
    /// differ within a run.
    /// </summary>
    private static int IdCount = 0;
    public int UniqueId;

    /// <summary>
    /// Maps a type name to a base id in steps of a thousand; GetType maps back from an id's first
    /// two digits. Block and Obstacle share 12000.
    /// </summary>
    public static NiceDictionary<string, int> TypeToId = new NiceDictionary<string, int>()
    {
        { "Ice", 10000 },
        { "Grool", 11000 },
        { "Block", 12000 },
        { "Obstacle", 12000 },
        { "Ability", 13000 },
        { "FoodFight", 14000 },
        { "Basket", 15000 },
        { "BasketBlue", 16000 },
        { "BasketGreen", 17000 },
        { "BasketOrange", 18000 },
        { "BasketPurple", 19000 },
        { "BasketRed", 20000 },
        { "BasketYellow", 21000 }
    };

    [Serializable]
    public class BlockViews
    {
        public string layoutId;
        public GameObject view;
    }
    /// <summary>
    /// Alternative views picked by slot shape in SetViewForLayout; when any are listed,
    /// RefreshSprite uses them instead of the sprites array.
    /// </summary>
    public List<BlockViews> layoutViews;
    public GameObject activeView;

    [SerializeField]
    private string _targetText;

    public class Events
    {
        public const string IBlockAboutToBeDestroyed = "IBlockAboutToBeDestroyed";
    }

    public virtual int AbsorbPriority() { return 0; }

    //Debug for text
    public string TargetText
    {
        get
        {
            // Falls back to the GameObject name when no text was set in the inspector.
            return string.IsNullOrEmpty(_targetText) ? this.gameObject.name : _targetText;
        }
    }

    public string sfx_hit_name = string.Empty;

    public abstract void BlockCrush(bool force);

    public UnityEngine.Sprite[] sprites;
    public SpriteRenderer primarySprite;
    public int GroupId = 0;
    public bool Destructible = true;
    public bool EffectBlocker = false;
    public bool AllowsChipInSlot;

    protected int InitialHealth;

    protected virtual void Awake()
    {
        UniqueId = IdCount++;
    }

    protected virtual void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled block receives no settle messages.
        Messenger.AddListener<Board>(global::Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
    }
    protected virtual void OnDisable()
    {
        Messenger.RemoveListener<Board>(global::Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
        if (BlockCollector != null)
        {
            // Destroys the collector component itself, then drops the reference.
            Destroy(BlockCollector);
            BlockCollector = null;
        }
    }

    /// <summary>
    /// Keeps the first two digits and appends three zeros: 12345 becomes 12000, which maps to Block
    /// or Obstacle. Ids below 10000 give an empty string, and a base with no entry gives null.
    /// </summary>
    public static string GetType(int id)
    {
        if (id < 10000) return string.Empty;
        var s = id.ToString().Substring(0, 2) + "000";
        int baseId = int.Parse(s);
        var key = TypeToId.FirstOrDefault(x => x.Value == baseId).Key;
        return key;
    }

    public virtual bool MatchesTarget(string targetName)
    {
        // "AnyBlock" matches every block, which is why ReduceTargetCount also lowers that goal.
        return name == targetName || targetName == "AnyBlock";
    }

    public Vector3 WorldCenter
    {
        get
        {
            // A block with no slots reports the origin; null slots are skipped, and the z value
            // comes from the block's own transform.
            if (slots.Count == 0) return Vector3.zero;
            else
            {
                List<Vector2> points = new List<Vector2>();
                foreach (var slot in slots)
                {
                    if (slot != null) points.Add(new Vector2(slot.transform.position.x, slot.transform.position.y));
                }
                Vector2 center = MathExtensions.CenterOfCoordinates(points);
                return new Vector3(center.x, center.y, transform.position.z);
            }
        }
    }

    public Board Board
    {
        get
        {
            if (slots.Count == 0)
            {
                // A block not placed in any slot uses the active board; otherwise it uses the
                // first slot's board.
                return Board.Active;
            }
            return slots[0].Board;
        }
    }

    public virtual bool CanDamageChip
    {
        get { return false; }
    }

    public static IEnumerable<IBlock> GetBlockPrefabs()
    {
        return ContentAssistant.Instance.BlockById.Values;
    }

    public virtual BoardData.BlockData BlockData
    {
        get
        {
            // Builds a new object on each read, so changing the returned data does not change the
            // block.
            return new BoardData.BlockData
            {
                Id = this.name,
                Group = this.GroupId,
                Level = this.Level
            };
        }
        set
        {
            // The setter writes the same value into each slot's Data and, when present, SrcData,
            // then applies group and level and redraws.
            for (int i = 0; i < slots.Count; i++)
            {
                Slot slot = slots[i];
                slot.Data.BlockData = value;
                if (slot.SrcData != null)
                {
                    slot.SrcData.BlockData = value;
                }
            }

            GroupId = value.Group;
            Level = value.Level;

            RefreshSprite();
        }
    }

    public virtual int BlockingResolutionPriority { get { return 500; } }

    public virtual void RequestDestroyBlock()
    {
        if (!destroying)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Encodes the slot shape relative to its top-left corner as column runs per row. For slots
    /// (0,0),(1,0),(2,0),(0,1) the result is "_0-2_L1_0": row 0 runs from 0 to 2, and row 1 holds
    /// column 0. One slot or none gives "_0".
    /// </summary>
    private string GetSlotConfigurationPostfix()
    {
        if (this.slots == null || this.slots.Count <= 1)
            return "_0";

        int startX = this.slots.Min(s => s.X);
        int startY = this.slots.Min(s => s.Y);

        int lastRow = 0;
        int openLessThan = -2;
        int lastValidMore = -2;
        StringBuilder sb = new StringBuilder();
        foreach (var slot in this.slots.OrderBy(s => s.Y).ThenBy(s => s.X))
        {
            int row = slot.Y - startY;
            int relativePos = slot.X - startX;

            if (row != lastRow)
            {
                if (openLessThan > 0 && lastValidMore != openLessThan) // If opened then lastValidMore is either 0 or value; so if we've a valid value that we were appending to don't close otherwise do.
                {
                    sb.Append("-").Append(openLessThan);
                }
                openLessThan = -2;
                sb.Append("_L").Append(row);
            }

            // A gap of more than one column from the previous slot starts a new run; the -2 start
            // value makes the first slot of every row start one.
            if (relativePos - openLessThan > 1)
            {
                if (openLessThan > 0)
                {
                    sb.Append("-").Append(openLessThan);
                }
                sb.Append("_").Append(relativePos);
                lastValidMore = relativePos;
            }
            openLessThan = relativePos;
            lastRow = row;
        }
        if (openLessThan > 0 && lastValidMore != openLessThan)
        {
            sb.Append("-").Append(openLessThan);
        }
        string result = sb.ToString();
        return result;
    }

    public void SetViewForLayout()
    {
        // Comparing view to false uses Unity's object check, so entries whose view is unset or
        // destroyed are dropped.
        layoutViews.RemoveAll(layout => layout == null || layout.view == false);
        if (layoutViews.Count == 0)
            return;

        foreach (var layout in layoutViews)
        {
            layout.view.SetActive(false);
        }

        var resultPostfixString = GetSlotConfigurationPostfix();
        // If no layout id equals the postfix, every view stays hidden and activeView keeps its
        // previous value.
        var lw = layoutViews.FirstOrDefault(item => item.layoutId==resultPostfixString);
        if (lw != null)
        {
            activeView = lw.view;
            if (activeView == false)
            {
                activeView = layoutViews[0].view;
            }
            activeView.SetActive(true);
        }
    }
    public virtual void ViewRefreshed()
    {
    }

    public virtual void RefreshSprite(SpriteRenderer targetSpriteToReplace = null, Sprite[] spriteList = null)
    {
        // Layout views take precedence, and the sprite selection below is skipped.
        if (layoutViews != null && layoutViews.Count > 0)
        {
            SetViewForLayout();
            ViewRefreshed();
            return;
        }

        if (targetSpriteToReplace == null)
        {
            if (primarySprite == null)
            {
                primarySprite = GetComponent<SpriteRenderer>();
            }
            targetSpriteToReplace = primarySprite;
        }
        if (spriteList == null)
        {
            spriteList = this.sprites;
        }
        if (spriteList.Length == 0)
        {
            return;
        }

        var sublist = new List<Sprite>();
        if (this.slots.Count <= 1)
        {
            // A single-slot block only uses sprites whose names contain no underscore.
            sublist = spriteList.Where(s => !s.name.Contains("_")).ToList();
        }
        else
        {
            var resultPostfixString = GetSlotConfigurationPostfix();
            // Keeps sprites whose name ends with the shape postfix and whose remaining prefix has
            // no underscore; for example, "wall_0-2_L1_0" matches the postfix "_0-2_L1_0".
            sublist = spriteList.Where(s => !s.name.Substring(0, Math.Max(0, s.name.Length - resultPostfixString.Length)).Contains("_") && s.name.EndsWith(resultPostfixString)).ToList();
        }

        if (sublist.Count == 0)
        {
            // This fallback filters the block's own sprites array, not the spriteList argument.
            sublist = sprites.Where(s => !s.name.Contains("_")).ToList();
        }

        if (sublist.Count == 0)
        {
            targetSpriteToReplace.sprite = spriteList[Mathf.Max(0, Mathf.Min(Level - 1, spriteList.Length - 1))];
        }
        else
        {
            // Level picks the index, clamped to the list: Level 3 with two sprites picks index 1,
            // and Level 0 picks index 0.
            targetSpriteToReplace.sprite = sublist[Mathf.Max(0, Mathf.Min(Level - 1, sublist.Count - 1))];
        }
    }
    /// <summary>
    /// While true, LinkedInitialize returns at once, so slot changes during clearing don't relink
    /// the block.
    /// </summary>
    bool removeFromSlotsExecuting = false;
    protected void RemoveFromSlots()
    {
        if (slots.Count == 0) return;
        removeFromSlotsExecuting = true;
        // Iterates a snapshot, so changes to the slots list made while clearing cannot disturb the
        // loop.
        List<Slot> slotsBackup = slots.ToList();
        foreach (Slot s in slotsBackup)
        {
            if (s)
            {
                // Released slots get gravity back, undoing the change made in LinkedInitialize.
                s.Gravity = true;
                s.Block = null;
            }
        }
        removeFromSlotsExecuting = false;
    }

    public virtual int GetClearingScore()
    {
        if (!String.IsNullOrEmpty(sfx_hit_name)) AudioAssistant.Shot(sfx_hit_name, 0.8f, 5);
        return _scoresPerHit;
    }

    public virtual int GetHitScore()
    {
        if (!String.IsNullOrEmpty(sfx_hit_name)) AudioAssistant.Shot(sfx_hit_name, 0.8f, 5);
        return _scoresPerHit;
    }

    protected virtual void LogicalDestroy()
    {
        isLogicalyDestroyed = true;
        // Broadcast before the slots are released, so listeners still see the block placed.
        Messenger.Broadcast<IBlock>(Board.OnBlockDestroy, this);
        if (Board)
        {
            ReduceTargetCount();
        }

        // Captured before the slots are released, because the Board property is read from them.
        Board board = Board;
        RemoveFromSlots();
        Slot.Reshading(board);
        Messenger.Broadcast<IBlock>(Events.IBlockAboutToBeDestroyed, this);
    }

    protected virtual void ReduceTargetCount()
    {
        // Lowers by one both the goal named after this block and the AnyBlock goal.
        Board.ReduceTargetCount(ChipColor.Random, -1, name, 1);
        Board.ReduceTargetCount(ChipColor.Random, -1, "AnyBlock", 1);
    }

    protected virtual IEnumerator DestroyingRoutine()
    {
        if (BlockCollector)
        {
            // Waits for the collector's routine to finish before this routine completes.
            yield return StartCoroutine(BlockCollector.PerformBlockCollection());
        }
    }

    [HeaderAttribute("Scores")]
    [SpaceAttribute(10)]
    [SerializeField]
    private int _scoresPerHit = 1;

    /// <summary>
    /// Upper limit in seconds on the wait in PerformPreSettleOperation.
    /// </summary>
    public float MaximumWaitForDestructionTime = 6.0f;

    /// <summary>
    /// Also picks the sprite index in RefreshSprite and sets InitialHealth in Initialize.
    /// </summary>
    public int Level = 1;
    public List<Slot> slots = new List<Slot>();

    /// <summary>
    /// Can damage nearby chips when crushed (try to avoid because it destroys bags)
    /// </summary>
    public virtual bool CanBeCrushedByNearSlot()
    {
        return false;
    }

    public virtual bool EffectCrushable()
    {
        return true;
    }

    /// <summary>
    /// Check if this block is a valid place to absorb the solution chips.
    /// </summary>
    public virtual bool CanAbsorb(Chip solution)
    { return false; }

    /// <summary>
    /// Absorb the current solution's chips
    /// </summary>
    /// <param name="solution"><para>The game chip solution that this block can potentially absorb</para></param>
    public virtual void AbsorbChips(List<Chip> solution, bool bImmediateCrushChips = false)
    {

    }
    public void AbsorbChip(Chip chip, bool bImmediateCrush = false)
    {
        AbsorbChips(new List<Chip> { chip }, bImmediateCrush);
    }

    public virtual void Initialize()
    {
        // Health is recorded from the current Level before the slots are linked.
        InitialHealth = Level;
        LinkedInitialize();
    }

    public void LinkedInitialize()
    {
        if (removeFromSlotsExecuting) return;
        foreach (Slot s in slots)
        {
            // Occupied slots have gravity turned off until RemoveFromSlots turns it back on.
            s.Gravity = false;
            if (s.Data != null)
            {
                s.Data.BlockData = BlockData;
            }
            if (s.SrcData != null)
            {
                s.SrcData.BlockData = BlockData;
            }
        }

        RefreshSprite();
        // The subclass hook runs after the slot data and visuals are updated.
        LinkedInitializeImplementation();
    }

    protected virtual void LinkedInitializeImplementation()
    {
    }

    public virtual void InitializeNewChip()
    {
    }

    public GameObject SpawnEffectsPrefab(string prefab)
    {
        GameObject go = ContentAssistant.Instance.GetItem(ResourceCategory.Effects, prefab);
        go.transform.position = this.transform.position;
        // Scaled by the active board, whichever board this block belongs to.
        go.transform.localScale *= Board.Active.Scale;
        return go;
    }

    protected virtual void ReactToBoardAboutToSettle(Board board)
    {
        if (destroying)
            board.RegisterSettleBlocker(this);
    }

    public virtual IEnumerator PerformPreSettleOperation()
    {
        float waitStartTime = Time.time;
        // Yields one frame per pass until the block is logically destroyed or
        // MaximumWaitForDestructionTime seconds have passed, so a stuck block cannot hold the
        // settle forever.
        while (!isLogicalyDestroyed && Time.time < waitStartTime + MaximumWaitForDestructionTime)
        {
            yield return 0;
        }
    }
}

/// <summary>
/// Treats slots as equal when their grid X and Y match; two nulls are equal. The XOR hash gives
/// (1,2) and (2,1) the same value, 3, and Equals still tells them apart.
/// </summary>
internal class SlotEqualityComparer : IEqualityComparer<Slot>
{
    public bool Equals(Slot b1, Slot b2)
    {
        if (b2 == null && b1 == null)
            return true;
        else if (b1 == null | b2 == null)
            return false;
        else if (b1.X == b2.X && b1.Y == b2.Y)
            return true;
        else
            return false;
    }

    public int GetHashCode(Slot bx)
    {
        return (bx.X ^ bx.Y).GetHashCode();
    }
}
