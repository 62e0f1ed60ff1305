// The board's blockers, the characters with their minigames, superfood and the boosts' pieces, in their plainest working
// form: each prefab holds the children, components and fields its class reads; art is blank.
using System;
using System.Linq;
using Boosts;
using SharedCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Prefabs
{
	static partial void PiecesPrefabs()
	{
		// Blocks (level data names them by prefab name).
		Piece("Basket", ResourceCategory.Blocks, Basket);
		Piece("Multiplier", ResourceCategory.Blocks, Multiplier);
		Piece("Cannon", ResourceCategory.Blocks, Cannon);
		Piece("Vault", ResourceCategory.Blocks, Vault);
		Piece("FoodFight", ResourceCategory.Blocks, () => Make.Prefab("FoodFight", typeof(FoodFightBlock), typeof(SpriteRenderer)));
		// Chips placed by power id: coffee sacks and jam barrels that a match of three merges, sour drops and their merge.
		Piece("CoffeeSack", ResourceCategory.SpecialChips, CoffeeSack);
		Piece("JamBarrel", ResourceCategory.SpecialChips, JamBarrel);
		Piece("SourDrop", ResourceCategory.SpecialChips, () => SourDrop("SourDrop", 11));
		Piece("SourDropCombined", ResourceCategory.SpecialChips, () => SourDrop("SourDropCombined", 20));
		// What the code takes by name alone (ContentAssistant.GetItem/GetPooledItem(name)): filed with the effects.
		Piece("DropCell", ResourceCategory.Effects, DropCell);
		foreach (var name in new[] { "DropCombinePrimary", "DropCombineSecondary" })
			Piece(name, ResourceCategory.Effects, () => PieceChip(name, 0, typeof(ChipCollector)));
		Piece(FoodFightCollector.FoodFightAnimationAssetName, ResourceCategory.Effects, () => Effect(FoodFightCollector.FoodFightAnimationAssetName, "FadeOut", typeof(ChipColorBroadcaster)));
		// The vault shows its prize as a chip of the prize's kind and colour.
		foreach (var color in new[] { "Red", "Green", "Blue", "Yellow", "Purple", "Orange" })
			Piece("FoodChip" + color, ResourceCategory.Effects, () => PieceChip("FoodChip" + color, 0, typeof(ChipCollector)));
		// Effects the pieces take from their pools.
		Pool("MultiplierChipGlow", () => PlayOnce("MultiplierChipGlow"));
		Pool("Multiplier_RisingNumber", () =>
		{
			var callout = Make.Prefab("Multiplier_RisingNumber", typeof(MultiplierCallout), typeof(ChipColorBroadcaster));
			callout.GetComponent<MultiplierCallout>().broadcaster = callout.GetComponent<ChipColorBroadcaster>();
			callout.GetComponent<MultiplierCallout>().text = Make.Obj("Text", callout.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
			return callout;
		});
		Pool("VaultAnythingChip", () =>
		{
			var chip = Make.Prefab("VaultAnythingChip", typeof(VaultBlockFlyTowardChip));
			chip.GetComponent<VaultBlockFlyTowardChip>().VaultTrailEmiter = Make.Obj("Trail", chip.transform);
			return chip;
		});
		// A prize's target tile lights until its chip lands; the outro then ends it (back to its pool).
		Pool("VaultBlockTileHighlight", () =>
		{
			var highlight = Make.Prefab("VaultBlockTileHighlight", typeof(VaultHighlightFx), typeof(Animator), typeof(AnimationEvents));
			highlight.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
				.AddParameter("BeginOutro", AnimatorControllerParameterType.Trigger).AddState("Idle", loop: true)
				.AddState("BeginOutro", Clip("BeginOutro", 0.3f, "DestroySelf")).AddTransition(null, "BeginOutro", "BeginOutro");
			highlight.GetComponent<AnimationEvents>().recycleAnimation = "Idle";
			return highlight;
		});

		// The characters (Resources "Characters/<id>"), the superfood the meter zaps in for them, and the megafood.
		foreach (TBCharacter.ECharacter id in Enum.GetValues(typeof(TBCharacter.ECharacter)))
			if (id != TBCharacter.ECharacter.None)
				Engine.RegisterResource(ResourceCategory.Characters + "/" + id, () => Character(id));
		Piece("SuperFood", ResourceCategory.SuperFoods, () => Superfood("SuperFood", (int)SuperfoodAttribute.ChipType.SuperFood));
		Piece("NorvedexFood", ResourceCategory.NorvedexFoods, () => Superfood("NorvedexFood", (int)SuperfoodAttribute.ChipType.NorvedexFood));
		Pool("TargetZap", () => Make.Prefab("TargetZap"));
		// The effects the minigames take from their pools by name (Dozer's fireball and fire, Frank's impact).
		foreach (var name in new[] { "DozerFireColumn", "MTLActivate_DozerMinigame", "DozerFireBall_MixM4H", "DozerFireBall_MixM4V", "DozerFireBall_MixMTL", CanonballExplosion.ImpactName, CanonballExplosion.ImpactTileName })
			Pool(name, () => PlayOnce(name));
		Pool("DozerFireballFinal", () =>
		{
			var fireball = Make.Prefab("DozerFireballFinal");
			Make.Obj("FireballHolder", fireball.transform);
			return fireball;
		});
		// The boosts: a button per boost on the boost screen (UI/Boosts<character>), the shooting star's cherry chips and
		// their creation, the boosts' intros flying to the meter and its impact.
		foreach (TBCharacter.ECharacter id in Enum.GetValues(typeof(TBCharacter.ECharacter)))
		{
			Engine.RegisterResource("UI/Boosts" + id, () => BoostButtons(id));
			foreach (var intro in new[] { "BoostDoubleSuperfood", "BoostMegafood", "BoostShootingStar" })
				Engine.RegisterResource(ResourceCategory.Boosts + "/" + intro + id + "Intro", () => Make.Prefab(intro + id + "Intro"));
		}
		Piece("CherryChip", ResourceCategory.CherryChips, () => Based(PieceChip("CherryChip", 10, typeof(ChipCollector))));
		Piece("BonusChip_Creation", ResourceCategory.Effects, () => PlayOnce("BonusChip_Creation", typeof(ChipColorBroadcaster)));
		Engine.RegisterResource(ResourceCategory.Effects + "/BoostImpactMeterFx", () => Make.Prefab("BoostImpactMeterFx"));
		// The tutorials' popup: a character's picture each, its line, and Next, which dismisses it.
		Pool("TutorialPopup", () =>
		{
			var popup = Make.Prefab("TutorialPopup", typeof(RectTransform), typeof(TutorialPopup));
			var tutorial = popup.GetComponent<TutorialPopup>();
			tutorial.textUI = Make.Text("Text", popup.transform, "");
			tutorial.LocalizeText = Make.Add<I2.Loc.Localize>(tutorial.textUI.gameObject);
			tutorial.nextButton = Make.Button("Next", popup.transform, tutorial.DismissTutorial).gameObject;
			tutorial.breckyVisible = Make.Obj("Brecky", popup.transform);
			tutorial.dozerVisible = Make.Obj("Dozer", popup.transform);
			tutorial.frankVisible = Make.Obj("Frank", popup.transform);
			tutorial.fritzVisible = Make.Obj("Fritz", popup.transform);
			tutorial.gregVisible = Make.Obj("Grrreg", popup.transform);
			tutorial.rudyVisible = Make.Obj("Rudy", popup.transform);
			return popup;
		});
		// The ladybird booster's ladybirds, one per chip colour, each a slot it crushes.
		foreach (var color in Chip.colors)
			Piece("Ladybird" + color, ResourceCategory.Effects, () => Make.Prefab("Ladybird" + color, typeof(Slot)));
	}

	/// <summary>The level the boosts unlock on: the boost screen shows from its first play on.</summary>
	const int BoostsUnlockLevel = 13;

	static partial void CorePieces(Transform core)
	{
		// The boosts the assistant offers, each of its type, unlocked on the same level.
		var assistant = core.Find("BoostsAssistant").GetComponent<BoostsAssistant>();
		foreach (var (type, kind) in new[] { (typeof(DoubleSuperFoodBoost), Boost.DoubleSuperFood), (typeof(MegafoodBoost), Boost.Megafood), (typeof(ShootingStarBoost), Boost.ShootingStar) })
		{
			var boost = (BaseBoost)assistant.gameObject.AddComponent(type);
			boost.BoostType = kind;
			boost.UnlockLevel = BoostsUnlockLevel;
			assistant.Boosts.Add(boost);
		}
		// What the superfood meter adds per match (pattern name up to its first "_"), per cascade step, per mix of two specials
		// (and of a colour bomb with a plain chip).
		core.Find("TBDataAssistant").GetComponent<TBDataAssistant>().SuperfoodMeterValues = new[]
		{
			Pair("M3", 50), Pair("M4", 75), Pair("MTL", 75), Pair("M5", 100),
			Pair("Cascade0", 0), Pair("Cascade1", 10), Pair("Cascade2", 20), Pair("Cascade3", 30),
			Pair("M4+M4", 60), Pair("M4+MTL", 70), Pair("MTL+MTL", 80), Pair("M5+M4", 90), Pair("M5+MTL", 100), Pair("M5+M5", 100), Pair("M5+SuperFood", 100), Pair("M5+NorvedexFood", 100),
			Pair("M5+SimpleChip", 100),
		};
	}

	static DataAssistant.StringIntPair Pair(string key, int value)
	{
		return new DataAssistant.StringIntPair { Key = key, Value = value };
	}

	/// <summary>
	/// A level's character: its animator (the "ActivateAbility" state tells InLevelCharacterAnimator the ability may go on),
	/// bounds, mouth (with the midpoint the food flies past) and the minigame its ability runs.
	/// </summary>
	static GameObject Character(TBCharacter.ECharacter id)
	{
		var go = Make.Prefab(id.ToString(), typeof(TBCharacter));
		var character = go.GetComponent<TBCharacter>();
		Make.Set(character, "_characterId", id);
		character.FavoriteColor = TBCharacter.CharacterColorMap[id];
		character.bounds = Make.Obj("Bounds", go.transform, typeof(BoxCollider)).GetComponent<BoxCollider>();
		character.MouthTarget = Make.Obj("Mouth", go.transform).transform;
		Make.Obj("Midpoint", character.MouthTarget);
		var body = Make.Obj("Body", go.transform, typeof(Animator), typeof(InLevelCharacterAnimator));
		var ability = new[] { "SetAbilityTriggerable" };
		character.minigamePrefab = Minigame(id, body, ref ability);
		body.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
			.AddParameter("ActivateAbility", AnimatorControllerParameterType.Trigger)
			.AddState("Idle", tag: "Idle", loop: true).AddState("ActivateAbility", Clip("ActivateAbility", 0.5f, ability))
			.AddTransition(null, "ActivateAbility", "ActivateAbility").AddTransition("ActivateAbility", "Idle");
		character.CharacterAnimator = body.GetComponent<InLevelCharacterAnimator>();
		return go;
	}

	/// <summary>The minigame prefab of the character's ability, with what it takes from the character's body and animation.</summary>
	static GameObject Minigame(TBCharacter.ECharacter id, GameObject body, ref string[] ability)
	{
		switch (id)
		{
			case TBCharacter.ECharacter.Brecky:
			{
				// Brecky throws umami bombs into the picnic baskets: her ability takes a bomb in hand and lets it go.
				var spawn = Make.Add<SpawnEffect>(body);
				spawn.target = body.transform;
				spawn.prefab = Make.Prefab("UmamiBomb", typeof(MeshRenderer), typeof(TrailRenderer));
				ability = ability.Concat(new[] { "PoolRetrieveEvent", "UnparentRecentObject" }).ToArray();
				var minigame = Make.Prefab("PicnicBasketMinigame", typeof(PicnicBasketMinigame));
				minigame.GetComponent<PicnicBasketMinigame>().explodePrefab = PlayOnce("UmamiBombExplosion");
				return minigame;
			}
			case TBCharacter.ECharacter.Dozer:
			{
				// Dozer throws fireballs up the columns into the food fight frosting.
				var minigame = Make.Prefab("FoodFightTargetMinigame", typeof(FoodFightTargetMinigame));
				var dozer = minigame.GetComponent<FoodFightTargetMinigame>();
				dozer.effectHolder = Make.Obj("Effects", minigame.transform).transform;
				dozer.fireColumnPrefabs = new[] { "DozerFireColumn" };
				return minigame;
			}
			case TBCharacter.ECharacter.Frank:
			{
				// Frank flies off as a cannonball (his ability also tells the flight it may start) and crushes an area of
				// the board, as big as the superfood eaten.
				ability = ability.Concat(new[] { "SetSubAbilityTriggerable" }).ToArray();
				var minigame = Make.Prefab("CannonballMinigame", typeof(CannonballMinigame));
				var frank = minigame.GetComponent<CannonballMinigame>();
				frank.effectHolder = Make.Obj("Effects", minigame.transform).transform;
				frank.CannonballAreas = Enumerable.Range(0, 5).Select(eaten => new CannonballMinigame.CannonballArea { SuperfoodEaten = eaten, Width = 2 + eaten, height = 2 + eaten }).ToArray();
				return minigame;
			}
			case TBCharacter.ECharacter.Fritz:
			{
				// Fritz shocks chips with lightning: a bolt to each target, whose highlight crushes it as it clears.
				var minigame = Make.Prefab("ShockMinigame", typeof(ShockMinigame));
				var fritz = minigame.GetComponent<ShockMinigame>();
				var bolt = Make.Prefab("LightningBolt", typeof(SugarShockLightning), typeof(Animator));
				bolt.GetComponent<SugarShockLightning>().StartPoint = Make.Obj("Start", bolt.transform);
				bolt.GetComponent<SugarShockLightning>().EndPoint = Make.Obj("End", bolt.transform);
				bolt.GetComponent<Animator>().runtimeAnimatorController = Clears(SugarShockLightning.ClearLightningAnimKey, "AnimationEnded");
				fritz.LightningBoltPrefab = bolt;
				var highlight = Make.Prefab("ShockTileHighlight", typeof(SugarShockTileHighlight), typeof(Animator));
				highlight.GetComponent<SugarShockTileHighlight>().AnimationController = highlight.GetComponent<Animator>();
				highlight.GetComponent<Animator>().runtimeAnimatorController = Clears(SugarShockTileHighlight.ClearHighlightTrigger, "CrushSlot", "AnimationsEnded");
				fritz.ShockTileHighlightPrefab = highlight;
				return minigame;
			}
			case TBCharacter.ECharacter.Grrreg:
			{
				// Grrreg jumps below the board and chomps the highlighted chips (coffee beans first).
				var minigame = Make.Prefab("NorvedexChompMinigame", typeof(NorvedexChompMinigame));
				var grrreg = minigame.GetComponent<NorvedexChompMinigame>();
				grrreg.highlightsParent = Make.Obj("Highlights", minigame.transform);
				grrreg.TileHighlightPrefab = Effect("ChompHighlight", "BeginOutro");
				return minigame;
			}
			case TBCharacter.ECharacter.Rudy:
			{
				// Rudy flies over the board and picks targets (sour drops first), crushed when he lands.
				var minigame = Make.Prefab("SelectTargetMinigame", typeof(SelectTargetMinigame));
				var rudy = minigame.GetComponent<SelectTargetMinigame>();
				rudy.effectHolder = Make.Obj("Effects", minigame.transform).transform;
				rudy.SelectedOverlayFxPrefab = Make.Prefab("SelectedOverlay");
				return minigame;
			}
			default:
				return null;
		}
	}

	/// <summary>An animator that idles until the trigger, then plays a clip calling these methods, and idles again.</summary>
	static RuntimeAnimatorController Clears(string trigger, params string[] events)
	{
		return new RuntimeAnimatorController().AddParameter(trigger, AnimatorControllerParameterType.Trigger)
			.AddState("Idle", loop: true).AddState("Clear", Clip("Clear", 0.3f, events)).AddTransition(null, "Clear", trigger).AddTransition("Clear", "Idle");
	}

	/// <summary>
	/// An effect that plays once when it comes out of its pool: it tells its AnimationEvents "Done" and goes back; its
	/// recycle animation starts it over.
	/// </summary>
	static GameObject PlayOnce(string name, params Type[] more)
	{
		var effect = Make.Prefab(name, new[] { typeof(Animator), typeof(AnimationEvents) }.Concat(more).ToArray());
		effect.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
			.AddState("Play", Clip("Play", 0.3f, "NotifyTrigger:Done", "DestroySelf")).AddState("Done", loop: true).AddTransition("Play", "Done");
		effect.GetComponent<AnimationEvents>().recycleAnimation = "Play";
		return effect;
	}

	/// <summary>
	/// Superfood: a chip of the character's colour that the character eats when it is matched, and that mixes with a colour
	/// bomb. Its effects with one, as the colour bomb has its own: the mix, which ends itself; the crush, whose start holds
	/// the character's zaps until it tells "Ready" (the chips that the mix set falling have landed) and which ends when
	/// the mix is done.
	/// </summary>
	static GameObject Superfood(string name, int powerId)
	{
		var chip = Based(PieceChip(name, powerId, typeof(SuperfoodCollector), typeof(SuperfoodAttribute)));
		var food = chip.GetComponent<SuperfoodAttribute>();
		food.m5MixEffectVertical = Effect(name + "M5MixVertical");
		food.m5BottomMixHorizontal = Effect(name + "M5MixHorizontal");
		food.m5CrushEffect = Make.Prefab(name + "M5Crush", typeof(Animator), typeof(AnimationEvents));
		food.m5CrushEffect.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
			.AddParameter("Done", AnimatorControllerParameterType.Bool).AddState("Start", Clip("Start", 0.5f, "NotifyTrigger:Ready"))
			.AddState("Hold", loop: true).AddState("End", Clip("End", 0.3f, "DestroySelf"))
			.AddTransition("Start", "Hold").AddTransition("Hold", "End", "Done", 1);
		food.m5CrushEffect.GetComponent<AnimationEvents>().recycleAnimation = "Start";
		return chip;
	}

	/// <summary>A start-up booster's object: started with a level, it spends its charge and works through the level.</summary>
	public static GameObject Booster(Type type)
	{
		return Make.Prefab(type.Name, type);
	}

	/// <summary>The chip with the plain chip its look is made from where it flies away as a copy.</summary>
	static GameObject Based(GameObject chip)
	{
		chip.GetComponent<Chip>().BaseChip = Resources.Load<GameObject>(ResourceCategory.Items + "/SimpleChip");
		return chip;
	}

	/// <summary>
	/// The boost screen's buttons for a character's level: per boost its animator, a variant per state (named and labelled
	/// after it), the box offering more, the counter and the colour icon.
	/// </summary>
	static GameObject BoostButtons(TBCharacter.ECharacter id)
	{
		var buttons = Make.Prefab("Boosts" + id);
		foreach (Boost type in Enum.GetValues(typeof(Boost)))
		{
			var item = Make.Add<BoostUIItem>(Make.Obj(type.ToString(), buttons.transform, typeof(Animator)));
			item.BoostType = type;
			item.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController().AddParameter("State", AnimatorControllerParameterType.Int)
				.AddParameter("EmptyPressed", AnimatorControllerParameterType.Trigger).AddParameter("ActivePressed", AnimatorControllerParameterType.Trigger)
				.AddState("Idle", loop: true);
			item.BoosterVariants = Enum.GetValues(typeof(BoostState)).Cast<BoostState>()
				.Select(state => new BoosterVariant { State = state, GameObject = Make.Text(state.ToString(), item.transform, state.ToString()).gameObject }).ToArray();
			item.BxAddBoost = Make.Obj("Add", item.transform);
			item.AmmountCounters = new[] { Make.Obj("Amount", item.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>() };
			item.BoostColorIcons = new[] { Make.Obj("Icon", item.transform, typeof(Image)).GetComponent<Image>() };
		}
		return buttons;
	}

	/// <summary>An animation clip of that length whose events call these methods (name, or name:string argument) at its end.</summary>
	public static AnimationClip Clip(string name, float length, params string[] events)
	{
		var clip = new AnimationClip(name, length);
		foreach (var e in events)
		{
			var parts = e.Split(':');
			clip.AddEvent(new AnimationEvent { time = length, functionName = parts[0], stringParameter = parts.Length > 1 ? parts[1] : null });
		}
		return clip;
	}

	/// <summary>An object whose animator idles and, on the trigger, plays it once.</summary>
	static GameObject Effect(string name, string trigger, params Type[] components)
	{
		var effect = Make.Prefab(name, components.Concat(new[] { typeof(Animator) }).ToArray());
		effect.GetComponent<Animator>().runtimeAnimatorController = OneShot(trigger);
		return effect;
	}

	static RuntimeAnimatorController OneShot(string trigger)
	{
		return new RuntimeAnimatorController().AddParameter(trigger, AnimatorControllerParameterType.Trigger)
			.AddState("Idle", loop: true).AddState(trigger).AddTransition(null, trigger, trigger).AddTransition(trigger, "Idle");
	}

	/// <summary>A chip of this type and power id with its collector, view and animator (as the plain chips have), and more.</summary>
	static GameObject PieceChip(string name, int powerId, Type collector, params Type[] more)
	{
		var chip = Make.Prefab(name, new[] { more.FirstOrDefault(t => typeof(Chip).IsAssignableFrom(t)) ?? typeof(Chip), collector, typeof(ChipViewComponent), typeof(SpriteRenderer), typeof(Animator) }
			.Concat(more.Where(t => !typeof(Chip).IsAssignableFrom(t))).ToArray());
		chip.GetComponent<Chip>().chipType = name;
		chip.GetComponent<Chip>().PowerId = powerId;
		chip.GetComponent<Animator>().runtimeAnimatorController = ChipAnimator;
		return chip;
	}

	/// <summary>
	/// A picnic basket: its one-cell view (shown by the block's layout) wakes the block through LoadOnEnable; the view's
	/// animator plays "Destroy" when the block sets it, the "Target" child is where chips fly in, the label its level.
	/// </summary>
	static GameObject Basket()
	{
		var basket = Make.Prefab("Basket", typeof(BasketBlock));
		var view = Make.Obj("View", basket.transform, typeof(LoadOnEnable), typeof(Animator));
		view.SetActive(false);
		view.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
			.AddParameter("Activate", AnimatorControllerParameterType.Bool).AddParameter("Crush", AnimatorControllerParameterType.Bool)
			.AddParameter("Destroy", AnimatorControllerParameterType.Bool)
			.AddState("Idle", loop: true).AddState("Destroy", loop: true).AddTransition("Idle", "Destroy", "Destroy", 1);
		Make.Obj("Target", view.transform);
		Make.Obj("Level", view.transform, typeof(TextMeshPro));
		basket.GetComponent<BasketBlock>().layoutViews.Add(new IBlock.BlockViews { layoutId = "_0", view = view });
		return basket;
	}

	/// <summary>A multiplier: its view holds a wall per side, the colour broadcaster and the animator it triggers.</summary>
	static GameObject Multiplier()
	{
		var multiplier = Make.Prefab("Multiplier", typeof(global::Multiplier));
		var view = Make.Add<MultiplierView>(Make.Obj("View", multiplier.transform, typeof(ChipColorBroadcaster), typeof(Animator)));
		view.wallLeftView = Make.Obj("WallLeft", view.transform);
		view.wallRightView = Make.Obj("WallRight", view.transform);
		view.wallTopView = Make.Obj("WallTop", view.transform);
		view.wallBottomView = Make.Obj("WallBottom", view.transform);
		view.broadcaster = view.GetComponent<ChipColorBroadcaster>();
		view.anim = view.GetComponent<Animator>();
		view.anim.runtimeAnimatorController = OneShot("Activate");
		return multiplier;
	}

	/// <summary>
	/// A jam cannon spreading jam: a view per number of active sides, each with its animator (prime, fire, destroy, each
	/// telling the end through its AnimationEvents), rotation sprite, charge counter and turret.
	/// </summary>
	static GameObject Cannon()
	{
		var cannon = Make.Prefab("Cannon", typeof(global::Cannon));
		cannon.GetComponent<global::Cannon>().underToSpread = new BoardData.UnderData { Id = "Jam" };
		var view = Make.Add<CannonView>(Make.Obj("View", cannon.transform));
		var controller = new RuntimeAnimatorController().AddState("Idle", loop: true);
		foreach (var step in new[] { "PrimeCannon:PrimeIntroFinished", "FireCannon:FiringTrigger", "DestroyCannon:DestructionFinished" })
		{
			var parts = step.Split(':');
			controller.AddParameter(parts[0], AnimatorControllerParameterType.Trigger).AddState(parts[0], Clip(parts[0], 0.3f, "NotifyTrigger:" + parts[1]))
				.AddTransition(null, parts[0], parts[0]).AddTransition(parts[0], "Idle");
		}
		view.ViewChildren = Enumerable.Range(1, 4).Select(sides =>
		{
			var child = Make.Obj("Sides" + sides, view.transform, typeof(Animator), typeof(AnimationEvents));
			child.GetComponent<Animator>().runtimeAnimatorController = controller;
			return new CannonView.CannonViewAttributes
			{
				Name = child.name, SidesCount = sides, ViewChildGameObject = child, Animator = child.GetComponent<Animator>(),
				RotationSprite = Make.Obj("Rotation", child.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>(),
				ChargeCounter = Make.Obj("Charges", child.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>(),
				RotatableChildren = new[] { Make.Obj("Turret", child.transform).transform },
			};
		}).ToArray();
		return cannon;
	}

	/// <summary>
	/// A vault: its one-cell view's animator opens on "ReleaseContent" (swapping in the prize's look), and on
	/// "PlayClearence" tells its AnimationEvents "Destroy"; the prize chips fly from FlyingChipsRoot.
	/// </summary>
	static GameObject Vault()
	{
		var vault = Make.Prefab("Vault", typeof(VaultBlock));
		var block = vault.GetComponent<VaultBlock>();
		block.FlyingChipsRoot = Make.Obj("FlyingChips", vault.transform).transform;
		var view = Make.Obj("View", vault.transform, typeof(Animator), typeof(AnimationEvents), typeof(VaultBlockAnimationEvents));
		view.SetActive(false);
		view.GetComponent<VaultBlockAnimationEvents>().VaultBlock = block;
		view.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
			.AddParameter("Level", AnimatorControllerParameterType.Int).AddParameter("Prizes", AnimatorControllerParameterType.Int)
			.AddParameter("ReleaseContent", AnimatorControllerParameterType.Trigger).AddParameter("PlayClearence", AnimatorControllerParameterType.Trigger)
			.AddState("Idle", loop: true).AddState("Open", Clip("Open", 0.3f, "OnAnimationSwapChipColors")).AddState("Opened", loop: true)
			.AddState("Clearence", Clip("Clearence", 0.3f, "NotifyTrigger:Destroy")).AddState("Cleared", loop: true)
			.AddTransition("Idle", "Open", "ReleaseContent").AddTransition("Open", "Opened").AddTransition("Opened", "Clearence", "PlayClearence")
			.AddTransition("Clearence", "Cleared");
		block.layoutViews.Add(new IBlock.BlockViews { layoutId = "_0", view = view });
		return vault;
	}

	/// <summary>
	/// A coffee sack: a match of three merges the sacks into one, whose destroy animation tells "CreateBean"; the child
	/// "Sack" holds that animator and its AnimationEvents.
	/// </summary>
	static GameObject CoffeeSack()
	{
		var chip = PieceChip("CoffeeSack", 30, typeof(CoffeeSackCollector), typeof(CoffeeSackAttribute), typeof(CoffeeSackMatchReactor));
		var sack = Make.Obj("Sack", chip.transform, typeof(Animator), typeof(AnimationEvents));
		var animator = sack.GetComponent<Animator>();
		animator.runtimeAnimatorController = new RuntimeAnimatorController()
			.AddParameter("Merge", AnimatorControllerParameterType.Trigger).AddParameter("Destroy", AnimatorControllerParameterType.Trigger)
			.AddState("Idle", loop: true).AddState("Merge", loop: true).AddState("Destroy", Clip("Destroy", 0.3f, "NotifyTrigger:CreateBean"))
			.AddTransition(null, "Merge", "Merge").AddTransition(null, "Destroy", "Destroy");
		chip.GetComponent<CoffeeSackCollector>().CoffeeSackAnimator = animator;
		chip.GetComponent<CoffeeSackAttribute>().CoffeeSackAnimator = animator;
		chip.GetComponent<CoffeeSackAttribute>().AnimEvents = sack.GetComponent<AnimationEvents>();
		chip.GetComponent<Chip>().MatchableProperties.Add(Chip.MatchableAxes.CoffeeSack);
		return chip;
	}

	/// <summary>
	/// A jam barrel: a match of three breaks the barrels; the first child's animator plays "Die", telling "Spawn" (jam under
	/// the barrel) and "Continue" (the slot goes on) before "Destroy".
	/// </summary>
	static GameObject JamBarrel()
	{
		var chip = PieceChip("JamBarrel", 31, typeof(JamBarrelCollector), typeof(JamBarrelAttribute), typeof(JamBarrelMatchReactor));
		chip.GetComponent<JamBarrelAttribute>().UnderData = new BoardData.UnderData { Id = "Jam" };
		chip.GetComponent<Chip>().MatchableProperties.Add(Chip.MatchableAxes.JamBarrel);
		var barrel = Make.Obj("Barrel", chip.transform, typeof(Animator), typeof(AnimationEvents));
		barrel.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController().AddParameter("Die", AnimatorControllerParameterType.Trigger)
			.AddState("Idle", loop: true).AddState("Die", Clip("Die", 0.3f, "NotifyTrigger:Spawn", "NotifyTrigger:Continue")).AddState("Destroy", loop: true)
			.AddTransition(null, "Die", "Die").AddTransition("Die", "Destroy");
		return chip;
	}

	/// <summary>A sour drop: it falls to a drop cell and is collected there; two side by side merge (SourDropMatchReactor).</summary>
	static GameObject SourDrop(string name, int powerId)
	{
		var chip = PieceChip(name, powerId, typeof(DropChipCollector), typeof(DropCombineChip), typeof(SourDropMatchReactor));
		chip.GetComponent<Chip>().MatchableProperties.Add(Chip.MatchableAxes.CombinableDrop);
		return chip;
	}

	/// <summary>The drop marker a drop slot gets: its content turned to the gravity, with the multiplier's label.</summary>
	static GameObject DropCell()
	{
		var cell = Make.Prefab("DropCell", typeof(DropCell));
		var content = Make.Obj("Content", cell.transform, typeof(Canvas));
		Make.Set(cell.GetComponent<DropCell>(), "ContentContainer", content.GetComponent<Canvas>());
		Make.Set(cell.GetComponent<DropCell>(), "DropMultiplierLabel", Make.Text("Multiplier", content.transform, ""));
		return cell;
	}
}
