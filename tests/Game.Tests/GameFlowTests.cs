using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The jobs a player meets, run through the game as the start joins it.</summary>
	public class GameFlowTests
	{
		static bool LoggedIn()
		{
			return BackendService.Instance.Client.StateManager.Status == TGClient.CredentialsStatus.HAS_ALL_CREDENTIALS;
		}

		[Fact]
		public void FirstStartShowsTheTitleWithLevelOneSelected()
		{
			using (var run = new GameRun())
			{
				Assert.True(run.Play(3000, "+0 wait TitleScreen/Play"));
				Assert.Equal("TitleScreen", UIAssistant.Instance.GetCurrentPage());
				Assert.Equal(1, Level.Selected.LevelNumber);
			}
		}

		[Fact]
		public void SecondStartReusesTheSavedProgressAndLogin()
		{
			string data, primaryId;
			using (var run = new GameRun())
			{
				data = run.Data;
				Assert.True(run.Play(3000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(LoggedIn, 3000));
				primaryId = BackendService.Instance.Client.StateManager.PrimaryId;
				ProfileAssistant.Instance.LocalProfile.MaxLevel = 2;
				ProfileAssistant.Instance.SaveProfile();
				Assert.True(run.Play(60, "+30 wait TitleScreen/Play"));
			}
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(3000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(LoggedIn, 3000));
				Assert.Equal(primaryId, BackendService.Instance.Client.StateManager.PrimaryId);
				Assert.Equal(2, ProfileAssistant.Instance.LocalProfile.MaxLevel);
			}
		}
	}
}
