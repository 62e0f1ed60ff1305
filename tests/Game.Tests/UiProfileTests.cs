/*
 * Runs UI and profile jobs through the game. They cover pausing a level, analytics events reaching
 * the backend server, rewards scheduled in one run and granted at the next start, the life
 * refunded on a win, Facebook sign-in binding an id, and a purchase granted only once paid and
 * verified. Profile, Page and LoggedIn read global singletons. Every test returns at once when
 * Isolated.Elsewhere gives true.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>The UI pages, analytics, sound settings, rewards, lives and Facebook linking, run through the game as the start joins it.</summary>
	public class UiProfileTests
	{
		static PlayerProfile Profile { get { return ProfileAssistant.Instance.LocalProfile; } }

		static string Page()
		{
			return UIAssistant.Instance.GetCurrentPage();
		}

		static bool LoggedIn()
		{
			return BackendService.Instance.Client.StateManager.Status == TGClient.CredentialsStatus.HAS_ALL_CREDENTIALS;
		}

		static List<JObject> Events()
		{
			var backend = Servers.Backend;
			// The lock is on the server object. ToList inside it gives a snapshot that later
			// events do not change.
			lock (backend)
				return backend.Events.ToList();
		}

		[Fact]
		public void PauseThenResumeGivesTheFieldBackAndTheLevelPlaysOn()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToBoard())
			{
				Assert.True(run.Play(100, "+0 click PauseButton/Pause", "+0 wait Pause/Resume"));
				Assert.Equal("Pause", Page());
				// While paused the Field object is gone. After resume it is back, and the swap
				// costs one of the 10 moves.
				Assert.Null(GameObject.Find("Field"));
				Assert.True(run.Play(300, "+0 click Pause/Resume", "+5 wait board", "+0 swipe 5 0 5 1", "+5 wait board"));
				Assert.Equal("FieldPauseButton", Page());
				Assert.NotNull(GameObject.Find("Field"));
				Assert.Equal(9, SessionAssistant.Instance.CurrentSession.MovesCount);
			}
		}

		[Fact]
		public void StartingALevelSendsItsAnalyticsEventsToTheBackend()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToBoard())
			{
				// Level Started (1), Level Ended (2: how the last level ended) and Board Ended (3), each with the level in key1.
				Assert.True(run.Until(() => Events().Count(e => (int?)e["key1"] == 1 && (int)e["event_id"] <= 3) == 3, 600));
			}
		}

		[Fact]
		public void ARewardScheduledButNotGrantedIsGrantedAtTheNextStart()
		{
			if (Isolated.Elsewhere(this))
				return;
			string data;
			using (var run = new GameRun())
			{
				data = run.Data;
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Profile["life"] = 2;
				RewardAssistant.Instance.SceduleRewardsRestore(new List<RewardData>
				{
					new RewardData { Type = RewardType.HardCurrency, Amount = 30 },
					new RewardData { Type = RewardType.Lifes, Amount = 1 },
					new RewardData { Type = RewardType.Boost, Amount = 2, BoostType = Boosts.Boost.Megafood, BoostCharacter = TBCharacter.ECharacter.Brecky },
				}, "chest");
			}
			// The first run ended without granting the scheduled rewards, so this run, from the
			// same data, must grant them.
			using (var run = new GameRun(data))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.Equal(30, Profile.HardCurrencyAmount);
				// Two lives set in the first run plus the reward of one.
				Assert.Equal(3, Profile["life"]);
				Assert.Equal(2, Boosts.BoostsAssistant.GetBoostAmount(Boosts.Boost.Megafood, TBCharacter.ECharacter.Brecky));
				// Granted rewards must be removed from the schedule.
				Assert.Empty(Profile.SceduledRewards);
			}
		}

		[Fact]
		public void WinningALevelGivesBackTheLifeItsStartSpent()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Profile["life"] = 3;
				Assert.True(run.Play(10000, "+0 click TitleScreen/Play", "+0 wait board"));
				// Starting the level spent a life. WinLevelOne must bring it back to 3.
				Assert.Equal(2, Profile["life"]);
				run.WinLevelOne();
				Assert.Equal(3, Profile["life"]);
			}
		}

		[Fact]
		public void FacebookLoginLinksTheFacebookIdToThePlayersIdentity()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(LoggedIn, 10000));
				// A local user is set and the sign-in event broadcast by hand. The id counts as
				// bound once CanBindSecondaryId turns false.
				FB.LocalUser = new FacebookLocalUser("1001", "Ann Lee");
				SharedCore.Messenger.Broadcast(FacebookAssistant.FbSignInEvent);
				Assert.True(run.Until(() => !BackendService.Instance.CanBindSecondaryId(EVDEFEN.Model.SecondaryIdType.IDP_FACEBOOK, "1001"), 3000));
			}
		}

		[Fact]
		public void APurchaseGrantsGoldOnlyOnceThePlayerPaidAndTheBackendVerifiedIt()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				Assert.True(run.Until(LoggedIn, 10000));
				StoreAssistant.Instance.ShowStore();
				// Before SetPaid the buy ends on PurchaseCanceled and no gold is given.
				Assert.True(run.Play(600, "+0 wait Store/Gold", "+0 click Store/Gold", "+0 wait PurchaseCanceled/Close"));
				Assert.Equal(0, Profile.HardCurrencyAmount);
				UnityEngine.Purchasing.TestStore.SetPaid(Prefabs.GoldPack);
				Assert.True(run.Play(600, "+0 click PurchaseCanceled/Close", "+5 click Store/Gold", "+0 wait PurchaseSuccess"));
				// After SetPaid the same buy reaches PurchaseSuccess and grants 10 gold.
				Assert.Equal(10, Profile.HardCurrencyAmount);
			}
		}
	}
}
