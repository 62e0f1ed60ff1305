using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SharedCore;
using SyleRex.TG;
using SyleRex.TG.Mediator.Config;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// The timed events through the game as the start joins it: announcements on the map, the event maps with their levels
	/// and chests, the factory challenge, the star and level-up challenges, the happy hour, an event's end and its reminder.
	/// Each run serves a copy of the shipped CDN folder listing the events it is about; events unlock at level 14, so each
	/// start is past it, as a saved profile would have it.
	/// </summary>
	public class EventTests
	{
		static PlayerProfile Profile { get { return ProfileAssistant.Instance.LocalProfile; } }

		/// <summary>The shipped CDN folder, copied with only these events listed; the first may end at that time.</summary>
		static string Cdn(DateTime? end, params int[] events)
		{
			var dir = GameRun.ShippedCdnCopy();
			var list = new JArray(events.Select(id => JObject.FromObject(new { ID = id, UpdatedAt = DateTime.UtcNow.AddDays(-1), EndDate = DateTime.UtcNow.AddYears(1) })));
			if (end.HasValue)
			{
				var config = Path.Combine(dir, "events", events[0].ToString(), "config.json");
				var json = JObject.Parse(File.ReadAllText(config));
				list[0]["EndDate"] = json["EndDate"] = end.Value.ToUniversalTime();
				File.WriteAllText(config, json.ToString());
			}
			File.WriteAllText(Path.Combine(dir, "events", "events.json"), list.ToString());
			return dir;
		}

		/// <summary>
		/// A start with levels 1 to 14 won (2 stars each) and the first level's flow behind, serving that CDN folder, on the
		/// way to the map. The title screen takes in the events downloaded by the time it shows; those downloaded later are
		/// taken in the way it does (LimitedTimeEventAssistant.OnPlayEnabled).
		/// </summary>
		static GameRun PastLevel14(string cdn, string data = null)
		{
			var run = new GameRun(data, cdn: cdn);
			int events = JArray.Parse(File.ReadAllText(Path.Combine(cdn, "events", "events.json"))).Count;
			return GameRun.ToMap(run, profile =>
			{
				profile.MaxLevel = 15;
				for (int level = 1; level <= 14; level++)
				{
					profile.LevelProgression[level].WinCount = 1;
					profile.LevelProgression[level].Stars = 2;
				}
			}, () =>
			{
				Assert.True(run.Until(() => TGConfig.GameEvents.Count + ConfigLoadingInfo.Events.Count == events, 10000));
				if (TGConfig.GameEvents.Count < events)
					LimitedTimeEventAssistant.OnPlayEnabled();
			});
		}

		/// <summary>Play on the popup shown, and the level won (the events' levels by their first move's line of four), back to the map.</summary>
		static readonly string[] PlayAndWin = new[] { "+0 wait LevelSelectedPopup/Play", "+0 click LevelSelectedPopup/Play" }
			.Concat(GameRun.PastTheBoostScreen).Concat(new[] { "+0 swipe 2 4 2 5", "+0 wait YouWin", "+0 click YouWin/Continue" }).ToArray();

		/// <summary>Taken to the event map by the announcement's Let's go.</summary>
		static void ToEventMap(GameRun run, string announcement)
		{
			Assert.True(run.Play(600, "+0 wait " + announcement + "/LetsGo", "+0 click " + announcement + "/LetsGo"));
			// There once its camera has come in to the region.
			Assert.True(run.Until(() => RegionsAssistant.Instance && !(RegionsAssistant.Instance is MainRegionsAssistant) && MapCamera.main.curZoom == 1 && !MapCamera.main.bTransInProgress, 1000));
		}

		[Fact]
		public void ALimitedTimeEventIsAnnouncedPlayedOnItsMapAndItsChestGrantsTheReward()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = PastLevel14(Cdn(null, 2)))
			{
				Assert.True(run.Play(600, "+0 wait LTEAnnouncementPopup/LetsGo"));
				Assert.Equal("0/2", GameObject.Find("StandardView/Progress/Label").GetComponent<UnityEngine.UI.Text>().text);
				ToEventMap(run, "LTEAnnouncementPopup");
				Assert.Equal(new[] { "LevelButton", "LevelButton", "LTLERegularChestNode", "LTLEPerfectChestNode" }, RegionsAssistant.Instance.Regions[0].Levels.Select(b => b.GetType().Name));
				Assert.True(run.Play(3000, new[] { "+0 tap Marker_1/1" }.Concat(PlayAndWin.SkipLast(1)).ToArray()));
				// The event's own level, on the event's path; the main path's level 1 is as it was.
				Assert.Equal("LTLE_Level_1", Board.Active.Level.Name);
				Assert.True(run.Play(100, PlayAndWin.TakeLast(1).ToArray()));
				Assert.Equal(1, Profile.EventsProgression["2"].MaxCompletedLevel());
				Assert.Equal(1, Profile.LevelProgression[1].WinCount);
				// Both levels won with three stars: the regular chest opens, then the perfect one, each with its reward.
				Assert.True(run.Play(3000, PlayAndWin.Concat(new[] { "+0 wait GenericRewardPopup/Close", "+0 click GenericRewardPopup/Close",
					"+0 wait GenericRewardPopup/Close", "+0 click GenericRewardPopup/Close", "+0 wait LTEMapButtons/Back" }).ToArray()));
				Assert.True(run.Until(() => MapTiming.Instance.root.task.empty(), 600));
				Assert.Equal(150, Profile.HardCurrencyAmount);
				Assert.Equal(new[] { 2, 2 }, new[] { "0", "1" }.Select(chest => Profile.EventsRewardsInt["2"][chest]));
				Assert.Equal(4, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
				// The event is complete: no more announcement. Back leads to the main map.
				Assert.False(LTEAnnouncementPopup.IsNeedToShowEventAnnounce(LimitedTimeEventAssistant.EventType.LTLE, false, false));
				Assert.True(run.Play(100, "+0 click LTEMapButtons/Back"));
				Assert.True(run.Until(() => RegionsAssistant.Instance is MainRegionsAssistant && MapScreen.Instance.gameObject.activeInHierarchy, 1000));
				Assert.Null(GameObject.Find("LTEMapButtons"));
			}
		}

		/// <summary>The data folder of the factory challenge's two starts, each in a process of its own (a folder to a test run).</summary>
		static readonly string Challenger = Path.Combine(Path.GetTempPath(), "game-run-challenger-" + Environment.ProcessId);

		/// <summary>The first start of the test below: the challenge announced, played and reset when a level is given up.</summary>
		public void AFactoryChallengeIsAnnouncedPlayedAndResetWhenALevelIsGivenUp()
		{
			if (Directory.Exists(Challenger))
				Directory.Delete(Challenger, true);
			Directory.CreateDirectory(Challenger);
			using (var run = PastLevel14(Cdn(null, 3), Challenger))
			{
				ToEventMap(run, "FactoryChallengeAnnouncementPopup");
				// The chest's reward, tapped.
				Assert.True(run.Play(300, "+0 tap Marker_3/3", "+0 wait FactoryChallengeRewardPopup/Close"));
				Assert.Equal("80", GameObject.Find("FactoryChallengeRewardPopup/Rewards/HardCurrency/Amount").GetComponent<TMPro.TMP_Text>().text);
				Assert.True(run.Play(3000, new[] { "+0 click FactoryChallengeRewardPopup/Close", "+0 tap Marker_1/1" }.Concat(PlayAndWin).ToArray()));
				Assert.True(run.Play(3000, "+0 wait LevelSelectedPopup/Play", "+0 click LevelSelectedPopup/Play", "+0 wait board",
					"+0 click PauseButton/Pause", "+0 click Pause/Quit", "+0 click FactoryChallengeConfirmReset/GiveUp",
					"+0 wait YouLose/Close", "+0 click YouLose/Close", "+0 wait FactoryChallengeReset/Close", "+0 click FactoryChallengeReset/Close"));
				Assert.Equal(0, Profile.ChallengesProgression["3"].MaxCompletedLevel());
				Assert.Equal(1, MapAvatarsAssistant.Instance.CurrentAvatarLevelId);
				Assert.Equal(new[] { 1, 2, 3 }, RegionsAssistant.Instance.Regions[0].Levels.Select(b => b.Level_id));
			}
		}

		[Fact]
		public void AFactoryChallengesResetIsKeptOnTheNextStartAndItsChestOpensOnceBothLevelsAreWon()
		{
			if (Isolated.Elsewhere(this, nameof(AFactoryChallengeIsAnnouncedPlayedAndResetWhenALevelIsGivenUp)) && Isolated.Elsewhere(this))
				return;
			// The next start, whose announcement has not been shown: the reset kept. Both levels won, the chest opens with
			// its reward and its lid is gone.
			using (var run = PastLevel14(Cdn(null, 3), Challenger))
			{
				ToEventMap(run, "FactoryChallengeAnnouncementPopup");
				Assert.Equal(0, Profile.ChallengesProgression["3"].MaxCompletedLevel());
				var lid = ((ChallengeRegionsAssistant)RegionsAssistant.Instance).LidGO;
				Assert.True(lid.activeSelf);
				Assert.True(run.Play(3000, new[] { "+0 tap Marker_1/1" }.Concat(PlayAndWin).Concat(PlayAndWin).Concat(new[] { "+0 wait GenericRewardPopup/Close",
					"+0 click GenericRewardPopup/Close" }).ToArray()));
				Assert.Equal(80, Profile.HardCurrencyAmount);
				Assert.False(lid.activeSelf);
			}
		}

		[Fact]
		public void StarAndLevelUpChallengesCountAWinAndItsStarsAndGrantTheirRewards()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = PastLevel14(Cdn(null, 4, 5)))
			{
				Assert.True(run.Play(300, "+0 wait Map3D", "+0 pinch 2") && run.Until(() => MapCamera.main.curZoom == 1 && !MapCamera.main.bTransInProgress, 300));
				Assert.True(run.Play(1500, "+0 wait Map3D", "+30 tap Marker_15/15", "+0 wait LevelSelectedPopup/Play", "+0 click LevelSelectedPopup/Play", "+0 wait board"));
				while (!UIAssistant.Instance.isScreenActive("YouWin"))
				{
					var move = Board.Active.FindMovesThatMatch(true)[0];
					Assert.True(run.Play(1500, "+0 swipe " + move.fromX + " " + move.fromY + " " + move.toX + " " + move.toY, "+0 wait board|YouWin"));
				}
				int stars = Profile.LevelProgression[15].Stars;
				Assert.True(run.Play(1500, "+0 click YouWin/Continue", "+0 wait GenericRewardPopup/Close", "+0 click GenericRewardPopup/Close",
					"+0 wait GenericRewardPopup/Close", "+0 click GenericRewardPopup/Close", "+0 wait LevelSelectedPopup/Play"));
				Assert.Equal(1, Profile.ChallengeEventProgress["5"].TargetCollectedVisual);
				Assert.Equal(stars, Profile.ChallengeEventProgress["4"].TargetCollectedVisual);
				Assert.Equal(2, Profile.ChallengeEventRewards["4"]["0"]);
				Assert.Equal(2, Profile.ChallengeEventRewards["5"]["0"]);
				Assert.Equal(10, Profile.HardCurrencyAmount);
				// On to level 20, its sixth new level: the level-up challenge's last reward (levels 17 on are won by one swap).
				for (int level = 16; level <= 20; level++)
				{
					Assert.True(run.Play(1500, "+0 click LevelSelectedPopup/Play", "+0 wait board"));
					while (!UIAssistant.Instance.isScreenActive("YouWin"))
					{
						var move = level < 17 ? Board.Active.FindMovesThatMatch(true)[0] : new Board.Move { fromX = 1, fromY = 2, toX = 1, toY = 3 };
						Assert.True(run.Play(1500, "+0 swipe " + move.fromX + " " + move.fromY + " " + move.toX + " " + move.toY, "+0 wait board|YouWin"));
					}
					Assert.True(run.Play(1500, "+0 click YouWin/Continue"));
					// Its rewards (a challenge's, the factory's) and region 2 unlocked closed, the next level's popup.
					while (!(UIAssistant.Instance.isScreenActive("LevelSelectedPopup") && Profile.SelectedLevel == level + 1))
						Assert.True(run.Play(1500, "+0 wait GenericRewardPopup/Close|FactoryRewardsPopup/Close|RegionUnlockedPopup/Close|LevelSelectedPopup/Play",
							"+0 click GenericRewardPopup/Close|FactoryRewardsPopup/Close|RegionUnlockedPopup/Close"));
				}
				Assert.Equal(6, Profile.ChallengeEventProgress["5"].TargetCollectedVisual);
				Assert.Equal(2, Profile.ChallengeEventRewards["5"]["2"]);
			}
		}

		[Fact]
		public void TheHappyHourIsAnnouncedAndItsClaimGivesUnlimitedLivesAndTheMapBack()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = PastLevel14(Cdn(null, 1)))
			{
				Assert.True(run.Play(600, "+0 wait HappyHourAnnouncementPopup/Claim"));
				Assert.Equal("0.5h", GameObject.Find("HappyHourAnnouncementPopup/Hours").GetComponent<TMPro.TMP_Text>().text);
				Assert.Equal("Happy hour! Claim 0.5 hours of unlimited lives", GameObject.Find("HappyHourAnnouncementPopup/Description").GetComponent<TMPro.TMP_Text>().text);
				Assert.True(run.Play(300, "+0 click HappyHourAnnouncementPopup/Claim", "+0 wait Map3D"));
				Assert.True(Profile.UnlimitedLivesEndTime > DateTime.UtcNow.AddMinutes(29));
				Assert.True(MapScreen.Instance.gameObject.activeInHierarchy);
				Assert.True(run.Until(() => !MapCamera.main.DisableAllInput, 300));
				// With no life left, a level still starts, and spends none.
				Profile["life"] = 0;
				Assert.True(run.Play(1500, "+0 pinch 2", "+30 wait Marker_15/15", "+0 tap Marker_15/15", "+0 wait LevelSelectedPopup/Play",
					"+0 click LevelSelectedPopup/Play", "+0 wait board"));
				Assert.Equal(0, Profile["life"]);
			}
		}

		[Fact]
		public void AnEventThatEndsShowsAsExpiredAndItsCloseLeadsBackToTheMainMap()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = PastLevel14(Cdn(DateTime.Now.AddSeconds(20), 2)))
			{
				Assert.True(run.Play(600, "+0 wait LTEAnnouncementPopup/LetsGo", "+0 click LTEAnnouncementPopup/LetsGo"));
				Assert.True(run.Play(1000000, "+0 wait LTEExpiredPopup/Close", "+0 click LTEExpiredPopup/Close"));
				Assert.True(run.Until(() => RegionsAssistant.Instance is MainRegionsAssistant && MapScreen.Instance.gameObject.activeInHierarchy, 1000));
				Assert.False(LimitedTimeEventAssistant.IsOnEventMap);
			}
		}

		[Fact]
		public void TheAnnouncementOfAnEventWhoseRegularChestIsOpenAsksForThePerfectChest()
		{
			if (Isolated.Elsewhere(this))
				return;
			// A saved profile with the event's levels won, not all with three stars: its regular chest is open.
			Messenger.AddListener(BackendService.OnLocalProfileLoaded, () => MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt["2"] = new Dictionary<string, int> { { "0", 2 } });
			using (var run = PastLevel14(Cdn(null, 2)))
			{
				Assert.True(run.Play(600, "+0 wait LTEAnnouncementPopup/LetsGo"));
				Assert.Contains("Win three stars on all 2 levels for the perfect chest", GameObject.Find("LTEAnnouncementPopup").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));
			}
		}

		[Fact]
		public void AnEventsEndReminderIsScheduledWhenTheEventIsTakenInAndStaysThroughAPause()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = PastLevel14(Cdn(DateTime.Now.AddDays(3), 2)))
			{
				var pending = Assets.SimpleAndroidNotifications.NotificationManager.Pending;
				// The limited time event's countdown (id 10 on the core prefab), due a day before the event's end.
				Assert.Equal("Only 24 hours left on the treasure isle!", pending[10]);
				// The engagement reminder (id 1), scheduled by the pause, reads English too.
				Assert.True(run.Play(100, "+0 pause"));
				Assert.DoesNotContain("Notifications_", pending[1]);
				Assert.True(run.Play(100, "+10 resume"));
				Assert.True(pending.ContainsKey(10));
			}
		}

		[Fact]
		public void AWinCountsANewLevelOnceAndOnlyTheStarsItAdds()
		{
			if (Isolated.Elsewhere(this))
				return;
			var heard = new List<string>();
			Messenger.AddListener("PlayerProfile.LevelCounts.OnNewLevelComplete", () => heard.Add("new"));
			Messenger.AddListener<int>("PlayerProfile.LevelCounts.OnNewStarGained", stars => heard.Add("+" + stars));
			Messenger.AddListener("PlayerProfile.LevelCounts.OnLevelComplete", () => heard.Add("win"));
			var profile = new PlayerProfile();
			profile.SetLevelBeaten(3, 900, 2);
			profile.SetLevelBeaten(3, 500, 1);
			profile.SetLevelBeaten(3, 1600, 3);
			Assert.Equal(new[] { "new", "+2", "win", "win", "+1", "win" }, heard);
			Assert.Equal(3, profile.LevelProgression[3].WinCount);
		}
	}
}
