using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// Facebook, friends and gold gifts, the leaderboard, the store, rewards, ads and the trailer, notifications, lives and
	/// Meet the Buds, through the game as the start joins it.
	/// </summary>
	public class SocialStoreTests
	{
		static PlayerProfile Profile { get { return ProfileAssistant.Instance.LocalProfile; } }

		static List<Newtonsoft.Json.Linq.JObject> Events()
		{
			lock (Servers.Backend)
				return Servers.Backend.Events.ToList();
		}

		[Fact]
		public void TheStoreOpensFromTheMapAPurchaseEndsUnpaidAndTheBackKeyLeavesIt()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				Assert.True(run.Play(600, "+0 click MapScreenTopBar/Gold", "+0 wait Store/Gold"));
				// The store's server check has come back (it hides the connecting popup it may have shown) before the purchase.
				var checking = typeof(StoreAssistant).GetField("_waitForGetServiceInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				Assert.True(run.Until(() => !(bool)checking.GetValue(StoreAssistant.Instance), 600));
				Assert.True(run.Play(600, "+0 click Store/Gold", "+0 wait PurchaseCanceled/Close"));
				Assert.True(run.Play(600, "+0 click PurchaseCanceled/Close", "+5 key Escape", "+0 wait Map3D"));
				Assert.Equal(0, Profile.HardCurrencyAmount);
				Assert.Null(GameObject.Find("ConnectingPopup"));
				// Nothing holds the queued pages back any more.
				UIAssistant.Instance.ShowPage("TitleScreen", true, false);
				Assert.True(run.Play(10, "+1 wait TitleScreen/Play"));
			}
		}

		[Fact]
		public void WithNoLivesNotEnoughLivesRefillsForGoldOrOpensTheStore()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				Profile["life"] = 0;
				RegionsAssistant.Instance.Regions[0].Levels[0].OpenLevelDialog(false);
				Assert.True(run.Play(600, "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+5 wait NotEnoughLives/Refill"));
				Assert.True(run.Play(600, "+0 click NotEnoughLives/Refill", "+0 wait Store/Close", "+0 click Store/Close", "+0 wait NotEnoughLives/Refill"));
				Assert.Equal(0, Profile["life"]);
				Profile.HardCurrencyAmount = 12;
				Assert.True(run.Play(600, "+0 click NotEnoughLives/Refill", "+0 wait LevelSelectedPopup/Play"));
				Assert.Equal(5, Profile["life"]);
				Assert.Equal(0, Profile.HardCurrencyAmount);
			}
		}

		[Fact]
		public void TheRewardPopupGrantsOnCloseAndThenCallsBack()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = new GameRun())
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play"));
				bool closed = false;
				RewardAssistant.Instance.ShowRewardScreen(new List<RewardData> { new RewardData { Type = RewardType.HardCurrency, Amount = 30 } },
					RewardAssistant.RewardMoment.RewardOnButtonClick, () => closed = true);
				Assert.True(run.Play(100, "+0 wait GenericRewardPopup/Close"));
				Assert.Equal(0, Profile.HardCurrencyAmount);
				Assert.Equal("30", GameObject.Find("HardCurrency/Amount").GetComponent<TMPro.TMP_Text>().text);
				Assert.True(run.Play(100, "+0 click GenericRewardPopup/Close", "+1 wait TitleScreen/Play"));
				Assert.Equal(30, Profile.HardCurrencyAmount);
				Assert.True(closed);
			}
		}

		[Fact]
		public void TheTrailersGoldStillFliesWhenItsPopupIsClosedWhileTheVideoPlays()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				Assert.True(run.Play(600, "+0 click MapScreenTopBar/Trailer", "+0 wait WatchTrailerPopup/Play", "+0 click WatchTrailerPopup/Play"));
				Assert.True(run.Until(() => MapScreen.Instance.GoldFlyDelay > 0, 600));
				Assert.True(run.Play(600, "+0 click WatchTrailerPopup/Close", "+0 wait MapScreenTopBar/Trailer"));
				Assert.True(run.Until(() => Profile.HardCurrencyAmount == 3, 600));
			}
		}

		[Fact]
		public void TheTrailerGivesItsGoldOnceAndAfterItMeetTheBudsOpensAndClosesBackToTheMap()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				Assert.Null(GameObject.Find("MeetTheBuds"));
				for (int i = 0; i < 2; i++)
				{
					Assert.True(run.Play(600, "+0 click MapScreenTopBar/Trailer", "+0 wait WatchTrailerPopup/Play", "+0 click WatchTrailerPopup/Play", "+0 wait WatchTrailerPopup/Replay"));
					// The white fade that covers the popup while the video starts and ends is gone.
					Assert.True(run.Until(() => GameObject.Find("WatchTrailerPopup/WhiteFade") == null, 600));
					Assert.True(run.Play(600, "+0 click WatchTrailerPopup/Close", "+0 wait MapScreenTopBar/MeetTheBuds"));
					Assert.True(run.Until(() => Profile.HardCurrencyAmount == 3, 600));
				}
				Assert.True(Profile.MeetTheBudsEnabled);
				Assert.True(run.Play(600, "+0 click MapScreenTopBar/MeetTheBuds", "+0 wait MeetTheBudsPopup/Close", "+0 click MeetTheBudsPopup/Close", "+0 wait Map3D"));
				Assert.True(MapScreen.Instance.gameObject.activeInHierarchy);
				Assert.Equal(3, Profile.HardCurrencyAmount);
			}
		}

		[Fact]
		public void TheRewardedVideoPopupMeetsNoAd()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				bool? available = null;
				SharedCore.Messenger.AddListener<bool>(SharedCore.AdService.AdAvailableMessage, a => available = a);
				// With no video to watch, the top bar's offer does not surface the popup.
				Assert.True(run.Play(100, "+0 click MapScreenTopBar/Video", "+5 wait MapScreenTopBar/Video"));
				Assert.Null(GameObject.Find("WatchAdPopup/Watch"));
				// A popup shown while a video seemed there: Watch finds none, and the popup says so.
				UIAssistant.Instance.ShowPage(WatchAdPopup.PageName, false, true);
				Assert.True(run.Play(100, "+0 click WatchAdPopup/Watch", "+0 wait WatchAdPopup/NoAd"));
				Assert.False(available.Value);
				Assert.Equal(0, Profile.HardCurrencyAmount);
				// What a watched video of this placement would give.
				Assert.Equal(2, SharedCore.AdService.Instance.GetRewardListForPlacement("map")[0].Amount);
			}
		}

		[Fact]
		public void APauseSchedulesTheRemindersAndAResumeCancelsThem()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				var pending = Assets.SimpleAndroidNotifications.NotificationManager.Pending;
				Assert.True(run.Play(10, "+0 pause"));
				Assert.True(pending.ContainsKey(1));
				Assert.True(run.Play(10, "+0 resume"));
				// (The shipped timed events' countdowns, scheduled when the events were taken in, stay.)
				Assert.True(run.Until(() => !pending.ContainsKey(1), 600));
				// Whether push is allowed went to the server once OneSignal answered.
				Assert.True(run.Until(() => Events().Any(e => (int)e["event_id"] == 13), 600));
			}
		}

		/// <summary>
		/// A player on their own device (on the server's state file) with a Facebook account ("id:name,..." as the start's
		/// --facebook option: the player, then their friends who play; Cy does not play yet), who won level 1 when won is
		/// set, signed in with Facebook from the map.
		/// </summary>
		static GameRun SignedIn(string server, string device, string facebook, bool won)
		{
			SystemInfo.deviceName = device;
			Facebook.Unity.FB.LocalUser = Servers.FacebookUser(facebook, "1003:Cy Doe");
			GameRun run;
			if (won)
			{
				run = new GameRun(server: server);
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 wait board"));
				run.WinLevelOne();
				Assert.True(run.Play(1000, "+15 click YouWin/Continue", "+0 wait LevelSelectedPopup/Close", "+20 click LevelSelectedPopup/Close"));
			}
			else
				run = GameRun.ToMap(server);
			Assert.True(run.Play(600, "+0 wait MapScreenTopBar/Facebook", "+0 click MapScreenTopBar/Facebook", "+0 wait FacebookLoginSuccess/Close", "+0 click FacebookLoginSuccess/Close"));
			return run;
		}

		[Fact]
		public void NotSignedInTheFacebookButtonShowsTheLoginFailed()
		{
			if (Isolated.Elsewhere(this))
				return;
			using (var run = GameRun.ToMap())
			{
				Assert.True(run.Play(300, "+0 click MapScreenTopBar/Facebook", "+0 wait FacebookLoginFailed/Close", "+0 click FacebookLoginFailed/Close", "+0 wait MapScreenTopBar/Facebook"));
				Assert.False(Facebook.Unity.FB.IsLoggedIn);
			}
		}

		[Fact]
		public void SignedInTheLoginLinksFriendsLoadAndAFriendShowsOnTheMapAndTheLeaderboard()
		{
			if (Isolated.Elsewhere(this))
				return;
			var server = Path.Combine(Directory.CreateTempSubdirectory("game-server").FullName, "server.json");
			string bob;
			// Bob won level 1 and asks his friends for gold from the gift screen.
			using (var run = SignedIn(server, "bob-phone", "1002:Bob Ray,1001:Ann Lee", true))
			{
				bob = run.Data;
				RegionsAssistant.Instance.Regions[0].Levels[0].OpenLevelDialog(false);
				Assert.True(run.Play(600, "+0 wait LevelSelectedPopup/GoldGift", "+20 click LevelSelectedPopup/GoldGift", "+0 wait SendReceiveGoldPopup/Ask",
					"+0 click SendReceiveGoldPopup/Ask", "+0 wait AskForGoldPopup/Send", "+0 click AskForGoldPopup/Send", "+0 wait SendReceiveGoldPopup/Close"));
			}
			using (var run = SignedIn(server, "ann-phone", "1001:Ann Lee,1002:Bob Ray", false))
			{
				var ann = Facebook.Unity.FB.LocalUser;
				Assert.False(BackendService.Instance.CanBindSecondaryId(EVDEFEN.Model.SecondaryIdType.IDP_FACEBOOK, "1001"));
				Assert.True(run.Play(600, "+0 wait Marker_2/FriendAvatar1(Clone)"));
				// Bob's picture, from the address Facebook gives, is on his avatar.
				Assert.True(run.Until(() => GameObject.Find("Marker_2/FriendAvatar1(Clone)/Portrait1").GetComponent<SpriteRenderer>().sprite != null, 600));
				Assert.Single(ann.AppRequests, r => (string)r["data"] == GoldGiftAssistant.FbRequestKeyAskGold && (string)r["message"] == "Bob Ray needs gold! Send some?");
				RegionsAssistant.Instance.Regions[0].Levels[0].OpenLevelDialog(false);
				Assert.True(run.Play(600, "+0 wait LeaderboardEntry(Clone)/Help"));
				Assert.Equal("Bob Ray | 300", string.Join(" | ", GameObject.Find("LeaderboardEntry(Clone)").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text)));
				Assert.True(run.Play(600, "+20 click LeaderboardEntry(Clone)/Help", "+0 wait HelpAFriendPopup/Help"));
				Assert.True(run.Play(600, "+10 click HelpAFriendPopup/Help", "+0 wait LevelSelectedPopup/Close"));
				// Helped once: the gift is recorded and Bob's row has no Help left.
				Assert.True(run.Until(() => GameObject.Find("LeaderboardEntry(Clone)/Help") == null, 600));
				Assert.True(Profile.GoldGiftState.GoldSentTo.ContainsKey("1002"));
				Assert.True(run.Play(600, "+0 click LevelSelectedPopup/Close"));
				Assert.Single(ann.Friends[0].AppRequests, r => (string)r["data"] == GoldGiftAssistant.FbRequestKeySendGold && (string)r["message"] == "Bob Ray asked you for gold!");
				Assert.True(run.Play(600, "+0 wait MapScreenTopBar/Invite", "+0 click MapScreenTopBar/Invite", "+0 wait FriendListItem(Clone)", "+5 click InviteFriendsPopup/Send", "+0 wait Map3D"));
				Assert.Single(ann.InvitableFriends[0].AppRequests, r => !r.ContainsKey("data"));
				Assert.True(run.Play(100, "+0 click MapScreenTopBar/Share"));
				Assert.Single(ann.Feed);
			}
			// Bob's next start on his device is signed in without pressing Facebook: his friends load.
			SystemInfo.deviceName = "bob-phone";
			Facebook.Unity.FB.LocalUser = Servers.FacebookUser("1002:Bob Ray,1001:Ann Lee", null);
			using (var run = new GameRun(bob, server: server))
			{
				Assert.True(run.Play(10000, "+0 wait TitleScreen/Play", "+0 click TitleScreen/Play", "+0 wait MapScreenTopBar/Gold"));
				Assert.True(run.Until(() => FacebookAssistant.Instance.IsAppFriendsReady, 600));
				Assert.True(Facebook.Unity.FB.IsLoggedIn);
				Assert.Null(GameObject.Find("MapScreenTopBar/Facebook"));
			}
		}

		[Fact]
		public void TwoPlayersSharingAServerSendAndClaimGoldGifts()
		{
			if (Isolated.Elsewhere(this))
				return;
			var server = Path.Combine(Directory.CreateTempSubdirectory("game-server").FullName, "server.json");
			string[] gift = { "+0 wait LevelSelectedPopup/GoldGift", "+20 click LevelSelectedPopup/GoldGift", "+0 wait SendReceiveGoldPopup/Close" };
			// Ann and then Dee, each in a run of their own, send gold to every friend from the gift screen's first opening.
			foreach (var sender in new[] { "1001:Ann Lee,1002:Bob Ray", "1004:Dee Fox,1002:Bob Ray" })
				using (var run = SignedIn(server, sender.Substring(0, 4) + "-phone", sender, false))
				{
					RegionsAssistant.Instance.Regions[0].Levels[0].OpenLevelDialog(false);
					Assert.True(run.Play(600, gift.Concat(new[] { "+0 wait SendItem(Clone)", "+5 click SendReceiveGoldPopup/SendAll", "+0 wait SendReceiveGoldPopup/Toast" }).ToArray()));
					Assert.Equal("Gold sent to 2 friends!", GameObject.Find("SendReceiveGoldPopup/Toast").GetComponent<TMPro.TMP_Text>().text);
				}
			using (var run = SignedIn(server, "bob-phone", "1002:Bob Ray,1001:Ann Lee,1004:Dee Fox", false))
			{
				RegionsAssistant.Instance.Regions[0].Levels[0].OpenLevelDialog(false);
				Assert.True(run.Play(600, gift.Concat(new[] { "+0 wait ClaimItem(Clone)/Claim" }).ToArray()));
				Assert.Equal("Claim 3 more gift to get Gold!", GameObject.Find("Meter/GiftsToClaim").GetComponent<TMPro.TMP_Text>().text);
				// Both gifts are there to claim.
				Assert.True(run.Play(600, "+0 click ClaimItem(Clone)/Claim", "+30 click ClaimItem(Clone)/Claim"));
				Assert.True(run.Until(() => GameObject.Find("ClaimItem(Clone)") == null, 600));
				Assert.Equal(2, Profile.GoldGiftState.GiftsOnMeter);
				Assert.Empty(Facebook.Unity.FB.LocalUser.AppRequests);
			}
		}

		[Fact]
		public void ReachingLevel13SignedOutPromptsForFacebookAndSigningInThereClosesThePrompt()
		{
			if (Isolated.Elsewhere(this))
				return;
			SharedCore.Messenger.AddListener(BackendService.OnLocalProfileLoaded, () => BackendService.Instance.LocalProfile.MaxLevel = 12);
			using (var run = GameRun.ToMap())
			{
				RegionsAssistant.Instance.Regions[0].Levels[11].OpenLevelDialog(false);
				Assert.True(run.Play(1500, "+0 wait LevelSelectedPopup/Play", "+20 click LevelSelectedPopup/Play", "+0 wait board"));
				// The game's own way to complete the board (its "for testing only" entry).
				GameObject.Find("Game").transform.SendMessage("CompleteBoard", SendMessageOptions.RequireReceiver);
				Assert.True(run.Play(1500, "+0 wait YouWin/Continue", "+15 click YouWin/Continue", "+0 wait FacebookLoginPrompt/Connect"));
				Facebook.Unity.FB.LocalUser = new Facebook.Unity.FacebookLocalUser("1001", "Ann Lee");
				Assert.True(run.Play(600, "+0 click FacebookLoginPrompt/Connect", "+0 wait FacebookLoginSuccess/Close"));
				Assert.Null(GameObject.Find("FacebookLoginPrompt"));
				Assert.True(Facebook.Unity.FB.IsLoggedIn);
			}
		}
	}
}
