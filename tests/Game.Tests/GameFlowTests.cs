/*
 * Plays jobs a player meets through GameRun: the title screen on first start, a swap that fails
 * and one that matches on level 1, the lives check of the level popup, and a second start from the
 * first run's data. LoggedIn asks whether the backend client holds all credentials, and Page names
 * the current UI page. Cells writes the board as one string, row by row, so two snapshots compare
 * as strings. Every test returns at once when Isolated.Elsewhere gives true.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The jobs a player meets, run through the game as the start joins it (seed 1: the same board each run).</summary>
	public class GameFlowTests
	{
		static bool LoggedIn()
		{
			return BackendService.Instance.Client.StateManager.Status == TGClient.CredentialsStatus.HAS_ALL_CREDENTIALS;
		}

		static string Page()
		{
			return UIAssistant.Instance.GetCurrentPage();
		}

		static string Cells()
		{
			var board = Board.Active;
			// Each slot's chip is tested with Unity's bool operator, so a missing or destroyed
			// chip gives '.'. Otherwise the cell gives the first letter of its colour's name, e.g.
			// 'R' for Red.
			return string.Concat(Enumerable.Range(0, board.Height).SelectMany(y => Enumerable.Range(0, board.Width)
				.Select(x => board[x, y].Chip ? board[x, y].Chip.Color.ToString()[0] : '.')));
		}

		[Fact]
		public void FirstStartShowsTheTitleWithLevelOneSelected()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.Equal("TitleScreen", Page());
				Assert.Equal(1, Level.Selected.LevelNumber);
			}
		}

		[Fact]
		public void ASwapThatDoesNotMatchSwapsBackAndCostsNoMove()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToBoard())
			{
				var before = Cells();
				Assert.True(run.Play(300, "+0 swipe 0 0 0 1", "+5 wait board"));
				// The board is back as it was and all 10 moves are kept.
				Assert.Equal(before, Cells());
				Assert.Equal(10, SessionAssistant.Instance.CurrentSession.MovesCount);
			}
		}

		[Fact]
		public void ASwapThatMatchesCrushesFallsAndRefills()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToBoard())
			{
				var before = Cells();
				Assert.True(run.Play(300, "+0 swipe 5 0 5 1", "+5 wait board"));
				Assert.Equal(9, SessionAssistant.Instance.CurrentSession.MovesCount);
				// The match this swap makes on the seeded board scores 75.
				Assert.Equal(75, ScoreAssistant.Instance.Score.Value);
				Assert.NotEqual(before, Cells());
				// After falling and refilling no cell is left empty.
				Assert.DoesNotContain('.', Cells());
			}
		}

		[Fact]
		public void TheLevelPopupStartsTheLevelOnlyWithALifeLeft()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				var profile = ProfileAssistant.Instance.LocalProfile;
				// With no life left, Play on the popup must lead to the NotEnoughLives page, not
				// to the board.
				profile["life"] = 0;
				RegionsAssistant.Instance.Regions[0].Levels[0].OpenLevelDialog(false);
				Assert.True(run.Play(600, "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+5 wait NotEnoughLives"));
				profile["life"] = 5;
				RegionsAssistant.Instance.Regions[0].Levels[0].OpenLevelDialog(false);
				Assert.True(run.Play(1500, "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+5 wait board"));
				// Starting the level spent one of the five lives.
				Assert.Equal(4, profile["life"]);
			}
		}

		[Fact]
		public void SecondStartReusesTheSavedProgressAndLogin()
		{
			if (Isolated.Elsewhere(this))
				return;
			string data, primaryId;
			using (var run = new GameRun())
			{
				// The first run's data directory is kept so the second GameRun starts from the
				// same saved files.
				data = run.Data;
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(LoggedIn, 10000));
				primaryId = BackendService.Instance.Client.StateManager.PrimaryId;
				// The saved credentials file must not hold the primary id as plain text.
				Assert.DoesNotContain(primaryId, File.ReadAllText(Path.Combine(data, "credentials.tg")));
				ProfileAssistant.Instance.LocalProfile.MaxLevel = 2;
				ProfileAssistant.Instance.SaveProfile();
				Assert.True(run.Play(60, "+30 wait TitleScreen/Play"));
			}
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(LoggedIn, 10000));
				// The same primary id and max level 2 show that the second start read both back.
				Assert.Equal(primaryId, BackendService.Instance.Client.StateManager.PrimaryId);
				Assert.Equal(2, ProfileAssistant.Instance.LocalProfile.MaxLevel);
			}
		}
	}
}
