using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;

/// <summary>
/// The match-3 board of one level board: built from BoardData, it owns the slot grid and the match
/// grid, drops and refills chips, resolves matches and cascades, runs the settle cycle with its
/// blockers, shuffles when no move is left, offers hints and keeps the board's goal counts.
/// </summary>
public class Board : MonoBehaviour
{
	#region Message names
	public static readonly string OnBoardCreated = typeof(Board) + ".OnBoardCreated";
	public static readonly string OnBoardReset = typeof(Board) + ".OnBoardReset";
	public static readonly string OnBoardEditorRefresh = typeof(Board) + ".OnBoardEditorRefresh";
	public static readonly string OnBoardAboutToSettle = typeof(Board) + ".OnBoardAboutToSettle";
	public static readonly string OnBoardSettle = typeof(Board) + ".OnBoardSettle";
	public static readonly string OnBoardTargetsMet = typeof(Board) + ".OnBoardTargetsMet";
	public static readonly string OnBoardCompleted = typeof(Board) + ".OnBoardCompleted";
	public static readonly string OnFinalBoardCompleted = typeof(Board) + ".OnFinalBoardCompleted";
	public static readonly string OnNotFinalBoardCompleted = typeof(Board) + ".OnNotFinalBoardCompleted";
	public static readonly string OnBoardTransition = typeof(Board) + ".OnBoardTransition";
	public static readonly string OnPreBoardTransition = typeof(Board) + ".OnPreBoardTransition";
	public static readonly string OnBoardBurnDownStarted = typeof(Board) + ".OnBoardBurnDownStarted";
	public static readonly string OnBoardChangePosition = typeof(Board) + ".OnBoardChangePosition";
	public static readonly string OnSpawnComplete = typeof(Board) + ".OnSpawnComplete";
	public static readonly string OnSwap = typeof(Board) + ".OnSwap";
	public static readonly string OnMix = typeof(Board) + ".OnMix";
	public static readonly string OnMatchedSolution = typeof(Board) + ".OnMatchedSolution";
	public static readonly string OnShuffleStart = typeof(Board) + ".OnShuffleStart";
	public static readonly string OnShuffleEnd = typeof(Board) + ".OnShuffleEnd";
	public static readonly string OnChipExitSlot = typeof(Board) + ".OnChipExitSlot";
	public static readonly string OnChipReachSlot = typeof(Board) + ".OnChipReachSlot";
	public static readonly string OnChipDestroyStart = typeof(Board) + ".OnChipDestroyStart";
	public static readonly string OnChipDestroy = typeof(Board) + ".OnChipDestroy";
	public static readonly string OnBonusChipDestroy = typeof(Board) + ".OnBonusChipDestroy";
	public static readonly string OnChipRecycle = typeof(Board) + ".OnChipRecycle";
	public static readonly string OnChipReplace = typeof(Board) + ".OnChipReplace";
	public static readonly string OnChipReplaceScore = typeof(Board) + ".OnChipReplaceScore";
	public static readonly string OnChipCreateMask = typeof(Board) + ".OnChipCreateMask";
	public static readonly string OnChipReactEvent = typeof(Board) + ".OnChipReactEvent";
	public static readonly string OnEffect = typeof(Board) + ".OnEffect";
	public static readonly string OnEffectSummary = typeof(Board) + ".OnEffectSummary";
	public static readonly string OnSlotEvent = typeof(Board) + ".OnSlotEvent";
	public static readonly string OnBlockHit = typeof(Board) + ".OnBlockHit";
	public static readonly string OnBlockDestroy = typeof(Board) + ".OnBlockDestroy";
	public static readonly string OnBlockRadiusCrush = typeof(Board) + ".OnBlockRadiusCrush";
	public static readonly string OnUnderHit = typeof(Board) + ".OnUnderHit";
	public static readonly string OnUnderDestroy = typeof(Board) + ".OnUnderDestroy";
	public static readonly string SlotSelected = typeof(Board) + ".SlotSelected";
	public static readonly string SlotRightSelected = typeof(Board) + ".SlotRightSelected";
	#endregion

	/// <summary>A swap the hints offer: from one cell to its neighbour, with its worth.</summary>
	public class Move
	{
		public int fromX, fromY, toX, toY;
		public int potential;
	}

	/// <summary>The board in play: the last one created.</summary>
	public static Board Active { get; private set; }

	public BoardData Data { get; set; }
	/// <summary>The level's own board data; Data is a deep copy that play changes.</summary>
	public BoardData SrcData { get; set; }
	public LevelData Level { get { return Data != null ? Data.Level : null; } }
	public int LevelNumber { get { return Level != null ? Level.LevelNumber : 0; } }
	public int IndexInLevel;

	public int Width { get { return Data != null ? Data.Width : 0; } }
	public int Height { get { return Data != null ? Data.Height : 0; } }
	public float Scale { get { return transform.localScale.x; } }

	/// <summary>Every cell's slot, index x + y * Width.</summary>
	public Slot[] Slots { get; private set; } = new Slot[0];

	public RandomGenerator Generator { get; private set; }
	public IMatchProcessor MatchProcessor { get; private set; }
	/// <summary>Every match resolved on this board, in order.</summary>
	public List<Solution> Matches = new List<Solution>();

	public int PausedSlotCount;
	public int MatchingCount;
	public int DestroyingChipCount;

