using System.Collections;
using SharedCore;
using UnityEngine;

/// <summary>
/// The view of a level's background scene: when the scene is loaded it becomes the session's
/// CurrentLevelView. It places the board, brings the character and the game camera to it on each
/// board intro or board transition, then shows the field's page, and removes the board when the
/// level ends.
/// </summary>
public class LevelView : MonoBehaviour
{
	/// <summary>Where the board sits (this object when unset).</summary>
	public Transform BoardPosition;
	/// <summary>Where the character stands by the board (left where it is when unset).</summary>
	public Transform CharacterPosition;
	/// <summary>Where the game camera starts when the level begins (left where it is when unset).</summary>
	public Transform CameraStart;
	/// <summary>The camera's place relative to the board when centred on it.</summary>
	public Vector3 CameraOffset = new Vector3(0f, 0f, -10f);
	public float CameraMoveTime = 0.5f;

	Board _board;

	/// <summary>True while the board transition runs (camera moving, character arriving).</summary>
	public bool WaitingForTransition { get; private set; }

	void Awake()
	{
		Messenger.AddListener(SessionAssistant.Events.OnLevelSceneLoaded, OnLevelSceneLoaded);
		Messenger.AddListener<ScenarioType>(Board.OnBoardTransition, OnBoardTransition);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(SessionAssistant.Events.OnLevelSceneLoaded, OnLevelSceneLoaded);
		Messenger.RemoveListener<ScenarioType>(Board.OnBoardTransition, OnBoardTransition);
	}

	void OnLevelSceneLoaded()
	{
		var sessions = MonoService<SessionAssistant>.Instance;
		if (sessions && sessions.CurrentSession)
			sessions.CurrentSession.CurrentLevelView = this;
	}

	bool IsCurrent
	{
		get
		{
			var sessions = MonoService<SessionAssistant>.Instance;
			return sessions && sessions.CurrentSession && sessions.CurrentSession.CurrentLevelView == this;
		}
	}

	/// <summary>Gets the view ready for a new level: no transition, camera at its start.</summary>
	public IEnumerator Initialize()
	{
		StopAllCoroutines();
		WaitingForTransition = false;
		var camera = Camera.main;
		if (CameraStart && camera)
			camera.transform.position = CameraStart.position;
		yield return null;
	}

	/// <summary>
	/// Puts the board in its place; a board that was there before (the level's last board) is
	/// removed.
	/// </summary>
	public void SetBoardPosition(Board board)
	{
		if (_board && _board != board)
		{
			_board.Clear();
			Destroy(_board.gameObject);
		}
		_board = board;
		if (board)
			board.transform.position = (BoardPosition ? BoardPosition : transform).position;
	}

	/// <summary>Centres the game camera on the board, at once or over CameraMoveTime.</summary>
	public void CenterCameraOnBoardPosition(bool animate)
	{
		var camera = Camera.main;
		if (!camera || !_board)
			return;
		if (animate)
			StartCoroutine(MoveCamera(camera.transform, _board.transform.position + CameraOffset));
		else
			camera.transform.position = _board.transform.position + CameraOffset;
	}

	IEnumerator MoveCamera(Transform camera, Vector3 target)
	{
		Vector3 start = camera.position;
		for (float t = 0f; t < CameraMoveTime; t += Time.deltaTime)
		{
			camera.position = Vector3.Lerp(start, target, t / CameraMoveTime);
			yield return null;
		}
		camera.position = target;
	}

	void OnBoardTransition(ScenarioType type)
	{
		if (IsCurrent && (type == ScenarioType.CHARACTER_INTRODUCTION || type == ScenarioType.CHARACTER_BOARD_TRANSITION))
			StartCoroutine(BoardTransition());
	}

	IEnumerator BoardTransition()
	{
		WaitingForTransition = true;
		SetBoardPosition(Board.Active);
		var character = MonoService<CutSceneManager>.HasInstance() ? MonoService<CutSceneManager>.Instance.CurrentCharacter : null;
		if (character && CharacterPosition)
			character.transform.position = CharacterPosition.position;
		if (character)
			Messenger.Broadcast("CharacterArrivedAtBoard");
		var camera = Camera.main;
		if (camera && _board)
			yield return StartCoroutine(MoveCamera(camera.transform, _board.transform.position + CameraOffset));
		WaitingForTransition = false;
		// The board is in view: the field's HUD comes up, and its pause button over it until the session ends (hiding the
		// button gives the field back).
		MonoService<UIAssistant>.Instance.ShowPage("Field");
		MonoService<UIAssistant>.Instance.ShowPage("FieldPauseButton", false, true);
		Messenger.Broadcast("CharacterArrivedAtBoardAndCameraCentered");
	}

	/// <summary>
	/// Ends the level in this view: stops the transition and, with removeBoard, removes the
	/// board.
	/// </summary>
	public void Cleanup(bool removeBoard)
	{
		StopAllCoroutines();
		WaitingForTransition = false;
		if (removeBoard && _board)
		{
			// Its chips go back to their pool, and it is out of play at once: no more updates before it goes.
			_board.Clear();
			_board.gameObject.SetActive(false);
			Destroy(_board.gameObject);
		}
		if (removeBoard)
			_board = null;
	}
}
