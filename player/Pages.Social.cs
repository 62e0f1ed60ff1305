// The pages of Facebook, friends and gold gifts, the leaderboard, the store, rewards, ads and the trailer, lives and
// Meet the Buds, in their plainest working form (Pages.cs builds the rest of the UI), and their buttons on the map's top
// bar, the level popup and NotEnoughLives.
using System;
using TMPro;
using UnityEngine;

static partial class Pages
{
	static partial void SocialPages()
	{
		// The map's top bar, shown over the map page too: the gold counter's button opens the store.
		var topBar = ui.GetPage("MapScreenTopBar").panels[0].transform;
		ui.GetPage(UIAssistant.MapPage).panels.Add(topBar.GetComponent<CPanel>());
		Make.Button("Gold", topBar, () => StoreAssistant.Instance.ShowStore());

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
