using System;
using System.ComponentModel;

/// <summary>
/// One piece a generator group can spawn, with its weight and limits. The int limits are fields
/// because the level editor parses into them with out. A limit of 0 means no limit.
/// </summary>
[Serializable]
public class PieceSpawnRules
{
	/// <summary>Red by default, as level files leave default values out (Random is written as -1).</summary>
	public ChipColor Color;
	public int powerupId;
	[DefaultValue(1)]
	public int weight = 1;
	/// <summary>Also spawned while the board is first filled.</summary>
	[DefaultValue(true)]
	public bool SpawnInitial = true;
	/// <summary>Favoured until the board holds this many.</summary>
	public int MinOnBoard;
	public int MaxOnBoard;
	/// <summary>Moves that must pass between two spawns.</summary>
	public int MoveInterval;
	/// <summary>Spawns only during the first this many moves.</summary>
	public int MaxMoves;
	/// <summary>Spawns at most this many on the board in all.</summary>
	public int Total;
	public int MaxSpawnPerMove;
	/// <summary>Spawns only from a generator slot, not from a slot that follows one.</summary>
	public bool RequireSpawnUpTop;

	public PieceSpawnRules Clone()
	{
		return (PieceSpawnRules)MemberwiseClone();
	}
}
