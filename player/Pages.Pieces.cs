// The pieces' part of the UI: the superfood meter on the field's HUD, the boost screen's Go, the boost shop, the in-level boosters.
using System;
using System.Collections.Generic;
using System.Linq;
using Boosts;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Pages
{
	static partial void PiecesPages()
	{
		var field = ui.pages.First(p => p.name == "Field").panels[0].transform;
		Meter(field);
		// The moves (or time) left: the character's last zaps start there.
		Make.Obj("Moves", field, typeof(Text), typeof(MovesCounterLocator), typeof(MovesCounter));
		// The boost screen's Go waits for the screen's animation and the boosts the level requires.
		Make.Add<BoostNextButtonEnabler>(ui.GetPage(nameof(LevelStartDescription)).panels[0].transform.Find("Go").gameObject);
		BoostShop();
		Boosters(field);
	}

	/// <summary>
	/// The in-level boosters: on the HUD the spoon and the hand, each opening its page while the profile holds one (the
	/// spoon's page crushes the slot picked, the hand's swaps the two chips swiped, each with its animation); on the level
	/// popup, before a level, the start-up boosters (bombs, ladybird, rainbow), each put in the bag and started with the level.
	/// </summary>
	static void Boosters(Transform field)
	{
		foreach (var name in new[] { "Spoon", "Hand" })
		{
			var button = Make.Add<BoosterButton>(Make.Obj(name, field));
			button.boosterName = name.ToLower();
			button.pageName = name == "Spoon" ? nameof(BoosterCut) : nameof(BoosterSwitch);
			Panel<CPanel>(button.pageName, p =>
			{
				var animation = Make.Add<Animation>(Make.Obj(name, p));
				animation.clip = new AnimationClip(name, 1f);
				// Each page holds its booster's button (BoosterCut's RequireComponent, BoosterSwitch's field), whose click leaves it.
				var back = Make.Add<BoosterButton>(p.gameObject);
				back.boosterName = button.boosterName;
				back.pageName = button.pageName;
				if (name == "Spoon")
					Make.Add<BoosterCut>(p.gameObject).spoon = animation;
				else
					Make.Add<BoosterSwitch>(p.gameObject).hand = animation;
			});
		}
		var popup = ui.GetPage("LevelSelectedPopup").panels[0].transform;
		foreach (var type in new[] { typeof(SUBoosterBombs), typeof(SUBoosterLadybird), typeof(SUBoosterRainbow) })
		{
			var name = type.Name.Substring("SUBooster".Length);
			var button = Make.Add<SUBoosterButton>(Make.Obj(name, popup));
			button.boosterName = name.ToLower();
			button.selectedMark = Make.Obj("Selected", button.transform);
			button.booster = Prefabs.Booster(type);
		}
	}

	/// <summary>
	/// The boost shop: the boost's icon, title and description, and two packages (price, amount, icon, Buy) of the prices
	/// the shop sells each boost at; Close hides it.
	/// </summary>
	static void BoostShop()
	{
		var boosts = Enum.GetValues(typeof(Boost)).Cast<Boost>().ToList();
		Panel<BoostShopPopup>(nameof(BoostShopPopup), p =>
		{
			var shop = p.GetComponent<BoostShopPopup>();
			shop.BoostIconImagesToSwap = new[] { Make.Obj("Icon", p, typeof(Image)).GetComponent<Image>() };
			shop.Title = Make.Add<Localize>(Make.Text("Title", p, "").gameObject);
			shop.Description = Make.Add<Localize>(Make.Text("Description", p, "").gameObject);
			shop.TitleLocalization = boosts.Select(b => new BoostShopPopup.BoostLocalization { Boost = b, LocKey = "BoostTitle_" + b }).ToList();
			shop.DescriptionLocalization = boosts.Select(b => new BoostShopPopup.BoostLocalization { Boost = b, LocKey = "BoostDescription_" + b }).ToList();
			shop.PackagePricesAndValues = boosts.Select(b => new BoostShopPopup.PackageData
			{
				Boost = b,
				Prices = new List<BoostShopPopup.PriceAndAmount> { new BoostShopPopup.PriceAndAmount { Price = 3, Amount = 1 }, new BoostShopPopup.PriceAndAmount { Price = 8, Amount = 3 } },
			}).ToList();
			for (int i = 1; i <= 2; i++)
			{
				var package = Make.Add<BoostPackage>(Make.Obj("Package" + i, p));
				package.Price = Make.Obj("Price", package.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
				package.Amount = Make.Obj("Amount", package.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
				package.BoostIcon = Make.Obj("Icon", package.transform, typeof(Image)).GetComponent<Image>();
				Make.Button("Buy", package.transform, package.OnBuyButtonPress);
				shop.PackagesUIObjects.Add(package);
			}
			Make.Button("Close", p, shop.CloseScreen);
		});
	}

	/// <summary>
	/// The superfood meter: its fill, a filled and an unfilled icon per character (the filled one is where the zap starts),
	/// and its animator, whose "full" animation tells it to zap. The boost assistant plays the boosts' intros on it.
	/// </summary>
	static void Meter(Transform field)
	{
		var meter = Make.Obj("SuperfoodMeter", field, typeof(Animator));
		var creator = Make.Add<SuperfoodCreator>(meter);
		creator.MeterFillImage = Make.Obj("Fill", meter.transform, typeof(Image)).GetComponent<Image>();
		creator.CharacterIcons = Enum.GetValues(typeof(TBCharacter.ECharacter)).Cast<TBCharacter.ECharacter>().Skip(1)
			.Select(id => new SuperfoodCreator.CharacterIconAssociation
			{
				Character = id, UnfilledIcon = Make.Obj(id + "Unfilled", meter.transform), FilledIcon = Make.Obj(id + "Filled", meter.transform),
			}).ToArray();
		meter.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
			.AddParameter("SuperfoodMeterFull", AnimatorControllerParameterType.Trigger).AddParameter("InResetState", AnimatorControllerParameterType.Bool)
			.AddState("Idle", loop: true).AddState("Full", Prefabs.Clip("Full", 0.3f, "SetReadyForZap"))
			.AddTransition(null, "Full", "SuperfoodMeterFull").AddTransition("Full", "Idle");
		// The scene's reference from the boost assistant (in the core prefab, made first) to the meter.
		MonoService<BoostsAssistant>.Instance.SuperfoodMeterCreator = creator;
		// The boosts' intros start where they show and fly (the superfood boosts) to the meter, whose impact plays there.
		creator.BoostIntroStartPositions = Enum.GetNames(typeof(Boost)).Select(name => Make.Obj(name + "Intro", meter.transform).AddComponent<RectTransform>()).ToArray();
		creator.BoostImpactMeterFx = Make.Obj("BoostImpact", meter.transform).transform;
		creator.BoostIntrosFlyData = new[] { Boost.DoubleSuperFood, Boost.Megafood }
			.Select(boost => new SuperfoodCreator.FlyingBoostData
			{
				BoostType = boost, isFlyTometer = true, endScale = 1f, flyDuration = 0.5f,
				VelocityXCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)), VelocityYCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)),
			}).ToList();
	}
}
