using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs cut scenes and tutorials (lists of ScenarioData steps) and holds the level's character.
/// After each board's intro or board transition it plays that board's scenario. It comes from the
/// prefab at Resources "Scripts/CutSceneManager", whose children are the steps' behaviours
/// (SwapHandBehaviour with its hand), the character UI and speech bubbles and the click button.
/// </summary>
public class CutSceneManager : MonoService<CutSceneManager>
{
	/// <summary>
	/// How many tutorial steps hold the board; while above zero the player may swipe only when
	/// SwipesAllowedDuringTutorial is set.
	/// </summary>
	public static int TutorialActive;
	public static bool SwipesAllowedDuringTutorial;

	/// <summary>True while a scenario plays.</summary>
	public static bool isPlaying { get; private set; }

	public static bool IsAnyTutorialActive
	{
		get { return TutorialActive > 0; }
	}

	public GameObject UICharacters;
	public CharacterSpeechManager CharacterSpeech;
	/// <summary>Shown while a step waits for a click; a click on it sets clicked.</summary>
	public Button skip_button;

	/// <summary>Data steps leave for the board (e.g. "PriorityTargets", "VaultTargets"), kept until the board's scenario stops.</summary>
	public Dictionary<string, object> persistentData = new Dictionary<string, object>();
	/// <summary>Data one step hands to the next within a scenario (e.g. what a tutorial popup shows).</summary>
	public Dictionary<string, object> _scenarioTempData = new Dictionary<string, object>();

	/// <summary>Set when the running scenario is stopped: steps still running end at once.</summary>
	public bool skipped;
	public bool clicked;

	readonly Dictionary<TBCharacter.ECharacter, TBCharacter> _characters = new Dictionary<TBCharacter.ECharacter, TBCharacter>();
	readonly Dictionary<TBCharacter.ECharacter, Action<Character>> _loading = new Dictionary<TBCharacter.ECharacter, Action<Character>>();
	Action _afterCharacterAvailable;
	Board _scenarioBoard;

	public TBCharacter CurrentCharacter { get; private set; }

	public bool LoadingCharacter
	{
		get { return _loading.Count > 0; }
	}

