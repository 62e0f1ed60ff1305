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
}