	public bool EditorMode;
	public bool IsFinished;
	public bool Loaded { get; private set; }
	public bool BurnDownStartedOnThisBoard { get; private set; }
	public bool TargetsReached { get; private set; }
	public bool SettleBlockersActive { get; private set; }
	public int CascadeMatchCountOnCurrentMove { get; private set; }

	/// <summary>Blocks taking part in the absorption under way (see Chip.AbsorbIfNeeded).</summary>
	public List<IBlock> ActiveAbsorbers = new List<IBlock>();

	FallProcessor _fallProcessor;
	readonly List<IBoardSettleBlocker> _settleBlockers = new List<IBoardSettleBlocker>();
	readonly HashSet<int> _scoredCells = new HashSet<int>();
	readonly Dictionary<TargetData, int> _remaining = new Dictionary<TargetData, int>();
	readonly List<GameObject> _edges = new List<GameObject>();
	bool _settled;
	bool _settling;
	bool _spawnedThisFrame;
	int _solutionIds;
	Vector3 _lastPosition;

	#region Grid access
	public Slot this[int x, int y]
	{
		get { return x < 0 || y < 0 || x >= Width || y >= Height || Slots.Length < Width * Height ? null : Slots[x + y * Width]; }
	}

	public Slot this[int2 position] { get { return this[position.x, position.y]; } }

	public Slot this[int index] { get { return index < 0 || index >= Slots.Length ? null : Slots[index]; } }

	/// <summary>
	/// Slots filtered by what they must hold: a chip, a block, an underlay; onlyEnabled leaves out
	/// holes and onlyVisible hidden slots.
	/// </summary>
	public IEnumerable<Slot> GetSlots(bool allowChip = false, bool allowBlock = false, bool allowUnder = false, bool onlyEnabled = true, bool onlyVisible = false)
	{
		return Slots.Where(s => s && (!allowChip || s.Chip) && (!allowBlock || s.Block) && (!allowUnder || s.Under)
			&& (!onlyEnabled || s.Enabled) && (!onlyVisible || s.Visible));
	}

	/// <summary>
	/// needActive wants a chip, needEmpty no chip; needAnchoredFilled takes the board's cells,
	/// needAnchoredEmpty its holes (both or neither: all).
	/// </summary>
	public IEnumerable<Slot> GetSlots(bool needActive, bool needEmpty, bool needAnchoredEmpty, bool needAnchoredFilled)
	{
		return Slots.Where(s => s && (!needActive || s.Chip) && (!needEmpty || !s.Chip)
			&& (needAnchoredEmpty == needAnchoredFilled || (needAnchoredFilled ? s.Enabled : !s.Enabled)));
	}

	/// <summary>Enabled slots of the rectangle whose top-left cell is (x,y).</summary>
	public IEnumerable<Slot> GetSlotRectangle(int x, int y, int width, int height)
	{
		for (int j = y; j < y + height; j++)
			for (int i = x; i < x + width; i++)
			{
				var slot = this[i, j];
				if (slot && slot.Enabled)
					yield return slot;
			}
	}

	/// <summary>The enabled slots of row y, left to right; the epicentre itself only when asked.</summary>
	public List<Slot> GetHorizontalSlotsFromEpicenter(int x, int y, bool includeEpicenter)
	{
		var result = new List<Slot>();
		for (int i = 0; i < Width; i++)
		{
			var slot = this[i, y];
			if (slot && slot.Enabled && (includeEpicenter || i != x))
				result.Add(slot);
		}
		return result;
	}

	public List<Slot> GetVerticalSlotsFromEpicenter(int x, int y, bool includeEpicenter)
	{
		var result = new List<Slot>();
		for (int j = 0; j < Height; j++)
		{
			var slot = this[x, j];
			if (slot && slot.Enabled && (includeEpicenter || j != y))
				result.Add(slot);
		}
		return result;
	}

	/// <summary>The row's slots nearest the epicentre first, so an effect can spread outward.</summary>
	public IEnumerable<Slot> GetHorizontalSlotsSortedFromEpicenter(int x, int y, bool includeEpicenter = true)
	{
		return GetHorizontalSlotsFromEpicenter(x, y, includeEpicenter).OrderBy(s => Mathf.Abs(s.X - x)).ThenBy(s => s.X);
	}

	public IEnumerable<Slot> GetVerticalSlotsSortedFromEpicenter(int x, int y, bool includeEpicenter = true)
	{
		return GetVerticalSlotsFromEpicenter(x, y, includeEpicenter).OrderBy(s => Mathf.Abs(s.Y - y)).ThenBy(s => s.Y);
	}

	public bool EffectBlocker(int x, int y)
	{
		var slot = this[x, y];
		return slot && ((slot.Block && slot.Block.EffectBlocker) || (slot.Chip && slot.Chip.EffectBlocker));
	}
	#endregion

	#region Positions
	Vector2 CellSize
	{
		get { return Slot.Offset.x > 0 && Slot.Offset.y > 0 ? Slot.Offset : Vector2.one; }
	}

	Vector3 LocalPosition(float x, float y)
	{
		var size = CellSize;
		return new Vector3((x - (Width - 1) / 2f) * size.x, -(y - (Height - 1) / 2f) * size.y, 0f);
	}

	/// <summary>Local position of cell (x,y): the grid is centred on the board, row 0 on top.</summary>
	public Vector3 PositionForCoordinates(int x, int y)
	{
		return LocalPosition(x, y);
	}

	public Vector3 WorldPositionForCoordinates(Vector2 coordinates)
	{
		return transform.TransformPoint(LocalPosition(coordinates.x, coordinates.y));
	}

