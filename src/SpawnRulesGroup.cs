using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SharedCore;

/// <summary>
/// A generator group of a board: the pieces its generator slots spawn and how they are picked
/// (GeneratorMode). Slots name their group by id; the spawn history for the piece limits is kept
/// per board.
/// </summary>
[Serializable]
public class SpawnRulesGroup
{
	static readonly ChipColor[] RandomColors = { ChipColor.Red, ChipColor.Green, ChipColor.Blue, ChipColor.Yellow, ChipColor.Purple, ChipColor.Orange };

	/// <summary>
	/// Random plain chips of the standard colours; used by boards without groups and once burn-down
	/// has started.
	/// </summary>
	public static SpawnRulesGroup DefaultRandomSpawnRulesGroup
	{
		get
		{
			var group = new SpawnRulesGroup(true) { mode = GeneratorMode.Random };
			foreach (var color in RandomColors)
				group.Pieces.Add(new PieceSpawnRules { Color = color }, 1);
			return group;
		}
	}

	public int id;
	public int idTransitionTo;
	public GeneratorMode mode = GeneratorMode.Random;

	[JsonIgnore]
	public WeightedProbabilityList<PieceSpawnRules> Pieces;

	/// <summary>The pieces as stored in level files; weights come from each rule.</summary>
	[JsonProperty("Pieces")]
	List<PieceSpawnRules> PieceRules
	{
		get { return Pieces == null ? new List<PieceSpawnRules>() : Pieces.ToList(); }
		set
		{
			Pieces = new WeightedProbabilityList<PieceSpawnRules>();
			if (value != null)
				foreach (var piece in value)
					Pieces.Add(piece, piece.weight);
		}
	}

	class SpawnHistory
	{
		public int Total;
		public int LastMove = int.MinValue;
		public int SpawnedThisMove;
	}

	[NonSerialized]
	Board _historyBoard;
	[NonSerialized]
	Dictionary<PieceSpawnRules, SpawnHistory> _history = new Dictionary<PieceSpawnRules, SpawnHistory>();

	public SpawnRulesGroup(bool initialize = false)
	{
		if (initialize)
			Pieces = new WeightedProbabilityList<PieceSpawnRules>();
	}

	public SpawnRulesGroup Clone()
	{
		var clone = new SpawnRulesGroup(true) { id = id, idTransitionTo = idTransitionTo, mode = mode };
		if (Pieces != null)
			foreach (var piece in Pieces)
				clone.Pieces.Add(piece.Clone(), piece.weight);
		return clone;
	}

	static int CurrentMove
	{
		get
		{
			var sessions = MonoService<SessionAssistant>.Instance;
			return sessions && sessions.CurrentSession ? sessions.CurrentSession.SwapEvent : 0;
		}
	}

	SpawnHistory HistoryOf(Board board, PieceSpawnRules piece)
	{
		if (_history == null || _historyBoard != board)
		{
			_history = new Dictionary<PieceSpawnRules, SpawnHistory>();
			_historyBoard = board;
		}
		SpawnHistory history;
		if (!_history.TryGetValue(piece, out history))
			_history[piece] = history = new SpawnHistory();
		return history;
	}

	static int CountOnBoard(Board board, PieceSpawnRules piece)
	{
		return board.GetSlots(allowChip: true).Count(s => s.Chip.PowerId == piece.powerupId && (piece.Color == ChipColor.Random || s.Chip.Color == piece.Color));
	}

	bool Allowed(Board board, PieceSpawnRules piece, int x, int y, bool isBoardCreationSpawn)
	{
		if (piece.weight <= 0 && mode == GeneratorMode.Random)
			return false;
		if (isBoardCreationSpawn && !piece.SpawnInitial)
			return false;
		var slot = board[x, y];
		if (piece.RequireSpawnUpTop && (!slot || !slot.IsGenerator))
			return false;
		var history = HistoryOf(board, piece);
		var move = CurrentMove;
		if (piece.Total > 0 && history.Total >= piece.Total)
			return false;
		if (!isBoardCreationSpawn)
		{
			if (piece.MaxMoves > 0 && move > piece.MaxMoves)
				return false;
			if (piece.MoveInterval > 0 && history.LastMove != int.MinValue && move - history.LastMove < piece.MoveInterval)
				return false;
			if (piece.MaxSpawnPerMove > 0 && history.LastMove == move && history.SpawnedThisMove >= piece.MaxSpawnPerMove)
				return false;
		}
		if (piece.MaxOnBoard > 0 && CountOnBoard(board, piece) >= piece.MaxOnBoard)
			return false;
		return true;
	}

