// The world map's pages: the region HUD (RegionProgress on the map screen, its bar on "MapScreenWorldViewProgressUI"),
// the region progress view whose star shoots the factories, the pages the map's flows show (a region unlocked, coming
// soon, Orson, the factories' rewards, replay levels, a challenge path unlocked, won or lost) and the character intro
// with the CharacterUnlock that opens it at the levels where a character first appears.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Pages
{
	static partial void MapPages()
	{
		var sessions = (Func<SessionAssistant>)(() => MonoService<SessionAssistant>.Instance);
		// The map screen, the region progress view and the top bar stay up on the map's pages. The map screen holds the
		// region HUD (RegionProgress): as it wakes and at world zoom it shows the page with the region's progress bar, at
		// region zoom the top bar's page.
		var map = ui.GetPage(UIAssistant.MapPage).panels[0];
		var view = Panel<RegionProgressView>("MapScreenRegionProgressView", p =>
			p.GetComponent<RegionProgressView>().starFactoryAttackAnimation = Make.Add<StarFactoryAttackAnimation>(Make.Obj("StarFactoryAttack", p)));
		ui.GetPage("MapScreenRegionProgressView").panels.Add(map);
		ui.GetPage(UIAssistant.MapPage).panels.Insert(0, view);
		ui.GetPage("MapScreenTopBar").panels.AddRange(new[] { view, map });
		var progress = Make.Add<RegionProgress>(map.gameObject);
		progress.MenuController = Make.Add<Animator>(Make.Obj("MenuController", map.transform));
		progress.MenuStatesControler = Make.Add<Animator>(Make.Obj("MenuStates", map.transform));
		progress.MenuStatesControler.runtimeAnimatorController = new RuntimeAnimatorController().AddState("LockedToUnlocked", loop: true);
		Panel<CPanel>("MapScreenWorldViewProgressUI", p =>
		{
			progress.RegionBar = Make.Obj("RegionBar", p);
			progress.RegionScrollParent = progress.RegionBar.transform;
			progress.regionTitles = new[] { Make.Add<Localize>(Make.Obj("Region", progress.RegionBar.transform, typeof(TextMeshProUGUI))) };
			progress.progressPercent = new[] { Make.Add<TextMeshProUGUI>(Make.Obj("Percent", progress.RegionBar.transform)) };
			progress.progressScrollBar = Make.Add<Scrollbar>(Make.Obj("Progress", progress.RegionBar.transform));
			progress.fillImage = Make.Add<Image>(Make.Obj("Fill", progress.RegionBar.transform));
			progress.starCounter = Make.Add<TextMeshProUGUI>(Make.Obj("Stars", progress.RegionBar.transform));
		});
		ui.GetPage("MapScreenWorldViewProgressUI").panels.AddRange(new[] { view, map, ui.GetPage("MapScreenTopBar").panels[0] });

		Panel<CPanel>("RegionUnlockedPopup", p =>
		{
			Make.Text("Title", p, "New region unlocked");
			var popup = Make.Add<GenericPopup>(p.gameObject);
			Make.Button("Close", p, () =>
			{
				popup.OnCloseToMap();
				MapCamera.main.OnClosedRegionUnlockedPopup();
			});
		});
		Panel<CPanel>("OrsonTalkingHeadCenter", p => Make.Text("Title", p, "Orson"));
		Panel<CPanel>("ComingSoon", p =>
		{
			Make.Text("Title", p, "Coming soon");
			Make.Button("Close", p, Make.Add<GenericPopup>(p.gameObject).OnCloseToMap);
		});
		foreach (var name in new[] { "FactoryRewardsPreviewPopup", "FactoryRewardsPopup" })
			Panel<FactoryRewardsPopup>(name, p =>
			{
				var popup = p.GetComponent<FactoryRewardsPopup>();
				foreach (var type in new[] { RewardType.HardCurrency, RewardType.Lifes })
				{
					var item = Make.Obj(type.ToString(), p);
					popup.RewardItems.Add(new FactoryRewardItem { Type = type, UIElements = item, AmountCounter = Make.Add<TextMeshProUGUI>(item) });
				}
				popup.StarsThreshold = Make.Add<TextMeshProUGUI>(Make.Obj("Stars", p));
				Make.Button("Close", p, popup.OnClose);
			});
		Panel<ReplayLevelsPopup>("ReplayLevelsPopup", p =>
		{
			Make.Text("Title", p, "Replay levels for more stars");
			Make.Button("Close", p, p.GetComponent<ReplayLevelsPopup>().OnClose);
		});

		Panel<ScreenChallengeUnlocked>("ChallengeUnlocked", p =>
		{
			Make.Text("Title", p, "Challenge unlocked");
			Make.Button("Close", p, ui.HideCurrentPage);
		});
		Panel<CPanel>("WinPopup-Challenge", p =>
		{
			Make.Text("Title", p, "Challenge level won");
			Make.Button("Continue", p, () => sessions().Quit());
		});
		Panel<CPanel>("LosePopup-Challenge", p =>
		{
			Make.Text("Title", p, "Challenge level lost");
			Make.Button("Retry", p, () => sessions().RestartLevel());
			Make.Button("Close", p, () => sessions().Quit());
		});

		// A character is introduced when the avatar reaches the first level that plays it.
		var unlock = Make.Add<CharacterUnlock>(Make.Obj("CharacterUnlock", ui.transform));
		unlock.UIparent = Make.Obj("Content", Panel<CPanel>(unlock.UIAssistantname, null).transform);
		var firsts = Scenes.LevelList().Where(l => l.Key.StartsWith("region_")).SelectMany(l => l.Value).Select(level => new
		{
			level,
			data = LevelData.Load(Path.Combine(Engine.AssetsPath, "StreamingAssets/levels/launch/map", level.ToString(), "level.json")),
		}).Where(l => l.data != null && l.data.Character != TBCharacter.ECharacter.None).GroupBy(l => l.data.Character.ToString(), l => l.level).ToList();
		unlock.characterNames = firsts.Select(g => g.Key).ToArray();
		unlock.appearLevel = firsts.Select(g => g.Min()).ToArray();
	}
}