	/// <summary>World position of the cell nearest the centre of the slots.</summary>
	public Vector3 GetBoardWorldPositionForCoordinates(IEnumerable<Slot> slots)
	{
		var center = CenterOf(slots);
		return WorldPositionForCoordinates(new Vector2(Mathf.Round(center.x), Mathf.Round(center.y)));
	}

	public Vector3 GetBoardWorldPositionForCoordinatesUnrounded(IEnumerable<Slot> slots)
	{
		return WorldPositionForCoordinates(CenterOf(slots));
	}

	static Vector2 CenterOf(IEnumerable<Slot> slots)
	{
		var list = slots.Where(s => s).ToList();
		if (list.Count == 0)
			return Vector2.zero;
		return new Vector2((float)list.Average(s => s.X), (float)list.Average(s => s.Y));
	}

	/// <summary>World bounds of a width x height grid centred on the board.</summary>
	public Bounds GetWorldBounds(int width, int height)
	{
		var size = CellSize;
		return new Bounds(transform.position, new Vector3(width * size.x * Scale, height * size.y * Scale, 0f));
	}

	/// <summary>Where a point of the UI camera's world shows on the board's plane.</summary>
	public Vector3 UIToBoard(Vector3 uiPosition)
	{
		var uiCameraObject = GameObject.Find("UI_Camera");
		var uiCamera = uiCameraObject ? uiCameraObject.GetComponent<Camera>() : null;
		var gameCamera = Camera.main;
		if (!uiCamera || !gameCamera)
			return uiPosition;
		var screen = uiCamera.WorldToScreenPoint(uiPosition);
		screen.z = transform.position.z - gameCamera.transform.position.z;
		return gameCamera.ScreenToWorldPoint(screen);
	}
	#endregion

	#region Creation
	/// <summary>
	/// Builds the board for a level board. The board plays on a deep copy of the data; the level's
	/// own copy stays as SrcData for the editor.
	/// </summary>
	public void Create(BoardData boardData)
	{
		Active = this;
		SrcData = boardData;
		Data = boardData.SerializedDeepClone();
		Generator = Game.Random;
		Build();
		Messenger.Broadcast<Board>(OnBoardCreated, this);
	}

	/// <summary>The editor rebuilds the board from Data; edit keeps play off meanwhile.</summary>
	public void Refresh(bool edit)
	{
		EditorMode = edit;
		Build();
		Messenger.Broadcast<Board>(OnBoardReset, this);
		Messenger.Broadcast<Board>(OnBoardEditorRefresh, this);
	}

	/// <summary>Hands the chips back to their pool and removes the slots (before a rebuild, or before the board goes).</summary>
	public void Clear()
	{
		foreach (var slot in Slots)
		{
			if (!slot)
				continue;
			slot.GeneratorSlotEmptied = null;
			var chip = slot.Chip;
			if (chip)
			{
				slot.Chip = null;
				Messenger.Broadcast<Chip>(OnChipRecycle, chip);
				chip.gameObject.Recycle();
			}
			Destroy(slot.gameObject);
		}
		Slots = new Slot[0];
	}

	void Build()
	{
		Loaded = false;
		Clear();
		_settled = false;
		TargetsReached = false;
		BurnDownStartedOnThisBoard = false;
		CascadeMatchCountOnCurrentMove = 0;
		Matches.Clear();
		if (Generator == null)
			Generator = Game.Random;

		MatchProcessor = new MatchProcessor();
		MatchProcessor.InitializeMatchableArray(Width, Height);
		_fallProcessor = new FallProcessor(this);

		Slots = new Slot[Width * Height];
		for (int y = 0; y < Height; y++)
			for (int x = 0; x < Width; x++)
			{
				var go = MonoService<ContentAssistant>.Instance.GetItem("Slot", transform);
				var slot = go.GetComponent<Slot>();
				Slots[x + y * Width] = slot;
				slot.SrcData = SrcData != null ? SrcData[x, y] : null;
				slot.Initialize(x, y, Data);
			}
		Slot.Initialize(this);

		// A horizontal wall lies below its cell, a vertical one on its right; both cells get it.
		foreach (var slot in Slots)
		{
			var below = this[slot.X + Side.Bottom.SideOffsetX(), slot.Y + Side.Bottom.SideOffsetY()];
			var right = this[slot.X + Side.Right.SideOffsetX(), slot.Y + Side.Right.SideOffsetY()];
			if (slot.Data.WallH)
			{
				slot.SetWall(Side.Bottom);
				if (below) below.SetWall(Side.Top);
			}
			if (slot.Data.WallV)
			{
				slot.SetWall(Side.Right);
				if (right) right.SetWall(Side.Left);
			}
		}

		foreach (var slot in Slots.Where(s => s.Enabled))
		{
			var data = slot.Data;
			if (data.BlockData != null && !string.IsNullOrEmpty(data.BlockData.Id))
				CreateBlock(slot.X, slot.Y, data.BlockData);
			if (data.UnderData != null && !string.IsNullOrEmpty(data.UnderData.Id))
				CreateUnder(slot.X, slot.Y, data.UnderData);
		}
		Slot.Reshading(this);
		GenerateEdges();

		foreach (var slot in Slots.Where(s => s.Enabled))
		{
			slot.GeneratorSlotEmptied = OnGeneratorSlotEmptied;
			var color = slot.Data.Chip;
			if (color == ChipColor.Empty || (slot.Block && !slot.Block.AllowsChipInSlot))
				continue;
			if (color == ChipColor.Random && slot.Data.Powerup == 0)
				slot.GenerateChip(true, true);
			else
				CreateChip(slot.X, slot.Y, color == ChipColor.Random ? RandomColorAt(slot.X, slot.Y) : color, slot.Data.Powerup);
		}

		InitializeTargets();
		_lastPosition = transform.position;
		Loaded = true;
	}

