/*
 * Describes one board of a level as JSON-serializable data: a flat list of 18×18 SlotData records,
 * of which only the top-left Width×Height area is in play, plus target, scenario, spawn-group and
 * vault-group lists. Each slot may carry a BlockData layer and an UnderData layer, and both are
 * cloned and compared through their own static helpers. The owning LevelData sets Level after
 * loading and reads the Obsolete per-board settings only to upgrade older files. Clone, Equals,
 * Reset and the adjacency check all use the same slot indexing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System.ComponentModel;

[Serializable]
public class BoardData
{
    [NonSerialized]
    public const int CURRENT_BOARD_VERSION = 3;
    [NonSerialized]
    public const int MINIMUM_BOARD_VERSION_WITHOUT_ERROR = 1;
    /// <summary>
    /// Excluded from JSON, so a loaded board gets this only from LevelData.InitializeBoards, and
    /// IsLastBoardInLevel throws while it is still null.
    /// </summary>
    [NonSerialized, JsonIgnore]
    public LevelData Level;

    /// <summary>
    /// The Obsolete per-board settings below remain so files of level version 2 or lower still
    /// deserialize into them, and InitializeBoards copies them up into LevelData.
    /// </summary>
    [Obsolete("BoardData.Version is Deprecated, Use LevelData.Version Instead!"), DefaultValue(0)]
    public int Version;

    [Obsolete("BoardData.Name is Deprecated, Use LevelData.Name Instead!")]
    public string Name = "MyNewBoard";

    [Obsolete("BoardData.TargetScore is Deprecated, Use LevelData.TargetScore Instead!"), DefaultValue(0)]
    public int TargetScore;

    [Obsolete("BoardData.Character is Deprecated, Use LevelData.Character Instead!"), JsonConverter(typeof(ObviLiaExtensions.TBCharacterStringEnumConverter))]
    public TBCharacter.ECharacter Character;

    [Obsolete("BoardData.GameSceneBackground is Deprecated, Use LevelData.GameSceneBackground Instead!")]
    public string GameSceneBackground = string.Empty;

    [Obsolete("BoardData.MoveCount is Deprecated, Use LevelData.MoveCount Instead!")]
    public int MoveCount = 30;

    [Obsolete("BoardData.Duration is Deprecated, Use LevelData.Duration Instead!")]
    public int Duration = 100;

    [Obsolete("BoardData.Limitation is Deprecated, Use LevelData.Limitation Instead!")]
    public Limitation Limitation;
    public List<TargetData> Targets = new List<TargetData>();

    public List<ScenarioData> ScenarioData;

    /// <summary>
    /// Not saved, so loaded boards start at 0; IsLastBoardInLevel treats a value at or past
    /// Level.Boards.Count as having no next board.
    /// </summary>
    [JsonIgnore]
    public int NextBoardIndex = 0;

    public List<SpawnRulesGroup> GeneratorGroups;

    /// <summary>Prize groups of the board's vault blocks, found by their VaultGroupId.</summary>
    public List<VaultBlockGroup> VaultGroups;

    /// <summary>
    /// Slots uses this row stride whatever Width and Height are: slot (x, y) sits at index x + y *
    /// 18, so (2, 3) is index 56.
    /// </summary>
    private const int MaxSize = 18;
    public int Width = 9;
    public int Height = 9;

    /// <summary>
    /// Pass false to get a shell with null Slots, as Clone does before assigning its own copies;
    /// true allocates all 324 slots and a default random spawn group.
    /// </summary>
    public BoardData(bool initialize = true)
    {
        if (initialize)
        {
            Slots = new List<SlotData>(MaxSize * MaxSize);
            Slots.AddRange(Enumerable.Repeat(0, MaxSize * MaxSize).Select(x => new SlotData())); //Init the arrays

            //create a default group
            if (GeneratorGroups == null || GeneratorGroups.Count == 0)
            {
                GeneratorGroups = new List<SpawnRulesGroup> { SpawnRulesGroup.DefaultRandomSpawnRulesGroup };
            }
        }
    }

    public bool IsLastBoardInLevel()
    {
        return (NextBoardIndex >= Level.Boards.Count);
    }

    public List<SlotData> Slots { get; set; }

    /// <summary>
    /// Returns null for coordinates outside Width×Height, so callers must null-check; disabled
    /// slots inside that area are still returned.
    /// </summary>
    public SlotData this[int x, int y]
    {
        get 
        {
            if (x >= Width || y >= Height || x < 0 || y < 0 || x + y * MaxSize > Slots.Count)
            {
                return null;
            }
            return Slots[x + y * MaxSize];
        }
        // Private, so outside code changes a cell through the returned SlotData rather than by
        // replacing entries; Reset uses this setter.
        private set { Slots[x + y * MaxSize] = value; }
    }   
 
    /// <summary>
    /// One cell's editable state. Under the level loader's DefaultValueHandling.Ignore, a member
    /// equal to its DefaultValue is left out when written, and a member missing from the JSON keeps
    /// the value its initializer gave it.
    /// </summary>
    [Serializable]
    public class SlotData
    {
        public SlotData() { }

        [DefaultValue(0)]
        public int CustomProp { get; set; }

        [DefaultValue(true)]
        public bool Enabled = true;

        public Coord Teleport { get; set; }

        [DefaultValue(false)]
        public bool WallH { get; set; }

        [DefaultValue(false)]
        public bool WallV { get; set; }

        [DefaultValue(false)]
        public bool Drop { get; set; }

        [DefaultValue(0)]
        public int DropMultiplier { get; set; }

        [DefaultValue(0)]
        public int Powerup { get; set; }

        [DefaultValue(-1)]
        public int GeneratorId = -1;

        [DefaultValue(false)]
        public bool IsGenerator { get; set; }

        [DefaultValue(true)]
        public bool ContentsShuffleable = true;

        [DefaultValue(ChipColor.Empty)]
        public ChipColor Chip = ChipColor.Empty;

        /// <summary>
        /// removes the properties en totalmente
        /// </summary>
        public void ClearBlock()
        {
            // Clears both the numeric block fields and the BlockData object; UnderData, chip and
            // powerup are kept.
            BlockData = null;
            Block = 0;
            BlockGroup = 0;
            BlockLevel = 0;
        }

        [DefaultValue(0)]
        public int Block { get; set; }

        [DefaultValue(0)]
        public int BlockGroup { get; set; }

        [DefaultValue(1)]
        public int BlockLevel { get; set;  }

        [DefaultValue(null)]
        public BlockData BlockData { get; set; }

        [DefaultValue(null)]
        public UnderData UnderData { get; set; }

        [DefaultValue(Side.Bottom)]
        public Side Gravity { get; set; }

        /// <summary>
        /// BlockData and UnderData are copied through their own Clone, so edits to the copy's
        /// layers never reach the original; every other member is assigned directly.
        /// </summary>
        public SlotData Clone()
        {
            SlotData slot = new SlotData()
                {
                    CustomProp = CustomProp,
                    Enabled = Enabled,
                    Teleport = Teleport,
                    WallH = WallH,
                    WallV = WallV,
                    Drop = Drop,
                    DropMultiplier = DropMultiplier,
                    Powerup = Powerup,
                    GeneratorId = GeneratorId,
                    IsGenerator = IsGenerator,
                    ContentsShuffleable = ContentsShuffleable,
                    Chip = Chip,
                    Block = Block,
                    BlockGroup = BlockGroup,
                    BlockLevel = BlockLevel,
                    BlockData = BlockData != null ? BlockData.Clone() : null,
                    UnderData = UnderData != null ? UnderData.Clone() : null,
                    Gravity = Gravity
                };

            return slot;
        }
    }


    [Serializable]
    public class BlockData
    {
        [DefaultValue(1)]
        public int Level = 1;

        [DefaultValue("")]
        public string Id {get;set;}

        [DefaultValue(0)]
        public int Group {get;set;}

        [DefaultValue(null)]
        public Dictionary<string, string> Properties;

        /// <summary>
        /// Null-tolerant: two nulls match and a single null does not; Properties are ignored, so
        /// blocks that differ only there count as equal.
        /// </summary>
        public static bool Equals(BlockData left, BlockData right)
        {
            if(left == null && right == null)
                return true;
            if (left == null || right == null)
                return false;
            return (left.Id == right.Id && left.Group == right.Group && left.Level == right.Level);
        }

        /// <summary>
        /// Properties gets a new dictionary with the same string pairs, so adding or removing keys
        /// on the copy leaves the original unchanged.
        /// </summary>
        public BlockData Clone()
        {
            return new BlockData()
            {
                Id = Id,
                Group = Group,
                Level = Level,
                Properties = Properties != null ? Properties.Select(x=>x).ToDictionary(x => x.Key, x => x.Value) : null
            };
        }
    }

    [Serializable]
    public class UnderData
    {
        [DefaultValue(1)]
        public int Level = 1;

        [DefaultValue("")]
        public string Id;

        [DefaultValue(null)]
        public Dictionary<string, string> Properties;

        /// <summary>
        /// Same null rules as BlockData.Equals, but only Id and Level are compared; Properties are
        /// ignored.
        /// </summary>
        public static bool Equals(UnderData left, UnderData right)
        {
            if (left == null && right == null)
                return true;
            if (left == null || right == null)
                return false;
            return (left.Id == right.Id && left.Level == right.Level);
        }
        public UnderData Clone()
        {
            return new UnderData()
            {
                Id = Id,
                Level = Level,
                Properties = Properties != null ? Properties.Select(x => x).ToDictionary(x => x.Key, x => x.Value) : null
            };
        }
    }

    public void Reset() //We can do this because the way we have set it up is 2 dimensional
    {
        // job is the row (y) and i the column (x). All 324 slots are replaced, and those outside
        // Width×Height are disabled; only row 0 gets GeneratorId 0 and the rest get -1. With Width
        // 9 and Height 9, (8, 8) is enabled and (9, 0) is not.
        for (int job = 0; job < MaxSize; job++)
        {
            for (int i = 0; i < MaxSize; i++)
            {
                SlotData slot = new SlotData();
                bool isEnabled = job < Height && i < Width;
                slot.Enabled = isEnabled;
                slot.GeneratorId = job == 0 ? 0 : -1;
                this[i, job] = slot;
            }
        }
    }

    ChipColor GetChip(int x, int y)
    {
        // Any position outside Width×Height returns ChipColor.Random, which also keeps the
        // indexer's null from being read here.
        if (x >= 0 && x < Width && y >= 0 && y < Height)
        {
            return this[x, y].Chip;
        }

        return ChipColor.Random;
    }

    /*
	 Makes the Board Data Serializable and UnitySerialize Safe.
	 Suggested Variations on Deep Copy, depending on project
	 While DeepCopy may be necessary for TBBoardBehavior (for Redos, etc.),
	 the needs of the serializer / editor tools may differ depending on the
	 features of the game being implemented (levels versions/sets)
	*/
    public BoardData SerializedDeepClone()
    {
        // Level is excluded from serialization, so the copy's back-reference is set to this same
        // LevelData instance rather than a copy of it.
        BoardData clonedData = this.DeepCopy();
        clonedData.Level = Level; //fixes a clone non-clone bug.
        return clonedData;
    }

    /// <summary>
    /// Starts from an uninitialized shell so the 324 default slots are never built. Slots, spawn
    /// groups, vault groups and targets are cloned element by element, ScenarioData gets a new list
    /// holding the same elements, and Level is shared. The Obsolete fields are not copied and keep
    /// their initial values.
    /// </summary>
    public BoardData Clone()
    {
        BoardData clonedData = new BoardData(false)
        {
            Level = Level,
            Slots = Slots != null ? Slots.Select(s => s.Clone()).ToList() : null,
            ScenarioData = ScenarioData != null ? ScenarioData.Select(x => x).ToList() : null,
            GeneratorGroups = GeneratorGroups != null ? GeneratorGroups.Select(x => x.Clone()).ToList() : null,
            VaultGroups = VaultGroups != null ? VaultGroups.Select(x => x.Clone()).ToList() : null,
            Targets = Targets != null ? Targets.Select(x => x.Clone()).ToList() : null,
            Width = Width,
            Height = Height,
            NextBoardIndex = NextBoardIndex
        };
        return clonedData;
    }

    public bool ColorMatchesAdjacent(int x, int y, ChipColor color)
    {
        // Checks the four orthogonal neighbours. Off-board neighbours read as Random, so at (0, 0)
        // only (0, 1) and (1, 0) can match a real color.
        return color == GetChip(x, y + 1)
            || color == GetChip(x + 1, y)
            || color == GetChip(x, y - 1)
            || color == GetChip(x - 1, y);
    }

    /// <summary>
    /// other must be non-null. Every stored slot is compared, disabled ones included, by chip,
    /// powerup, block fields and the Id/Group/Level of both layers; walls, gravity, generators and
    /// teleports are not checked. Returns false at the first slot that differs.
    /// </summary>
    public bool Equals(BoardData other)
    {
        if (other.Slots.Count != Slots.Count || other.Height != Height || other.Width != Width)
        {
            return false;
        }

        for (int i = 0; i < Slots.Count; i++)
        {
            var lhs = Slots[i];
            var rhs = other.Slots[i];

            bool blocks = lhs.Block != rhs.Block || lhs.BlockGroup != rhs.BlockGroup || lhs.BlockLevel != rhs.BlockLevel;
            bool blockData = !BlockData.Equals(lhs.BlockData, rhs.BlockData);
            bool underData = !UnderData.Equals(lhs.UnderData, rhs.UnderData);

            if (lhs.Chip != rhs.Chip || blocks || blockData || underData || lhs.Powerup != rhs.Powerup)
            {
                Log.Warning("BoardData.Equals failed because at ({0},{1}) Chips({2},{3}) Blocks({4},{5})", i, i, lhs.Chip + "." + lhs.Powerup, rhs.Chip + "." + rhs.Powerup, lhs.Block, rhs.Block);
                return false;
            }
        }
        return true;
    }

    public static bool IsTargetAChip(TargetData target)
    {
        // A chip target is one that is not a block target and names a specific color rather than
        // Random or Empty.
        return !target.IsTargetABlock() && target.Color != ChipColor.Random && target.Color != ChipColor.Empty;
    }

    public static implicit operator bool(BoardData me)
    {
        // Lets a board be tested directly in a condition, as in if (board), meaning it is
        // non-null.
        return (me != null);
    }
}
