/*
 * Checks the match-3 board in two ways: through the running game, and for the matching rules alone
 * through a bare MatchProcessor. Game tests either reach level 1 through ToBoard, or start a
 * GameRun and change level data before clicking Play. They then paint chips, feed swipes and waits
 * to run.Play, and record the Messenger broadcasts the board sends. Grids are written as rows of
 * colour letters, with the row index as y and the character index as x. Every game test first asks
 * Isolated.Elsewhere and returns at once when that call gives true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The board and its match-3 rules: special chips, bombs, shuffle, hints, goals, settle and refill (level 1, seed 1).</summary>
	public class BoardTests
	{
		/// <summary>
		/// Letters used by Paint and Matches. Any other letter except the hole '.' in Matches
		/// throws a KeyNotFoundException.
		/// </summary>
		static readonly Dictionary<char, ChipColor> Colors = new Dictionary<char, ChipColor>
		{
			{ 'R', ChipColor.Red }, { 'G', ChipColor.Green }, { 'B', ChipColor.Blue }, { 'Y', ChipColor.Yellow },
		};

		/// <summary>Rows of 6x6 with no three in a line and no swap that makes one.</summary>
		static readonly string[] NoMove = { "RGBYRG", "BYRGBY", "RGBYRG", "BYRGBY", "RGBYRG", "BYRGBY" };

		static GameRun ToBoard()
		{
			var run = GameRun.ToBoard();
			// Play goes on: the level's score is out of reach.
			Board.Active.Level.TargetScore = 100000;
			return run;
		}

		/// <summary>Puts chips of these colours (a letter a cell) on the board, as the game creates them.</summary>
		static void Paint(params string[] rows)
		{
			// Goes cell by cell over the given rows with a last argument of 0 for every chip. A
			// shorter list of rows leaves the cells below them untouched.
			for (int y = 0; y < rows.Length; y++)
				for (int x = 0; x < rows[y].Length; x++)
					Board.Active.CreateChip(x, y, Colors[rows[y][x]], 0);
		}

		static int Moves()
		{
			// Level 1 starts with 10 moves, so one counted swap leaves 9.
			return SessionAssistant.Instance.CurrentSession.MovesCount;
		}

		/// <summary>A match grid of rows of colour letters; '.' is a hole.</summary>
		static IList<MatchedPattern> Matches(params string[] rows)
		{
			// The grid is sized from the first row's length and the number of rows. Holes are left
			// unset, so no pattern runs through them. Each item's only matchable axis is its
			// colour's enum value.
			var grid = new MatchProcessor();
			grid.InitializeMatchableArray(rows[0].Length, rows.Length);
			for (int y = 0; y < rows.Length; y++)
				for (int x = 0; x < rows[y].Length; x++)
					if (rows[y][x] != '.')
					{
						var item = new MatchableItem();
						item.SetMatchableAxes(new List<int> { (int)Colors[rows[y][x]] });
						grid.SetMatchable(x, y, item);
					}
			return grid.FindMatchedPatterns(new TBDataAssistant().GetPatterns());
		}

		/// <summary>
		/// Logs its priority and whether swipes are allowed when its pre-settle step starts. It
		/// yields once, then logs done, so the log shows whether one blocker finished before the
		/// next began.
		/// </summary>
		sealed class Blocker : IBoardSettleBlocker
		{
			public int BlockingResolutionPriority { get; set; }
			public List<string> Log;

			public IEnumerator PerformPreSettleOperation()
			{
				Log.Add(BlockingResolutionPriority + (Board.Active.IsUserSwipesAllowed ? " open" : " held"));
				yield return null;
				Log.Add(BlockingResolutionPriority + " done");
			}
		}

		[Fact]
		public void MatchesOfFourFiveAndAnLMakeTheirSpecialChips()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToBoard())
			{
				var made = new List<string>();
				// Only chips with a power id above 0 are recorded, by their chip type.
				Messenger.AddListener<Chip>(Board.OnChipCreateMask, c => { if (c.PowerId > 0) made.Add(c.chipType); });
				// Swapping the R at (2,4) with the Y at (2,5) turns row 5 into RRRRGY, four reds
				// in a row.
				Paint(NoMove[0], NoMove[1], NoMove[2], NoMove[3], "RGRYBG", "RRYRGY");
				Assert.True(run.Play(600, "+0 swipe 2 4 2 5", "+5 wait board"));
				// The same swap now turns row 5 into RRRRRY, five reds in a row.
				Paint(NoMove[0], NoMove[1], NoMove[2], NoMove[3], "RGRYBG", "RRYRRY");
				Assert.True(run.Play(600, "+0 swipe 2 4 2 5", "+5 wait board"));
				// Swapping (0,5) and (1,5) gives row 5 YRRRBY. Column 1 holds R in rows 3, 4 and
				// 5, so the reds form an L with its corner at (1,5).
				Paint("RGBYRG", "GBRGBB", "BGBBGG", "BRGGBY", "RRBYRG", "RYRRBY");
				Assert.True(run.Play(600, "+0 swipe 0 5 1 5", "+5 wait board"));
				// Only the first three specials are checked, so any the cascades make later are
				// ignored.
				Assert.Equal(new[] { "M4H", "M5", "MTL" }, made.Take(3));
			}
		}

		[Fact]
		public void AMatchedLineBombCrushesItsRow()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToBoard())
			{
				var crushed = new List<string>();
				Messenger.AddListener<Chip>(Board.OnChipDestroyStart, c => crushed.Add(c.X + "," + c.Y));
				Paint(NoMove[0], NoMove[1], NoMove[2], NoMove[3], NoMove[4], "RRYGBY");
				// Replacing the Y at (2,5) with a red makes three reds at the start of row 5 with
				// no swipe, the third of them made with 7 as its last argument.
				Board.Active.CreateChip(2, 5, ChipColor.Red, 7);
				Assert.True(run.Play(600, "+5 wait board"));
				// The three matched, then the rest of the row as the bomb's band reaches it, before any other cell.
				var row = Enumerable.Range(0, 6).Select(x => x + ",5").ToList();
				// The crush order is cut where the whole of row 5 has been crushed. TakeWhile
				// stops at the first index whose earlier entries already hold all six row cells.
				// For 0,5 1,5 2,5 3,5 4,5 5,5 1,4 it keeps the first six. The next two asserts
				// then require that all of them are in row 5.
				var first = crushed.TakeWhile((c, i) => !row.All(crushed.Take(i).Contains)).ToList();
				Assert.Empty(row.Except(first));
				Assert.All(first, c => Assert.EndsWith(",5", c));
			}
		}

		[Fact]
		public void ABoardWithNoMoveLeftIsShuffled()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				// Writing the NoMove layout into level 1's first board data before Play makes the
				// board start with no swap that matches.
				var data = Level.Selected.Boards[0];
				for (int y = 0; y < 6; y++)
					for (int x = 0; x < 6; x++)
						data[x, y].Chip = Colors[NoMove[y][x]];
				bool shuffled = false;
				Messenger.AddListener(Board.OnShuffleStart, () => shuffled = true);
				Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait board"));
				Assert.True(shuffled);
				Assert.NotEmpty(Board.Active.FindMovesThatMatch(true));
			}
		}

		[Fact]
		public void TheHintedSwapMatches()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToBoard())
			{
				// As the session's hint picks it: the near miss of the lowest priority.
				var hint = Board.Active.MatchedOneOffPatterns.OrderBy(p => p.Pattern.Priority).First();
				// Swap cells are offsets from the pattern's origin. The first two, shifted by the
				// origin, give the swipe's from and to cells as x y pairs.
				var cells = hint.Pattern.SwapCells.Select(c => (hint.Origin.x + c.x) + " " + (hint.Origin.y + c.y)).ToList();
				Assert.True(run.Play(300, "+0 swipe " + cells[0] + " " + cells[1], "+5 wait board"));
				// The hinted swap matched, because it cost one of the 10 moves.
				Assert.Equal(9, Moves());
			}
		}

		[Fact]
		public void AColourGoalCountsItsChipsAndWinsWhenReached()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				// A goal of two plain red chips is added to the level data before the board is
				// built from it.
				var goal = new TargetData { Color = ChipColor.Red, PowerId = 0, Count = 2 };
				Level.Selected.Boards[0].Targets.Add(goal);
				Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait board"));
				var board = Board.Active;
				// A colour with no goal gives false. A red counts toward the goal and gives true,
				// leaving 1 of 2.
				Assert.False(board.ReduceTargetCount(ChipColor.Blue, 0, string.Empty, 1));
				Assert.True(board.ReduceTargetCount(ChipColor.Red, 0, string.Empty, 1));
				Assert.Equal(1, board.GetRemaining(goal));
				Assert.False(board.TargetsReached);
				// The second red brings the goal to 0, which must reach the targets and lead to
				// the YouWin page.
				board.ReduceTargetCount(ChipColor.Red, 0, string.Empty, 1);
				Assert.True(board.TargetsReached);
				Assert.True(run.Play(1500, "+0 wait YouWin"));
			}
		}

		[Fact]
		public void SettleBlockersRunByPriorityBeforeTheBoardSettles()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToBoard())
			{
				var log = new List<string>();
				// The listener adds two new blockers on every about-to-settle broadcast. That is
				// why the log is read from the first settle only.
				Messenger.AddListener<Board>(Board.OnBoardAboutToSettle, b =>
				{
					b.RegisterSettleBlocker(new Blocker { BlockingResolutionPriority = 1, Log = log });
					b.RegisterSettleBlocker(new Blocker { BlockingResolutionPriority = 2, Log = log });
				});
				Messenger.AddListener<Board>(Board.OnBoardSettle, b => log.Add("settle"));
				Assert.True(run.Play(300, "+0 swipe 5 0 5 1", "+5 wait board"));
				int settle = log.IndexOf("settle");
				// Priority 2 must run before 1, and each must start and end while swipes are held,
				// before the board settles. The four entries before the first settle plus the
				// settle itself are compared.
				Assert.Equal(new[] { "2 held", "2 done", "1 held", "1 done", "settle" }, log.Skip(settle - 4).Take(5));
			}
		}

		[Fact]
		public void RefillsComeFromTheGeneratorsInTheLevelsColours()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToBoard())
			{
				// The colours that the level's first generator group can make.
				var colors = Board.Active.Data.GeneratorGroups[0].Pieces.Select(p => p.Color).ToList();
				var created = new List<bool>();
				Messenger.AddListener<Chip>(Board.OnChipCreateMask, c => created.Add(c.Slot.IsGenerator && colors.Contains(c.Color)));
				Assert.True(run.Play(300, "+0 swipe 5 0 5 1", "+5 wait board"));
				// Exactly three chips must be made after this one three-match, each in a generator
				// slot and in one of those colours. A cascade that made more would fail the count.
				Assert.Equal(new[] { true, true, true }, created);
			}
		}

		[Fact]
		public void ReplacingAGeneratorsChipLeavesNoStrayChip()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToBoard())
			{
				Board.Active.AddPowerup(0, 0, "M4H");
				// No active chip may lack a slot or sit in a slot that holds another chip. A
				// replaced chip must be gone or inactive.
				Assert.DoesNotContain(Object.FindObjectsOfType<Chip>(), c => c.gameObject.activeInHierarchy && (!c.Slot || c.Slot.Chip != c));
			}
		}

		[Fact]
		public void ALineIsFoundOnceByItsLongestShape()
		{
			// A line of four with other colours at both ends gives the four-pattern alone, not
			// also threes inside it.
			Assert.Equal(new[] { "M4_H_Color" }, Matches("GRRRRG").Select(m => m.Pattern.Name));
			var five = Assert.Single(Matches("RRRRR"));
			Assert.Equal("M5_H_Color", five.Pattern.Name);
			// Six in a row gives one pattern covering all six cells, not a five plus a shorter
			// one.
			Assert.Equal(6, Assert.Single(Matches("RRRRRR")).PatternMatchedIndices.Count);
			// The reds of the first column and bottom row form one L with its corner at the bottom
			// left, found as that L rather than as two lines of three.
			Assert.Equal("MTL_L_bl_Color", Assert.Single(Matches("RGG", "RGG", "RRR")).Pattern.Name);
		}

		[Fact]
		public void MatchesDoNotCrossHoles()
		{
			// Two reds, a hole, two reds: no unbroken run of three, so nothing matches.
			Assert.Empty(Matches("RR.RR"));
			// Only the unbroken run of three or five reds matches; the reds past the hole are left
			// out.
			Assert.Equal(3, Assert.Single(Matches("RRR.RR")).PatternMatchedIndices.Count);
			Assert.Equal(5, Assert.Single(Matches("RRRRR.R")).PatternMatchedIndices.Count);
		}
	}
}