	ChipColor RandomColorAt(int x, int y)
	{
		var colors = SpawnRulesGroup.DefaultRandomSpawnRulesGroup.Pieces.Select(p => p.Color).ToList();
		var allowed = colors.Where(c => !WouldMatchAt(x, y, c)).ToList();
		var pool = allowed.Count > 0 ? allowed : colors;
		return pool[Generator.Range(0, pool.Count)];
	}

	/// <summary>Edge pieces around the board's cells, where the level ships them.</summary>
	public void GenerateEdges()
	{
		foreach (var edge in _edges)
			if (edge) Destroy(edge);
		_edges.Clear();
		var content = MonoService<ContentAssistant>.Instance;
		foreach (var slot in Slots.Where(s => s && s.Enabled))
		{
			foreach (var side in Utils.FourSides)
			{
				var neighbour = this[slot.X + side.SideOffsetX(), slot.Y + side.SideOffsetY()];
				if (neighbour && neighbour.Enabled)
					continue;
				var name = "SlotEdge" + side;
				if (!content.HasItem(ResourceCategory.SlotEdges, name))
					continue;
				var edge = content.GetItem(ResourceCategory.SlotEdges, name, slot.transform);
				edge.transform.localPosition = Vector3.zero;
				_edges.Add(edge);
			}
		}
	}

	void OnEnable()
	{
		Messenger.AddListener(OnBoardBurnDownStarted, ReactToBurnDown);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(OnBoardBurnDownStarted, ReactToBurnDown);
	}

	void OnDestroy()
	{
		if (Active == this)
			Active = null;
	}

	void ReactToBurnDown()
	{
		if (Active == this)
			BurnDownStartedOnThisBoard = true;
	}
	#endregion

	#region Pieces
	/// <summary>
	/// Puts a new chip of this power and colour into the slot. A chip already there is recycled,
	/// unless replace is set: then the caller keeps it.
	/// </summary>
	public Chip CreateChip(int x, int y, ChipColor color, int powerId, bool replace = false)
	{
		var slot = this[x, y];
		var chip = MonoService<ContentAssistant>.Instance.ChipById[powerId].gameObject.Retrieve().GetComponent<Chip>();
		chip.Color = color == ChipColor.Random ? RandomColorAt(x, y) : color;
		// A chip matches on its colour's axes and on those its prefab lists.
		int colorAxes = Chip.ConvertChipColorToMatchableAxis(chip.Color);
		chip.Matchable.SetMatchableAxes(chip.MatchableProperties.Select(a => (int)a)
			.Concat(Enumerable.Range(0, 32).Where(a => (colorAxes & (1 << a)) != 0)).ToList());
		chip.Board = this;
		chip.transform.parent = slot.transform;
		chip.View.Initialize();
		var broadcaster = chip.GetComponent<ChipColorBroadcaster>();
		if (broadcaster)
			broadcaster.Initialize(chip.Color);

		// Swapped in one step: an emptied generator slot would spawn a chip of its own in between.
		var old = slot.Chip;
		slot.Chip = chip;
		if (old && old != chip && !replace && !old.Destroying)
		{
			Messenger.Broadcast<Chip>(OnChipRecycle, old);
			old.gameObject.Recycle();
		}
		Messenger.Broadcast<Chip>(OnChipCreateMask, chip);
		return chip;
	}

	/// <summary>Turns the chip at (x,y) into the special chip of this type, keeping its colour unless one is given.</summary>
	public Chip AddPowerup(int x, int y, string chipType, ChipColor color = ChipColor.Random)
	{
		var slot = this[x, y];
		Chip prefab;
		if (!slot || !MonoService<ContentAssistant>.Instance.ChipByType.TryGetValue(chipType, out prefab))
			return null;
		if (color == ChipColor.Random && slot.Chip)
			color = slot.Chip.Color;
		return CreateChip(x, y, color, prefab.PowerId);
	}

	/// <summary>
	/// Places a block of the data's type at (x,y). A grouped block joins the same block of its
	/// group on a neighbouring cell, so one block can span several slots.
	/// </summary>
	public IBlock CreateBlock(int x, int y, BoardData.BlockData blockData)
	{
		var slot = this[x, y];
		IBlock prefab;
		if (!slot || blockData == null || !MonoService<ContentAssistant>.Instance.BlockById.TryGetValue(blockData.Id, out prefab))
			return null;
		if (blockData.Group > 0)
		{
			foreach (var side in Utils.FourSides)
			{
				var neighbour = this[x + side.SideOffsetX(), y + side.SideOffsetY()];
				if (neighbour && neighbour.Block && neighbour.Block.GroupId == blockData.Group && neighbour.Block.name == blockData.Id)
				{
					slot.Block = neighbour.Block;
					return neighbour.Block;
				}
			}
		}
		var block = MonoService<ContentAssistant>.Instance.GetItem(ResourceCategory.Blocks, blockData.Id, slot.transform).GetComponent<IBlock>();
		block.name = blockData.Id;
		block.GroupId = blockData.Group;
		block.Level = blockData.Level;
		// The block takes its data before its first slot initializes it (Initialize reads what the data sets).
		block.BlockData = blockData;
		slot.Block = block;
		return block;
	}