	/// <summary>The board the steps work on.</summary>
	public Board Board
	{
		get { return Board.Active; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (skip_button)
		{
			skip_button.onClick.AddListener(() => clicked = true);
			skip_button.gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		Messenger.AddListener<ScenarioType>(Board.OnBoardTransition, OnBoardTransition);
	}

	void OnDisable()
	{
		Messenger.RemoveListener<ScenarioType>(Board.OnBoardTransition, OnBoardTransition);
	}

	/// <summary>
	/// The step's behaviour under this manager, added on a child of its own when the prefab has
	/// none, and made active.
	/// </summary>
	public T GetAction<T>() where T : ScenarioBehaviour
	{
		T action = GetComponentInChildren<T>(true);
		if (!action)
		{
			var go = new GameObject(typeof(T).Name);
			go.transform.SetParent(transform, false);
			action = go.AddComponent<T>();
		}
		action.cutSceneManager = this;
		action.gameObject.SetActive(true);
		return action;
	}

	/// <summary>
	/// Plays the steps in order, each to its end; a stop (skipped) ends it early. The darkener goes off with its end.
	/// </summary>
	public IEnumerator PlayScenario(List<ScenarioData> scenario)
	{
		isPlaying = true;
		skipped = false;
		clicked = false;
		_scenarioTempData.Clear();
		// A copy: the level editor may change the list while it plays.
		foreach (ScenarioData step in scenario.ToList())
		{
			if (skipped)
				break;
			yield return StartCoroutine(step.Execute(this));
		}
		// The darkener a step turned on ends with the scenario.
		if (Darkener.m && Darkener.m.IsActive)
			Darkener.m.ActivateDarkener(false);
		isPlaying = false;
	}

	void OnBoardTransition(ScenarioType type)
	{
		if (type == ScenarioType.CHARACTER_INTRODUCTION || type == ScenarioType.CHARACTER_BOARD_TRANSITION)
			StartCoroutine(PlayBoardScenario());
		else if (type == ScenarioType.CHARACTER_LEVEL_PASSED)
			MonoService<SessionAssistant>.Instance.CurrentSession.DeclareWin();
	}

	/// <summary>
	/// Once the board is in place (the level view's transition is over) and settled, plays the
	/// board's own scenario, once per board, holding the board's swipes meanwhile.
	/// </summary>
	IEnumerator PlayBoardScenario()
	{
		var board = Board.Active;
		if (!board || board == _scenarioBoard || board.Data.ScenarioData == null || board.Data.ScenarioData.Count == 0)
			yield break;
		_scenarioBoard = board;
		// The board's tutorial holds it from the board's arrival: swipes go through only where a step lets them.
		TutorialActive++;
		yield return null;
		var session = MonoService<SessionAssistant>.Instance ? MonoService<SessionAssistant>.Instance.CurrentSession : null;
		while (session && session.CurrentLevelView && session.CurrentLevelView.WaitingForTransition)
			yield return null;
		while (board && !(board.Loaded && board.GetIsSettled()))
			yield return null;
		if (board)
			yield return StartCoroutine(PlayScenario(board.Data.ScenarioData));
		TutorialActive--;
	}

	/// <summary>
	/// Ends the running scenario, its steps and the tutorial popups they showed, and clears the tutorial state the board held.
	/// </summary>
	public void StopBoardScenario()
	{
		skipped = true;
		StopAllCoroutines();
		Messenger.Broadcast("HideCutScene");
		foreach (var action in GetComponentsInChildren<ScenarioBehaviour>(true))
		{
			action.StopAllCoroutines();
			action.gameObject.SetActive(false);
		}
		foreach (var popup in FindObjectsOfType<TutorialPopup>())
			popup.DismissTutorial();
		if (skip_button)
			skip_button.gameObject.SetActive(false);
		isPlaying = false;
		TutorialActive = 0;
		SwipesAllowedDuringTutorial = false;
		persistentData.Clear();
		_scenarioTempData.Clear();
		_scenarioBoard = null;
	}

	/// <summary>
	/// Hides the character and the character UI; the character stays current, so a restart can
	/// show it again.
	/// </summary>
	public void HideScene()
	{
		if (CurrentCharacter)
			CurrentCharacter.Hide();
		if (UICharacters)
			UICharacters.SetActive(false);
		if (skip_button)
			skip_button.gameObject.SetActive(false);
	}

	/// <summary>
	/// Gives the character, loading it from Resources "Characters/&lt;id&gt;" under this manager the
	/// first time (hidden). A level without a character gets null.
	/// </summary>
	public void GetCharacterByIDAsync(TBCharacter.ECharacter id, Action<Character> onLoaded)
	{
		TBCharacter character;
		if (id == TBCharacter.ECharacter.None)
		{
			onLoaded(null);
			return;
		}
		if (_characters.TryGetValue(id, out character) && character)
		{
			onLoaded(character);
			return;
		}
		// One load per character; later requests wait for it.
		bool started = _loading.ContainsKey(id);
		_loading[id] = (started ? _loading[id] : null) + onLoaded;
		if (started)
			return;
		MonoService<ContentAssistant>.Instance.GetItemAsync(ResourceCategory.Characters, id.ToString(), transform, go =>
		{
			var waiting = _loading[id];
			_loading.Remove(id);
			character = go ? go.GetComponent<TBCharacter>() : null;
			if (character)
			{
				character.Hide();
				_characters[id] = character;
			}
			waiting(character);
		});
	}

	/// <summary>
	/// Makes the character current and shows it (the previous one is hidden), then runs what
	/// waited for a character.
	/// </summary>
	public void ShowCharacterWithEmotion(TBCharacter.ECharacter id, string emotion = "")
	{
		GetCharacterByIDAsync(id, loaded =>
		{
			if (CurrentCharacter && CurrentCharacter != loaded)
				CurrentCharacter.Hide();
			CurrentCharacter = loaded as TBCharacter;
			if (!CurrentCharacter)
				return;
			CurrentCharacter.Show(emotion);
			var actions = _afterCharacterAvailable;
			_afterCharacterAvailable = null;
			if (actions != null)
				actions();
		});
	}

	/// <summary>Runs the action now if a character is current, else once one is shown.</summary>
	public void DoAfterCharacterAvailable(Action action)
	{
		if (CurrentCharacter)
			action();
		else
			_afterCharacterAvailable += action;
	}
}
