using System.Linq;
using SharedCore;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// The world map through the game as the start joins it: level buttons, the flows after a level (region unlock,
	/// factories, coming soon), the region HUD and challenge paths. Levels 17-26 and the challenge levels 101-103 are one
	/// board: swapping (1,2) with (1,3) wins it with two stars, (1,0) with (1,1) uses its one move short of the target.
	/// </summary>
	public class MapTests
	{
		const string Win = "swipe 1 2 1 3", Lose = "swipe 1 0 1 1";

		static PlayerProfile Profile { get { return ProfileAssistant.Instance.LocalProfile; } }

		/// <summary>
		/// A returning player (past the first level's flow) whose saved profile has reached maxLevel with stars on each
		/// level before it, from the title to the map zoomed in on the avatar's region, taking taps.
		/// </summary>
		static GameRun OnMap(int maxLevel, int stars = 1, bool challenges = false)
		{
			var run = GameRun.ToMap(new GameRun(), profile =>
			{
				profile.MaxLevel = maxLevel;
				profile.IsChallengeEnabled = challenges;
				for (int level = 1; level < maxLevel; level++)
					profile.LevelProgression[level].Stars = stars;
			});
			Ready(run);
			Assert.True(run.Play(100, "+0 pinch 2") && run.Until(() => MapAssistant.Camera.curZoom == 1 && !MapAssistant.Camera.bTransInProgress, 300));
			Ready(run);
			return run;
		}

		/// <summary>Until the map takes taps (its flows and the HUD hold its input while they run).</summary>
		static void Ready(GameRun run)
		{
			Assert.True(run.Until(() => MapScreen.Instance.gameObject.activeInHierarchy && !MapAssistant.Camera.DisableAllInput, 600));
		}

		/// <summary>Taps the level's button on the map, plays its level with the swaps (lines split by ";") and closes its end popup.</summary>
		static bool Play(GameRun run, int level, string swaps, string end)
		{
			var button = "Marker_" + (level > 20 ? level - 20 : level) + "/" + level;
			Assert.True(run.Play(300, "+0 wait " + button));
			Ready(run);
			return run.Play(1000, new[] { "+0 tap " + button, "+0 wait LevelSelectedPopup/Play", "+0 click LevelSelectedPopup/Play" }
				.Concat(GameRun.PastTheBoostScreen).Concat(swaps.Split(';').Select(line => "+0 " + line)).Concat(new[] { "+0 wait " + end, "+0 click " + end }).ToArray());
		}

		static string Text(string path)
		{
			return GameObject.Find(path).GetComponent<TMP_Text>().text;
		}

		[Fact]
		public void ButtonsShowTheirStarsAndLocksALockedOneDoesNothingAnOpenOneOpensItsPopup()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(17, 3))
			{
				// The map woke with the saved progress: the avatar stands on level 17.
				Assert.Equal(17, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
				var buttons = RegionsAssistant.Instance.Regions[0].Levels;
				Assert.Equal(new[] { "3 open", "3 open", "0 open", "0 locked" }, new[] { 0, 15, 16, 17 }.Select(i =>
					buttons[i].Stars.Count(s => s.activeSelf) + (buttons[i].LockedView.activeSelf ? " locked" : " open")));
				Assert.True(run.Play(300, "+0 wait Marker_18/18", "+0 tap Marker_18/18", "+0 wait Marker_16/16", "+0 tap Marker_16/16", "+0 wait LevelSelectedPopup/Play"));
				Assert.Equal(16, Profile.SelectedLevel);
			}
		}

		[Fact]
		public void WinningARegionsLastLevelUnlocksTheNextAndTheCameraGoesOnOnceItsPopupIsClosed()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(20))
			{
				Assert.True(Play(run, 20, Win, "YouWin/Continue"));
				Assert.True(run.Play(1000, "+0 wait OrsonTalkingHeadCenter"));
				// From Orson to the popup, the camera shows region 2's world view, where its factory's intro plays.
				var region2 = GameObject.Find("RegionProperties/Region_2/World").transform.position.x;
				Assert.Equal(region2, MapAssistant.Camera.MainCamera.transform.position.x);
				Assert.True(run.Play(1000, "+0 wait RegionUnlockedPopup/Close"));
				Assert.Equal(1, MapAssistant.Camera.CurrentRegion);
				Assert.Equal(0, MapAssistant.Camera.curZoom);
				Assert.Equal(region2, MapAssistant.Camera.MainCamera.transform.position.x);
				Assert.True(run.Play(1000, "+0 click RegionUnlockedPopup/Close", "+0 wait LevelSelectedPopup/Play"));
				Assert.Equal(1, MapAssistant.Camera.curZoom);
				Assert.Equal(21, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
				Assert.Equal(21, Profile.SelectedLevel);
				// The camera ends on level 21: a tap on it opens its popup again.
				Assert.True(run.Play(300, "+0 click LevelSelectedPopup/Close"));
				Ready(run);
				Assert.True(run.Play(300, "+0 tap Marker_1/21", "+0 wait LevelSelectedPopup/Play"));
			}
		}

		[Fact]
		public void AFactoryShowsItsRewardsFallsWhenTheRegionsStarsReachItAndGrantsThem()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(21))
			{
				var factory = RegionsAssistant.Instance.Regions[1].Factories[0];
				Assert.True(run.Play(300, "+0 wait Region_2/Factory", "+0 tap Region_2/Factory", "+0 wait FactoryRewardsPreviewPopup/Close"));
				Assert.Equal(new[] { "10", "1", "2" }, new[] { "HardCurrency", "Lifes", "Stars" }.Select(n => Text("FactoryRewardsPreviewPopup/" + n)));
				Assert.True(run.Play(300, "+0 click FactoryRewardsPreviewPopup/Close"));
				Ready(run);
				Profile["life"] = 3;
				// Level 21's two stars reach the factory's two.
				Assert.True(Play(run, 21, Win, "YouWin/Continue"));
				Assert.True(run.Play(1000, "+0 wait FactoryRewardsPopup/Close"));
				Assert.True(factory.IsDestroyed && factory.GardenTransform.gameObject.activeSelf);
				Assert.True(run.Play(1000, "+0 click FactoryRewardsPopup/Close", "+0 wait OrsonTalkingHeadCenter", "+0 wait LevelSelectedPopup/Play"));
				// The gold flew in; the level took a life, the win gave it back, the factory one more.
				Assert.Equal(10, Profile.HardCurrencyAmount);
				Assert.Equal(4, Profile["life"]);
				Assert.False(LockWrapper.Locked(MapCamera.DisableInputKey));
			}
		}

		[Fact]
		public void ComingSoonShowsAfterTheLastLevelIsWon()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(26))
			{
				Assert.True(Play(run, 26, Win, "YouWin/Continue"));
				Assert.True(run.Play(1000, "+0 wait ComingSoon/Close", "+0 click ComingSoon/Close", "+0 wait Map3D"));
			}
		}

		[Fact]
		public void ACharacterIsIntroducedWhenTheAvatarReachesTheFirstLevelThatPlaysIt()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(6))
			{
				// Level 7 is the first to play Brecky; level 6 is won by two swaps on its placed chips.
				Assert.True(Play(run, 6, "swipe 2 4 2 5;wait board;swipe 3 4 3 5", "YouWin/Continue"));
				Assert.True(run.Play(1000, "+0 wait CharacterIntro/Content"));
				Assert.Equal("Brecky", GameObject.Find("CharacterIntro/Content").GetComponentInChildren<UnityEngine.UI.Text>().text);
				Assert.Equal(7, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
				// Closed, the new level's popup opens.
				Assert.True(run.Play(300, "+0 click Content/Brecky(Clone)/Close", "+0 wait LevelSelectedPopup/Play"));
				Assert.Equal(7, Profile.SelectedLevel);
			}
		}

		[Fact]
		public void TheRegionHudShowsTheRegionsProgressAtWorldZoom()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(19, 2))
			{
				Assert.True(run.Play(300, "+0 pinch 0.4", "+0 wait MapScreenWorldViewProgressUI", "+0 wait RegionBar"));
				// 18 levels of two stars: 36 of the region's 60.
				Assert.Equal(new[] { "Region 1", "60%", "36" }, new[] { "Region", "Percent", "Stars" }.Select(n => Text("RegionBar/" + n)));
			}
		}

		[Fact]
		public void TheRegionHudComesBackAfterTheTimedEventsAnnouncementsCoverTheMapAsItWakes()
		{
			if (Isolated.Elsewhere(this))
				return;
			// A player who has won the levels up to 16: the timed events (from level 14) are announced as the map shows.
			using (var run = GameRun.ToMap(new GameRun(), profile =>
			{
				profile.MaxLevel = 17;
				for (int level = 1; level < 17; level++)
					profile.LevelProgression[level].WinCount = profile.LevelProgression[level].Stars = 1;
			}))
			{
				Assert.True(run.Play(10000, "+0 wait HappyHourAnnouncementPopup/Claim", "+0 click HappyHourAnnouncementPopup/Claim", "+0 wait LTEAnnouncementPopup/Close",
					"+0 click LTEAnnouncementPopup/Close", "+0 wait FactoryChallengeAnnouncementPopup/Close", "+0 click FactoryChallengeAnnouncementPopup/Close",
					"+0 wait RegionBar"));
				Assert.Equal("Region 1", Text("RegionBar/Region"));
			}
		}

		[Fact]
		public void AChallengePathUnlocksAfterTheAvatarsWalkItsLevelIsWonAndALossStartsItAgain()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(17, challenges: true))
			{
				var path = RegionsAssistant.Instance.Regions[0].ActiveChallenge;
				Assert.True(Play(run, 17, Win, "YouWin/Continue"));
				Assert.True(run.Play(1000, "+0 wait ChallengeUnlocked/Close", "+0 click ChallengeUnlocked/Close", "+0 wait LevelSelectedPopup/Close",
					"+0 click LevelSelectedPopup/Close"));
				Ready(run);
				Assert.True(run.Play(1000, "+0 wait Challenge_1/ChallengeLevelButton", "+0 tap Challenge_1/ChallengeLevelButton", "+0 wait LevelSelectedPopup/Play", "+0 click LevelSelectedPopup/Play",
					"+0 wait board", "+0 " + Win, "+0 wait WinPopup-Challenge/Continue", "+0 click WinPopup-Challenge/Continue"));
				// The next level of the path opens; lost, the path starts again.
				Assert.True(run.Play(1000, "+0 wait LevelSelectedPopup/Play"));
				Assert.Equal(102, Profile.SelectedLevel);
				Assert.True(run.Play(1000, "+0 click LevelSelectedPopup/Play", "+0 wait board", "+0 " + Lose, "+0 wait NoMoreMoves/GiveUp",
					"+0 click NoMoreMoves/GiveUp", "+0 wait LosePopup-Challenge/Close", "+0 click LosePopup-Challenge/Close", "+0 wait Map3D"));
				Assert.True(run.Until(() => path.CurrentLevel.Level_id == 101, 300));
				Assert.True(Profile.Challenges[0].IsOpen);
			}
		}

		[Fact]
		public void AChallengePathWonToItsEndGrantsItsRewardAndHidesItsLevels()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = OnMap(17, challenges: true))
			{
				var path = RegionsAssistant.Instance.Regions[0].ActiveChallenge;
				Assert.True(run.Play(300, "+0 wait Challenge_1/ChallengeLevelButton"));
				Ready(run);
				Assert.True(run.Play(300, "+0 tap Challenge_1/ChallengeLevelButton"));
				// Each win opens the next level of the path.
				for (int level = 101; level <= 103; level++)
					Assert.True(run.Play(1000, "+0 wait LevelSelectedPopup/Play", "+0 click LevelSelectedPopup/Play", "+0 wait board", "+0 " + Win,
						"+0 wait WinPopup-Challenge/Continue", "+0 click WinPopup-Challenge/Continue"));
				Assert.True(run.Until(() => !path.GetFirstLevel().gameObject.activeSelf, 300));
				Assert.True(path.IsFinished());
				Assert.Equal(5, Profile.HardCurrencyAmount);
				// The top bar shows it at once.
				Assert.Equal("5", GameObject.Find("MapScreenTopBar/Gold/Count").GetComponent<UnityEngine.UI.Text>().text);
			}
		}
	}
}
