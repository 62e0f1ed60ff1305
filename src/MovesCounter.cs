using SharedCore;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The field's label of what the level's limit leaves: the moves left, as the session sets them (OnMoveCountSet), or on a
/// level limited by time, the seconds left (Session.TimeLeft).
/// </summary>
public class MovesCounter : MonoBehaviour
{
	Text label;

	void Awake()
	{
		label = GetComponent<Text>();
	}

	void OnEnable()
	{
		Messenger.AddListener<int>(SessionAssistant.Events.OnMoveCountSet, Show);
		Show(MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount);
		Update();
	}

	void OnDisable()
	{
		Messenger.RemoveListener<int>(SessionAssistant.Events.OnMoveCountSet, Show);
	}

	void Show(int moves)
	{
		label.text = moves.ToString();
	}

	void Update()
	{
		var session = MonoService<SessionAssistant>.Instance.CurrentSession;
		if (session && session.CurrentLevel.Limitation == Limitation.Time)
			label.text = Mathf.CeilToInt(session.TimeLeft).ToString();
	}
}