	/// <summary>
	/// Picks the next piece for slot (x,y), or null when nothing may spawn. A Random colour is
	/// resolved here. With nonMatching the piece must not complete a match where it lands; the
	/// piece spawned last at this slot is then avoided too when another is possible.
	/// </summary>
	public PieceSpawnRules Generate(Board board, ref int cycleModeIndex, ref bool cycleDone, int x, int y, bool nonMatching, PieceSpawnRules previous, bool isBoardCreationSpawn)
	{
		if (Pieces == null || mode == GeneratorMode.None)
			return null;

		var pieces = Pieces.ToList();
		if (pieces.Count == 0)
			return null;

		PieceSpawnRules chosen = null;
		if (mode == GeneratorMode.FixedToRandom && cycleDone)
		{
			var next = board.Data.GeneratorGroups == null ? null : board.Data.GeneratorGroups.FirstOrDefault(g => g.id == idTransitionTo && g != this);
			if (next == null || next.mode == GeneratorMode.FixedToRandom)
				next = DefaultRandomSpawnRulesGroup;
			int index = 0;
			bool done = false;
			return next.Generate(board, ref index, ref done, x, y, nonMatching, previous, isBoardCreationSpawn);
		}

		if (mode == GeneratorMode.Cycle || mode == GeneratorMode.FixedToRandom)
		{
			if (cycleModeIndex >= pieces.Count)
				cycleModeIndex = 0;
			chosen = pieces[cycleModeIndex];
			cycleModeIndex++;
			if (cycleModeIndex >= pieces.Count)
			{
				cycleDone = true;
				if (mode == GeneratorMode.Cycle)
					cycleModeIndex = 0;
			}
			// A cycle is a designed sequence, so it is kept even where it matches.
			chosen = Resolve(board, chosen, x, y, false);
		}
		else
		{
			var candidates = pieces.Where(p => Allowed(board, p, x, y, isBoardCreationSpawn)).ToList();
			var wanted = candidates.Where(p => p.MinOnBoard > 0 && CountOnBoard(board, p) < p.MinOnBoard).ToList();
			if (wanted.Count > 0)
				candidates = wanted;
			while (candidates.Count > 0 && chosen == null)
			{
				var pool = candidates;
				if (previous != null && candidates.Count > 1 && nonMatching)
					pool = candidates.Where(p => p != previous).ToList();
				var pick = PickWeighted(board, pool);
				chosen = Resolve(board, pick, x, y, nonMatching);
				candidates.Remove(pick);
			}
			if (chosen == null)
				return null;
		}

		var history = HistoryOf(board, pieces.FirstOrDefault(p => p == chosen) ?? FindRule(pieces, chosen));
		var move = CurrentMove;
		history.SpawnedThisMove = history.LastMove == move ? history.SpawnedThisMove + 1 : 1;
		history.LastMove = move;
		history.Total++;

		if (!isBoardCreationSpawn && MonoService<Boosts.BoostsAssistant>.HasInstance())
			chosen = MonoService<Boosts.BoostsAssistant>.Instance.TransformGeneratedChip(chosen);
		return chosen;
	}

	static PieceSpawnRules FindRule(List<PieceSpawnRules> pieces, PieceSpawnRules resolved)
	{
		return pieces.FirstOrDefault(p => p.powerupId == resolved.powerupId && (p.Color == resolved.Color || p.Color == ChipColor.Random)) ?? resolved;
	}

	static PieceSpawnRules PickWeighted(Board board, List<PieceSpawnRules> pool)
	{
		int total = pool.Sum(p => Math.Max(0, p.weight));
		if (total <= 0)
			return pool[board.Generator.Range(0, pool.Count)];
		int roll = board.Generator.Range(0, total);
		foreach (var piece in pool)
		{
			roll -= Math.Max(0, piece.weight);
			if (roll < 0)
				return piece;
		}
		return pool[pool.Count - 1];
	}

	/// <summary>
	/// Gives the piece with a concrete colour, or null when nonMatching forbids every colour it
	/// could take.
	/// </summary>
	static PieceSpawnRules Resolve(Board board, PieceSpawnRules piece, int x, int y, bool nonMatching)
	{
		if (piece.Color != ChipColor.Random)
			return nonMatching && board.WouldMatchAt(x, y, piece.Color) ? null : piece;

		var colors = RandomColors.Where(c => !nonMatching || !board.WouldMatchAt(x, y, c)).ToList();
		if (colors.Count == 0)
			return null;
		var resolved = piece.Clone();
		resolved.Color = colors[board.Generator.Range(0, colors.Count)];
		return resolved;
	}

	public static implicit operator bool(SpawnRulesGroup group)
	{
		return group != null;
	}
}