	public Under CreateUnder(int x, int y, BoardData.UnderData underData)
	{
		var slot = this[x, y];
		Under prefab;
		if (!slot || underData == null || !MonoService<ContentAssistant>.Instance.UnderById.TryGetValue(underData.Id, out prefab))
			return null;
		var under = MonoService<ContentAssistant>.Instance.GetItem(ResourceCategory.Unders, underData.Id, slot.transform).GetComponent<Under>();
		under.name = underData.Id;
		under.Initialize(slot, underData);
		slot.Under = under;
		return under;
	}

	/// <summary>Crushes whatever is on top at (x,y); helping effects also hit the blocks around it.</summary>
	public void Crush(int x, int y, bool helpingEffects = false, bool chipUsedForBurnDown = false)
	{
		var slot = this[x, y];
		if (slot)
			slot.CrushSlot(helpingEffects, chipUsedForBurnDown);
	}

	/// <summary>Blocks that take this chip when it goes; the block on the chip's own cell only for an overridden position.</summary>
	public List<IBlock> BlockAbsorbers(int x, int y, Chip chip, bool positionOverridden = false)
	{
		var own = this[x, y];
		return Slots.Where(s => s && s.Block && (positionOverridden || s != own))
			.Select(s => s.Block).Distinct().Where(b => b.CanAbsorb(chip)).ToList();
	}

	public static bool MarkScored(Chip chip)
	{
		return chip && chip.MarkScored();
	}

	/// <summary>True the first time a cell is scored until the board settles.</summary>
	public bool MarkScored(int x, int y)
	{
		return _scoredCells.Add(x + y * Width);
	}

	void OnGeneratorSlotEmptied(Slot slot)
	{
		if (Loaded && !EditorMode && slot.GeneratorUpdate())
			_spawnedThisFrame = true;
	}
	#endregion

	#region Effects
	public void DoBeamSound()
	{
		AudioAssistant.Shot("Beam", 1f, 0);
	}

	/// <summary>A pooled effect tinted from the two chip views.</summary>
	public GameObject SpawnEffect(string assetName, ChipViewComponent targetView, ChipViewComponent referenceView)
	{
		var effect = MonoService<ContentAssistant>.Instance.GetPooledItem(ResourceCategory.Effects, assetName, transform);
		if (!effect)
			return null;
		var broadcaster = effect.GetComponent<ChipColorBroadcaster>();
		if (broadcaster)
			broadcaster.Initialize(referenceView ? referenceView.Color : ChipColor.Empty, targetView ? targetView.Color : ChipColor.Empty);
		effect.SetActive(true);
		return effect;
	}

	/// <summary>
	/// Zaps from origin to the target chip and puts a chip of powerIdToSpawn, in the reference
	/// view's colour, in its place. instant skips the flight.
	/// </summary>
	public IEnumerator PerformZapAndCreateSuperfood(Vector3 origin, Chip target, ChipViewComponent targetView, ChipViewComponent referenceChipView, string zapAssetName, int powerIdToSpawn, bool instant = false, float zapSpeed = 10f, Action onComplete = null, bool forceContinuousTransition = false)
	{
		GameObject zap = null;
		if (!instant && target)
		{
			DoBeamSound();
			zap = SpawnEffect(string.IsNullOrEmpty(zapAssetName) ? "TargetZap" : zapAssetName, targetView, referenceChipView);
			if (zap)
				yield return StartCoroutine(ColorCollectorAttribute.ZapChaseTarget(origin, zap, target, zapSpeed, 1f));
		}
		if (target && target.gameObject && target.Slot)
		{
			Messenger.Broadcast<Chip>(OnChipReplace, target);
			target.MarkUndestroyable();
			var color = referenceChipView ? referenceChipView.Color : target.Color;
			var created = CreateChip(target.X, target.Y, color, powerIdToSpawn, true);
			if (created && forceContinuousTransition)
				created.View.CloneMovement(target.View);
			target.gameObject.Recycle();
		}
		if (zap)
			zap.Recycle();
		if (onComplete != null)
			onComplete();
	}

	/// <summary>The first tutorial priority target that still holds a chip, taken off the list.</summary>
	public Slot SlotForSuperfoodTutorialHighPriorityTarget()
	{
		object value;
		if (!MonoService<CutSceneManager>.HasInstance() || !MonoService<CutSceneManager>.Instance.persistentData.TryGetValue("PriorityTargets", out value))
			return null;
		var targets = value as List<int2>;
		while (targets != null && targets.Count > 0)
		{
			var slot = this[targets[0]];
			targets.RemoveAt(0);
			if (slot && slot.Chip)
				return slot;
		}
		return null;
	}
	#endregion

	#region Matching
	static Pattern[] Patterns { get { return MonoService<DataAssistant>.Instance.GetPatterns(); } }

	static bool Resting(Chip chip)
	{
		return chip && !chip.Destroying && !chip.Matching && !chip.IsFalling && chip.View.Points.Count == 0;
	}

	/// <summary>Whether a chip of this colour at (x,y) would complete a match.</summary>
	public bool WouldMatchAt(int x, int y, ChipColor color)
	{
		return MatchProcessor != null && MatchProcessor.CheckForPotentialPatternMatch(Patterns, x, y, Chip.ConvertChipColorToMatchableAxis(color));
	}

