/*
 * Represents one pooled board piece. Its color and power id decide what it matches, and it carries
 * scoring and collection values. It also runs its own destruction and mixing. A chip keeps
 * references to its Slot and Board, and its Matching and Destroying flags keep the board's
 * MatchingCount and DestroyingChipCount in step. DestroyChip starts DestroyRoutine, which waits on
 * the ChipCollector and ChipAttribute components in timed phases before detaching, announcing and
 * recycling the chip; Mix does the same for two chips at once. The pool calls OnRetrieve to
 * subscribe to messages and build a fresh matchable, and OnRecycle to unsubscribe and Reset fields
 * to values captured in Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class Chip : PooledComponentInterface
{
    /// <summary>
    /// Axis numbers passed to MatchableItem. None (-1) appears in neither list built by ColorAxes
    /// or PatternMatchingAxes.
    /// </summary>
    public enum MatchableAxes
    {
        None = -1,
        Red = 0,
        Green = 1,
        Blue = 2,
        Yellow = 3,
        Purple = 4,
        Orange = 5,
        Black = 6,
        White = 7,
        CombinableDrop = 8,
        JamBarrel = 9,
        Brown = 10,
        CoffeeSack = 11
    }

    /// <summary>
    /// Display tint per ChipColor. Only the eight plain colors and Brown have entries, so indexing
    /// with any other color throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<ChipColor, Color> ChipColors = new Dictionary<ChipColor, Color>
    {
        { ChipColor.Red,    new Color(0.75f, 0.3f, 0.3f) },
        { ChipColor.Green,  new Color(0.3f, 0.75f, 0.3f) },
        { ChipColor.Blue,   new Color(0.3f, 0.5f, 0.75f) },
        { ChipColor.Yellow, new Color(0.75f, 0.75f, 0.3f) },
        { ChipColor.Purple, new Color(0.75f, 0.3f, 0.75f) },
        { ChipColor.Orange, new Color(1f, 0.5f, 0f) },
        { ChipColor.Black, new Color(0f, 0f, 0f) },
        { ChipColor.White, new Color(1f, 1f, 1f) },
        { ChipColor.Brown, new Color(0.882352f, 0.686274f, 0.454902f) }
	};

    [SerializeField]
    private string _targetText;
    /// <summary>
    /// Never returns null: a null or empty serialized value comes back as string.Empty.
    /// </summary>
    public string TargetText
    {
        get
        {
            return string.IsNullOrEmpty(_targetText) ? string.Empty : _targetText;
        }
    }

    /// <summary>
    /// Maps a ChipColor to an axis integer from MatchableItem. Multicolor becomes the combined
    /// plain-color value from ColorAxes, and MatchOnPowerId becomes the CombinableDrop axis.
    /// JamBarrel, Brown and CoffeeSack map to their own axes, and any color not handled here
    /// returns 0.
    /// </summary>
    public static int ConvertChipColorToMatchableAxis(ChipColor color)
    {
        int colorval = (int)color;
        // Normal colors exactly match their ChipColor enum value from 0-7.
        if (colorval > -1 && colorval < 8)
            return MatchableItem.ConvertIntToMatchableAxis(colorval);
        else if (color == ChipColor.MatchOnPowerId)
            return MatchableItem.ConvertIntToMatchableAxis((int)Chip.MatchableAxes.CombinableDrop);
        else if (color == ChipColor.Multicolor)
            return Chip.ColorAxes();
        else if (color == ChipColor.JamBarrel)
            return MatchableItem.ConvertIntToMatchableAxis((int)Chip.MatchableAxes.JamBarrel);
        else if (color == ChipColor.Brown)
            return MatchableItem.ConvertIntToMatchableAxis((int)Chip.MatchableAxes.Brown);
        else if (color == ChipColor.CoffeeSack)
            return MatchableItem.ConvertIntToMatchableAxis((int)Chip.MatchableAxes.CoffeeSack);
        else
            return 0;
    }

    /// <summary>
    /// Casts an integer to ChipColor, except that the Multicolor value comes back as Brown; every
    /// other value, including ones outside the enum, is returned as cast.
    /// </summary>
    public static ChipColor ConvertIntToChipColor(int maskCode)
    {
        ChipColor col = (ChipColor)maskCode;
        return col == ChipColor.Multicolor ?
              ChipColor.Brown
            : col;
    }

    /// <summary>
    /// Combines the eight plain color axes into one value; ConvertChipColorToMatchableAxis returns
    /// this for Multicolor.
    /// </summary>
    public static int ColorAxes()
    {
        return MatchableItem.ConvertIntListToMatchableAxis(new List<int>
        {
            (int)Chip.MatchableAxes.Red,
            (int)Chip.MatchableAxes.Green,
            (int)Chip.MatchableAxes.Blue,
            (int)Chip.MatchableAxes.Yellow,
            (int)Chip.MatchableAxes.Purple,
            (int)Chip.MatchableAxes.Orange,
            (int)Chip.MatchableAxes.Black,
            (int)Chip.MatchableAxes.White
        });
    }
    /// <summary>
    /// The same eight colors plus JamBarrel, Brown and CoffeeSack; CombinableDrop is left out.
    /// </summary>
    public static int PatternMatchingAxes()
    {
        return MatchableItem.ConvertIntListToMatchableAxis(new List<int>
        {
            (int)Chip.MatchableAxes.Red,
            (int)Chip.MatchableAxes.Green,
            (int)Chip.MatchableAxes.Blue,
            (int)Chip.MatchableAxes.Yellow,
            (int)Chip.MatchableAxes.Purple,
            (int)Chip.MatchableAxes.Orange,
            (int)Chip.MatchableAxes.Black,
            (int)Chip.MatchableAxes.White,
            (int)Chip.MatchableAxes.JamBarrel,
            (int)Chip.MatchableAxes.Brown,
            (int)Chip.MatchableAxes.CoffeeSack
        });
    }

    /// <summary>
    /// Shared by all chips and only ever added to. RegisterMatchReactionAxes ORs new axes in, so
    /// registering an axis twice changes nothing, and nothing in this class clears it.
    /// </summary>
    public static int MatchReactionAxes
    {
        get;
        protected set;
    }

    public static void RegisterMatchReactionAxes(MatchableAxes axis)
    {
        MatchReactionAxes |= MatchableItem.ConvertIntToMatchableAxis((int)axis);
    }

    public GameObject BaseChip;
    /// <summary>
    /// Axes given to the MatchableItem built in Awake and again in OnRetrieve; edits to this list
    /// take effect only at those points.
    /// </summary>
    public List<MatchableAxes> MatchableProperties;

    /// <summary>
    /// Last non-null matchable, kept so RestoreMatchability can undo MarkUndestroyable.
    /// </summary>
    protected MatchableItem _cachedMatchableItem;
    protected MatchableItem _matchable;

    /// <summary>
    /// Setting this also pushes the value to the board's MatchProcessor at X, Y when the chip has a
    /// Slot, so X and Y must already be current; while unslotted the value is only stored.
    /// </summary>
    public MatchableItem Matchable
    {
        get
        {
            return _matchable;
        }
        set
        {
            _matchable = value;
            if (value != MatchableItem.NullMatchable)
            {
                _cachedMatchableItem = value;
            }
            if (Slot)
            {
                this.Board.MatchProcessor.SetMatchable(X, Y, Matchable);
            }
        }
    }

    private ChipViewComponent view;


    /// <summary>
    /// Adds and initializes the component on first access if it is missing.
    /// </summary>
    public ChipViewComponent View
    {
        get
        {
            if (!view)
            {
                view = gameObject.GetOrAddComponent<ChipViewComponent>();
                view.Initialize();
            }
            return view;
        }
    }

    /// <summary>
    /// Reset replaces this set with a new one instead of clearing it, so any reference to the old
    /// set keeps its contents.
    /// </summary>
    public HashSet<int> ChipImmunityCollection = new HashSet<int>();

    public ChipColor ScoreColor = ChipColor.Empty;

    public bool MatchSufficientForSwap = true;

    private Slot _slot;

    public string chipType = "None";
    // containing Board instance
    public Board Board;

    // Chip Type.
    public ChipColor Color;
    /// <summary>
    /// Zero marks a normal chip for IsNormalChip. A positive value adds 10 in GetPotential, and
    /// values listed in _bonusChipPowerIds make IsBonusChip true.
    /// </summary>
    public int PowerId;

    /// <summary>
    /// Board coordinates used by the Matchable setter and recorded by Mix; AbsorbPosition reads
    /// Slot.X and Slot.Y instead.
    /// </summary>
    public int X { get; set; }

    public int Y { get; set; }

    //ref to parent slot
    public Slot Slot { get { return _slot; } set {_slot = value; if (value) Board = _slot.Board; } }

    // Get the number of multipliers that affect this chip.
    public int MultiplierCount { get { return this.MultipliersTagged.Count; } }

    // List of Multiplier chips that affect this chip..
    public List<Multiplier> MultipliersTagged = new List<Multiplier>();

    // Returns originalValue multiplied by twice the number of multipliers.
    public int ApplyMultiplier(int originalValue)
    {
        return ApplyMultiplier(originalValue, MultiplierCount);
    }

    /// <summary>
    /// Grows linearly, two times per multiplier: 50 with 3 multipliers gives 50 * 6 = 300, with 1
    /// gives 100, and with 0 or a negative count stays 50.
    /// </summary>
    public static int ApplyMultiplier(int originalValue, int multiplier)
    {
	    return multiplier > 0 ? originalValue*(2*multiplier) : originalValue;
    }

    /// <summary>
    /// -1 means no solution id; Reset puts it back to -1.
    /// </summary>
    public int SolutionId = -1;
	
    [SerializeField]
    private int collectionValue = 1;
    /// <summary>
    /// The setter notifies OnCollectionValueChange with the new value. Reset writes the backing
    /// field directly, so no notification fires there, and it drops the subscribers.
    /// </summary>
    public int CollectionValue { 
        get { 
            return collectionValue; 
        } 
        set { 
            collectionValue = value; 
            if (OnCollectionValueChange != null) OnCollectionValueChange(value); 
        } 
    }
	public Action<int> OnCollectionValueChange;

    public bool CrushSurroundingBlocks = true;	

    public string destroyMeCrushSound = string.Empty;
    public bool destroyable = true;
    public bool Busy = false;
    

    /// <summary>
    /// The eight plain colors in axis order; ColorCount is its length.
    /// </summary>
    public static ChipColor[] colors = new ChipColor[] { ChipColor.Red, ChipColor.Green, ChipColor.Blue, ChipColor.Yellow, ChipColor.Purple, ChipColor.Orange, ChipColor.Black, ChipColor.White };

    /// <summary>
    /// Timeout in seconds applied to each attribute wait phase in DestroyRoutine.
    /// </summary>
    public float MaxTimeWaitForAttributeEffects = 5f;

    protected float birth;

    [System.NonSerialized]
    [HideInInspector]
    public float TimeFallingBegan;

    /// <summary>
    /// False when shuffling is turned off for this chip, when its slot's contents are not
    /// shuffleable, or when a block that cannot damage it sits in its slot. An unslotted chip
    /// passes the slot check.
    /// </summary>
    public bool CanBeShuffled 
    {
        get
        {
            return !NoShuffle && 
            (this.Slot == null || this.Slot.ContentsShuffleable) && 
                !ProtectedByBlock();
        }
    }

    [SerializeField]
    private bool NoShuffle = false;

    private GameObject _shuffleFx;

#region Chip Attributes

        public bool PrePlaced;       // If true, the chip was pre-placed on the board (used for goals).
        public bool EffectBlocker;
        public bool ProtectUnder;	// protect layer below chip (to be set in designer).

        protected bool _destroying;
        /// <summary>
        /// Changes are mirrored into Board.DestroyingChipCount: +1 on becoming true and -1 on
        /// becoming false. Assigning the current value, or having no Board, leaves the count
        /// untouched.
        /// </summary>
        public bool Destroying
        {
            get { return _destroying;}
            set 
            {
                if (value != _destroying && Board) Board.DestroyingChipCount += value ? 1 : -1;
                _destroying = value; 
            }
        }

    #endregion

#region Chip Events
    
   
    private ChipCollector _collector;
    public static int ColorCount { get { return colors.Length; } }

    [HideInInspector]
    public bool swapping = false;

    public int baseScore = 0;

    private bool _matching;
    public bool UsedInScore;
    public bool UsedInMultiplierScore;
    public ChipCollector CollectorOverride { get; set; }
    /// <summary>
    /// An assigned CollectorOverride wins; otherwise the chip's own ChipCollector component is
    /// looked up once and cached.
    /// </summary>
    public ChipCollector Collector { 
        get {
            if (CollectorOverride != null) 
            {
                return CollectorOverride;
            }
            InitializeCollector();
            return _collector;
        }
    }

    /// <summary>
    /// Logs when the chip does not carry exactly one ChipCollector, then caches the first one
    /// found.
    /// </summary>
    private void InitializeCollector()
    {
        if (_collector == null)
        {
            var chipCollectors = GetComponents<ChipCollector>();
            if (chipCollectors.Length != 1)
            {
                Log.Error(this, "ERROR: Chip contains 0 or more than 1 collector: " + chipType + ", Total Collectors: " + chipCollectors.Length + " Ensure it has one and only one.");
            }
            _collector = chipCollectors[0];
        }
        
    }

    public Vector2? AbsorbPositionOverride { get; set; }
    /// <summary>
    /// Uses the override when set, else the Slot's coordinates, so without an override the chip
    /// must have a Slot. DestroyChip looks up absorbers at this position.
    /// </summary>
    public Vector2 AbsorbPosition
    {
        get
        {
            if (AbsorbPositionOverride.HasValue)
            {
                return AbsorbPositionOverride.Value;
            }
            return new Vector2(Slot.X, Slot.Y);
        }
    }

	/// <summary>
	/// Swapping in NullMatchable takes the chip out of matching while the real matchable stays
	/// cached for RestoreMatchability.
	/// </summary>
	public void MarkUndestroyable()
    {
        this.Matchable = MatchableItem.NullMatchable;
        this.destroyable = false;
    }

    public void MarkDestroyable()
    {
        this.destroyable = true;
    }

    public void RestoreMatchability()
    {
        this.Matchable = this._cachedMatchableItem;
    }


    /// <summary>
    /// Adds baseScore, the collector's score and each attached ChipAttribute's score. For example,
    /// base 10, collector 50 and one attribute giving 20 total 80.
    /// </summary>
    public int Score()
    {
        int returnValue = baseScore + Collector.Score();

        ChipAttribute[] attributes = GetComponents<ChipAttribute>();
        foreach (ChipAttribute itAttribute in attributes)
        {
            returnValue += itAttribute.Score();
        }
        return returnValue;
    }

    // Used to indicate when this erstwhile matchable is scoring, that it's time for it to bubble
    // up to specific managers to handle score display and other score-affecting behavior.
    public void BroadcastChipScoredEvent()
    {
        SharedCore.Messenger.Broadcast(ScoreAssistant.OnScoreBubbling, this);
    }


    /// <summary>
    /// One veto from the collector or from any attribute excludes the chip; with no attributes the
    /// collector alone decides.
    /// </summary>
    public bool CountInScore()
    {
        if (!Collector.CountInScore()) 
        {
            return false;
        }
        ChipAttribute[] attributes = GetComponents<ChipAttribute>();
        foreach (ChipAttribute itAttribute in attributes)
        {
            if (!itAttribute.CountInScore()) 
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Keeps Board.MatchingCount in step the same way Destroying keeps its count: only real changes
    /// count, and only when a Board is set.
    /// </summary>
    public bool Matching
    {
        get
        {
            return _matching;
        }
        set
        {
            if (value == _matching) return;

            _matching = value;

            if (_matching)
            {
                if (Board) Board.MatchingCount++;
            }
            else if (Board)
                    Board.MatchingCount--;
        }
    }

    public bool RecentlyFallen {get; private set;}

    public bool _isFalling;
    /// <summary>
    /// Becoming true also sets RecentlyFallen, which stays true until OnBoardSettled or Reset
    /// clears it.
    /// </summary>
    public bool IsFalling
    {
        get
        {
            return _isFalling;
        }
        set
        {
            // prevents calls from OnDisable() from causing null reference errors upon Explode Lite/Combined w/ Color film creation
            if (value == _isFalling || !MonoService<SessionAssistant>.HasInstance())
                return;

            _isFalling = value;
            if (_isFalling)
            {
                RecentlyFallen = true;
            }
        }
    }

    public enum RecentlyFellDirection { Down, Left, Right, None }
    public RecentlyFellDirection FellDirection = RecentlyFellDirection.Down;

    /// <summary>
    /// Seconds since the fall should have ended. With TimeFallingBegan at 10, a ChipFallTime of 0.5
    /// and Time.time at 12, it gives 1.5. It is negative until the fall time has passed.
    /// </summary>
    public float NumSecondsAtRest
    {
        get
        {
            return Time.time - TimeFallingBegan - SROptions.Current.ChipFallTime;
        }
    }

    [HideInInspector]
    public int movementID;
    DropChipCollector[] _dropChipCollectors;
    /// <summary>
    /// Filled from GetComponents in Awake; may be an empty array.
    /// </summary>
    public DropChipCollector[] DropChipCollectors
    {
        get { return _dropChipCollectors;}
    }
	
    public bool IgnoreAbsorb = false;

    /// <summary>
    /// True when PowerId is one of the ids in _bonusChipPowerIds.
    /// </summary>
    public bool IsBonusChip
    {
        get
        {
            return _bonusChipPowerIds.Contains(PowerId);
        }
    }
		
  
  #endregion

    #region beginning required methods
    /// <summary>
    /// Shared counter. Every Awake and every OnRetrieve takes the next value, so a pooled chip gets
    /// a fresh UniqueId each time it is reused.
    /// </summary>
    private static int IdCount = 0;
    public int UniqueId;
    
    /// <summary>
    /// Values captured in Awake that Reset restores before the chip goes back to the pool.
    /// </summary>
    private bool originalDestroyable;
    private int originalCollectionValue;
    private int originalBaseScore;

    protected static readonly List<int> _bonusChipPowerIds = new List<int>() { 8, 6, 7, 1, 9 };

    /// <summary>
    /// While above zero, DestroyRoutine and Mix wait after detaching the chip and before announcing
    /// and recycling it. Reset sets it back to zero.
    /// </summary>
    public int delayDestruction = 0;
    /// <summary>
    /// Captures the resettable values before anything changes them, then builds the first matchable
    /// and the collector cache. OnRetrieve repeats the matchable and id steps on each reuse.
    /// </summary>
    protected virtual void Awake()
    {
        this.originalDestroyable = this.destroyable;
        this.originalCollectionValue = this.collectionValue;
        this.originalBaseScore = this.baseScore;

        this.Matchable = new MatchableItem();
        this.Matchable.SetMatchableAxes(MatchableProperties.Select(item => (int)item).ToList());
        birth = Time.time;

        UniqueId = IdCount++;

        this.InitializeCollector();
        this.View.Initialize();

        _dropChipCollectors = GetComponents<DropChipCollector>();
    }

    /// <summary>
    /// Subscribed in OnRetrieve; clears RecentlyFallen once the board settles.
    /// </summary>
    private void OnBoardSettled(Board board)
    {
        this.RecentlyFallen = false;
    }
    
    /// <summary>  Determine if two chips match by color and not being destroyed.  </summary>
    public virtual bool Matches(Chip b)
    {
        return this.Matches(b.Color, b.PowerId, b.Destroying);
    }

    /// <summary>  Determine if two chips match by color and not being destroyed.  </summary>
    public virtual bool Matches(ChipColor color, int powerId, bool destroying)
    {
     
        if(this.Destroying || destroying)
        {
            return false;
        }
        if ((this.Color == ChipColor.MatchOnPowerId && color == ChipColor.MatchOnPowerId) && this.PowerId == powerId)
        {
            return true;
        }
        if (this.Color == ChipColor.NonMatching || color == ChipColor.NonMatching)
        {
            return false;
        }
        if (this.Color == ChipColor.Multicolor || color == ChipColor.Multicolor)
        {
            return true;
        }
        if (this.Color == color)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Heuristic weight: 1, plus 10 for a powered chip, plus, for each chip from GetDangeredChips,
    /// 1 and 10 per side whose neighbour has a block. A powered chip that lists only itself and has
    /// one blocked neighbour scores 1 + 10 + 1 + 10 = 22.
    /// </summary>
    public virtual int GetPotential()
    {
        int p = 1;

        //check if special
        if (PowerId > 0) p += 10;

        var list = GetDangeredChips(new List<Chip>());

        foreach (Chip ch in list)
        {
            p++;

            foreach (Side s in Utils.FourSides)
            {
                // Indexing by side needs each listed chip to have a Slot; a missing neighbour is
                // handled by the next check.
                Slot os = ch.Slot[s];
                if (os && os.Block)
                {
                    //stuff is wrecked bad
                    p += 10;
                }
            }
            
        }

        return p;
    }
    #endregion	
	
    /// <summary>
    /// Gathers absorbers for every chip at every location, highest AbsorbPriority first per query
    /// and without duplicates, into the board's ActiveAbsorbers list. An absorber that accepts
    /// every chip takes them together with AbsorbChips; otherwise it takes only the chips it
    /// accepts, one by one. Returns whether any absorber was found, not whether one absorbed, and
    /// empties the list first.
    /// </summary>
    private bool AbsorbIfNeeded(Vector2[] locations, List<Chip> chips)
    {
        Board.ActiveAbsorbers = new List<IBlock>();
        foreach (Chip chip in chips)
        {
            foreach (Vector2 location in locations)
            {
                IOrderedEnumerable<IBlock> orderedAbsorbers = Board.BlockAbsorbers((int)location.x, (int)location.y, chip, AbsorbPositionOverride.HasValue).OrderByDescending((IBlock b) => { return b.AbsorbPriority(); });
                foreach (IBlock absorber in orderedAbsorbers)
                {
                    if (!Board.ActiveAbsorbers.Contains(absorber))
                    {
                        Board.ActiveAbsorbers.Add(absorber);
                    }
                }
            }
        }
        foreach (IBlock absorber in Board.ActiveAbsorbers)
        {
            if (chips.All(c => absorber.CanAbsorb(c)))
            {
                absorber.AbsorbChips(chips, false);
            }
            else
            {
                foreach (Chip chip in chips)
                {
                    if (absorber.CanAbsorb(chip))
                    {
                        absorber.AbsorbChip(chip, false);
                    }
                }
            }
        }
        bool absorbed = Board.ActiveAbsorbers.Count > 0;
        Board.ActiveAbsorbers.Clear();
        return absorbed;
    }

    #region beginning destroy methods

    public virtual void OnHit()
    {
        AudioAssistant.Shot("ChipHit", 1f, 0);
    }

    /// <summary>
    /// Clearing the flags through their setters lowers the board counters. The slot is emptied only
    /// if it still holds this chip, so a chip that has already moved into it stays.
    /// </summary>
    public void ParentRemove()
    {
        IsFalling = false;
        Matching = false;
        if (Slot && Slot.Chip == this)
        {
            Slot.Chip = null;
        }
    }

    protected virtual void OnEnable()
    {
    }

    /// <summary>
    /// Clears both flags through their setters so the board counters drop when the chip is
    /// disabled.
    /// </summary>
    protected virtual void OnDisable()
    {
        IsFalling = false;
        Matching = false;
    }

    /// <summary>
    /// True only for a slotted chip whose block cannot damage it; DestroyChip then crushes the
    /// block instead of the chip.
    /// </summary>
    public bool ProtectedByBlock()
    {
        return Slot  && Slot.Block && !Slot.Block.CanDamageChip;
    }

   
    // return type to indicate success in interrupting match.
    public virtual bool CanDestroy(bool forceDestroy = false)
    {
        if (!this.destroyable && !forceDestroy)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true at most once until Reset clears UsedInScore. It never returns true for a
    /// block-protected chip, or for an undestroyable chip unless forced.
    /// </summary>
    public bool MarkScored(bool bForceScore = false)
    {
        if (CanDestroy(bForceScore) && !ProtectedByBlock() && !UsedInScore)
        {
            UsedInScore = true;
            return true;
        }
        return false;
    }
  
    public static class SpecialId
    {
        // The score bonus (cherry) chip.
        public const int ScoreBonus = 10;
    }

    /// <summary>
    /// The animator triggers fire only when the view has an animator.
    /// </summary>
    public void PlayMinimizeAnimation()
    {
        if (View && View.anim) View.anim.SetTrigger("Minimize");
    }

    /// <summary>
    /// BeginShuffle and FinishShuffle are subscribed to the board's shuffle messages in OnRetrieve.
    /// </summary>
    public void BeginShuffle()
    {
        if (View && View.anim) View.anim.SetTrigger("ShuffleBegin");
    }

    public void FinishShuffle()
    {
        if (View && View.anim) View.anim.SetTrigger("ShuffleEnd");
    }

    /// <summary>
    /// Takes a pooled smoke effect parented under the Slot, moves it to the first child position
    /// and centres it. Needs a Slot.
    /// </summary>
    public void OnInstantiateShuffleFx()
    {
        _shuffleFx = MonoService<ContentAssistant>.Instance.GetPooledItem("ShuffleSmoke", Slot.transform);

        if ( _shuffleFx ) 
        {
            _shuffleFx.transform.SetSiblingIndex( 0 ); 
            _shuffleFx.SetActive( true );
            _shuffleFx.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Hides and recycles the effect taken in OnInstantiateShuffleFx.
    /// </summary>
    public void OnShuffleEnd()
    {
        if ( _shuffleFx ) 
        {
            _shuffleFx.SetActive( false );
            _shuffleFx.Recycle();
        }
    }
	
    // return type to indicate success in interrupting match.
    public bool DestroyChip(bool forceDestroy = false, bool snapToSlot = true, bool crushedByMatch = false)
    {
        // The start message goes out before any check, so listeners receive it even when the
        // destroy is refused below.
        SharedCore.Messenger.Broadcast(Board.OnChipDestroyStart, this);
        
        // Refuses an undestroyable chip unless forced, and a chip already being destroyed, so a
        // second call during DestroyRoutine returns false.
        if (!CanDestroy(forceDestroy) || Destroying)
        {
            return false;
        }
        // A protecting block takes the crush instead, and the chip survives.
        if (ProtectedByBlock())
        {
            Slot.Block.BlockCrush(false);
            return false;
        }
		
        // Once past the checks the chip counts as destroyable.
        destroyable = true;

		this.AbsorbIfNeeded(new [] { AbsorbPosition }, new List<Chip>() { this });
        Destroying = true;
        
        //force this to null when destroying of chip in match. The rest of the cascade will be destroyed somewhere else. 
        if ((SROptions.Current.ChipRemoveImmediately && Slot.Chip == this))
            Slot.Chip = null;
        // Returns true as soon as the routine starts; the chip is recycled later, when the routine
        // finishes.
        StartCoroutine( DestroyRoutine( snapToSlot , crushedByMatch ) );
        return true;
    }
    
    /// <summary>
    /// Runs three attribute phases, each capped by MaxTimeWaitForAttributeEffects:
    /// lock-destruction, crush-start alongside the collector's Crush, and crush-finish. If
    /// Destroying was cleared during the first two phases, the chip survives and only Matching is
    /// cleared. Otherwise it is detached, waits out delayDestruction, announces its destruction and
    /// returns to the pool.
    /// </summary>
    protected IEnumerator DestroyRoutine(bool snapToSlot = true , bool crushedByMatch = false)
    {
        // Counts the chip in Board.MatchingCount while it is being destroyed.
        Matching = true;
        if (View && snapToSlot)
        {
            View.StopMovementAndSnapToSlot();
        }

        ChipAttribute[] chipAttributes = GetComponents<ChipAttribute>();

        if (!string.IsNullOrEmpty(destroyMeCrushSound))
            AudioAssistant.Shot(destroyMeCrushSound, 1, 3);
        else
            AudioAssistant.Shot("sfx_cascade_pop", 1, 3);

		float cutoffTime = Time.time + MaxTimeWaitForAttributeEffects;
        // These are lazy queries, so the wait conditions below recheck each attribute's flag every
        // frame.
        IEnumerable<ChipAttribute> attributesWithChipLockDestruction = chipAttributes.Where(chipAtt => chipAtt.ImplementChipLockDestruction);
        foreach (ChipAttribute att in attributesWithChipLockDestruction)
        {
            StartCoroutine(att.LockChipDestruction(crushedByMatch));
        }
		// Wait for the various attributes to initiate, with a configurable timeout.
        yield return new WaitWhile(() => attributesWithChipLockDestruction.Any(att => !att.ChipLockDestructionFinished) && Time.time < cutoffTime);

        // The crush-start timeout starts before the collector's Crush runs, so time spent in Crush
        // counts against it.
        cutoffTime = Time.time + MaxTimeWaitForAttributeEffects;
        IEnumerable<ChipAttribute> attributesWithCrushStart = chipAttributes.Where(chipAtt => chipAtt.ImplementsCrushStart);
        foreach (ChipAttribute att in attributesWithCrushStart)
        {
			StartCoroutine(att.CrushStart(crushedByMatch));
		}

        yield return StartCoroutine( Collector.Crush() );

		// Wait for the various attributes to complete, with a timeout.
        while ( attributesWithCrushStart.Any( att => !att.CrushStartOperationsFinished ) && Time.time < cutoffTime )
        {
            yield return 0;
        }

        // Only timeouts in the crush-start phase are logged here; the lock phase gives up without
        // logging.
        if (Time.time >= cutoffTime)
        {
            Log.Error("Chip {0} crush forcibly continued after crushstart attributes took longer than {1} seconds to resolve.", name, MaxTimeWaitForAttributeEffects);
        }

        // Attributes or the collector may clear Destroying during the waits above, which spares
        // the chip.
        if (Destroying)
        {
			cutoffTime = Time.time + MaxTimeWaitForAttributeEffects;
            IEnumerable<ChipAttribute> attributesWithCrushFinish = chipAttributes.Where(chipAtt => chipAtt.ImplementsCrushFinish);
            foreach (ChipAttribute att in attributesWithCrushFinish)
            {
				StartCoroutine(att.CrushFinish());
			}

			// Wait for the various attributes to complete, with a timeout.
			while ( attributesWithCrushFinish.Any( att => !att.CrushFinishOperationsFinished ) && Time.time < cutoffTime )
			{
				yield return 0;
			}

			if (Time.time >= cutoffTime)
			{
                Log.Error("Chip {0} crush forcibly continued after crushfinish attributes took longer than {1} seconds to resolve.", name, MaxTimeWaitForAttributeEffects);		
            }

            ParentRemove();

            while (delayDestruction > 0)
                yield return null;
            // Passing the attributes lets AnnounceDestruction send the bonus destroy message when
            // any exist.
            AnnounceDestruction(chipAttributes);
			gameObject.Recycle();
			yield return null;
        }
		else
		{
			Matching = false;
		}
    }
    
    /// <summary>
    /// Sends OnBonusChipDestroy only when a non-empty attribute array is passed, which Mix never
    /// does. It then detaches the chip from its slot, clears its flags and sends OnChipDestroy.
    /// </summary>
    private void AnnounceDestruction(ChipAttribute[] chipAttributes = null)
    {
		if (chipAttributes != null && chipAttributes.Any())
		{
			SharedCore.Messenger.Broadcast(Board.OnBonusChipDestroy, this);
        }

        // destroyed chips no longer have a slot.
        if (Slot && Slot.Chip == this)
        {
            Slot.Chip = null;
        }

        IsFalling = false;
        Matching = false;
		SharedCore.Messenger.Broadcast(Board.OnChipDestroy, this);
    }
	#endregion end destroy methods
    
	#region beginning powerups methods
    /// <summary>
    /// Pooled chips are meant to be recycled, not destroyed. The error is skipped while quitting,
    /// during pool teardown, or with VFX disabled. A chip destroyed in place of its recycle (pooling
    /// off) leaves the board's destroying count as Reset would.
    /// </summary>
    private void OnDestroy()
    {
        Destroying = false;
        if (!Game.ApplicationQuitting && GetComponent<PooledObject>() != null)
        {
            UnregisterListeners();
            
        	if (!MonoService<Game>.Instance.disableVFX && !ObjectPool.IsTearDown)
            {
                Debug.LogError("FAIL! Don't destroy chips! " + gameObject.name);
            }
        }
    }
    

    /// <summary>
    /// Returns a list holding every existing chip with a power that's damaged by the explosion of this chip.
    /// </summary>
    public virtual List<Chip> GetDangeredChips(List<Chip> stack)
    {
        if (stack.Contains(this))
        {
            return stack;
        }

        if (PowerId > 0)
        {
            stack.Add(this);
        }
        else
        {
            stack.Add(this);
        }

        return stack;
    }
    #endregion
    #region pooling
    
    /// <summary>
    /// Zero power id only; IsBonusChip uses a separate id list.
    /// </summary>
    public bool IsNormalChip()
    {
        return PowerId == 0;
    }
    
    #endregion

    #region Mixing related functions
    /// <summary>
    /// True if the collector or any attribute can mix with the secondary chip; the collector is
    /// checked first.
    /// </summary>
    public bool CanMix(Chip secondary)
    {
        if (Collector && Collector.CanMix(secondary))
        {
            return true;
        }

        ChipAttribute[] attributes = GetComponents<ChipAttribute>();
        foreach (ChipAttribute attribute in attributes)
        {
            if (attribute.CanMix(secondary))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reads both chips' positions before anything changes, applies absorbers, then marks both
    /// chips as Destroying. The collector decides whether collectors or attributes mix first.
    /// Afterwards both chips are detached, announced and recycled together, waiting only on this
    /// chip's delayDestruction.
    /// </summary>
    public virtual IEnumerator Mix(Chip secondary, Vector2 mixToLocation)
    {
        Vector2 firstMixLocation = new Vector2(this.X, this.Y);
        Vector2 secondMixLocation = new Vector2(secondary.X, secondary.Y);
        this.AbsorbIfNeeded(new [] { firstMixLocation, secondMixLocation }, new List<Chip>() { this, secondary } );

        SharedCore.Messenger.Broadcast(Board.OnMix, this, secondary);
        //make sure we don't want to let these be removed from the boards
        secondary.Destroying = true;
        this.Destroying = true;

        if(Slot)
            Slot.Mix();
        if(secondary.Slot)
            secondary.Slot.Mix();

        if (Collector.CollectorMixesFirst())
        {
            yield return StartCoroutine(MixCollectors(secondary, mixToLocation));
            yield return StartCoroutine(MixChipAttributes(secondary, mixToLocation));
        }
        else
        {
            yield return StartCoroutine(MixChipAttributes(secondary, mixToLocation));
            yield return StartCoroutine(MixCollectors(secondary, mixToLocation));
        }

        swapping = false;

        this.ParentRemove();
        secondary.ParentRemove();

        while (delayDestruction > 0)
            yield return null;
        this.AnnounceDestruction();
        secondary.AnnounceDestruction();
		gameObject.Recycle();
        secondary.gameObject.Recycle();
    }

    /// <summary>
    /// Every mixing attribute is initialized before any mix runs, and then their Mix coroutines run
    /// one after another.
    /// </summary>
    private IEnumerator MixChipAttributes(Chip secondary, Vector2 mixToLocation)
    {
        IEnumerable<ChipAttribute> chipAttributes = GetComponents<ChipAttribute>().Where(chipAtt => chipAtt.CanMix(secondary));
        foreach (ChipAttribute att in chipAttributes)
        {
            att.InitializeMix(secondary, mixToLocation);
        }
        foreach (ChipAttribute att in chipAttributes)
        {
            yield return StartCoroutine(att.Mix(secondary, mixToLocation));
        }      
    }

    /// <summary>
    /// The secondary chip's collector mix starts with true as its flag and is not waited on; this
    /// chip's collector mix, with false, is the one awaited.
    /// </summary>
    private IEnumerator MixCollectors(Chip secondary, Vector2 mixToLocation)
    {
        StartCoroutine(secondary.Collector.Mix(this, mixToLocation, true));
        yield return StartCoroutine(Collector.Mix(secondary, mixToLocation, false));
    }
    #endregion

    /// <summary>  Resets the chip's state before it is sent back into the pool.  </summary>
    public void Reset()
    {
        // Cleared while Board is still set, so Board.MatchingCount drops; assigning a null Slot
        // does not clear Board.
        Matching = false;

        if (Slot && Slot.Chip == this)
        {
            Slot.Chip = null;
        }
        Slot = null;

        this.Busy = false;
        this.destroyable = this.originalDestroyable;
        this.collectionValue = this.originalCollectionValue;
        this.baseScore = this.originalBaseScore;
        // Drops subscribers so a reused chip does not notify old listeners.
        this.OnCollectionValueChange = null;
        this.RecentlyFallen = false;
        transform.localScale = Vector3.one;
        this.IsFalling = false;
        this.movementID = 0;
        this.Destroying = false;
        transform.localScale = Vector3.one;
        transform.localEulerAngles = Vector3.zero;
        this.swapping = false;
        ChipImmunityCollection = new HashSet<int>();
        ScoreColor = ChipColor.Empty;
        UsedInScore = false;
        UsedInMultiplierScore = false;
        delayDestruction = 0;
        MultipliersTagged.Clear();
        this.SolutionId = -1;

        // Collectors other than the cached one are destroyed; nothing is removed if no collector
        // was ever cached.
        ChipCollector[] collectors = GetComponents<ChipCollector>();
        if (_collector != null)
        {
            for (var i = 0; i < collectors.Length; ++i)
            {
                if (collectors[i] != _collector)
                {
                    Destroy(collectors[i]);
                }
            }
        }
        CollectorOverride = null;
        this.FellDirection = RecentlyFellDirection.Down;
    }

    /// <summary>
    /// Pairs with OnRecycle: subscribes to the shuffle and settle messages, then builds a fresh
    /// matchable from MatchableProperties. While the chip has no Slot, the new matchable is not
    /// pushed to the board.
    /// </summary>
    public override void OnRetrieve()
    {
        SharedCore.Messenger.AddListener(Board.OnShuffleStart, BeginShuffle);
        SharedCore.Messenger.AddListener(Board.OnShuffleEnd, FinishShuffle);
        SharedCore.Messenger.AddListener<Board>(Board.OnBoardSettle, OnBoardSettled);

        this.Matchable = new MatchableItem();
        this.Matchable.SetMatchableAxes(MatchableProperties.Select(item => (int)item).ToList());
        birth = Time.time;

        UniqueId = IdCount++;
    }

    private void UnregisterListeners()
    {
        SharedCore.Messenger.RemoveListener(Board.OnShuffleStart, BeginShuffle);
        SharedCore.Messenger.RemoveListener(Board.OnShuffleEnd, FinishShuffle);
        SharedCore.Messenger.RemoveListener<Board>(Board.OnBoardSettle, OnBoardSettled);
    }

    /// <summary>
    /// Removes OnRetrieve's listeners before Reset restores the pooled defaults.
    /// </summary>
    public override void OnRecycle()
    {
        this.UnregisterListeners();
        this.Reset();
    }
}
