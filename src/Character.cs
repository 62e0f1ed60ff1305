/*
 * Runs an in-level character: its speech bubble, its accessory row and the minigame it triggers
 * from eaten food. A minigame run raises an activation counter, creates or takes a minigame,
 * initiates it and runs MinigamePreamble. The preamble locks swapping, waits for the board to
 * settle and broadcasts the ability events. The run then activates the minigame, tears it down and
 * lowers the counter. OnEnable subscribes to board arrival and about-to-settle messages, and
 * OnDisable removes them. When eaten food is waiting, the character registers as a settle blocker,
 * and PerformPreSettleOperation starts the chosen coroutine by name.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SharedCore;

using I2.Loc;

public class Character : MonoBehaviour, IBoardSettleBlocker {
	public GameObject UiContainer;

	private GameObject _speechBubble;
	public GameObject speech{
		get {return _speechBubble;}
	}

	public GameObject minigamePrefab;

	public BoxCollider bounds;
	public float initialHeight;
	private Text textUI;
	private Localize LocalizeText;

	public float speed = 1f;

	[Header("Food Fly Down")]
	public Transform MouthTarget;
	public AnimationCurve FoodFlightScale = new AnimationCurve();

	public Transform CharacterAccesories;
	private System.Collections.Generic.List<CharacterAccessory> _characterAccessories;
	public System.Collections.Generic.List<CharacterAccessory> CharacterAccessoriesList {
		get { return _characterAccessories; }
	}

	public InLevelCharacterAnimator CharacterAnimator;

	public bool IsPendingActivation = false;
	[SerializeField]
	private TBCharacter.ECharacter _characterId;
	public TBCharacter.ECharacter CharacterID {
		get { return _characterId; }
	}

	/// <summary>
	/// Counter rather than flag: each SetCharacterActiveStatus(true) adds one and each false
	/// subtracts one, so with two overlapping runs it reads 2, then 1 after one ends, and IsActive
	/// stays true until both finish.
	/// </summary>
	private int _isActivated = 0;
	private IMinigame activeMinigame;
	private FakeShadowManager shadows;

	private Vector3 originalPosition = Vector3.zero;

	protected virtual void OnDisable() {
		Messenger.RemoveListener("CharacterArrivedAtBoard", OnCharacterArrivedAtBoard);
		Messenger.RemoveListener<Board>(Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
		StopAllCoroutines();
		if (shadows != null) {
			shadows.destroyAllShadows();
		}
	}

	/// <summary>
	/// The second event is broadcast only once the animator reports the activate-ability trigger
	/// can fire, so listeners of it act after that point.
	/// </summary>
	protected IEnumerator WaitAndActivateCharacter()
	{
		// Let others know about this
		Messenger.Broadcast(TBSessionAssistant.TBEvents.CharacterAbilityActivated);

		// Wait until we can play audio
		yield return StartCoroutine(Utils.WaitFor(CharacterAnimator.GetActivateAbilityTriggerable));

		Messenger.Broadcast(TBSessionAssistant.TBEvents.CharacterAbilityActivatedAfterWait);
	}

	public bool IsActive() {
		return _isActivated > 0;
	}

	public void ResetCharacterActiveStatus() {
		_isActivated = 0;
		IsPendingActivation = false;
	}

	public void SetCharacterActiveStatus(bool flag) {
		_isActivated += flag ? 1 : -1;
		if (!flag) {
			// Ending an activation broadcasts a chip reaction with a null chip.
			Messenger.Broadcast<Chip>(Board.OnChipReactEvent, null); // notify of something happening
		} else {
			// Activation starting clears the pending flag set by an earlier preamble.
			IsPendingActivation = false; // as soon as the minigame activation is done without re-activation
		}
	}

	/// <summary>
	/// IsPendingActivation covers the span from here until the character is marked active, which
	/// ReactToBoardAboutToSettle and NeedsToWaitForMinigame check. The wait also requires the
	/// session and its board to exist before asking whether the board is settled.
	/// </summary>
	private IEnumerator MinigamePreamble() {
		IsPendingActivation = true;
		ControlAssistant.LockSwappingRequest(true);
		yield return new WaitForEndOfFrame();
		// Let us first wait for the board to settle
		yield return StartCoroutine(new WaitUntil(() => { return MonoService<SessionAssistant>.Instance.CurrentSession != null
				&& MonoService<SessionAssistant>.Instance.CurrentSession.Board != null
				&& MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled(); })); 
		yield return StartCoroutine(WaitAndActivateCharacter());
		yield return new WaitForEndOfFrame();

		// Clearing the field lets the next SetUpMinigame create a fresh instance and lets the wait
		// loop in TearDownMinigame end, while callers keep using their local reference.
		activeMinigame = null;
		IsPendingActivation = false;
	}

	public bool HasActiveMinigame {
		get { return activeMinigame; }
	}

	/// <summary>
	/// Creates the prefab instance under the active board only when none is held; otherwise it
	/// returns the held one.
	/// </summary>
	private IMinigame SetUpMinigame() {
		if (!activeMinigame) {
			GameObject instance = Board.Active.transform.LoadFromPrefab(minigamePrefab); // Don't allow for renaming of the instance
			activeMinigame = instance.GetComponent<IMinigame>();
		}
		return activeMinigame;
	}

	/// <summary>
	/// Destroys the instance, waits until no minigame is held, then releases the swap lock taken in
	/// MinigamePreamble.
	/// </summary>
	private IEnumerator TearDownMinigame(IMinigame localMinigame) {
		if (localMinigame) {
			Destroy(localMinigame.gameObject);
		}

		while (HasActiveMinigame) {
			yield return 0;
		}

		ControlAssistant.LockSwappingRequest(false);
	}

	public IEnumerator ActivateMinigameCrush() {
		yield return ActivateMinigameCrush(null);
	}

	/// <summary>
	/// A non-null overrideMinigame replaces the prefab instance, as the burndown path does with its
	/// flagged instance.
	/// </summary>
	public IEnumerator ActivateMinigameCrush(IMinigame overrideMinigame) {
		SetCharacterActiveStatus(true);
		IMinigame localMinigame = overrideMinigame ?? SetUpMinigame();
		yield return StartCoroutine(localMinigame.Initiate(this));
		yield return StartCoroutine(MinigamePreamble());
		yield return StartCoroutine(localMinigame.Activate());
		yield return StartCoroutine(TearDownMinigame(localMinigame));
		SetCharacterActiveStatus(false);
	}

	public IEnumerator ActivateMinigameMix(Chip a, Chip b, Vector3 mixPosition, IMinigame overrideMinigame = null) {
		// Raising delayDestruction on both chips holds them for the whole minigame. Each is
		// decremented at the end only while still above zero.
		if (a) a.delayDestruction++;
		if (b) b.delayDestruction++;
		SetCharacterActiveStatus(true);
		IMinigame localMinigame = overrideMinigame ?? SetUpMinigame();
		yield return StartCoroutine(localMinigame.InitiateMix(this, a, b, mixPosition));
		// The mixed chips are scored after InitiateMix and before the board-settle wait.
		ScoreMixedChips(a, b);
		yield return StartCoroutine(MinigamePreamble());
		yield return StartCoroutine(localMinigame.ActivateMix());
		yield return StartCoroutine(TearDownMinigame(localMinigame));
		SetCharacterActiveStatus(false);
		if (a && a.delayDestruction > 0) {
			a.delayDestruction--;
		}
		if (b && b.delayDestruction > 0) {
			b.delayDestruction--;
		}
	}

	/// <summary>
	/// Waits for any held minigame to clear before creating one and running its burndown. If eaten
	/// food remains afterwards, a second instance flagged IsBurndownActivation runs through the
	/// normal crush sequence.
	/// </summary>
	public IEnumerator ActivateMinigameBurndown() {
		SetCharacterActiveStatus(true);
		while (HasActiveMinigame) {
			yield return 0;
		}
		IMinigame localMinigame = SetUpMinigame();

		// Let us first wait for the board to settle
		yield return StartCoroutine(new WaitUntil(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled)); 
		yield return StartCoroutine(localMinigame.ActivateBurndown());

		activeMinigame = null;
		Destroy(localMinigame.gameObject);
		SetCharacterActiveStatus(false);

		if (((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood > 0) {
			IMinigame burnDownMinigame = SetUpMinigame();
			burnDownMinigame.IsBurndownActivation = true;
			yield return ActivateMinigameCrush(burnDownMinigame);
		}
	}

	public void ScoreMixedChips(Chip a, Chip b) {
		// Score the mixed chips
		if (a) {
			Messenger.Broadcast<Chip>(ScoreAssistant.OnScoreBubbling, a);
		}
		if (b) {
			Messenger.Broadcast<Chip>(ScoreAssistant.OnScoreBubbling, b);
		}
	}

	/// <summary>
	/// Height is taken from the y scale of the bounds collider's transform, not from the collider
	/// size.
	/// </summary>
	public float InitializeHeight() {
		initialHeight = bounds.transform.localScale.y;

		return initialHeight;
	}

	/// <summary>
	/// The bubble is found by the character id's name, so CutSceneManager must hold a bubble of
	/// that name. The text and Localize lookups include inactive children because the bubble has
	/// just been hidden.
	/// </summary>
	protected virtual void Awake() {
		_speechBubble = CutSceneManager.Instance.CharacterSpeech.GetSpeechBubble(CharacterID.ToString());
		_speechBubble.SetActive(false);
		shadows = GetComponentInChildren<FakeShadowManager>();
		StopAllCoroutines();
		InitializeHeight();
		textUI = _speechBubble.GetComponentInChildren<Text>(true);
		LocalizeText = _speechBubble.GetComponentInChildren<Localize>(true);
	}

	protected virtual void OnEnable() {
		_speechBubble.SetActive(false);
		// Only the counter is reset here; IsPendingActivation keeps its value.
		_isActivated = 0;
		Messenger.AddListener("CharacterArrivedAtBoard", OnCharacterArrivedAtBoard);
		Messenger.AddListener<Board>(Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
	}

	public IEnumerator SetupShadows() {
		// Skip one frame to make sure all the accesories are instantiated
		yield return 0;
		if (shadows != null) {
			shadows.Setup();
		}
	}

	/// <summary>
	/// A key that is a known localization term is shown through Localize. Any other string, such as
	/// "Hi!", disables Localize so it cannot overwrite the text, and is shown as written.
	/// </summary>
	public void Say(string sayTextKey){
		if(LocalizationManager.GetTermData(sayTextKey) != null && LocalizeText){
			LocalizeText.enabled = true;
			LocalizeText.Term = sayTextKey;
			LocalizeText.OnLocalize(true);
		}else{
			if(LocalizeText){
				LocalizeText.enabled = false;
			}
			textUI.text = sayTextKey;
		}
		CutSceneManager.Instance.UICharacters.SetActive(true);

		// The show animation plays only when the bubble was hidden, so repeated Say calls just
		// change the text.
		if(!_speechBubble.activeSelf){
			_speechBubble.SetActive(true);
			_speechBubble.transform.parent.gameObject.SetActive(true);
			Animation anim = _speechBubble.GetComponentInChildren<Animation>();
			if (anim) {
				anim.Play("SpeechBubbleShow", 2f);
			} else {
				Debug.LogError("Attempted to play animation on character, but character has no Animation component.");
			}
		}
	}

	public void HideBubble() {
		// Coroutines cannot start on an inactive object, so an inactive character leaves the
		// bubble as it is.
		if (isActiveAndEnabled) {
			StartCoroutine(HidingBubbleRoutine());
		}
	}

	private IEnumerator HidingBubbleRoutine(){
		if(_speechBubble && _speechBubble.activeSelf){
			Animation modelAnim = _speechBubble.GetComponentInChildren<Animation>();
			if(modelAnim){
				float timeOut = 0f;
				modelAnim.Play("SpeechBubbleHide", 2f);
				// The timeout counts frame time and ends the wait after about one second.
				while(modelAnim.isPlaying && timeOut < 1f){
					timeOut += Time.deltaTime;
					modelAnim.Stop();
					yield return 0;
				}
			}
			_speechBubble.SetActive(false);
		}
		yield return 0;
	}

	public void Hide() {
		gameObject.SetActive(false);
		_speechBubble.SetActive(false);
	}

	public void Show(string emotion_name) {
		gameObject.SetActive(true);
	}

	private GameObject ExtraAccessory;

	public virtual void Reset() {
		_isActivated = 0;
	}

	/// <summary>
	/// A basket exists when any target with method Clear or value 0 is a block whose name contains
	/// "basket" in any case. The basket accessory is added only for Brecky, and only once while
	/// ExtraAccessory is set.
	/// </summary>
	public void DoExtraAccessory() {
		Board board = Board.Active;
		bool haveBasket = board.Data.Targets.Any(td => (td.TargetMethod == TargetMethod.Clear || td.TargetMethod == 0) && (td.IsTargetABlock() && !string.IsNullOrEmpty(td.BlockName) && td.BlockName.ToLower().Contains("basket")));
		if (haveBasket && ExtraAccessory) {
			return;
		}
		if (CharacterAccesories != null && _characterId == TBCharacter.ECharacter.Brecky && haveBasket) {
			GameObject prefabAccessory = Resources.Load("CharacterAcessory/Basket_Bushel") as GameObject;
			if (prefabAccessory) {
				GameObject extraAccessory = Instantiate(prefabAccessory, CharacterAccesories) as GameObject;
				extraAccessory.name = extraAccessory.name.Replace("(Clone)", string.Empty); // At the time of writing, the clone part of the name will break the localization set up for some characters.
				extraAccessory.transform.localPosition = prefabAccessory.transform.localPosition;
				extraAccessory.transform.localScale = prefabAccessory.transform.localScale;
				extraAccessory.transform.rotation = Quaternion.identity;
				ExtraAccessory = extraAccessory;
			}
		}
	}

	/// <summary>
	/// The accessory list and the start position are captured on the first call only. Every
	/// accessory is deactivated, and those with a target are laid out left to right from the first
	/// accessory's original position.
	/// </summary>
	public void InitAccessories() {
		DoExtraAccessory();
		if (_characterAccessories == null) {
			_characterAccessories = CharacterAccesories != null ? CharacterAccesories.GetComponentsInChildren<CharacterAccessory>(true).ToList() : new System.Collections.Generic.List<CharacterAccessory>();
			originalPosition = _characterAccessories.Count > 0 ? _characterAccessories[0].transform.localPosition : Vector3.zero;
		}
		Vector3 pos = originalPosition;
		foreach (var a in _characterAccessories) {
			a.SetTarget();
			a.gameObject.SetActive(false);
			if (a.Target != null) {
				a.transform.localPosition = pos;
				a.OnPositionUpdated();
				BoxCollider boxCol = a.GetComponentInChildren<BoxCollider>();
				// Each placed accessory moves the next along by its collider's world width: box
				// size 2, collider scale 1 and accessory scale 0.5 give a shift of 1.
				pos = new Vector3(pos.x + (boxCol.size.x * boxCol.transform.localScale.x * a.transform.localScale.x),
					pos.y,
					pos.z
				);
			}
		}
	}

	public CharacterAccessory GetAccessory(TargetMethod method, ChipColor color, int powerId) {
		// A target PowerId below zero matches any powerId; method and color must match exactly.
		return _characterAccessories == null ? null : _characterAccessories.Find(c => c.Target != null && c.Target.TargetMethod == method && c.Target.Color == color && (c.Target.PowerId < 0 || c.Target.PowerId == powerId));
	}

	public CharacterAccessory GetAccessory(TargetMethod method, string targetName) {
		// Matches when the target type name contains targetName, ignoring case.
		return _characterAccessories == null ? null : _characterAccessories.FirstOrDefault(c => c.TargetMethod == method && c.Target.TargetTypeName.ToLower().Contains(targetName.ToLower()));
	}

	/** Called to tell the character to play an entrance animation. */
	public void OnCharacterArrivedAtBoard() {
		StartCoroutine(PlayAccessoryEntranceAnim());
	}

	/** Play the animation which brings in each accessory */
	private IEnumerator PlayAccessoryEntranceAnim() {
		if (_characterAccessories == null) {
			yield break;
		}
		for (int i = 0; i < _characterAccessories.Count; ++i) {
			CharacterAccessory ca = _characterAccessories[i];
			if (ca.Target != null) {
				yield return ca.PlayEntranceAnim(i > 0 ? ca.EntranceAnimWaitTime : 0f);
				StartCoroutine(ca.SendEntranceFinishedEvent());
			}
		}
	}

	/// <summary>
	/// Starts whichever coroutine method of this object is named by PreSettleOperation, as last set
	/// by ReactToBoardAboutToSettle.
	/// </summary>
	public IEnumerator PerformPreSettleOperation(){ yield return StartCoroutine(PreSettleOperation); }
	string PreSettleOperation = "ActivateMinigameCrush";

	/// <summary>
	/// With eaten food and no activation running or pending, the board waits for a crush run.
	/// Otherwise, if the session's current character is busy, it waits for that to finish.
	/// </summary>
	protected void ReactToBoardAboutToSettle(Board board){
		if(!IsActive() && !IsPendingActivation && ((TBSession)TBSessionAssistant.Instance.CurrentSession ).eatenFood > 0){
			board.RegisterSettleBlocker(this);
			PreSettleOperation = "ActivateMinigameCrush";
		}else if(NeedsToWaitForMinigame()){
			board.RegisterSettleBlocker(this);
			PreSettleOperation = "WaitForFinishThenNothing";
		}
	}

	/// <summary>
	/// Checks the session's current character, not necessarily this one.
	/// </summary>
	bool NeedsToWaitForMinigame()
	{
		return TBSessionAssistant.Instance.CurrentCharacter
			&& (TBSessionAssistant.Instance.CurrentCharacter.IsPendingActivation
			|| TBSessionAssistant.Instance.CurrentCharacter.IsActive());
	}

	/// <summary>
	/// Priority this blocker reports to the board for ordering settle blockers.
	/// </summary>
	public int BlockingResolutionPriority => 200;

	public IEnumerator WaitForFinishThenNothing(){
		while(NeedsToWaitForMinigame()){
			yield return 0;
		}
	}

}