	Solution ToSolution(MatchedPattern match, bool allowSwapping)
	{
		var solution = new Solution(this, match);
		foreach (var index in match.PatternMatchedIndices)
		{
			var slot = this[index];
			var chip = slot ? slot.Chip : null;
			if (!chip || chip.Destroying || chip.Matching || slot.Paused || (!allowSwapping && (chip.swapping || !Resting(chip))))
				return null;
			solution.Chips.Add(chip);
		}
		return solution.Chips.Count > 0 ? solution : null;
	}

	/// <summary>Matches through (x,y) on the grid as it stands (a swap tries itself on it).</summary>
	public List<Solution> FindSolutionsAround(int x, int y)
	{
		return MatchProcessor.FindMatchedPatternsAroundPosition(Patterns, x, y, true)
			.Select(m => ToSolution(m, true)).Where(s => s != null).ToList();
	}

	List<Solution> FindRestingSolutions()
	{
		return MatchProcessor.FindMatchedPatterns(Patterns).Select(m => ToSolution(m, false)).Where(s => s != null).ToList();
	}

	/// <summary>
	/// Crushes the matched chips. Each match is announced, its reactor (or the board) creates the
	/// pattern's chip, on the swapped chip's cell when it took part, else on its middle chip.
	/// </summary>
	public void ResolveSolutions(List<Solution> solutions)
	{
		var taken = new HashSet<Chip>();
		foreach (var solution in solutions)
		{
			solution.Chips.RemoveAll(c => taken.Contains(c));
			if (solution.Chips.Count == 0)
				continue;
			taken.UnionWith(solution.Chips);
			_solutionIds++;
			foreach (var chip in solution.Chips)
				chip.SolutionId = _solutionIds;

			var anchor = solution.Chips.FirstOrDefault(c => c.swapping) ?? solution.Chips[solution.Chips.Count / 2];
			solution.CreatedChipPosition = new int2(anchor.X, anchor.Y);
			int colorAxis = MatchableItem.ConvertBitMaskToInt(solution.MatchedPattern.MatchedBits);
			solution.Color = colorAxis >= 0 && colorAxis < 8 ? (ChipColor)colorAxis : anchor.Color;

			Matches.Add(solution);
			CascadeMatchCountOnCurrentMove++;
			Messenger.Broadcast<Solution>(OnMatchedSolution, solution);

			var reactor = solution.Chips.Select(c => c.GetComponent<MatchedChipReactor>()).FirstOrDefault(r => r);
			int powerId = solution.MatchedPattern.Pattern.PostCollapseChipCreationId;
			if (reactor)
				reactor.DoPostMatchSpawn(solution);
			else if (powerId > 0)
			{
				var slot = this[solution.CreatedChipPosition];
				slot.Paused = true;
				StartCoroutine(CreateWhenFree(slot, solution.Color, powerId));
			}

			foreach (var chip in solution.Chips)
				if (chip.Slot)
					chip.Slot.CrushSlot(chip.CrushSurroundingBlocks, false, true, true);
		}
	}

	IEnumerator CreateWhenFree(Slot slot, ChipColor color, int powerId)
	{
		float giveUp = Time.time + 6f;
		while (slot && slot.Chip && Time.time < giveUp)
			yield return null;
		if (!slot)
			yield break;
		if (!slot.Chip)
		{
			CreateChip(slot.X, slot.Y, color, powerId);
			AudioAssistant.Shot(powerId == 8 ? "m5_create" : powerId == 1 ? "mtl_create" : "m4_create", 1f, 0);
		}
		slot.Paused = false;
	}

	/// <summary>Starts a player's move: the session counts it and listeners learn of the swap.</summary>
	public void BeginMove(Chip a, Chip b, bool mix, bool countMove)
	{
		var session = MonoService<SessionAssistant>.Instance ? MonoService<SessionAssistant>.Instance.CurrentSession : null;
		if (session)
		{
			session.SwapEvent++;
			session.GetMovementId();
			session.EventCounter();
			if (countMove)
				session.MovesCount--;
		}
		CascadeMatchCountOnCurrentMove = 0;
		_settled = false;
		Messenger.Broadcast(SessionAssistant.Events.OnSwapEvent);
		Messenger.Broadcast<Chip, Chip>(OnSwap, a, b);
		Messenger.Broadcast(mix ? SessionAssistant.Events.OnSwapMix : SessionAssistant.Events.OnSwapMatch);
	}

	bool Movable(Slot slot)
	{
		return slot && slot.Chip && !slot.Chip.Destroying && !slot.Chip.ProtectedByBlock() && !slot.Paused;
	}

	IEnumerable<KeyValuePair<Slot, Slot>> NeighbourPairs()
	{
		foreach (var slot in Slots)
		{
			if (!Movable(slot))
				continue;
			foreach (var side in new[] { Side.Right, Side.Bottom })
			{
				var other = slot[side];
				if (Movable(other))
					yield return new KeyValuePair<Slot, Slot>(slot, other);
			}
		}
	}

	/// <summary>Swaps of two specials that would mix, worth their mix priority.</summary>
	public List<Move> MovesThatMix
	{
		get
		{
			var mixes = MonoService<DataAssistant>.Instance.GetMixes();
			return NeighbourPairs().Where(p => p.Key.Chip.CanMix(p.Value.Chip) || p.Value.Chip.CanMix(p.Key.Chip))
				.Select(p =>
				{
					var rule = mixes.FirstOrDefault(m => m.Matches(p.Key.Chip.chipType, p.Value.Chip.chipType));
					return new Move { fromX = p.Key.X, fromY = p.Key.Y, toX = p.Value.X, toY = p.Value.Y, potential = rule != null ? rule.Priority : 0 };
				}).ToList();
		}
	}

