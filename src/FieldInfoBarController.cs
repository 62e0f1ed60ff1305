/*
 * Controls the field info bar. It holds a set of behaviours that are switched back on whenever the
 * bar is enabled and switched off when Board.OnNotFinalBoardCompleted is broadcast. It also shows
 * and hides the multiboard progress indicator. The static Instance is set in Awake, or found by a
 * scene search if it is read earlier.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public class FieldInfoBarController : MonoBehaviour
{
	private static FieldInfoBarController _instance;

  /// <summary>
  /// These are disabled together when a non-final board completes and re-enabled together on the
  /// next OnEnable.
  /// </summary>
  public MonoBehaviour[] BehaviorsToDisable;

	public GameObject MultiboardProgressIndicator;
	public BonusScoreCallout ChipBonusCallout;

  public static FieldInfoBarController Instance
	{
		get
		{
			if (_instance == null)
			{
				// A lazy lookup, used only when no instance has run Awake yet.
				_instance = FindObjectOfType(typeof(FieldInfoBarController)) as FieldInfoBarController;
			}
			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;

		if (!this.MultiboardProgressIndicator)
		{
			Debug.LogError("[FieldInfoBarController] Please assing MultiboardProgressIndicator in editor");
		}
	}

  void OnEnable()
  {
    Messenger.AddListener(Board.OnNotFinalBoardCompleted, ReactToUIEvent);
		// Re-enabling here undoes any disable left over from a previous board completion.
		foreach (var behaviour in BehaviorsToDisable)
		{
			behaviour.enabled = true;
		}
  }

  void OnDisable()
  {
    Messenger.RemoveListener(Board.OnNotFinalBoardCompleted, ReactToUIEvent);
  }

  void ReactToUIEvent()
  {
		foreach (var behaviour in BehaviorsToDisable)
		{
			behaviour.enabled = false;
		}
  }

  /// <summary>
  /// Waits in scaled time, so a zero time scale delays the sound indefinitely.
  /// </summary>
  IEnumerator ShotDelay(string audioClip, float delay)
  {
    yield return new WaitForSeconds(delay);
    AudioAssistant.Shot(audioClip);
  }

	public void ShowMultiboardProgressIndicator()
	{
		if (this.MultiboardProgressIndicator)
		{
			this.MultiboardProgressIndicator.SetActive(true);
		}
	}

	public void ShowMultiboardProgressIndicatorByAnimationEvent()
	{
		// Shows the indicator when no ChallengeToastManager exists, or when it reports that the
		// indicator may be shown.
		if (!ChallengeToastManager.Instance || ChallengeToastManager.Instance.CanShowMultiboardIndicator())
		{
			ShowMultiboardProgressIndicator();
		}
	}

	public void HideMultiboardProgressIndicator()
	{
		if (this.MultiboardProgressIndicator)
		{
			this.MultiboardProgressIndicator.SetActive(false);
		}
	}
}
