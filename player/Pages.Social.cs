// The pages of Facebook, friends and gold gifts, the leaderboard, the store, rewards, ads and the trailer, lives and
// Meet the Buds, in their plainest working form (Pages.cs builds the rest of the UI), and their buttons on the map's top
// bar, the level popup and NotEnoughLives.
using System;
using SharedCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Pages
{
	static partial void SocialPages()
	{
		// The map's top bar, shown over the map page too: the lives, and the gold counter whose button opens the store.
		var topBar = ui.GetPage("MapScreenTopBar").panels[0].transform;
		ui.GetPage(UIAssistant.MapPage).panels.Add(topBar.GetComponent<CPanel>());
		Make.Add<ItemCounter>(Make.Text("Lives", topBar, "").gameObject).item = "life";
		var gold = Make.Button("Gold", topBar, () => StoreAssistant.Instance.ShowStore()).transform;
		Make.Add<ItemCounter>(Make.Text("Count", gold, "").gameObject).item = "gold";

		// The trailer, which gives gold the first time; once it was watched (or past level 16) Meet the Buds shows beside it,
		// on the top bar that stays up under the trailer's popup.
		Make.Button("Trailer", topBar, () => ui.ShowPage("WatchTrailerPopup"));
		Make.Add<BtnMeetTheBudsEnabler>(topBar.gameObject).button = Make.Button("MeetTheBuds", topBar, () => ui.ShowPage("MeetTheBudsPopup")).gameObject;
		Panel<CPanel>("WatchTrailerPopup", p =>
		{
			Make.Add<Animation>(p.gameObject);
			var trailer = Make.Add<WatchTrailerPopup>(p.gameObject);
			trailer.rewardIndicatorIcon = Make.Obj("Reward", p);
			trailer.readyToPlayIcon = Make.Obj("Ready", p);
			trailer.loadingIcon = Make.Obj("Loading", p);
			trailer.whiteFadeGradient = Make.Add<Image>(Make.Obj("WhiteFadeGradient", p));
			trailer.whiteFadeImage = Make.Add<Image>(Make.Obj("WhiteFade", p));
			trailer.watchText = Make.Text("Watch", p, "Watch the trailer").gameObject;
			trailer.replayText = Make.Text("Replay", p, "Watch again").gameObject;
			Make.Button("Play", p, () => trailer.HitPlay(0));
			Make.Button("Close", p, trailer.CloseScreen);
		});
		ui.GetPage("WatchTrailerPopup").panels.Insert(0, topBar.GetComponent<CPanel>());
		Panel<CPanel>("MeetTheBudsPopup", p => Make.Button("Close", p, Make.Add<MeetBuds>(p.gameObject).CloseMeetTheBuds));

		// The rewarded video's popup for the top bar's placement; its listener sits on the canvas, which stays up.
		var ads = Make.Add<WatchAdPopup>(canvas.gameObject);
		ads.PlacementId = "map";
		Make.Button("Video", topBar, AdService.TrySurfaceRewardedVideoPopup);
		Panel<CPanel>(WatchAdPopup.PageName, p =>
		{
			Make.Text("Title", p, "Watch a video for gold");
			ads.NoAdMessage = Make.Text("NoAd", p, "No video to watch now").gameObject;
			Make.Button("Watch", p, ads.OnWatchButtonClick);
			Make.Button("Close", p, ads.OnCloseButtonClick);
		});

		// Facebook: the top bar's button signs in (it hides once signed in); the pages telling how a login went; the prompt to
		// sign in; inviting friends; sharing the game's link (its web page: here the CDN stand-in's).
		Make.Add<FacebookButton>(Make.Button("Facebook", topBar, SignIn).gameObject);
		Make.Button("Invite", topBar, () => ui.ShowPage("InviteFriendsPopup"));
		var share = Make.Add<FacebookShareButton>(Make.Obj("Share", topBar, typeof(Button)));
		share.GetComponent<Button>().onClick.AddListener(share.OnClickShareLink);
		share.ShareLinkUrl = SyleRex.TG.Mediator.Config.TGFileLoader.BaseUrl;
		Panel<CPanel>("FacebookLoginSuccess", p =>
		{
			var success = Make.Add<FacebookSuccessPopup>(p.gameObject);
			success.DescText = Make.Add<TextMeshProUGUI>(Make.Obj("Description", p));
			success.DescText.text = "Connected to Facebook";
			Make.Button("Close", p, () => ui.HidePage("FacebookLoginSuccess"));
		});
		Panel<CPanel>("FacebookLoginFailed", p =>
		{
			Make.Text("Title", p, "Facebook login failed");
			Make.Button("Close", p, () => ui.HidePage("FacebookLoginFailed"));
		});
		Panel<CPanel>("FacebookLoginPrompt", p =>
		{
			Make.Button("Connect", p, SignIn);
			Make.Button("Close", p, Make.Add<FacebookLoginPromptScreen>(p.gameObject).CloseScreen);
		});
		Panel<CPanel>("InviteFriendsPopup", p => FriendPicker(p, false));

		// The level popup: its friends' leaderboard (a panel of its page), where Help on a friend's row who asked for gold
		// opens HelpAFriendPopup, and its gold gift button, which opens the gift screen.
		var levelPopup = ui.GetPage("LevelSelectedPopup");
		Make.Button("GoldGift", levelPopup.panels[0].transform, levelPopup.panels[0].GetComponent<LevelSelectedPopup>().OpenGoldGiftScreen);
		levelPopup.panels.Add(Panel<CPanel>("LeaderboardPopup", p =>
		{
			var board = Make.Add<LeaderboardPopup>(p.gameObject);
			board.entries = Make.Obj("Entries", p).transform;
			board.entryPrefab = Make.Prefab("LeaderboardEntry", typeof(LeaderboardEntry)).GetComponent<LeaderboardEntry>();
			board.entryPrefab.Name = Make.Add<TextMeshProUGUI>(Make.Obj("Name", board.entryPrefab.transform));
			board.entryPrefab.Score = Make.Add<TextMeshProUGUI>(Make.Obj("Score", board.entryPrefab.transform));
			board.entryPrefab.HelpButton = Make.Button("Help", board.entryPrefab.transform, board.entryPrefab.OnHelpClicked).gameObject;
		}));
		Panel<CPanel>("HelpAFriendPopup", p =>
		{
			var help = Make.Add<HelpAFriend>(p.gameObject);
			help.localizeDescriptionKey = "HelpAFriend_Desc";
			help.HelpFriendDescription = Make.Add<TextMeshProUGUI>(Make.Obj("Description", p));
			Make.Button("Help", p, help.OnHelpFriendClicked);
			Make.Button("Close", p, help.OnCloseClicked);
		});
		GoldGiftPages();

		// With no lives left: a refill for gold (the store when the gold is short).
		var lives = (NotEnoughLives)ui.GetPage(nameof(NotEnoughLives)).panels[0];
		Make.Button("Refill", lives.transform, lives.OnRefillButtonClick);

		// The reward screen: an element with its counter per reward type, the fade, the particles, and Close, which grants.
		Panel<GenericRewardPopup>(GenericRewardPopup.PageName, p =>
		{
			var popup = p.GetComponent<GenericRewardPopup>();
			popup.rewardBlock = Make.Add<GenericRewardUIBlock>(Make.Obj("Rewards", p));
			foreach (RewardType type in Enum.GetValues(typeof(RewardType)))
			{
				var element = Make.Obj(type.ToString(), popup.rewardBlock.transform);
				popup.rewardBlock.Rewards.Add(new RewardUIComponent { Type = type, UIElements = element, AmountCounter = Make.Add<TextMeshProUGUI>(Make.Obj("Amount", element.transform)) });
			}
			popup.blackFade = Make.Obj("BlackFade", p);
			popup.particles = Make.Obj("Particles", p);
			Make.Button("Close", p, popup.OnCloseButtonClick);
		});
	}

	static void SignIn()
	{
		Messenger.Broadcast(FacebookAssistant.FbSignInEvent);
	}

	/// <summary>
	/// InviteFriends' page: a row per friend (name, picture, toggle), the select-all toggles (each in a holder the search
	/// hides), the search field, Send (shown with friends ticked), Connect (shown when not signed in) and Close.
	/// </summary>
	static void FriendPicker(Transform p, bool askForGold)
	{
		var picker = Make.Add<InviteFriends>(p.gameObject);
		picker.AskForGoldMenu = askForGold;
		if (askForGold)
			picker.InviteLocalizationKey = "FB_AskGoldRequest";
		picker.thisPageName = p.name;
		picker.SendInvitationsButton = Make.Button("Send", p, picker.OnInviteFriendsButton);
		picker.AllFriendsToggle = HeldToggle("AllFriends", p, on => picker.OnAllFriendsToggled());
		if (askForGold)
			picker.TBFriendsToggle = HeldToggle("GameFriends", p, on => picker.OnTBfriendsToggled());
		picker.scrollListContainter = Make.Obj("Friends", p).transform;
		picker.spinner = Make.Obj("Spinner", p);
		picker.SearchFilter = Make.Add<TMP_InputField>(Make.Obj("Search", p));
		picker.DisableOnlyOnFBLoggin = new[] { Make.Button("Connect", p, SignIn).gameObject };
		Make.Button("Close", p, picker.OnCloseButton);

		var item = Make.Prefab("FriendListItem", typeof(FriendListItem)).GetComponent<FriendListItem>();
		item.nameField = Make.Add<TextMeshProUGUI>(Make.Obj("Name", item.transform));
		item.portraitImage = Make.Add<Image>(Make.Obj("Portrait", item.transform));
		item.toggle = HeldToggle("Tick", item.transform, on => item.OnToggleFriend());
		item.TB_friendIcon = Make.Obj("GameFriend", item.transform);
		picker.friendPrefab = item.gameObject;
	}

	/// <summary>
	/// The gold gift screen (SendReceiveGoldPopup): the friends' gifts to claim and the friends to send gold to (one row
	/// prefab for both looks of each list, with its hide and idle clips), the select-all toggles, the send buttons, Connect, the toast,
	/// the meter, the daily reset's countdown, Ask (the friend picker that asks for gold) and Close.
	/// </summary>
	static void GoldGiftPages()
	{
		Panel<SendReceiveGoldPopup>("SendReceiveGoldPopup", p =>
		{
			var screen = Make.Add<GoldGiftScreen>(p.gameObject);
			screen.ConnectToFacebookButton = Make.Button("Connect", p, SignIn);
			screen.ClaimAndSendAllButton = Make.Button("ClaimAndSendAll", p, screen.OnSendAllButtonClick);
			screen.SendAllButton = Make.Button("SendAll", p, screen.OnSendAllButtonClick);
			screen.AllFriendsToggle = HeldToggle("AllFriends", p, on => screen.OnAllFriendsToggled());
			screen.ObviLiaFriendsToggle = HeldToggle("GameFriends", p, on => screen.OnObviLiaFriendsToggled());
			var list = screen.FriendsScrollList = Make.Add<GoldGiftsScrollList>(Make.Obj("Friends", p));
			list.Content = Make.Obj("Content", list.transform);
			list.Claim0Prefab = list.Claim1Prefab = GiftRow<GoldClaimListElement>("ClaimItem", row => Make.Button("Claim", row.transform, row.OnClaimClick));
			list.Send0Prefab = list.Send1Prefab = GiftRow<GoldSendListElement>("SendItem", row =>
			{
				// A toggle as the editor makes it: on.
				row.SelectedCheckmark = Make.Add<Toggle>(Make.Obj("Tick", row.transform));
				row.SelectedCheckmark.isOn = true;
				row.SelectedCheckmark.onValueChanged.AddListener(row.OnToggle);
				row.RibbonTBFriend = Make.Obj("GameFriend", row.transform);
				row.RibbonRegularFriend = Make.Obj("Friend", row.transform);
			});
			list.AllGiftSentMessage = Make.Text("AllGiftsSent", p, "All gifts sent").gameObject;
			screen.SendToast = Make.Add<SendGiftToast>(Make.Obj("Toast", p));
			screen.SendToast.Text = Make.Add<TextMeshProUGUI>(screen.SendToast.gameObject);
			screen.SendToast.SendOneFriendKey = "GoldGifts_SentOne";
			screen.SendToast.SendManyFriendKey = "GoldGifts_SentMany";
			screen.ClaimFeedbackText = Make.Text("ClaimFeedback", p, "+1").gameObject;
			screen.ClaimFeedbackText.SetActive(false);
			Make.Add<GoldGiftMeter>(Make.Obj("Meter", p)).fill = Make.Add<Image>(Make.Obj("Fill", p.Find("Meter")));
			Make.Add<GiftsToClaimLabel>(Make.Obj("GiftsToClaim", p.Find("Meter"), typeof(I2.Loc.Localize)));
			Make.Add<GoldResetTimer>(Make.Obj("ResetTimer", p)).label = Make.Add<Text>(p.Find("ResetTimer").gameObject);
			Make.Button("Ask", p, () => ui.ShowPage("AskForGoldPopup", false, true));
			Make.Button("Close", p, screen.CloseScreen);
		});
		Panel<CPanel>("AskForGoldPopup", p => FriendPicker(p, true));
	}

	/// <summary>A gift row prefab: the friend's name and picture, and the clips it plays (its hide clip ends by removing it).</summary>
	static GameObject GiftRow<T>(string name, Action<T> fill) where T : Component
	{
		var row = Make.Prefab(name, typeof(Animation), typeof(T));
		var animation = row.GetComponent<Animation>();
		var hide = new AnimationClip(name + "Hide");
		hide.AddEvent(new AnimationEvent { time = hide.length, functionName = "OnHideAnimationFinished" });
		animation.AddClip(hide, hide.name);
		animation.AddClip(new AnimationClip(name + "Idle"), name + "Idle");
		Make.Set(row.GetComponent<T>(), "FriendName", Make.Add<TextMeshProUGUI>(Make.Obj("Name", row.transform)));
		Make.Set(row.GetComponent<T>(), "ProfileImage", Make.Add<Image>(Make.Obj("Picture", row.transform)));
		Make.Set(row.GetComponent<T>(), "Animations", animation);
		fill(row.GetComponent<T>());
		return row;
	}

	/// <summary>A toggle in a holder of that name, calling the action when it changes.</summary>
	static Toggle HeldToggle(string name, Transform parent, UnityEngine.Events.UnityAction<bool> onChanged)
	{
		var toggle = Make.Add<Toggle>(Make.Obj("Toggle", Make.Obj(name, parent).transform));
		toggle.onValueChanged.AddListener(onChanged);
		return toggle;
	}
}