	/// <summary>Near misses: shapes one swap short, where that swap is possible.</summary>
	public List<MatchedPattern> MatchedOneOffPatterns
	{
		get
		{
			return MatchProcessor.FindMatchedPatterns(MonoService<DataAssistant>.Instance.GetOneOffPatterns())
				.Where(m => m.Pattern.SwapCells.Count == 2 && m.Pattern.SwapCells.All(c => Movable(this[m.Origin.x + c.x, m.Origin.y + c.y])))
				.ToList();
		}
	}

	/// <summary>
	/// Swaps of neighbours that make a match, tried on the match grid. onlySwappable leaves out
	/// chips the player cannot move.
	/// </summary>
	public List<Move> FindMovesThatMatch(bool onlySwappable)
	{
		var moves = new List<Move>();
		foreach (var slot in Slots)
		{
			if (!slot || !slot.Chip || (onlySwappable && !Movable(slot)))
				continue;
			foreach (var side in new[] { Side.Right, Side.Bottom })
			{
				var other = slot[side];
				if (!other || !other.Chip || (onlySwappable && !Movable(other)))
					continue;
				var a = MatchProcessor.GetMatchable(slot.X, slot.Y);
				var b = MatchProcessor.GetMatchable(other.X, other.Y);
				MatchProcessor.SetMatchable(slot.X, slot.Y, b);
				MatchProcessor.SetMatchable(other.X, other.Y, a);
				int found = MatchProcessor.FindMatchedPatternsAroundPosition(Patterns, slot.X, slot.Y, false).Count
					+ MatchProcessor.FindMatchedPatternsAroundPosition(Patterns, other.X, other.Y, false).Count;
				MatchProcessor.SetMatchable(slot.X, slot.Y, a);
				MatchProcessor.SetMatchable(other.X, other.Y, b);
				if (found > 0)
					moves.Add(new Move { fromX = slot.X, fromY = slot.Y, toX = other.X, toY = other.Y, potential = found });
			}
		}
		return moves;
	}

	/// <summary>
	/// Rearranges the shuffleable chips until no match stands and a move exists (or tries run out).
	/// </summary>
	IEnumerator Shuffle()
	{
		Messenger.Broadcast(OnShuffleStart);
		var slots = GetSlots(allowChip: true).Where(s => s.Chip.CanBeShuffled && !s.Chip.Destroying).ToList();
		var chips = slots.Select(s => s.Chip).ToList();
		for (int attempt = 0; attempt < 50; attempt++)
		{
			for (int i = chips.Count - 1; i > 0; i--)
			{
				int j = Generator.Range(0, i + 1);
				var swap = chips[i]; chips[i] = chips[j]; chips[j] = swap;
			}
			for (int i = 0; i < slots.Count; i++)
				MatchProcessor.SetMatchable(slots[i].X, slots[i].Y, chips[i].Matchable);
			if (MatchProcessor.FindMatchedPatterns(Patterns).Count == 0 && FindMovesThatMatch(true).Count > 0)
				break;
		}
		for (int i = 0; i < slots.Count; i++)
		{
			if (chips[i].Slot != slots[i])
				slots[i].AtomicSwap(chips[i].Slot, false, true);
		}
		yield return new WaitForSeconds(0.5f);
		Messenger.Broadcast(OnShuffleEnd);
		_settled = false;
	}
	#endregion

	#region Settle cycle
	public void RegisterSettleBlocker(IBoardSettleBlocker blocker)
	{
		if (blocker != null && !_settleBlockers.Contains(blocker))
			_settleBlockers.Add(blocker);
	}

	/// <summary>Nothing moves, matches, is destroyed or paused, no swap plays and no cell waits for a chip.</summary>
	bool PhysicallySettled()
	{
		if (!Loaded || MatchingCount > 0 || DestroyingChipCount > 0 || PausedSlotCount > 0)
			return false;
		if (MonoService<AnimationAssistant>.HasInstance() && MonoService<AnimationAssistant>.Instance.swapping)
			return false;
		foreach (var slot in Slots)
		{
			if (!slot || !slot.Enabled)
				continue;
			var chip = slot.Chip;
			if (chip && (chip.IsFalling || chip.View.Points.Count > 0 || (slot.Gravity && FallProcessor.GetNextSlot(slot))))
				return false;
			if (!chip && slot.IsGenerator && !slot.Block && !slot.Paused && !BurnDownStartedOnThisBoard && slot.GeneratorSlotEmptied != null)
				return false;
		}
		return FindRestingSolutions().Count == 0;
	}

	/// <summary>Settled, or still while the settle blockers run (what they wait for before acting).</summary>
	public bool IsSettled { get { return (_settled && !_settling || SettleBlockersActive) && PhysicallySettled(); } }

	public bool GetIsSettled()
	{
		return IsSettled;
	}

