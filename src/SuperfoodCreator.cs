/*
 * Fills a superfood meter from board match and mix events, and once the meter reaches
 * SuperfoodSpawnThreshold it holds board settling to zap superfood chips onto the board. Start
 * parses DataAssistant's SuperfoodMeterValues into three tables: cascade bonuses, match values per
 * pattern prefix, and mix values per PowerId pair. The Messenger handlers registered in Awake add
 * to CurrentMeterValue from these tables. When the board is about to settle with a full meter,
 * this object registers as a settle blocker; PerformPreSettleOperation then runs the zap chain and
 * resets the meter. A separate path flies boost intro graphics to the meter and switches the meter
 * icon between character and boost icons, while Update eases the fill image toward the current
 * value.
 */
using Boosts;
using Com.LuisPedroFonseca.ProCamera2D;
using SharedCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SuperfoodCreator : MonoBehaviour, IBoardSettleBlocker
{
	[Serializable]
	public class CharacterSpriteAssociation
	{
		public TBCharacter.ECharacter Character;

		public Sprite Sprite;
	}

	[Serializable]
	public class CharacterIconAssociation
	{
		public TBCharacter.ECharacter Character;

		public GameObject UnfilledIcon;

		public GameObject FilledIcon;
	}

	[Serializable]
	public struct FlyingBoostData
	{
		public Boost BoostType;

		public bool isFlyTometer;

		public float endScale;

		public float pauseBeforeFly;

		public float flyDuration;

		public float pauseBeforeImpact;

		public AnimationCurve VelocityXCurve;

		public AnimationCurve VelocityYCurve;
	}

	[Serializable]
	public struct MeterBoostIcon
	{
		public Boost BoostType;

		public TBCharacter.ECharacter Character;

		public GameObject Icon;
	}

	/// <summary>
	/// Meter value at which the meter counts as full; Update also divides by it, so a zero here
	/// would give a non-finite fill target.
	/// </summary>
	public int SuperfoodSpawnThreshold = 100;

	/// <summary>
	/// Rate factor for the Lerp in Update: each frame the fill covers deltaTime times this of the
	/// remaining gap, e.g. about 8% per frame at 60 fps with 5.
	/// </summary>
	public float MeterFillSpeed = 5f;

	public float ZapTravelSpeed = 8f;

	public Transform ZapOrigin;

	/// <summary>
	/// Cap in seconds on waiting for SetReadyForZap before the first zap fires anyway.
	/// </summary>
	public float MaxSecondWaitForZapPrep = 5f;

	/// <summary>
	/// Never clamped, so one large match can push it past the threshold.
	/// </summary>
	private int _currentMeterValue;

	public CharacterSpriteAssociation[] MeterFillSprites;

	public CharacterIconAssociation[] CharacterIcons;

	public Animator AnimationController;

	public Image MeterFillImage;

	/// <summary>
	/// Lowercased pattern-name prefix mapped to meter points.
	/// </summary>
	private Dictionary<string, int> _matchValueDictionary;

	/// <summary>
	/// PowerId to PowerId to points, always filled in both directions so the order of the two chips
	/// in a mix does not matter.
	/// </summary>
	private Dictionary<int, Dictionary<int, int>> _mixValueDictionary;

	/// <summary>
	/// Bonus per cascade depth, sorted ascending in Start; depths past the end use the last entry.
	/// </summary>
	private List<int> _cascadeValues;

	/// <summary>
	/// Set by SetReadyForZap and cleared by ResetMeter; gates the first zap of a chain.
	/// </summary>
	private bool _readyToZap;

	private int _superfoodCreatorActivations;

	/// <summary>
	/// One-shot hooks: the matching getter reads an override once and then clears it, so it affects
	/// a single activation.
	/// </summary>
	public static Func<int> OverrideGetSuperfoodChainedActivation;

	public static Func<int> OverrideGetSuperfoodPowerIdToSpawn;

	/// <summary>
	/// One-shot callback that is invoked and then cleared after the zap chain.
	/// </summary>
	public static Action OnPerformPreSettleOperationFinished;

	/// <summary>
	/// Set once DoPlayBoostIntros has run through the boosts and cleared on board transition; until
	/// then the meter shows the character icon rather than a boost icon.
	/// </summary>
	private bool _isIntroFinished;

	[Space(10f)]
	[Header("Boosts")]
	public Transform[] BoostIntroStartPositions;

	public Transform BoostImpactMeterFx;

	public List<FlyingBoostData> BoostIntrosFlyData;

	private BoostMeterIcon[] _boostMeterIcons;

	public List<MeterBoostIcon> SuperfoodCharacterBoostIcons;

	/// <summary>
	/// True while a boost icon is on the meter; it decides whether the reset-state animation flag
	/// is set and whether icon particles are disabled.
	/// </summary>
	public bool WasBoost;

	public int CurrentMeterValue
	{
		get
		{
			return _currentMeterValue;
		}
		// Every write, including +=, passes through here. Icons refresh only at zero or at or
		// above the threshold, and zero also clears InResetState. Example: 90 plus 15 gives 105
		// with threshold 100, so the icons refresh; 40 would not.
		private set
		{
			_currentMeterValue = value;
			if (_currentMeterValue == 0 || _currentMeterValue >= SuperfoodSpawnThreshold)
			{
				if (_currentMeterValue == 0)
				{
					AnimationController.SetBool("InResetState", false);
				}
				ShowBoostOrCharacterIcon();
			}
		}
	}

	public int BlockingResolutionPriority
	{
		get
		{
			return 100;
		}
	}

	/// <summary>
	/// Defaults to a single zap.
	/// </summary>
	public int GetSuperFoodChainedActivationCount()
	{
		int result = 1;
		if (OverrideGetSuperfoodChainedActivation != null)
		{
			result = OverrideGetSuperfoodChainedActivation();
			OverrideGetSuperfoodChainedActivation = null;
		}
		return result;
	}

	public int GetSuperfoodPowerIdToSpawn()
	{
		// 9 is the SuperFood id in SuperfoodAttribute.ChipType.
		int result = 9;
		if (OverrideGetSuperfoodPowerIdToSpawn != null)
		{
			result = OverrideGetSuperfoodPowerIdToSpawn();
			OverrideGetSuperfoodPowerIdToSpawn = null;
		}
		return result;
	}

	/// <summary>
	/// Keys are matched case-insensitively: a key containing "cascade" adds a bonus, and a key with
	/// '+' becomes a mix entry only if it splits into exactly two parts. Any other key is a match
	/// value, and a duplicate lowercased key throws from Dictionary.Add. Mix parts are split from
	/// the original-case key so ChipByType lookups keep their case.
	/// </summary>
	private void Start()
	{
		_cascadeValues = new List<int>(5);
		_matchValueDictionary = new Dictionary<string, int>();
		_mixValueDictionary = new Dictionary<int, Dictionary<int, int>>();
		if (AnimationController == null)
		{
			AnimationController = GetComponent<Animator>();
		}
		DataAssistant.StringIntPair[] superfoodMeterValues = MonoService<DataAssistant>.Instance.SuperfoodMeterValues;
		foreach (DataAssistant.StringIntPair stringIntPair in superfoodMeterValues)
		{
			string key = stringIntPair.Key.ToLower();
			if (key.Contains("cascade"))
			{
				_cascadeValues.Add(stringIntPair.Value);
			}
			else if (key.Contains("+"))
			{
				string[] array = stringIntPair.Key.Split('+');
				if (array.Length == 2)
				{
					AddEntryToMixValueDictionary(array[0], array[1], stringIntPair.Value);
				}
			}
			else
			{
				_matchValueDictionary.Add(key, stringIntPair.Value);
			}
		}
		// Config order does not matter. Example: values 10, 0, 5 sort to 0, 5, 10, so cascade
		// count 1 scores 5 and count 4 clamps to index 2, scoring 10.
		_cascadeValues = _cascadeValues.OrderBy((int x) => x).ToList();
	}

	private void Awake()
	{
		SharedCore.Messenger.AddListener<Solution>(Board.OnMatchedSolution, ReactToSolutionCollapsed);
		SharedCore.Messenger.AddListener<Chip, Chip>(Board.OnMix, ReactToMixEvent);
		SharedCore.Messenger.AddListener<Board>(Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
		SharedCore.Messenger.AddListener<string>(SessionAssistant.Events.OnLevelLoaded, ReactToLevelStart);
		SharedCore.Messenger.AddListener<Board>(Board.OnBoardEditorRefresh, ReactToBoardEditorRefresh);
		// Clearing on transition makes the next board show the character icon until its intro has
		// run.
		SharedCore.Messenger.AddListener<TBCharacter.ECharacter>(Board.OnPreBoardTransition, delegate
		{
			_isIntroFinished = false;
		});
		// Includes inactive children so hidden icons still receive particle toggles.
		_boostMeterIcons = GetComponentsInChildren<BoostMeterIcon>(true);
	}

	private void OnEnable()
	{
		// With no active board or data, or no sprite for the level's character, the fill image
		// gets no sprite. The fill restarts at zero so Update animates it up.
		CharacterSpriteAssociation characterSpriteAssociation = ((!Board.Active || !Board.Active.Data) ? null : MeterFillSprites.FirstOrDefault((CharacterSpriteAssociation mfs) => mfs.Character == Board.Active.Level.Character));
		MeterFillImage.sprite = ((characterSpriteAssociation == null) ? null : characterSpriteAssociation.Sprite);
		MeterFillImage.fillAmount = 0f;
		_superfoodCreatorActivations = 0;
		AnimationEnableMeterIconParticles();
		ShowBoostOrCharacterIcon();
	}

	private void OnDisable()
	{
	}

	private void Update()
	{
		// Example: value 50 with threshold 100 targets 0.5; values above the threshold give a
		// target above 1.
		float fill = (float)CurrentMeterValue / SuperfoodSpawnThreshold;
		MeterFillImage.fillAmount = Mathf.Lerp(MeterFillImage.fillAmount, fill, Time.deltaTime * MeterFillSpeed);
	}

	public void ResetMeter()
	{
		CurrentMeterValue = 0;
		_readyToZap = false;
	}

	public void SetReadyForZap()
	{
		_readyToZap = true;
	}

	private void HideAllCharacterIcons()
	{
		CharacterIconAssociation[] characterIcons = CharacterIcons;
		foreach (CharacterIconAssociation characterIconAssociation in characterIcons)
		{
			characterIconAssociation.FilledIcon.SetActive(false);
			characterIconAssociation.UnfilledIcon.SetActive(false);
		}
	}

	/// <summary>
	/// Only the active character's pair is shown, filled at or above the threshold and unfilled
	/// below it. ZapOrigin also moves to that filled icon, so zaps and flying boosts start from it.
	/// </summary>
	private void SetCharacterIcon()
	{
		if (CharacterIcons == null || !Board.Active || !Board.Active.Data)
		{
			return;
		}
		CharacterIconAssociation[] characterIcons = CharacterIcons;
		foreach (CharacterIconAssociation characterIconAssociation in characterIcons)
		{
			if (characterIconAssociation.Character == Board.Active.Level.Character)
			{
				ZapOrigin = characterIconAssociation.FilledIcon.transform;
				characterIconAssociation.FilledIcon.SetActive(CurrentMeterValue >= SuperfoodSpawnThreshold);
				characterIconAssociation.UnfilledIcon.SetActive(CurrentMeterValue < SuperfoodSpawnThreshold);
			}
			else
			{
				characterIconAssociation.FilledIcon.SetActive(false);
				characterIconAssociation.UnfilledIcon.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Names ending in "4" expand recursively into V and H variants: "M4+M5" becomes M4V+M5 and
	/// M4H+M5, and "M4+M4" yields four entries. Known pairs are stored under both PowerId orders,
	/// with the first value kept on duplicates. Unknown names only log an error.
	/// </summary>
	private void AddEntryToMixValueDictionary(string chipType1, string chipType2, int value)
	{
		if (chipType1.EndsWith("4"))
		{
			AddEntryToMixValueDictionary(chipType1 + "V", chipType2, value);
			AddEntryToMixValueDictionary(chipType1 + "H", chipType2, value);
		}
		else if (chipType2.EndsWith("4"))
		{
			AddEntryToMixValueDictionary(chipType1, chipType2 + "V", value);
			AddEntryToMixValueDictionary(chipType1, chipType2 + "H", value);
		}
		else if (MonoService<ContentAssistant>.Instance.ChipByType.ContainsKey(chipType1) && MonoService<ContentAssistant>.Instance.ChipByType.ContainsKey(chipType2))
		{
			int powerId = (int)MonoService<ContentAssistant>.Instance.ChipByType[chipType1].PowerId;
			int powerId2 = (int)MonoService<ContentAssistant>.Instance.ChipByType[chipType2].PowerId;
			if (!_mixValueDictionary.ContainsKey(powerId))
			{
				_mixValueDictionary.Add(powerId, new Dictionary<int, int>());
			}
			if (!_mixValueDictionary[powerId].ContainsKey(powerId2))
			{
				_mixValueDictionary[powerId].Add(powerId2, value);
			}
			if (!_mixValueDictionary.ContainsKey(powerId2))
			{
				_mixValueDictionary.Add(powerId2, new Dictionary<int, int>());
			}
			if (!_mixValueDictionary[powerId2].ContainsKey(powerId))
			{
				_mixValueDictionary[powerId2].Add(powerId, value);
			}
		}
		else
		{
			Log.Error(string.Format("Attempted to add mix entry to for unknown chip type(s): {0}, {1}.", chipType1, chipType2));
		}
	}

	private void ReactToBoardEditorRefresh(Board board)
	{
		ResetMeter();
	}

	private void ReactToBoardAboutToSettle(Board board)
	{
		// Blocks only on a level with a nonzero character and a full meter, and only while targets
		// are unreached or when IsLastBoardInLevel holds for NextBoardIndex - 1.
		if (Board.Active && Board.Active.Data && Board.Active.Level.Character != 0 && CurrentMeterValue >= SuperfoodSpawnThreshold && (!Board.Active.TargetsReached || MonoService<SessionAssistant>.Instance.CurrentSession.IsLastBoardInLevel(Board.Active.Data.NextBoardIndex - 1)))
		{
			board.RegisterSettleBlocker(this);
		}
	}

	private void ReactToSolutionCollapsed(Solution solution)
	{
		// Nothing is added once burn-down has started on the board.
		if (Board.Active && Board.Active.Data && Board.Active.Level.Character != 0 && !MonoService<SessionAssistant>.Instance.CurrentSession.Board.BurnDownStartedOnThisBoard)
		{
			// A pattern name needs an underscore; the lowercased part before the first one picks
			// the base value. Example: prefix worth 20, cascade count 1, sorted bonuses 0, 5, 10
			// adds 25. The index requires at least one cascade entry.
			string[] array = solution.MatchedPattern.Pattern.Name.Split('_');
			if (array.Length > 1 && _matchValueDictionary.ContainsKey(array[0].ToLower()))
			{
				CurrentMeterValue += _matchValueDictionary[array[0].ToLower()] + _cascadeValues[Math.Min(_cascadeValues.Count - 1, MonoService<SessionAssistant>.Instance.CurrentSession.Board.CascadeMatchCountOnCurrentMove)];
			}
		}
	}

	private void ReactToMixEvent(Chip primaryChip, Chip secondaryChip)
	{
		if (Board.Active && Board.Active.Data && Board.Active.Level.Character != 0)
		{
			// Table lookups use PowerIds; an unknown chip type or an unlisted pair logs an error
			// and adds nothing.
			if (MonoService<ContentAssistant>.Instance.ChipByType.ContainsKey(primaryChip.chipType) && MonoService<ContentAssistant>.Instance.ChipByType.ContainsKey(secondaryChip.chipType) && _mixValueDictionary.ContainsKey((int)MonoService<ContentAssistant>.Instance.ChipByType[primaryChip.chipType].PowerId) && _mixValueDictionary[(int)MonoService<ContentAssistant>.Instance.ChipByType[primaryChip.chipType].PowerId].ContainsKey((int)MonoService<ContentAssistant>.Instance.ChipByType[secondaryChip.chipType].PowerId))
			{
				CurrentMeterValue += _mixValueDictionary[(int)MonoService<ContentAssistant>.Instance.ChipByType[primaryChip.chipType].PowerId][(int)MonoService<ContentAssistant>.Instance.ChipByType[secondaryChip.chipType].PowerId];
			}
			else
			{
				Log.Error(string.Format("Attempted to increment superfood meter with unknown chip type(s): {0}, {1}.", primaryChip.chipType, secondaryChip.chipType));
			}
		}
	}

	private void ReactToLevelStart(string level)
	{
		ResetMeter();
	}

	public void PlayBoostIntros()
	{
		StartCoroutine(DoPlayBoostIntros());
	}

	public IEnumerator DoPlayBoostIntros()
	{
		// Runs in one frame and sets _isIntroFinished before any flight lands. Prefabs are named
		// boost prefix + character + "Intro", and an unlisted boost gets an empty prefix. A
		// missing prefab is skipped without using a start position, so positions go in order to
		// the boosts that loaded; there must be enough of them.
		if (MonoService<Boosts.BoostsAssistant>.Instance.IsNeedToPlayIntro)
		{
			List<Boosts.Boost> boostTypes = MonoService<Boosts.BoostsAssistant>.Instance.GetSelectedAndEquipedBoostTypes();
			TBCharacter.ECharacter characterEnum = Board.Active.Level.Character;
			int index = 0;
			Dictionary<Boosts.Boost, GameObject> launchedBoosts = new Dictionary<Boosts.Boost, GameObject>();
			foreach (Boosts.Boost boostType in boostTypes)
			{
				string text = string.Empty;
				switch (boostType)
				{
				case Boosts.Boost.DoubleSuperFood:
					text = "BoostDoubleSuperfood";
					break;
				case Boosts.Boost.Megafood:
					text = "BoostMegafood";
					break;
				case Boosts.Boost.ShootingStar:
					text = "BoostShootingStar";
					break;
				}
				string resourcePath = text + characterEnum + "Intro";
				RectTransform rectParent = BoostIntroStartPositions[index] as RectTransform;
				GameObject instantiatedGameObject = MonoService<ContentAssistant>.Instance.GetItem(ResourceCategory.Boosts, resourcePath);
				if (instantiatedGameObject == null)
				{
					continue;
				}
				instantiatedGameObject.transform.parent = rectParent.transform;
				instantiatedGameObject.transform.localPosition = Vector3.zero;
				instantiatedGameObject.transform.localScale = Vector3.one;
				instantiatedGameObject.SetActive(true);
				// Find on a struct list returns the default when nothing matches, so a boost with
				// no fly data has isFlyTometer false and does not fly.
				FlyingBoostData flyingData = BoostIntrosFlyData.Find((FlyingBoostData b) => b.BoostType == boostType);
				if (flyingData.isFlyTometer)
				{
					StartCoroutine(ShootBoostForUI(instantiatedGameObject.transform, ZapOrigin, flyingData, characterEnum));
				}
				else if (boostType == Boosts.Boost.ShootingStar)
				{
					Messenger.Broadcast(ShootingStarBoost.ActivateShootingStarBoost, rectParent.transform);
					UnityEngine.Object.Destroy(instantiatedGameObject, 2f);
				}
				index++;
			}
			_isIntroFinished = true;
		}
		yield return null;
	}

	/// <summary>
	/// The target position is sampled once. Each curve maps normalized time to the fraction of its
	/// axis distance covered. Example: flyDuration 0.5 at t 0.25 gives percent 0.5, so x is start.x
	/// + VelocityXCurve(0.5) times dx.
	/// </summary>
	private IEnumerator ShootBoostForUI(Transform boost, Transform target, FlyingBoostData flyData, TBCharacter.ECharacter color)
	{
		yield return new WaitForSeconds(flyData.pauseBeforeFly);
		Vector3 start = boost.position;
		Vector3 end = target.position;
		Vector3 baseScale = boost.transform.localScale;
		Vector3 targetScale = boost.transform.localScale * flyData.endScale;
		float t = 0f;
		while (t < flyData.flyDuration)
		{
			t += Time.deltaTime;
			float percent = Mathf.Clamp01(t / flyData.flyDuration);
			boost.position = new Vector3(start.x + flyData.VelocityXCurve.Evaluate(percent) * (end.x - start.x), start.y + flyData.VelocityYCurve.Evaluate(percent) * (end.y - start.y), MathExtensions.Mix(start.z, end.z, percent));
			boost.localScale = Vector3.Lerp(baseScale, targetScale, percent);
			yield return null;
		}
		yield return StartCoroutine(OnBoostHitMeter(boost.gameObject, flyData.BoostType, color, flyData.pauseBeforeImpact));
	}

	private IEnumerator OnBoostHitMeter(GameObject boostIntro, Boosts.Boost boost, TBCharacter.ECharacter character, float pauseBeforeImpactFx)
	{
		// The impact effect is parented under BoostImpactMeterFx but stays hidden until the pause
		// ends; then the intro graphic is destroyed, the boost icon is shown, and the effect is
		// removed after 0.5 s.
		GameObject fx = MonoService<ContentAssistant>.Instance.GetItem(ResourceCategory.Effects, "BoostImpactMeterFx");
		fx.transform.parent = BoostImpactMeterFx.transform;
		fx.transform.localPosition = Vector3.zero;
		fx.transform.localScale = Vector3.one;
		yield return new WaitForSeconds(pauseBeforeImpactFx);
		fx.SetActive(true);
		UnityEngine.Object.Destroy(boostIntro);
		SetSuperfoodBoostMeterIcon(boost, character);
		yield return new WaitForSeconds(0.5f);
		UnityEngine.Object.Destroy(fx);
		yield return null;
	}

	public void SetSuperfoodBoostMeterIcon(Boosts.Boost boost, TBCharacter.ECharacter character)
	{
		// Everything is hidden first, so when no icon matches the boost and character the meter
		// shows no icon and WasBoost keeps its value.
		HideAllCharacterIcons();
		HideSuperfoodBoostMeterIcon();
		if (SuperfoodCharacterBoostIcons.Any((MeterBoostIcon b) => b.BoostType == boost && b.Character == character))
		{
			WasBoost = true;
			GameObject icon = SuperfoodCharacterBoostIcons.Find((MeterBoostIcon b) => b.BoostType == boost && b.Character == character).Icon;
			if (!icon.activeSelf)
			{
				icon.SetActive(true);
			}
		}
	}

	public void HideSuperfoodBoostMeterIcon()
	{
		foreach (MeterBoostIcon superfoodCharacterBoostIcon in SuperfoodCharacterBoostIcons)
		{
			superfoodCharacterBoostIcon.Icon.SetActive(false);
		}
	}

	/// <summary>
	/// Animation event. Passing false means a fallback to the character icon leaves any boost icon
	/// visible, though WasBoost is cleared.
	/// </summary>
	public void AnimationActivationShowNextIcon()
	{
		if (WasBoost)
		{
			AnimationDisableMeterIconParticles();
		}
		ShowBoostOrCharacterIcon(false);
	}

	public void AnimationShowBoostOrCharacterIcon()
	{
		ShowBoostOrCharacterIcon();
	}

	public void AnimationDisableMeterIconParticles()
	{
		BoostMeterIcon[] boostMeterIcons = _boostMeterIcons;
		foreach (BoostMeterIcon boostMeterIcon in boostMeterIcons)
		{
			boostMeterIcon.AnimationDisableParticles();
		}
	}

	public void AnimationEnableMeterIconParticles()
	{
		BoostMeterIcon[] boostMeterIcons = _boostMeterIcons;
		foreach (BoostMeterIcon boostMeterIcon in boostMeterIcons)
		{
			boostMeterIcon.AnimationEnableParticles();
		}
	}

	public void ShowBoostOrCharacterIcon(bool isHideInactive = true)
	{
		// Once the intro has finished, the first meter boost takes priority over the character
		// icon.
		List<Boosts.Boost> boostsForSuperFoodMeter = MonoService<Boosts.BoostsAssistant>.Instance.GetBoostsForSuperFoodMeter();
		if (boostsForSuperFoodMeter.Any() && _isIntroFinished)
		{
			SetSuperfoodBoostMeterIcon(boostsForSuperFoodMeter.First(), Board.Active.Level.Character);
		}
		else
		{
			ShowCharacterIcon(isHideInactive);
		}
	}

	public void ShowCharacterIcon(bool isHideInactive = true)
	{
		WasBoost = false;
		if (isHideInactive)
		{
			HideSuperfoodBoostMeterIcon();
		}
		SetCharacterIcon();
	}

	private Slot GetTargetSlot()
	{
		// Returns null during burn-down or when no slot qualifies. A tutorial target wins first;
		// otherwise plain (PowerId 0) or Soda chips are shuffled with the board's generator, and
		// one in the character's favorite color is preferred before the first shuffled candidate.
		Board superfoodTarget = MonoService<SessionAssistant>.Instance.CurrentSession.Board;
		if (superfoodTarget.BurnDownStartedOnThisBoard)
		{
			return null;
		}
		Slot slot = superfoodTarget.SlotForSuperfoodTutorialHighPriorityTarget();
		if (slot)
		{
			return slot;
		}
		List<Slot> source = (from candidate in superfoodTarget.Slots
			where candidate && candidate.Chip && (candidate.Chip.PowerId == 0 || candidate.Chip.PowerId == ChipAttribute.EChipAttributes.Soda)
			select candidate).ToList();
		if (source.Any())
		{
			source.RandomizeInPlace(superfoodTarget.Generator.Generator);
			slot = source.FirstOrDefault((Slot candidate) => candidate.Chip.Color == TBSessionAssistant.Instance.CurrentCharacter.FavoriteColor);
			if (!slot)
			{
				slot = source.FirstOrDefault();
			}
		}
		return slot;
	}

	/// <summary>
	/// A chain of zaps: the first starts from the meter and each later one from the previous
	/// target's slot. Only the first, or one with no earlier target, plays the meter-full cue and
	/// waits for _readyToZap. Iterations during burn-down or with no target do nothing and keep the
	/// previous origin.
	/// </summary>
	private IEnumerator PerformSuperfoodCreationWithMeter(int powerIdToSpawn)
	{
		Board board = MonoService<SessionAssistant>.Instance.CurrentSession.Board;
		Slot SlotForChainedZipZap = null;
		int chainedActivationCount = GetSuperFoodChainedActivationCount();
		for (int i = 0; i < chainedActivationCount; i++)
		{
			if (board.BurnDownStartedOnThisBoard)
			{
				continue;
			}
			Slot targetSlot = GetTargetSlot();
			if (targetSlot && targetSlot.Chip)
			{
				Vector3 origin = ((!SlotForChainedZipZap) ? GetOriginForSuperFoodZapShoot() : SlotForChainedZipZap.transform.position);
				// The target chip is marked undestroyable before the zap; a throwaway view object
				// carries the favorite color and the "SuperFood" type as the zap's reference.
				targetSlot.Chip.MarkUndestroyable();
				ChipViewComponent referenceChipView = new GameObject().AddComponent<ChipViewComponent>();
				referenceChipView.chipColor = TBSessionAssistant.Instance.CurrentCharacter.FavoriteColor;
				referenceChipView.chipType = "SuperFood";
				if (i == 0 || SlotForChainedZipZap == null)
				{
					AudioAssistant.Shot("sfx_superfood_meter_filled");
					if (AnimationController)
					{
						AnimationController.SetTrigger("SuperfoodMeterFull");
						if (WasBoost)
						{
							AnimationController.SetBool("InResetState", true);
						}
					}
					float timeWaited = 0f;
					// Yields a frame before counting time, so the wait ends after about
					// MaxSecondWaitForZapPrep seconds even if the flag never comes.
					while (!_readyToZap && timeWaited < MaxSecondWaitForZapPrep)
					{
						yield return 0;
						timeWaited += Time.deltaTime;
					}
				}
				yield return StartCoroutine(board.PerformZapAndCreateSuperfood(origin, targetSlot.Chip, referenceChipView, referenceChipView, null, powerIdToSpawn, false, ZapTravelSpeed));
				SlotForChainedZipZap = targetSlot;
			}
		}
	}

	/// <summary>
	/// Maps ZapOrigin, or this transform when it is null, from the UI camera's screen space into
	/// the game camera's world at the board's depth; the depth is board z minus camera z.
	/// "UI_Camera" is looked up by name on each call.
	/// </summary>
	private Vector3 GetOriginForSuperFoodZapShoot()
	{
		Board component = MonoService<SessionAssistant>.Instance.CurrentSession.Board;
		Camera camera = GameObject.Find("UI_Camera").GetComponent<Camera>();
		Vector3 position = camera.WorldToScreenPoint(((!(ZapOrigin != null)) ? base.transform : ZapOrigin).position);
		return ProCamera2D.Instance.GameCamera.ScreenToWorldPoint(new Vector3(position.x, position.y, component.transform.position.z - ProCamera2D.Instance.GameCamera.transform.position.z));
	}

	/// <summary>
	/// Reads the power id first, which consumes its override, then fires and clears the one-shot
	/// callback. ResetMeter runs last, clearing _readyToZap and refreshing icons through the
	/// setter's zero branch.
	/// </summary>
	public IEnumerator PerformPreSettleOperation()
	{
		int powerIdToSpawn = GetSuperfoodPowerIdToSpawn();
		yield return StartCoroutine(PerformSuperfoodCreationWithMeter(powerIdToSpawn));
		if (OnPerformPreSettleOperationFinished != null)
		{
			OnPerformPreSettleOperationFinished();
			OnPerformPreSettleOperationFinished = null;
		}
		ResetMeter();
	}
}
