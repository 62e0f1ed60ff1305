// The prefabs, in their plainest working form: the core prefab the "Game" scene's Game loads, and what the game loads
// from Resources by path ("Scripts/...", "<ResourceCategory>/<name>" through ContentAssistant).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class Prefabs
{
	/// <summary>The services the game reaches through MonoService&lt;T&gt;.Instance without creating them, one object each.</summary>
	static readonly Type[] Services =
	{
		typeof(BackendService), typeof(ProfileAssistant), typeof(TBSessionAssistant), typeof(Level), typeof(TBDataAssistant),
		typeof(RewardAssistant), typeof(LevelLoaderAssistant), typeof(ProjectParameters), typeof(AudioAssistant),
		typeof(TBLocalizationAssistant), typeof(AnalyticsAssistant), typeof(Boosts.BoostsAssistant), typeof(FacebookAssistant),
		typeof(SharedCore.AdService), typeof(GoldGiftAssistant), typeof(NotificationAssistant), typeof(LimitedTimeEventAssistant),
		typeof(ChallengeEventAssistant), typeof(LeaderboardAssistant), typeof(CascadeEmphaticManager),
		typeof(CharacterIntoScreenController), typeof(GameHelpAssistant), typeof(DropboxBrowser),
	};

	/// <summary>The shop's one product (its id and its store sku).</summary>
	public const string GoldPack = "tb_gold_1";

	/// <summary>Game.corePrefab: the services, instantiated under Game when it wakes.</summary>
	public static GameObject Core()
	{
		var core = Make.Prefab("Core");
		foreach (var type in Services)
			Make.Obj(type.Name, core.transform, type);
		// AudioAssistant plays music on its object's first AudioSource and effects on the second.
		var audio = core.transform.Find("AudioAssistant").gameObject;
		Make.Add<AudioSource>(audio);
		Make.Add<AudioSource>(audio);
		// The shop's catalogue (inspector lists): one pack of gold sold through the store.
		var store = Make.Add<StoreAssistant>(Make.Obj("StoreAssistant", core.transform));
		store.iaps.Add(new StoreAssistant.IAP { id = GoldPack, sku = GoldPack });
		store.items.Add(new StoreAssistant.ItemInfo { id = GoldPack, name = "Gold", goodCount = 10, usdPrice = 0.99f, packNumber = 1 });
		// What each area adds to the core prefab (Prefabs.<Area>.cs).
		CoreShell(core.transform);
		CoreCloud(core.transform);
		CoreLevel(core.transform);
		CorePieces(core.transform);
		CoreMap(core.transform);
		CoreEvents(core.transform);
		CoreSocial(core.transform);
		return core;
	}

	public static void Register()
	{
		Engine.RegisterResource("Scripts/ObjectPoolManager", PoolManager);
		foreach (var bubble in new[] { ScoreBubble.BubbleAssetName, ScoreBubble.BonusBubbleAssetName })
			Engine.RegisterResource("ObjectPoolPrefabs/" + bubble, () => Bubble(bubble));
		Engine.RegisterResource("Scripts/ScoreAssistant", () => Make.Prefab("ScoreAssistant", typeof(ScoreAssistant)));
		Engine.RegisterResource("Scripts/CutSceneManager", CutScenes);
		Engine.RegisterResource("Scripts/ContentAssistant", Content);
		foreach (var item in Items)
			Engine.RegisterResource(item.Value + "/" + item.Key, Item(item.Key));
		// What each area registers (Prefabs.<Area>.cs).
		ShellPrefabs();
		CloudPrefabs();
		LevelPrefabs();
		PiecesPrefabs();
		MapPrefabs();
		EventsPrefabs();
		SocialPrefabs();
	}

	static partial void CoreShell(Transform core);
	static partial void CoreCloud(Transform core);
	static partial void CoreLevel(Transform core);
	static partial void CorePieces(Transform core);
	static partial void CoreMap(Transform core);
	static partial void CoreEvents(Transform core);
	static partial void CoreSocial(Transform core);
	static partial void ShellPrefabs();
	static partial void CloudPrefabs();
	static partial void LevelPrefabs();
	static partial void PiecesPrefabs();
	static partial void MapPrefabs();
	static partial void EventsPrefabs();
	static partial void SocialPrefabs();

	/// <summary>A piece an area adds (Prefabs.&lt;Area&gt;.cs): registered under its category, and in ContentAssistant's lists.</summary>
	static void Piece(string name, ResourceCategory category, Func<UnityEngine.Object> make)
	{
		Items[name] = category;
		Engine.RegisterResource(category + "/" + name, make);
	}

	/// <summary>ObjectPoolManager with the pools the code takes items from by name (each loads its prefab from ObjectPoolPrefabs/).</summary>
	static UnityEngine.Object PoolManager()
	{
		var prefab = Make.Prefab("ObjectPoolManager", typeof(ObjectPoolManager));
		foreach (var bubble in new[] { ScoreBubble.BubbleAssetName, ScoreBubble.BonusBubbleAssetName })
			Make.Obj(bubble, prefab.transform, typeof(ObjectPool));
		foreach (var name in Pools)
			Make.Obj(name, prefab.transform, typeof(ObjectPool));
		return prefab;
	}

	/// <summary>The pools the areas add (Prefabs.&lt;Area&gt;.cs), each with its prefab under ObjectPoolPrefabs/.</summary>
	static readonly List<string> Pools = new List<string>();

	static void Pool(string name, Func<UnityEngine.Object> make)
	{
		if (!Pools.Contains(name))
			Pools.Add(name);
		Engine.RegisterResource("ObjectPoolPrefabs/" + name, make);
	}

	/// <summary>The pieces ContentAssistant makes by name, with the category (Resources folder) each sits in.</summary>
	static readonly Dictionary<string, ResourceCategory> Items = new Dictionary<string, ResourceCategory>
	{
		{ "Slot", ResourceCategory.Items },
		{ "SimpleChip", ResourceCategory.Items },
		{ "M4V", ResourceCategory.SpecialChips },
		{ "M4H", ResourceCategory.SpecialChips },
		{ "M5", ResourceCategory.SpecialChips },
		{ "MTL", ResourceCategory.SpecialChips },
		{ "Block", ResourceCategory.Blocks },
		{ "Ice", ResourceCategory.Blocks },
		{ "Jam", ResourceCategory.Unders },
	};

	static Func<UnityEngine.Object> Item(string name)
	{
		switch (name)
		{
			case "Slot":
				return () =>
				{
					var slot = Make.Prefab(name, typeof(Slot), typeof(SlotTeleport), typeof(BoxCollider2D), typeof(SpriteRenderer));
					slot.GetComponent<BoxCollider2D>().size = Vector2.one;
					return slot;
				};
			// A block fills its cell; ice covers the chip in it; jam lies under the chip.
			case "Block":
				return () => Make.Prefab(name, typeof(Block), typeof(SpriteRenderer));
			case "Ice":
				return () =>
				{
					var ice = Make.Prefab(name, typeof(Ice), typeof(SpriteRenderer));
					ice.GetComponent<Ice>().AllowsChipInSlot = true;
					return ice;
				};
			case "Jam":
				return () => Make.Prefab(name, typeof(Under), typeof(JamCollector), typeof(SpriteRenderer));
			default:
				// A chip of one colour (set when made): one collector, its view; power id 0 but for the specials.
				return () =>
				{
					var chip = Make.Prefab(name, typeof(Chip), typeof(ChipCollector), typeof(ChipViewComponent), typeof(SpriteRenderer), typeof(Animator));
					chip.GetComponent<Chip>().chipType = name;
					chip.GetComponent<Animator>().runtimeAnimatorController = ChipAnimator;
					// A special chip collected for a colour goal flies there as a copy of the plain chip's look.
					if (name != "SimpleChip")
						Based(chip);
					if (name == "M4V" || name == "M4H")
					{
						// The line bombs a match of four makes (power ids of the M4 patterns): crushed, they clear their column or row.
						chip.GetComponent<Chip>().PowerId = name == "M4V" ? 6 : 7;
						var bomb = Make.Add<LineBombAttribute>(chip);
						bomb.crushColumn = name == "M4V";
						bomb.crushRow = name == "M4H";
						// Swapped with a line bomb, it clears the row and the column of the swap; with a T or L bomb, three of each.
						foreach (var with in new[] { "M4V M4H", "MTL" })
						{
							var mix = Make.Add<LineBombAttribute>(chip);
							mix.triggerCondition = LineBombAttribute.ExplosionTiming.onMix;
							mix.crushRow = mix.crushColumn = true;
							mix.mixRequirement = with;
							mix.extraWidth = with == "MTL" ? 1 : 0;
						}
					}
					if (name == "M5")
					{
						// The colour bomb of a match of five: crushed, it zaps the chips of one colour; swapped with a chip or
						// a special (power ids 0, the T/L bomb's, the line bombs', its own), it mixes with it.
						chip.GetComponent<Chip>().PowerId = 8;
						var bomb = Make.Add<ColorCollectorAttribute>(chip);
						bomb.MixablePowerIds.AddRange(new[] { 0, 1, 6, 7, 8 });
						// Its effects: the activation, which ends itself; the zap it sends to each chip; a chip's tilt, which
						// the chip's view copies from the holder's "Chip" child until the holder ends itself.
						bomb.crushEffect = Effect("M5Activate");
						bomb.zapPrefab = Make.Prefab("M5Zap");
						bomb.chipTiltPrefab = Effect("M5ChipTilt");
						Make.Obj("Chip", bomb.chipTiltPrefab.transform);
					}
					if (name == "MTL")
					{
						// The bomb of a T or L match: crushed, it clears the 3x3 cells around it.
						chip.GetComponent<Chip>().PowerId = 1;
						var bomb = Make.Add<PatternBombAttribute>(chip);
						bomb.patternWidth = bomb.patternHeight = 3;
						for (int i = 0; i < 9; i++)
							bomb.damageDetails.Add(new DamageBehaviour(new Vector2(i % 3, i / 3)));
						// Swapped with another, it clears the 5x5 cells around the swap (the pattern's own size).
						var mix = Make.Add<PatternBombAttribute>(chip);
						mix.triggerCondition = PatternBombAttribute.ExplosionTiming.onMix;
						mix.mixRequirement = name;
						for (int i = 0; i < 25; i++)
							mix.damageDetails.Add(new DamageBehaviour(new Vector2(i % 5, i / 5)));
					}
					return chip;
				};
		}
	}

	/// <summary>An effect that plays once and ends itself (AnimationEvents.DestroySelf), from its start each time it is used.</summary>
	static GameObject Effect(string name)
	{
		var effect = Make.Prefab(name, typeof(Animator), typeof(SharedCore.AnimationEvents));
		var clip = new AnimationClip("Play", 0.3f);
		clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "DestroySelf" });
		effect.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController().AddState("Play", clip);
		effect.GetComponent<SharedCore.AnimationEvents>().recycleAnimation = "Play";
		return effect;
	}

	/// <summary>
	/// A chip's animator: it idles; "Die" plays the crush and ends in "Destroy", the state ChipCollector.Crush waits for;
	/// ChipViewComponent puts a recycled chip back through "ResetToDefault".
	/// </summary>
	static readonly RuntimeAnimatorController ChipAnimator = new RuntimeAnimatorController()
		.AddParameter("Die", AnimatorControllerParameterType.Trigger)
		.AddState("Idle", loop: true).AddState("ResetToDefault").AddState("Die").AddState("Destroy", loop: true)
		.AddTransition("ResetToDefault", "Idle").AddTransition(null, "Die", "Die").AddTransition("Die", "Destroy");

	/// <summary>ContentAssistant with its lists as the editor fills them: which category each piece is in, and the pieces by component.</summary>
	static UnityEngine.Object Content()
	{
		var prefab = Make.Prefab("ContentAssistant", typeof(ContentAssistant));
		var content = prefab.GetComponent<ContentAssistant>();
		// The game's blocks and unders: none in the shipped levels.
		var byType = new Dictionary<Type, List<KeyValuePair<string, ResourceCategory>>>
		{
			{ typeof(Chip), new List<KeyValuePair<string, ResourceCategory>>() },
			{ typeof(IBlock), new List<KeyValuePair<string, ResourceCategory>>() },
			{ typeof(Under), new List<KeyValuePair<string, ResourceCategory>>() },
		};
		foreach (var item in Items)
		{
			content.NameToCategory[item.Key] = item.Value;
			var type = item.Value == ResourceCategory.Blocks ? typeof(IBlock) : item.Value == ResourceCategory.Unders ? typeof(Under) : typeof(Chip);
			if (item.Key != "Slot" && item.Value != ResourceCategory.Effects)
				byType[type].Add(new KeyValuePair<string, ResourceCategory>(item.Key, item.Value));
		}
		content.ResourceTypes.Value = byType;
		return prefab;
	}

	/// <summary>CutSceneManager with the click button its steps wait on and the holder of the character UI.</summary>
	static UnityEngine.Object CutScenes()
	{
		var prefab = Make.Prefab("CutSceneManager", typeof(CutSceneManager));
		var manager = prefab.GetComponent<CutSceneManager>();
		manager.UICharacters = Make.Obj("UICharacters", prefab.transform);
		manager.skip_button = Make.Add<Button>(Make.Obj("SkipButton", prefab.transform));
		// A speech bubble per character (named after it), holding the bubble its character shows: its text and animation.
		manager.CharacterSpeech = Make.Add<CharacterSpeechManager>(Make.Obj("CharacterSpeech", manager.UICharacters.transform));
		manager.CharacterSpeech.speechBubbles = Enum.GetNames(typeof(TBCharacter.ECharacter)).Skip(1).Select(name =>
		{
			var speech = Make.Obj(name, manager.CharacterSpeech.transform);
			Make.Text("Text", Make.Obj("Bubble", speech.transform, typeof(Animation)).transform, "");
			return speech;
		}).ToArray();
		// The tutorials' swap hand, awake from the start (its Start hides the hand), with the hand's animator.
		var hand = Make.Add<SwapHandBehaviour>(Make.Obj("SwapHand", prefab.transform));
		hand.swap = Make.Obj("Hand", hand.transform, typeof(Animator)).transform;
		hand.animator = hand.swap.GetComponent<Animator>();
		hand.animator.runtimeAnimatorController = new RuntimeAnimatorController().AddParameter("Active", AnimatorControllerParameterType.Bool).AddState("Idle", loop: true);
		return prefab;
	}
}