	void Update()
	{
		if (!Loaded || EditorMode)
			return;
		_fallProcessor.ProcessFalls();
		// An empty generator asks for a chip each frame; emptying one also asks at once.
		foreach (var slot in Slots)
			if (slot && slot.Enabled && slot.IsGenerator && !slot.Chip && !slot.Block && !slot.Paused)
				OnGeneratorSlotEmptied(slot);
		if (!MonoService<AnimationAssistant>.HasInstance() || !MonoService<AnimationAssistant>.Instance.swapping)
		{
			var solutions = FindRestingSolutions();
			if (solutions.Count > 0)
				ResolveSolutions(solutions);
		}
		if (!PhysicallySettled())
		{
			_settled = false;
			return;
		}
		if (!_settled && !_settling)
			StartCoroutine(SettleRoutine());
	}

	void LateUpdate()
	{
		if (_spawnedThisFrame)
		{
			_spawnedThisFrame = false;
			Messenger.Broadcast<Board>(OnSpawnComplete, this);
		}
		if (transform.position != _lastPosition)
		{
			_lastPosition = transform.position;
			Messenger.Broadcast<Board>(OnBoardChangePosition, this);
		}
	}

	/// <summary>
	/// Announces the coming settle; the blockers that register run one after another, highest
	/// priority first. If the board still rests afterwards it has settled.
	/// </summary>
	IEnumerator SettleRoutine()
	{
		_settling = true;
		_settleBlockers.Clear();
		Messenger.Broadcast<Board>(OnBoardAboutToSettle, this);
		if (_settleBlockers.Count > 0)
		{
			SettleBlockersActive = true;
			foreach (var blocker in _settleBlockers.OrderByDescending(b => b.BlockingResolutionPriority).ToList())
				yield return StartCoroutine(blocker.PerformPreSettleOperation());
			_settleBlockers.Clear();
			SettleBlockersActive = false;
		}
		_settling = false;
		if (!PhysicallySettled())
			yield break;
		_settled = true;
		_scoredCells.Clear();
		Messenger.Broadcast<Board>(OnBoardSettle, this);
		CheckScoreTarget();
		if (TargetsReached || IsFinished || EditorMode)
			yield break;
		var sessions = MonoService<SessionAssistant>.Instance;
		if (sessions && sessions.CurrentSession && sessions.IsPlaying)
			sessions.CurrentSession.CheckLimitations();
		if (FindMovesThatMatch(true).Count == 0 && MovesThatMix.Count == 0 && GetSlots(allowChip: true).Any())
			StartCoroutine(Shuffle());
	}

	public bool IsUserSwipesAllowed
	{
		get
		{
			return Loaded && !EditorMode && !IsFinished && !SettleBlockersActive
				&& (CutSceneManager.TutorialActive == 0 || CutSceneManager.SwipesAllowedDuringTutorial);
		}
	}
	#endregion

	#region Targets
	void InitializeTargets()
	{
		_remaining.Clear();
		foreach (var target in Data.Targets)
			_remaining[target] = target.Count;
	}

	static bool TargetMatches(TargetData target, ChipColor color, int powerId, string name)
	{
		if (!string.IsNullOrEmpty(name))
			return target.Name == name || target.BlockName == name || target.TargetTypeName == name;
		if (!string.IsNullOrEmpty(target.BlockName))
			return false;
		bool colorOk = target.Color == color || target.Color == ChipColor.Random || color == ChipColor.Random;
		bool powerOk = target.PowerId <= 0 ? powerId <= 0 : target.PowerId == powerId;
		return colorOk && powerOk;
	}

	TargetData Own(TargetData target)
	{
		if (_remaining.ContainsKey(target))
			return target;
		return Data.Targets.FirstOrDefault(t => t.TargetId == target.TargetId && t.TargetMethod == target.TargetMethod);
	}

	/// <summary>What is left of the goal; a goal not on this board reads its full count.</summary>
	public int GetRemaining(TargetData target)
	{
		var own = Own(target);
		return own != null ? _remaining[own] : target.Count;
	}

	public TargetData GetTargetFor(ChipColor color, int powerId, string name)
	{
		return Data.Targets.FirstOrDefault(t => TargetMatches(t, color, powerId, name) && _remaining[t] > 0)
			?? Data.Targets.FirstOrDefault(t => TargetMatches(t, color, powerId, name));
	}

	public bool HasTarget(ChipColor color, int powerId)
	{
		return Data.Targets.Any(t => TargetMatches(t, color, powerId, null) && _remaining[t] > 0);
	}

	/// <summary>Counts toward the first open goal that fits; false when no goal fits.</summary>
	public bool ReduceTargetCount(ChipColor color, int powerId, string name, int count = 1)
	{
		var target = GetTargetFor(color, powerId, name);
		if (target == null)
			return false;
		_remaining[target] = Mathf.Max(0, _remaining[target] - count);
		CheckTargets();
		return true;
	}

	public void ClearAllTargets()
	{
		foreach (var target in _remaining.Keys.ToList())
			_remaining[target] = 0;
		CheckTargets();
	}

	void CheckTargets()
	{
		if (!TargetsReached && _remaining.Count > 0 && _remaining.Values.All(v => v <= 0))
			ReachTargets();
	}

	/// <summary>A board without goals plays for the level's score.</summary>
	void CheckScoreTarget()
	{
		if (TargetsReached || _remaining.Count > 0 || Level == null || Level.TargetScore <= 0 || !MonoService<ScoreAssistant>.HasInstance())
			return;
		if (MonoService<ScoreAssistant>.Instance.Score.Value >= Level.TargetScore)
			ReachTargets();
	}

	void ReachTargets()
	{
		TargetsReached = true;
		Messenger.Broadcast<Board>(OnBoardTargetsMet, this);
	}
	#endregion
}
