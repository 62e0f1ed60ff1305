/*
 * Each board cell holds at most one chip, block and underlay. It turns pointer input into
 * selection and swap requests and tracks a pause state that feeds the board's paused-slot counter.
 * The static Selected and RightSelected are shared by all slots, so a press on one slot followed
 * by the pointer entering another can produce one swap. The static Initialize(board) reads X, Y
 * and gravity set by each slot's own Initialize(x, y, data), and fills the neighbour links that
 * the indexer, FollowPathTo and SetWall use. The Chip, Block and Under setters keep Data, SrcData
 * and the match processor in step. Empty generator slots raise GeneratorSlotEmptied so that
 * GeneratorUpdate and GenerateChip can spawn a chip.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("SRF/Components/Selection Root")]
[SelectionBase]
public class Slot : MonoBehaviour,
	IPointerDownHandler,
	IPointerEnterHandler,
	IPointerUpHandler
{
	// Slot currently being selected by pointer
	public static Slot Selected = null;

	/// <summary>
	/// Right-button counterpart of Selected: set on right press, moved one cell toward the pointer
	/// on enter, cleared on pointer up, and never starts a swap.
	/// </summary>
	public static Slot RightSelected = null;

	/// <summary>
	/// Time.time of the last SetChip call that actually changed the chip.
	/// </summary>
	public float SetChipTimestamp;

    public bool PreferToDropChipLeft = false;
    /// <summary>
    /// Side pointing back at the slot that feeds this one. Initialize(board) first sets it to the
    /// mirror of this slot's own gravity, then the feeding slot overwrites it.
    /// </summary>
    public Side FallingDirection = Side.Null;

    public Board Board;
    /// <summary>
    /// Live per-cell record taken from BoardData; most setters write straight through to it.
    /// </summary>
    public BoardData.SlotData          Data;
    [System.NonSerialized]
    public BoardData.SlotData          SrcData;

    /// <summary>
    /// Raised when the slot becomes able to spawn, and again by UpdateNextFrame to retry; OnDestroy
    /// clears it.
    /// </summary>
    public System.Action<Slot>         GeneratorSlotEmptied = null;

    /// <summary>
    /// Passed by ref to the spawn group's Generate so cycle progress is kept per slot;
    /// Initialize(board) resets the index to 0.
    /// </summary>
    int _cycleModeIndex = 0;
    bool _cycleDone = false;

    /// <summary>
    /// One neighbour per side, diagonals included, plus Side.Null mapped to null; missing, disabled
    /// and walled neighbours are stored as null.
    /// </summary>
    NiceDictionary<Side, Slot>         _nearSlot 			= new NiceDictionary<Side,Slot>();
    /// <summary>
    /// Per orthogonal side, true once SetWall has cut that side.
    /// </summary>
    public Dictionary<Side, bool>      WallMask 			= new Dictionary<Side, bool>();
    /// <summary>
    /// Nesting count changed by the Paused setter; together with _pauseDuration it decides Paused.
    /// </summary>
    int 							   _pauseCount 			= 0;
    float 							   _pauseDuration 		= 0f;
    bool 						       _visible 			= true;
    bool 							   _gravity 			= true;

    public System.Action<Slot>         onChipCrush = null;
    public System.Action<Slot>         onChipExit  = null;
    public System.Action<Slot>         onChipEnter = null;

    /// <summary>
    /// Gravity side turned one RotateSide step each way; the GravityDirection setter recomputes
    /// both.
    /// </summary>
    public Side 					   _cw45Side    = Side.Top;
    public Side 					   _ccw45Side   = Side.Top;

    /// <summary>
    /// False for slots a generator can feed along gravity without crossing a block (see Reshading);
    /// true otherwise.
    /// </summary>
    public bool _shadow = false;

    // Set while a minigame highlight sits on this slot.
    public bool HasHighlight;

    /// <summary>
    /// Set by SlotTeleport.Initialize on the source slot once its target is found.
    /// </summary>
    public bool teleportTarget = false;

    /// <summary>
    /// The live objects; Data keeps only their serialisable data.
    /// </summary>
    IBlock 							   _cachedBlock = null;
    Under 							   _cachedUnder = null;
    Chip 							   _cachedChip = null;
    /// <summary>
    /// Filled on the first FollowPathDown call and never rebuilt afterwards.
    /// </summary>
    List<Slot>                         _slotsInPath = null;

    /// <summary>
    /// Handle of the pending UpdateNextFrame coroutine, so at most one is queued.
    /// </summary>
    Coroutine _updateSlotNextFrameCoroutine;

    public static IEnumerable<Slot> all { get { return Board.Active.Slots; } }

    protected virtual void Awake()
    {
        // Initialize(x, y, data) dereferences this without a null check, so the component must be
        // present.
        this.SlotTeleport = GetComponent<SlotTeleport>();
    }

    protected void Start()
    {
        ResetFallingPreference();
    }

    public void ResetFallingPreference()
    {
        PreferToDropChipLeft = false;
    }

    /// <summary>
    /// Returns start's neighbour one step toward this slot. X is tested before Y, so a diagonal
    /// move becomes a horizontal step: start (2,3) with this at (4,5) gives (3,3).
    /// </summary>
    private Slot SelectNextSlotAdjacent(Slot start)
    {
        var newX = start.X;
        var newY = start.Y;
        // Ignore diagonal
        if (this.X > start.X)
        {
            newX += 1;
        }
        else if (this.X < start.X)
        {
            newX -= 1;
        }
        else if (this.Y > start.Y)
        {
            newY += 1;
        }
        else if (this.Y < start.Y)
        {
            newY -= 1;
        }
        return this.Board[newX, newY];
    }

    /// <summary>
    /// Returns true while a right drag is active so the left-drag logic is skipped. RightSelected
    /// may become null when the step leaves the board, and then nothing is broadcast.
    /// </summary>
    private bool HandleRightPointerEnter(PointerEventData eventData)
    {
        if (RightSelected != null && this != RightSelected)
        {
            var newSelected = SelectNextSlotAdjacent(RightSelected);
            RightSelected = newSelected;
            if (RightSelected)
            {
                Messenger.Broadcast(Board.SlotRightSelected, RightSelected);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// A left drag steps from Selected toward this slot and broadcasts the result. If swipes are
    /// allowed, both slots hold chips and the session is not paused, the pair goes to SwapHandler
    /// and Selected is cleared, so one drag swaps once. Otherwise Selected becomes this entered
    /// slot, not the stepped one.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
	{
        if (HandleRightPointerEnter(eventData))
            return;
        
        if (Slot.Selected != null &&
			this != Slot.Selected)
		{
            var newSelected = SelectNextSlotAdjacent(Slot.Selected);
            if (!newSelected)
            {
                return;
            }

            Messenger.Broadcast(Board.SlotSelected, newSelected);
            // can we swap the chips?
            if (this.Board.IsUserSwipesAllowed &&
                newSelected.Chip &&
                Selected.Chip &&
                !MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused)
            {
                ControlAssistant.SwapHandler(Selected.Chip, newSelected.Chip);
                Slot.Selected = null;
            }
            else
            {
                Slot.Selected = this;
            }

        }
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        // The right button starts a separate selection that never swaps; any other button starts
        // the swap selection.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightSelected = this;
            Messenger.Broadcast(Board.SlotRightSelected, this);
        }
        else
        {
            Selected = this;
            Messenger.Broadcast(Board.SlotSelected, this);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
	{
		// Ending a press on any slot clears both selections.
		Slot.Selected = null;
        Slot.RightSelected = null;
	}

    private void OnDestroy()
    {
        GeneratorSlotEmptied = null;
    }

    /// <summary>
    /// Swaps the chips with another selected slot through AnimationAssistant, then selects this
    /// slot.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
	{
		LogEx.Log(this, "Pointer click "+name);
		if(Slot.Selected &&
			Slot.Selected != this)
		{
				MonoService<AnimationAssistant>.Instance.SwapTwoItem(Slot.Selected.Chip, this.Chip);
		}

		Slot.Selected = this;
	}

	public int X {get; private set; }
	public int Y {get; private set; }

    /// <summary>
    /// Taken from the shared Preallocated table instead of a new int2.
    /// </summary>
    public int2 Location => int2.Preallocated[X, Y];

	/// <summary>
	/// Static, and every Initialize(x, y, data) overwrites it with that slot's collider size.
	/// </summary>
	public static Vector2 Offset { get; set; }

    private static bool isGravityEnabledGlobal = true;
    public static bool IsGravityEnabledGlobal
    {
        get
        {
            // Reads as false while the session is paused, whatever was assigned.
            return isGravityEnabledGlobal && !MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused;
        }
        set { isGravityEnabledGlobal = value; }
    }

    SpawnRulesGroup GenGroup
    {
        get
        {
            // Null for id -1 or any id not below the group count; otherwise the first group whose
            // id matches.
            if (Data.GeneratorId == -1 || Data.GeneratorId >= this.Board.Data.GeneratorGroups.Count)
                return null;
            return this.Board.Data.GeneratorGroups.FirstOrDefault(gg => gg.id == Data.GeneratorId);
        }
    }

    public bool IsGenerator
    {
        get { return Data.IsGenerator; }
    }

	public bool Gravity
	{
		// Reads as false while the slot is paused, even if _gravity is true.
		get { return _gravity && !Paused; }
		set { _gravity = value; }
	}

    public bool Paused
    {
        // Paused while either a timed pause is running or the nesting count is positive.
        get { return _pauseDuration > 0 || _pauseCount > 0; }
        set
        {
            var wasPaused = Paused;
            // true adds one and false removes one, so calls must pair: true, true, false leaves
            // the count at 1 and the slot still paused.
            _pauseCount += value ? 1 : -1;
            UpdateBoardSlotPauseState(wasPaused);
            if (_pauseCount < 0)
            {
                Log.Error("_pausecount for slot {0}:{1} is {2}. It should never be less than 0.", X, Y, _pauseCount);
            }
        }
    }

    /// <summary>
    /// Only lengthens a timed pause: asking for 0.5 s while 1.2 s remain keeps 1.2 s unless
    /// overwrite is set.
    /// </summary>
    public void Pause(float duration, bool overwrite = false)
    {
        var wasPaused = Paused;

        if (_pauseDuration < duration || overwrite)
        {
            _pauseDuration = duration;
        }

        UpdateBoardSlotPauseState(wasPaused);
    }

    public void Update()
    {
        var wasPaused = Paused;
        // Counts down by smoothDeltaTime and clamps at 0.
        _pauseDuration = Mathf.Max(0, _pauseDuration - Time.smoothDeltaTime);
        UpdateBoardSlotPauseState(wasPaused);
    }

    /// <summary>
    /// Keeps Board.PausedSlotCount equal to the number of paused slots by counting only
    /// transitions, so callers must read Paused before they change it. On unpause the slot may ask
    /// for a spawn and broadcasts OnSlotEvent.
    /// </summary>
    void UpdateBoardSlotPauseState(bool wasPaused)
    {
        if (!Board)
            return;

        var isPaused = Paused;

        if (!wasPaused && isPaused)
        {
            Board.PausedSlotCount++;
        }
        if (wasPaused && !isPaused)
        {
            Board.PausedSlotCount--;
            AnnounceSlotReadyForSpawn();
            Messenger.Broadcast(Board.OnSlotEvent, this);
        }
    }

    public bool ContentsShuffleable
    {
        get { return Data.ContentsShuffleable; }
        set { Data.ContentsShuffleable = value; }
    }

    public void NotifyChipDestroy()
    {
        if (onChipCrush != null)
        {
            onChipCrush(this);
        }
    }

    public Side GravityDirection
    {
        get { return Data.Gravity; }
        // Setting gravity also recomputes the two turned sides.
        set
        {
            Data.Gravity = value;
            _cw45Side    = value.RotateSide(+1);
            _ccw45Side   = value.RotateSide(-1);
        }
    }

    public SlotTeleport SlotTeleport { get; set; }

    /// <summary>
    /// Turning this on spawns a DropCell child from ContentAssistant if none exists, aligns it to
    /// gravity and writes the multiplier text. Turning it off destroys the existing cell.
    /// </summary>
    public bool DropTarget
    {
        get { return Data.Drop; }
        set
        {
            Data.Drop = value;
            var dropCell = GetComponentInChildren<DropCell>();
            
            if (DropTarget)
            {
                if (!dropCell)
                {
                    var go = MonoService<ContentAssistant>.Instance.GetItem("DropCell", gameObject.transform.position);
                    dropCell = go.GetComponent<DropCell>();
                    go.name = "DropCell";
                    go.transform.parent = this.transform;
                    go.transform.localPosition = Vector3.zero;
                }

                dropCell.SetGravityRotation(GravityDirection);
                dropCell.DropMultiplierText = DropMultiplier.ToString();
            }
            else if (dropCell)
            {
                Destroy(dropCell.gameObject);
            }
        }
    }

    public int DropMultiplier
    {
        get { return Data.DropMultiplier; }
        // Only refreshes the text of a DropCell that already exists; DropTarget creates the cell.
        set
        {
            Data.DropMultiplier = value;
            if (DropTarget)
            {
                var dropCell = GetComponentInChildren<DropCell>();
                if (dropCell)
                {
                    dropCell.DropMultiplierText = value.ToString();
                }
            }
        }
    }

	public IBlock Block
	{
		get { return _cachedBlock; }
		// Holds the block itself plus the shared-slot bookkeeping for blocks that cover several
		// slots. A block left with no slots is asked to destroy itself; one that keeps slots is
		// re-synced and relinked.
		set
		{
			var prev = _cachedBlock;
			var next = value;
			
			_cachedBlock = value;

            // Runs after the cache is updated, so clearing the block on an empty generator can
            // trigger a spawn.
            AnnounceSlotReadyForSpawn();

			var updatedSlots	= new List<Slot>() { this };

			if (prev != null)
			{
				// The slot leaves the old block's list only when the block really changes, so
				// assigning the same block again keeps it listed.
				if (prev != next)
				{
					prev.slots.Remove(this);
				}
				
				if (prev.slots.Count == 0)
				{
					prev.RequestDestroyBlock();
					prev = null;
				}
				else
				{
					UpdateSlotsForBlock(prev, ref updatedSlots, value != null);
				    prev.LinkedInitialize();
                }
			}

			if (next != prev)
			{
                if (next != null)
				{
				    if (!next.slots.Contains(this))
				    {
				        next.slots.Add(this);
				    }

				    UpdateSlotsForBlock(next, ref updatedSlots, value != null);

                    // A block runs its full Initialize only when this is its first slot and it
                    // replaces nothing; in every other case it is relinked.
                    if (next.slots.Count == 1 && prev == null)
                        next.Initialize();
                    else
                    {
                        next.LinkedInitialize();
                    }
				}
                else
				{
					// Clearing to null also clears the block record in Data and SrcData.
					Data.ClearBlock();

					if (SrcData != null)
					{
						SrcData.ClearBlock();
					}
				}
			}
		}
	}
	public Under Under
	{
		get { return _cachedUnder; }
		// A replaced underlay is asked to destroy itself, and its UnderData is copied into Data
		// and SrcData, or null once cleared.
		set
		{
			var prev = _cachedUnder;
			var next = value;

			if (prev != null &&
				prev != next)
			{
				prev.RequestDestroyUnder();
			}

			_cachedUnder 	= next;
			Data.UnderData	= _cachedUnder ? _cachedUnder.UnderData : null;

			if (SrcData != null)
			{
				SrcData.UnderData = Data.UnderData;
			}
		}
	}

	/// <summary>
	/// Copies the block's BlockData into every slot it covers, adds those slots to updateSlots, and
	/// finds the anchor slot with the lowest X, then the lowest Y, starting from this slot.
	/// Covering (3,1), (2,4) and (2,2) from (3,1) gives anchor (2,2), and the block is reparented
	/// and moved there when updatePosition is true.
	/// </summary>
	void UpdateSlotsForBlock(IBlock updateFromBlock, ref List<Slot> updateSlots, bool updatePosition = true)
	{
		var offsetSlot 		= this;
		
		foreach(var s in updateFromBlock.slots)
		{
		    if (!s) continue;

			if (s.X < offsetSlot.X ||
                (s.X == offsetSlot.X && s.Y < offsetSlot.Y))
			{
				offsetSlot		= s;
			}

			s.Data.BlockData = updateFromBlock.BlockData;

			if (s.SrcData != null)
			{
				s.SrcData.BlockData = updateFromBlock.BlockData;
			}

			if (!updateSlots.Contains(s))
			{
				updateSlots.Add(s);
			}
		}

		if (updateFromBlock && offsetSlot && updatePosition)
		{
			updateFromBlock.transform.parent = offsetSlot.transform;
			updateFromBlock.transform.position = offsetSlot.transform.position;
		}
	}

	public Chip Chip
	{
		get { return _cachedChip; }
		// Places the chip without a fall animation and sets the crush mark to -2, so the
		// once-per-move guard in CrushSlot treats the slot as not yet handled.
		set
		{
			SetChip(value, falling:false);
            lastMoveIdHandled = -2;
		}
    }

    private void AnnounceSlotReadyForSpawn()
    {
        // A spawn is requested only for an enabled, unpaused generator with no block, no chip and
        // a listener.
        if (!_cachedBlock && !_cachedChip && Enabled && !Paused && IsGenerator && GeneratorSlotEmptied != null)
        {
            GeneratorSlotEmptied(this);
        }
    }

	public void SetChip(Chip chip, bool falling = true)
	{
		// onChipExit fires whenever a chip is present, even when the same chip is passed again.
		if (_cachedChip != null && onChipExit != null)
		{
			onChipExit(this);
		}

        // Data is written before the early return, so colour and power id stay current even when
        // nothing changes.
        Data.Chip       = chip ? chip.Color : ChipColor.Empty;
        Data.Powerup    = chip ? chip.PowerId : 0;

        if (_cachedChip == chip)
            return;

        SetChipTimestamp = Time.time;

        // True when a chip has just been removed, which is the only case that asks for a spawn.
        bool wasEmpty = _cachedChip && !chip;

        _cachedChip = chip;

        if (wasEmpty)
        {
            AnnounceSlotReadyForSpawn();
        }
		
		if (!_cachedChip)
		{
			// Clearing a slot leaves a null matchable here so the match processor sees the hole.
			Board.MatchProcessor.SetMatchable(X, Y, MatchableItem.NullMatchable);
			return;
		}
		
		Board.MatchProcessor.SetMatchable(X, Y, _cachedChip.Matchable);

		_cachedChip.X 	= X;
		_cachedChip.Y   = Y;

		// Uses the Chip setter on the old slot, which runs SetChip(null) there and fires its exit
		// callback. This happens before Slot is pointed here, so the old slot clears its own
		// record.
		if (_cachedChip.Slot &&
			_cachedChip.Slot != this)
		{
			// del prev ref
			_cachedChip.Slot.Chip = null;
		}

		_cachedChip.transform.parent = transform;
        if (falling)
        {
            // A falling chip starts its timer now and gets this slot's position added as a path
            // point.
            _cachedChip.TimeFallingBegan = Time.time;
            _cachedChip.View.Points.Add(this.transform.position);
        }
        else
        {
            // Otherwise the chip snaps to the slot centre, and TimeFallingBegan is set a full
            // ChipFallTime in the past.
            _cachedChip.TimeFallingBegan = Time.time - SROptions.Current.ChipFallTime;
            _cachedChip.transform.localPosition = Vector3.zero;
        }

		_cachedChip.Slot = this;
		_cachedChip.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		// A block on this slot is told about the new chip.
		if (Block)
		{
			Block.InitializeNewChip();
		}

        if (_cachedChip != null && onChipEnter != null)
        {
            onChipEnter(this);
        }
	}

	/// <summary>
	/// Exchanges the two chips directly, without SetChip. There is no timestamp, no spawn request,
	/// no block notice and no clearing of the old slot; only each chip's X, Y and Slot and both
	/// matchables are updated. Exit callbacks fire before the swap and enter callbacks after it.
	/// </summary>
	public void AtomicSwap(Slot b, bool allowCallbacks = true, bool updatePositions = false)
	{
		if (allowCallbacks && _cachedChip != null && onChipExit != null) onChipExit(this);
		
		var c = _cachedChip;

		_cachedChip = b._cachedChip;
		// Logs a warning when either side is empty, but still carries out the swap.
		if (!_cachedChip || !c) Log.Warning("Slot.AtomicSwap called with null chip. on slot ({0},{1}", this.X, this.Y);
		if (_cachedChip)
		{
			_cachedChip.X = X;
			_cachedChip.Y = Y;
			_cachedChip.Slot = this;
		}
		
		if (c)
		{
			c.X = b.X;
			c.Y = b.Y;
			c.Slot = b;
		}
		
		if (allowCallbacks && b._cachedChip != null && b.onChipExit != null) b.onChipExit(b);
		b._cachedChip = c;
		Board.MatchProcessor.SetMatchable(X, Y, _cachedChip ? _cachedChip.Matchable : MatchableItem.NullMatchable);
		Board.MatchProcessor.SetMatchable(b.X, b.Y, b._cachedChip ? b._cachedChip.Matchable : MatchableItem.NullMatchable);

		// With updatePositions both chips are reparented, snapped to centre and have their path
		// points dropped.
		if (updatePositions)
		{
			if (b._cachedChip)
			{
				b._cachedChip.View.Points.Clear();
				b._cachedChip.transform.parent = b.transform;
				b._cachedChip.transform.localPosition = Vector3.zero;
			}
			if (_cachedChip)
			{
				_cachedChip.View.Points.Clear();
				_cachedChip.transform.parent = transform;
				_cachedChip.transform.localPosition = Vector3.zero;
			}
		}
		
		if (allowCallbacks && _cachedChip != null && onChipEnter != null) onChipEnter(this);
		if (allowCallbacks && b._cachedChip != null && b.onChipEnter != null) b.onChipEnter(b);
	}

	public Slot this[Side index]
	{
		get 
		{
			// Reads the neighbour table filled by Initialize(board); Side.Null gives null.
			return _nearSlot[index];
		}
	}

	/// <summary>
	/// Runs three passes over all slots, disabled ones included. The first pass resets state and
	/// builds neighbours, the second sets falling directions, and the third sets up teleports.
	/// Teleports come last because SlotTeleport.Initialize reads the target's FallingDirection.
	/// </summary>
	public static void Initialize(Board board)
	{
		foreach (var slot in board.GetSlots(onlyEnabled: false))
		{
		    slot._cycleModeIndex = 0;
			slot.Board = board;
			slot._nearSlot.Clear();
			slot.WallMask.Clear();

            slot.lastMoveIdHandled = -1;

			foreach(var side in Utils.allSides)
			{
				var s = board[slot.X + side.SideOffsetX(), slot.Y + side.SideOffsetY()];
				// Disabled neighbours are stored as null, just like missing ones.
				s = (s && s.Enabled ? s : null);
				slot._nearSlot.Add(side, s);
			}
			// Maps Side.Null to null so a Null FallingDirection lookup returns no slot.
			slot._nearSlot.Add(Side.Null, null);
			foreach (var side in Utils.FourSides)
			{
				slot.WallMask.Add(side, false);
			}
			slot.FallingDirection = slot.GravityDirection.MirrorSide();
		}

	    foreach (var slot in board.GetSlots(onlyEnabled: false))
	    {
	        var side = slot.GravityDirection;
	        // The slot this one falls into gets the mirror of the fall side, so that slot's
	        // FallingDirection points back at this one.
	        if (slot[side])
	            slot[side].FallingDirection = side.MirrorSide();
	    }

	    foreach (var slot in board.GetSlots(onlyEnabled: false))
	    {
	        var teleportComponent = slot.GetComponent<SlotTeleport>();
	        if (teleportComponent) teleportComponent.Initialize();
	    }
    }

	/// <summary>
	/// First marks every slot shaded. Then, from each enabled generator, it follows gravity or the
	/// teleport target and unshades slots until it reaches no slot, a block or a slot already
	/// visited.
	/// </summary>
	public static void Reshading(Board board)
	{
		var _slots = board.GetSlots(onlyEnabled: false);
		
		foreach(var slot in _slots)
		{
			slot._shadow = true;
		}
		
        var updated = new List<Slot>();
		foreach(var slot in _slots)
		{
			if (!slot.IsGenerator || !slot.Enabled) continue;

		    Slot visitor = slot;
            updated.Clear();
		    // The visited list stops teleport loops from cycling forever.
		    while (visitor && !visitor.Block && !updated.Contains(visitor))
			{
				visitor._shadow = false;
				updated.Add(visitor);
                visitor = visitor.SlotTeleport && visitor.SlotTeleport.target ? visitor.SlotTeleport.target : visitor[visitor.GravityDirection];
			}
			
			// The generator itself is unshaded even when it holds a block.
			slot._shadow = false;
		}
	}

	public bool GetChipShadow()
	{
		// True when a chip sits upstream on this slot's feed path; the walk is not forced.
		return this.FollowPathTo(false, true, false) != null;
	}

	/// <summary>
	/// Walks upstream through FallingDirection for at most 40 steps. It returns the first slot that
	/// matches (a chip for bChip, a generator for bGenerator) and whose own FallingDirection equals
	/// the side just stepped along; any other slot turns the walk onto its own FallingDirection.
	/// </summary>
	public Slot FollowPathTo(bool bGenerator, bool bChip, bool bForce = true)
	{
		if (IsGenerator && bGenerator)
		{
			return this;
		}
		
		var sideVisitor = FallingDirection;
		var visitor = _nearSlot[sideVisitor];

		for(var breakOut = 0; breakOut < 40; breakOut++)
		{
			if (!visitor)
			{
			    // With bForce a missing neighbour leaves visitor null, so the remaining steps do
			    // nothing and the call returns null.
			    if (bForce) continue;
				return null;
			}
            
            // Without force, an unpaused slot with gravity off ends the walk; a paused slot lets
            // it pass.
            var gravityShut = !visitor.Gravity && !bForce && !visitor.Paused;

            if (gravityShut)
            {
			    // can't pass through an off slot
			    return null;
			}
			
			var foundChip = (bChip && !!visitor.Chip) || (bGenerator && visitor.IsGenerator);
			if (!foundChip || visitor.FallingDirection != sideVisitor)
			{
				sideVisitor = visitor.FallingDirection;
				visitor		= visitor._nearSlot[sideVisitor];
			}
			else
			{
				return visitor;
			}
		}

		return null;
	}

    /// <summary>
    /// Slots downstream of this one, following the teleport target when present and the gravity
    /// neighbour otherwise, until no slot or a repeat. The list is built once, so later board
    /// changes are not reflected.
    /// </summary>
    public List<Slot> FollowPathDown()
    {
        if (_slotsInPath == null)
        {
            _slotsInPath = new List<Slot>();
            var visitor = this;
            if (visitor)
                visitor = visitor.SlotTeleport && visitor.SlotTeleport.target ? visitor.SlotTeleport.target : visitor[visitor.GravityDirection];

            while (visitor != null && !_slotsInPath.Contains(visitor))
            {
                _slotsInPath.Add(visitor);
                visitor = visitor.SlotTeleport && visitor.SlotTeleport.target ? visitor.SlotTeleport.target : visitor[visitor.GravityDirection];
            }
        }
        return _slotsInPath;
    }

    /// <summary>
    /// Same walk through FallProcessor.GetNextSlot, rebuilt on every call; the contains check stops
    /// it at the first repeat.
    /// </summary>
    public System.Collections.Generic.List<Slot> FollowPotentialFall()
    {
        var resolved = new List<Slot>();

        for (var fallSlot = FallProcessor.GetNextSlot(this); fallSlot && !resolved.Contains(fallSlot); fallSlot = FallProcessor.GetNextSlot(fallSlot))
        {
            resolved.Add(fallSlot);
        }

        return resolved;
    }
			


	/// <summary>
	/// Cuts the links across every walled side in both directions. A diagonal is cut once both its
	/// horizontal and vertical parts are walled. The reads need the keys that Initialize(board)
	/// adds, because reading a missing Dictionary key throws.
	/// </summary>
	public void SetWall(Side side)
	{
		WallMask[side] = true;
		
		foreach (var s in Utils.FourSides)
		{
			if (WallMask[s])
			{
				if (_nearSlot[s])
				{
					_nearSlot[s]._nearSlot[s.MirrorSide()] = null;
				}

				_nearSlot[s] = null;
			}
		}

	    foreach (var s in Utils.slantedSides)
	    {
	        if (WallMask[s.SideHorizontal()] && WallMask[s.SideVertical()])
	        {
                if (_nearSlot[s])
                {
                    _nearSlot[s]._nearSlot[s.MirrorSide()] = null;
                }

				_nearSlot[s] = null;
			}
	    }

	}

	/// <summary>
	/// Spawns only into a free, unpaused slot.
	/// </summary>
	public virtual Chip GeneratorUpdate()
	{
		if (Paused)
		{
			return null;
		}

		if (Chip)
		{
			return null;
		}
		
		if (Block)
		{
			return null;
		}
		
		var nextSlot = FallProcessor.GetNextSlot(this);
		
		if (nextSlot)
		{
            var distanceBetweenSlots = Vector3.Distance(transform.position, nextSlot.transform.position);
		    var slotAfterNext = FallProcessor.GetNextSlot(nextSlot);
		    // Holds the spawn while the chip two slots ahead is still moving and has travelled
		    // less than the slot spacing times ChipSpawnDelayMultiplier. With spacing 1 and
		    // multiplier 0.8 it waits until that chip has moved 0.8.
		    if (slotAfterNext && slotAfterNext.Chip && slotAfterNext.Chip.View.Points.Count > 0 && slotAfterNext.Chip.View.TotalDistanceTraveled < distanceBetweenSlots * SRConfig.Current.ChipSpawnDelayMultiplier)
		    {
		        if (_updateSlotNextFrameCoroutine == null)
		        {
                    _updateSlotNextFrameCoroutine = StartCoroutine(UpdateNextFrame());
		        }

                return null;
		    }
		}
		
		return GenerateChip();
	}

    /// <summary>
    /// Retries at the end of the frame by raising GeneratorSlotEmptied again; it calls the handler
    /// without a null check.
    /// </summary>
    IEnumerator UpdateNextFrame()
    {
        yield return new WaitForEndOfFrame();
        _updateSlotNextFrameCoroutine = null;
        GeneratorSlotEmptied(this);
    }

    [HideInInspector]
    PieceSpawnRules _previousSpawnedPiece;
    public PieceSpawnRules PreviousSpawnedPiece { get { return _previousSpawnedPiece; } }
    /// <summary>
    /// The group is the default random one during burn-down; otherwise this slot's own group, then
    /// the group of the generator found upstream, then the board's first group. With no groups at
    /// all it logs and returns null.
    /// </summary>
    public virtual Chip GenerateChip(bool nonMatching = false, bool isBoardCreationSpawn = false)
    {
        var genGroup = Board.Active.BurnDownStartedOnThisBoard ? SpawnRulesGroup.DefaultRandomSpawnRulesGroup : GenGroup;
        if (genGroup == null)
        {
            var genSlot = FollowPathTo(true, false);
            if (genSlot && genSlot.GenGroup)
            {
                //this is a slot following a generator -- use theirs.
                genGroup = genSlot.GenGroup;
            }

            if(genGroup == null)
            {
                if (!Board.Data || Board.Data.GeneratorGroups == null || Board.Data.GeneratorGroups.Count == 0)
                {
                    Log.Warning(this, "Board {0} has no generators?!", Board.Data.Level.Name);
                    return null;
                }
                genGroup = Board.Data.GeneratorGroups[0];
            }
        }
		var piece = genGroup.Generate(
            Board,
            ref _cycleModeIndex,
            ref _cycleDone,
            X, Y,
            nonMatching,
            _previousSpawnedPiece,
            isBoardCreationSpawn);

        if (piece == null)
            return null;

        // Kept and passed to the next Generate call for this slot.
        _previousSpawnedPiece = piece;

        var chip = Board.CreateChip(X, Y, piece.Color, piece.powerupId);

        // A spawned chip plays its fall animation only once the board is loaded.
        if (Board.Loaded)
        {
            chip.View.FallIntoSlot();
        }

        return chip;
	}

	/// <summary>
	/// Must run before the static Initialize(board). X and Y are set before Enabled and Visible
	/// because both setters call UpdateSpriteColor, which uses them for the checkerboard alpha.
	/// </summary>
	public void Initialize(int x, int y, BoardData board)
	{
		Board               = gameObject.transform.GetComponentInParent<Board>();
		Data                = board[x, y];
		Offset              = gameObject.GetComponent<BoxCollider2D>().size;
		transform.localPosition = Board.PositionForCoordinates(x, y);
		this.name 				= "Slot_" + x + "x" + y;
		X						= x;
		Y						= y;
		Enabled					= Data.Enabled;
		Visible					= Enabled;
		GravityDirection	    = Data.Gravity;
		Gravity				    = true;
		SlotTeleport.enabled    = Data.Teleport != null;
		SlotTeleport.targetID   = Data.Teleport;
	    DropMultiplier          = Data.DropMultiplier;
        DropTarget              = Data.Drop;
    }

    bool colorOverride;
    Color backgroundColor;

    public void SetBackgroundColor(Color color)
    {
        backgroundColor = color;
        colorOverride = true;
        UpdateSpriteColor();
    }

    public void RemoveBackgroundColor()
    {
        colorOverride = false;
        UpdateSpriteColor();
    }

    /// <summary>
    /// Starts from white or the override colour and applies a checkerboard alpha: an even X+Y gives
    /// 1.0, so (2,3) gives 0.6. The colour becomes fully transparent when the slot is disabled or
    /// hidden.
    /// </summary>
    void UpdateSpriteColor()
    {
        var sr = this.gameObject.GetComponent<SpriteRenderer>();

        if (!colorOverride)
        {
            sr.color = new Color(1, 1, 1, 1);
        }
        else
        {
            sr.color = backgroundColor;
        }

        sr.color = sr.color.SetAlpha((X + Y) % 2 == 0 ? 1.0f : 0.6f);
        sr.color = Enabled && Visible ? sr.color : new Color(0, 0, 0, 0);
    }
		

	public bool Enabled
	{
		get { return Data.Enabled; }
		set
		{
			Data.Enabled = value;
            UpdateSpriteColor();
		}
	}

	public bool Visible
	{
		get { return _visible; }
		set
		{
			_visible = value;
            UpdateSpriteColor();
		}
    }

    /// <summary>
    /// ProtectUnder is read before the chip is detached, because the underlay is then either
    /// crushed or protected according to it.
    /// </summary>
    public void Mix()
    {
        var protectUnder = Chip && Chip.ProtectUnder;
        Chip = null;

        if (Under)
        {
            if (!protectUnder)
            {
                Under.Crush();
            }
            else
            {
                Under.Protect();
            }
        }
    }

    /// <summary>
    /// Movement id of the last crush on this slot; Initialize(board) sets it to -1 and the Chip
    /// setter sets it to -2.
    /// </summary>
    int lastMoveIdHandled;

    /// <summary>
    /// Runs at most once per movement id unless forceDestroy. Only one layer is hit: the block,
    /// else the chip, else the underlay. The result comes only from DestroyChip.
    /// </summary>
    /// createPowerup false suppresses the follow-up chip a crushed piece may leave (it is told it
    /// went in a match); ignoreExtraEvents leaves the underlay and the surrounding blocks alone.
    public bool CrushSlot(bool isAffectSurrounding = false, bool forceDestroy = false, bool snapToSlot = true, bool crushedByMatch = false, bool createPowerup = true, bool ignoreExtraEvents = false)
	{
        var pleaseDestroyMe = false;
        // A slot already hit during this movement is skipped unless forced.
        if (lastMoveIdHandled == MonoService<SessionAssistant>.Instance.CurrentSession.LastMovementId && !forceDestroy)
        {
            return false;
        }
        lastMoveIdHandled = MonoService<SessionAssistant>.Instance.CurrentSession.LastMovementId;
        
		if(Block)
		{
			// A block takes the hit; the chip and underlay under it are untouched.
			CrushBlock(this.X, this.Y, isAffectSurrounding, forceDestroy);
		}
		else if(Chip)
		{
			var protectUnder 	= Chip.ProtectUnder;
			pleaseDestroyMe = Chip.DestroyChip(forceDestroy, snapToSlot, crushedByMatch || !createPowerup);
			
			if (Under && !ignoreExtraEvents)
			{
			    if (!protectUnder)
			    {
			        Under.Crush();
			    }
			    else
			    {
			        Under.Protect();
			    }
			}

			// This branch has no block on the centre slot, so only the neighbours are reached.
			if (isAffectSurrounding && !ignoreExtraEvents)
			{
                CrushBlock(this.X, this.Y, isAffectSurrounding, forceDestroy);
            }
		}
		else if(Under && !ignoreExtraEvents)
		{
		    Under.Crush();
		}

        return pleaseDestroyMe;
	}

    /// <summary>
    /// Each orthogonal neighbour not yet handled this move, or any when forced, gets
    /// OnBlockRadiusCrush even without a block. Its block is crushed only if it allows near-slot
    /// crushing, and that neighbour is then marked handled. The block at (x,y) is crushed without
    /// that check. crushedbyMatch hits the neighbours as a match does.
    /// </summary>
    public void CrushBlock(int x, int y, bool radius = false, bool force = false, bool crushedbyMatch = false)
    {
        if (radius || crushedbyMatch)
        {
            foreach (var side in Utils.FourSides)
            {
                var s = Board[x + side.SideOffsetX(), y + side.SideOffsetY()];

                if (!s || (s.lastMoveIdHandled == MonoService<SessionAssistant>.Instance.CurrentSession.LastMovementId && !force))
                {
                    continue;
                }

                Messenger.Broadcast<int, int>(Board.OnBlockRadiusCrush, s.X, s.Y);

                var block = s.Block;
                if (block && block.CanBeCrushedByNearSlot())
                {
                    s.lastMoveIdHandled = MonoService<SessionAssistant>.Instance.CurrentSession.LastMovementId;
                    block.BlockCrush(force);
                }
            }
        }

        // The block at (x,y) is crushed whether or not radius is set.
        if(Board[x, y] && Board[x, y].Block)
        {
            Board[x, y].Block.BlockCrush(force);
        }
    }
}
