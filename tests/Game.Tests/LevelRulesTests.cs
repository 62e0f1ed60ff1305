using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// The board's rules through the shipped levels 2 to 6 (seed 1: the same boards each run): special chips mixed, the
	/// colour bomb, the goal's page, move and time limits with their extras, two boards, the burndown.
	/// </summary>
	public class LevelRulesTests
	{
		/// <summary>A start with the levels up to this one open, on the map, and the level's button tapped.</summary>
		static GameRun ToPopup(int level)
		{
			Messenger.AddListener(BackendService.OnLocalProfileLoaded, () => MonoService<BackendService>.Instance.LocalProfile.MaxLevel = level);
			var run = GameRun.ToMap();
			Assert.True(run.Play(300, "+0 tap Marker_" + level + "/" + level, "+0 wait LevelSelectedPopup/Play"));
			return run;
		}

		static GameRun AtLevel(int level)
		{
			var run = ToPopup(level);
			Assert.True(run.Play(1500, "+20 click LevelSelectedPopup/Play", "+0 wait board"));
			return run;
		}

		/// <summary>The swipe of a move that matches (the first one the board finds).</summary>
		static string AMatch()
		{
			var move = Board.Active.FindMovesThatMatch(true)[0];
			return "+0 swipe " + move.fromX + " " + move.fromY + " " + move.toX + " " + move.toY;
		}

		static IEnumerable<string> Cells(int x, int y, int width, int height)
		{
			return Enumerable.Range(x, width).SelectMany(i => Enumerable.Range(y, height).Select(j => i + "," + j));
		}

		[Fact]
		public void SwappedLineAndTLBombsMixAndClearTheirArea()
		{
			if (Isolated.Elsewhere(this))
				return;
			// Level 3's pairs: two line bombs (the row and column of the swap), a line and a T/L bomb (three rows and three
			// columns), two T/L bombs (5x5 cells); the hint offers each at its mix's worth.
			var mixes = new[]
			{
				new { Swipe = "1 6 2 6", Worth = 40, Area = Cells(0, 6, 7, 1).Concat(Cells(2, 0, 1, 7)) },
				new { Swipe = "3 3 4 3", Worth = 50, Area = Cells(0, 2, 7, 3).Concat(Cells(3, 0, 3, 7)) },
				new { Swipe = "0 5 0 6", Worth = 60, Area = Cells(0, 4, 3, 3) },
			};
			foreach (var mix in mixes)
				using (var run = AtLevel(3))
				{
					var cells = mix.Swipe.Split(' ').Select(int.Parse).ToArray();
					Assert.Contains(Board.Active.MovesThatMix, m => m.fromX == cells[0] && m.fromY == cells[1] && m.toX == cells[2] && m.toY == cells[3] && m.potential == mix.Worth);
					var mixed = new List<string>();
					var crushed = new List<string>();
					Messenger.AddListener<Chip, Chip>(Board.OnMix, (a, b) => mixed.Add(a.chipType + b.chipType));
					Messenger.AddListener<Chip>(Board.OnChipDestroyStart, c => crushed.Add(c.X + "," + c.Y));
					Assert.True(run.Play(3000, "+0 swipe " + mix.Swipe, "+5 wait board|YouWin"));
					Assert.NotEmpty(mixed);
					Assert.Empty(mix.Area.Except(crushed).Except(new[] { cells[0] + "," + cells[1], cells[2] + "," + cells[3] }));
				}
		}

		[Fact]
		public void AColourBombSwappedWithAChipOrASpecialMixesWithIt()
		{
			if (Isolated.Elsewhere(this))
				return;
			// Level 4's colour bombs beside a green line bomb (the green chips become line bombs), a blue T/L bomb (the blue
			// chips become T/L bombs), another colour bomb (every chip is zapped) and a green chip (the green chips are).
			var mixes = new[]
			{
				new { Swipe = "0 4 0 5", Color = ChipColor.Green, Into = new[] { 6, 7 } },
				new { Swipe = "1 6 2 6", Color = ChipColor.Blue, Into = new[] { 1 } },
				new { Swipe = "2 6 3 6", Color = ChipColor.Random, Into = new int[0] },
				new { Swipe = "0 4 1 4", Color = ChipColor.Green, Into = new int[0] },
			};
			foreach (var mix in mixes)
				using (var run = AtLevel(4))
				{
					var cells = mix.Swipe.Split(' ').Select(int.Parse).ToArray();
					var pair = new[] { Board.Active[cells[0], cells[1]].Chip, Board.Active[cells[2], cells[3]].Chip };
					// Other colour bombs are not zapped; a replace turns plain chips only.
					var aimed = Board.Active.GetSlots(allowChip: true).Select(s => s.Chip)
						.Where(c => !pair.Contains(c) && c.PowerId != 8 && (mix.Color == ChipColor.Random || c.Color == mix.Color) && (mix.Into.Length == 0 || c.PowerId == 0)).ToList();
					var replaced = new List<Chip>();
					var crushed = new List<Chip>();
					var made = new List<int>();
					Messenger.AddListener<Chip>(Board.OnChipReplace, replaced.Add);
					Messenger.AddListener<Chip>(Board.OnChipDestroyStart, crushed.Add);
					Messenger.AddListener<Chip>(Board.OnChipCreateMask, c => made.Add(c.PowerId));
					Assert.True(run.Play(3000, "+0 swipe " + mix.Swipe, "+5 wait board|YouWin"));
					// Each is zapped, unless a match or a blast takes it first; a replaced one comes back as the power.
					Assert.Empty(aimed.Except(replaced).Except(crushed));
					Assert.Equal(mix.Into.Length > 0, replaced.Any(aimed.Contains));
					Assert.True(made.Count(mix.Into.Contains) >= replaced.Count(aimed.Contains));
				}
		}

		[Fact]
		public void AMatchedColourBombZapsAColourAndTheBoardSettles()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = AtLevel(4))
			{
				// Level 4's yellow colour bomb at (3,5) and a yellow beside it; the swap brings the third.
				var bomb = Board.Active[3, 5].Chip;
				bool crushed = false, settled = false;
				Messenger.AddListener<Chip>(Board.OnChipDestroyStart, c => crushed |= c == bomb);
				Messenger.AddListener<Board>(Board.OnBoardSettle, b => settled |= crushed);
				Assert.True(run.Play(3000, "+0 swipe 5 5 5 6", "+5 wait board|YouWin"));
				Assert.True(crushed);
				Assert.True(settled);
			}
		}

		[Fact]
		public void TheTargetPageOfTheLevelPopupShowsTheLevelsGoal()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = ToPopup(10))
			{
				// Level 2's goal is its jam; level 3, opened after it, has a score goal only; level 10's vault, which the page's
				// switch names no terms for, takes its fallback terms.
				foreach (var level in new[] { new { Number = 2, Title = "Jam", Text = "Match the chips over the jam to clear it all", Icon = "Jam" },
					new { Number = 3, Title = "Score", Text = "Reach the target score", Icon = (string)null },
					new { Number = 10, Title = "Picnic basket", Text = "Match the chips beside the picnic baskets to fill them", Icon = "Vault" } })
				{
					Assert.True(run.Play(300, "+20 click LevelSelectedPopup/Close", "+0 wait Map3D", "+20 tap Marker_" + level.Number + "/" + level.Number,
						"+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Target", "+0 wait TargetModeDescription/Close"));
					var page = Object.FindObjectOfType<LevelTargetDescriptionScreen>();
					Assert.Equal(level.Title, page.TargetInfoLocalize.GetComponent<Text>().text);
					Assert.Equal(level.Text, page.TargetDescriptionLocalize.GetComponent<Text>().text);
					Assert.Equal(level.Icon, page.targetIcon.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name).SingleOrDefault());
					Assert.True(run.Play(300, "+0 click TargetModeDescription/Close", "+0 wait LevelSelectedPopup/Play"));
				}
			}
		}

		[Fact]
		public void TheFieldShowsTheGoalsMovesLeftAndStarBarAsTheyChange()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = AtLevel(2))
			{
				var session = SessionAssistant.Instance.CurrentSession;
				var jam = GameObject.Find("Goals/Jam/Count").GetComponent<Text>();
				var moves = GameObject.Find("Field/Moves").GetComponent<Text>();
				var stars = Object.FindObjectOfType<ScoreBar>();
				// Only the board's goal shows.
				Assert.Single(GameObject.Find("Goals").GetComponentsInChildren<TargetDisplay>());
				Assert.Equal("6", jam.text);
				Assert.Equal(session.MovesCount.ToString(), moves.text);
				Assert.Equal(0f, stars.meter1.fillAmount);
				Assert.True(run.Play(600, "+0 swipe 2 5 2 6", "+5 wait board"));
				Assert.Equal("3", jam.text);
				Assert.Equal(session.MovesCount.ToString(), moves.text);
				Assert.True(run.Until(() => stars.meter1.fillAmount == Mathf.Min(ScoreAssistant.Instance.Score.Value, 500) / 500f, 300));
				Assert.True(stars.meter1.fillAmount > 0);
			}
		}

		[Fact]
		public void LevelSixteensColourGoalIsWonWithBreckysBombs()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = CharacterBoostTests.ToLevel(16))
			{
				var brecky = TBSessionAssistant.Instance.CurrentCharacter;
				Assert.Equal(TBCharacter.ECharacter.Brecky, brecky.CharacterID);
				var goal = Board.Active.Data.Targets.Single();
				Assert.Equal(ChipColor.Red, goal.Color);
				// Two swaps fill the meter, which zaps in her superfood; matched, she eats it and throws her bombs at red chips,
				// which land as she ends: the goal falls before the board takes a swipe again.
				Assert.True(run.Play(1500, "+0 swipe 2 1 2 2", "+0 wait board", "+0 swipe 3 3 3 4", "+0 wait board", "+0 swipe 2 4 2 5"));
				Assert.True(run.Until(() => brecky.HasActiveMinigame, 1500));
				int before = Board.Active.GetRemaining(goal);
				Assert.True(run.Play(1500, "+0 wait board|YouWin"));
				Assert.True(Board.Active.GetRemaining(goal) < before);
				while (Board.Active.GetRemaining(goal) > 0)
					Assert.True(run.Play(1500, AMatch(), "+5 wait board|YouWin"));
				Assert.True(run.Play(3000, "+0 wait YouWin"));
				Assert.Equal(0, Board.Active.GetRemaining(goal));
			}
		}

		[Fact]
		public void LevelTwoIsWonByClearingItsJamWithNoBurnDown()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = AtLevel(2))
			{
				bool burnDown = false;
				Messenger.AddListener(Board.OnBoardBurnDownStarted, () => burnDown = true);
				// Out of moves after the first swap, five more; the winning swap keeps the field's HUD on until the target's page.
				SessionAssistant.Instance.CurrentSession._moveCount = 1;
				Assert.True(run.Play(1500, "+0 swipe 2 5 2 6", "+5 wait NoMoreMoves", "+0 click NoMoreMoves/Moves/ExtraMoves", "+5 wait board", "+0 swipe 6 5 6 6"));
				Assert.True(run.Until(() => !GameObject.Find("Field"), 1500));
				Assert.Equal("TargetIsReached", UIAssistant.Instance.GetCurrentPage());
				Assert.True(run.Play(1500, "+0 wait YouWin"));
				Assert.False(burnDown);
				Assert.Equal(3, ProfileAssistant.Instance.LocalProfile.MaxLevel);
			}
		}

		[Fact]
		public void ALevelWonFromLevelThreeOnBurnsDownItsSpecialChips()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = AtLevel(3))
			{
				// A goal the mix of a line and a T/L bomb reaches.
				Board.Active.Level.TargetScore = 1000;
				bool burnDown = false;
				Messenger.AddListener(Board.OnBoardBurnDownStarted, () => burnDown = true);
				Assert.True(run.Play(3000, "+0 swipe 3 3 4 3", "+5 wait YouWin"));
				Assert.True(burnDown);
				Assert.DoesNotContain(Board.Active.GetSlots(allowChip: true), s => s.Chip.PowerId > 0);
			}
		}

		[Fact]
		public void ATwoBoardLevelGoesOnToItsSecondBoardAndIsWonThere()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = AtLevel(5))
			{
				// Each board's goal is three jams in its bottom row.
				var first = Board.Active;
				Assert.True(run.Play(300, "+0 swipe 2 3 2 4"));
				Assert.True(run.Until(() => Board.Active != first, 600));
				Assert.Equal(1, Board.Active.IndexInLevel);
				Assert.True(run.Play(1500, "+0 wait board", "+0 swipe 4 3 4 4", "+5 wait YouWin"));
			}
		}

		[Fact]
		public void ExtraMovesAreTakenOnceAndTheLevelIsLostWhenTheyRunOut()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = AtLevel(2))
			{
				var session = SessionAssistant.Instance.CurrentSession;
				session._moveCount = 1;
				Assert.True(run.Play(600, AMatch(), "+5 wait NoMoreMoves", "+0 click NoMoreMoves/Moves/ExtraMoves", "+5 wait board"));
				Assert.Equal(5, session.MovesCount);
				while (session.MovesCount > 0)
					Assert.True(run.Play(600, AMatch(), "+5 wait board|NoMoreMoves"));
				Assert.True(run.Play(600, "+0 wait NoMoreMoves", "+0 click NoMoreMoves/GiveUp", "+5 wait YouLose"));
			}
		}

		[Fact]
		public void ATimedLevelIsWonInTimeAndLostWhenItsTimeRunsOut()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = AtLevel(6))
			{
				var session = SessionAssistant.Instance.CurrentSession;
				Assert.True(session.TimeLeft > 15);
				Assert.True(run.Play(600, "+0 swipe 2 4 2 5", "+5 wait board"));
				Assert.True(run.Play(600, AMatch(), "+5 wait YouWin"));
				Assert.True(session.TimeLeft > 0);
			}
			using (var run = AtLevel(6))
			{
				// A "time" item the profile holds buys 15 s more, once.
				ProfileAssistant.Instance.LocalProfile["time"] = 1;
				Assert.True(run.Play(1500, "+0 wait NoMoreMoves", "+0 click NoMoreMoves/Time/ExtraTime", "+5 wait board"));
				Assert.True(SessionAssistant.Instance.CurrentSession.TimeLeft > 10);
				Assert.True(run.Play(1500, "+0 wait NoMoreMoves", "+0 click NoMoreMoves/GiveUp", "+5 wait YouLose"));
				Assert.Equal(0, ProfileAssistant.Instance.LocalProfile["time"]);
			}
		}
	}
}
