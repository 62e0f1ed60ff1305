// The timed events' pages, in their plainest working form: the announcements the map shows (the limited time event's,
// the factory challenge's, the happy hour's), the loading page on the way to an event map, the event map's buttons, the
// expired popups, the chests' reward previews, the three-star popup and the factory challenge's reset message (Pages.cs
// builds the rest).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Pages
{
	static partial void EventsPages()
	{
		Panel<LTEAnnouncementPopup>("LTEAnnouncementPopup", p =>
		{
			var popup = p.GetComponent<LTEAnnouncementPopup>();
			Localized("Title", p, "LTLE_Announcement_Title", popup.InjectEventName);
			popup.VariantStandartView = Make.Obj("StandardView", p);
			popup.Variant3StarView = Make.Obj("ThreeStarView", p);
			// Hidden until ShowScreen shows it: its Targets label is localized then, with the variant set (the perfect term).
			popup.Variant3StarView.SetActive(false);
			popup.RewardBlockRegular = RewardIcons("RewardsRegular", popup.VariantStandartView.transform);
			popup.RewardBlockPerfected = RewardIcons("RewardsPerfected", popup.Variant3StarView.transform);
			popup.RewardBlockComplete = Make.Obj("RewardsComplete", popup.Variant3StarView.transform);
			popup.RegularProgressMeter = Meter("Progress", popup.VariantStandartView.transform);
			popup.PerfectedProgressMeter = Meter("Progress", popup.Variant3StarView.transform);
			Localized("Targets", popup.VariantStandartView.transform, "LTLE_Announcement_DescBasic", popup.InjectLevelCount);
			popup.TargetsDescriptionRegular = Localized("Targets", popup.Variant3StarView.transform, "LTLE_Announcement_DescBasic", popup.InjectLevelCount).gameObject;
			popup.TargetsDescriptionComplete = Make.Text("TargetsComplete", p, "Event complete").gameObject;
			Make.Button("LetsGo", p, popup.OnLetsGoButtonClicked);
			Make.Button("Close", p, popup.OnCloseButtonClicked);
		});
		Panel<FactoryChallengeAnnouncementPopup>("FactoryChallengeAnnouncementPopup", p =>
		{
			var popup = p.GetComponent<FactoryChallengeAnnouncementPopup>();
			Localized("Title", p, "FactoryChallenge_Announcement_Title", popup.InjectEventName);
			popup.eventIncompleteDescription = Localized("Targets", p, "FactoryChallenge_Announcement_Desc", popup.InjectLevelCount).gameObject;
			popup.eventCompleteDescription = Make.Text("TargetsComplete", p, "Challenge complete").gameObject;
			popup.RewardBlockRegular = RewardIcons("Rewards", p);
			Make.Button("LetsGo", p, popup.OnLetsGoButtonClicked);
			Make.Button("Close", p, popup.OnCloseButtonClicked);
		});
		Panel<EventAnnouncementPopup>("EventAnnouncementPopup", p =>
		{
			var popup = p.GetComponent<EventAnnouncementPopup>();
			Localized("Title", p, "LTLE_Announcement_Title", null);
			popup.VariantStandartView = Make.Obj("StandardView", p);
			popup.Variant3StarView = Make.Obj("ThreeStarView", p);
			popup.RewardBlocks = new[] { Rewards<GenericRewardUIBlock>("Rewards", p) };
			Localized("Targets", popup.VariantStandartView.transform, "LTLE_Announcement_DescBasic", popup.InjectLevelCount);
			Make.Button("LetsGo", p, popup.OnLetsGoButtonClicked);
			Make.Button("Close", p, popup.OnCloseButtonClicked);
		});
		Panel<LTE3StarPopup>("LTE3StarPopup", p =>
		{
			Make.Text("Targets", p, "Win three stars on every level to open the perfect chest");
			Make.Button("LetsGo", p, p.GetComponent<LTE3StarPopup>().OnButtoLetsGoClicked);
		});
		Panel<LoadingLimitedTimeEventsScreen>("LTELoadingLimitedTimeEvent", p => Make.Text("Text", p, "Loading"));
		eventMapButtons = Panel<CPanel>("LTEMapButtons", p => Make.Button("Back", p, BackToMainMap));

		// An event over: back to the map, the main one from an event map.
		foreach (var name in new[] { "LTEExpiredPopup", "FactoryChallengeExpiredPopup" })
			Panel<LTEExpiredPopup>(name, p =>
			{
				Make.Text("Title", p, "Event over");
				Make.Button("Close", p, () =>
				{
					if (LimitedTimeEventAssistant.IsOnEventMap)
						BackToMainMap();
					else
						ui.ShowMap(false);
				});
			});
		// A chest's rewards, tapped on the map.
		foreach (var name in new[] { "LTEventRewardPreview", "FactoryChallengeRewardPopup" })
			Panel<LTEventRewardPreview>(name, p =>
			{
				p.GetComponent<LTEventRewardPreview>().Rewards = Rewards<GenericRewardUIBlock>("Rewards", p);
				Make.Button("Close", p, ui.ShowPreviousPage);
			});
		Panel<CPanel>("FactoryChallengeReset", p =>
		{
			Make.Text("Title", p, "Challenge progress reset");
			Make.Button("Close", p, () => ui.HidePopup("FactoryChallengeReset", false));
		});
		Panel<CPanel>("FactoryChallengeConfirmReset", p =>
		{
			var helper = Make.Add<FactoryChallengeUIHelper>(p.gameObject);
			Make.Text("Title", p, "Quit and lose the challenge's progress?");
			Make.Button("GiveUp", p, helper.ContinueToLose);
			Make.Button("Continue", p, helper.TryToBuyMoreMoves);
		});
		Panel<CPanel>("HappyHourAnnouncementPopup", p =>
		{
			var happyHour = Make.Add<HappyHourEventAssistant>(p.gameObject);
			happyHour.LivesCounterHoursText = Make.Add<TextMeshProUGUI>(Make.Obj("Hours", p));
			happyHour.DescriptionLocalizer = Localized<TextMeshProUGUI>("Description", p, null, happyHour.LocalizationCallback);
			happyHour.MultipleHourLocalizationKey = "HH_Desc_Multiple";
			Make.Button("Claim", p, happyHour.ClickClaimButton);
		});
	}

	/// <summary>The event map's buttons ("LTEMapButtons"): Back, to the main map.</summary>
	static CPanel eventMapButtons;
	static readonly string[] MapPageNames = { UIAssistant.MapPage, "MapScreenTopBar", "MapScreenWorldViewProgressUI" };

	/// <summary>An event map loaded: its buttons show with the map's pages.</summary>
	public static void EventMapButtons()
	{
		foreach (var name in MapPageNames)
			if (!ui.GetPage(name).panels.Contains(eventMapButtons))
				ui.GetPage(name).panels.Add(eventMapButtons);
	}

	/// <summary>From the event map back to the main map, whose pages show without the event map's buttons.</summary>
	static void BackToMainMap()
	{
		foreach (var name in MapPageNames)
			ui.GetPage(name).panels.Remove(eventMapButtons);
		eventMapButtons.SetVisible(false, true);
		MonoService<LimitedTimeEventAssistant>.Instance.GoToTheRegionMap();
	}

	/// <summary>A label showing a term's translation, which the callback may change (an I2 Localize with its event).</summary>
	static I2.Loc.Localize Localized(string name, Transform parent, string term, UnityEngine.Events.UnityAction callback)
	{
		return Localized<Text>(name, parent, term, callback);
	}

	static I2.Loc.Localize Localized<T>(string name, Transform parent, string term, UnityEngine.Events.UnityAction callback) where T : Component
	{
		var label = Make.Obj(name, parent, typeof(T), typeof(I2.Loc.Localize)).GetComponent<I2.Loc.Localize>();
		label.Term = term;
		if (callback != null)
			label.LocalizeEvent.AddListener(callback);
		return label;
	}

	/// <summary>A reward block: an element with its amount per reward type.</summary>
	static T Rewards<T>(string name, Transform parent) where T : GenericRewardUIBlock
	{
		var block = Make.Add<T>(Make.Obj(name, parent));
		block.Rewards = PerType(block.transform);
		return block;
	}

	static List<RewardUIComponent> PerType(Transform parent)
	{
		var list = new List<RewardUIComponent>();
		foreach (RewardType type in Enum.GetValues(typeof(RewardType)))
		{
			var element = Make.Obj(type.ToString(), parent);
			list.Add(new RewardUIComponent { Type = type, UIElements = element, AmountCounter = Make.Add<TextMeshProUGUI>(Make.Obj("Amount", element.transform)) });
		}
		return list;
	}

	/// <summary>An announcement's rewards: three icons, each showing one reward.</summary>
	static LimitedTimeEventRewardContainer RewardIcons(string name, Transform parent)
	{
		var block = Make.Add<LimitedTimeEventRewardContainer>(Make.Obj(name, parent));
		for (int i = 0; i < 3; i++)
		{
			var icon = Make.Add<GenericRewardIcon>(Make.Obj("Reward" + (i + 1), block.transform));
			icon.Rewards = PerType(icon.transform);
			block.RewardIcons.Add(icon);
		}
		return block;
	}

	static LTLEProgressMeter Meter(string name, Transform parent)
	{
		var meter = Make.Add<LTLEProgressMeter>(Make.Obj(name, parent));
		meter.Fill = Make.Add<Image>(Make.Obj("Fill", meter.transform));
		meter.Label = Make.Text("Label", meter.transform, "");
		return meter;
	}
}
