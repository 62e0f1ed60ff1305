using UnityEngine;
using SharedCore;

/// <summary>
/// Class Handles Factory Challenge Lid effect.
/// </summary>
public class FactoryChallengeLid : MonoBehaviour
{

	public GameObject LidGO;

	/// <summary>
	/// Listeners are added in OnEnable and removed in OnDisable, so re-enabling adds them
	/// back.
	/// </summary>
	public void OnEnable()
	{
		Messenger.AddListener(ChallengeRegionsAssistantEvents.OnHideLid, HideLid);
		Messenger.AddListener(ChallengeRegionsAssistantEvents.OnShowLid, ShowLid);
	}

	public void OnDisable()
	{
		Messenger.RemoveListener(ChallengeRegionsAssistantEvents.OnHideLid, HideLid);
		Messenger.RemoveListener(ChallengeRegionsAssistantEvents.OnShowLid, ShowLid);
	}

	public void ShowLid()
	{
		LidGO.SetActive(true);
	}

	public void HideLid()
	{
		LidGO.SetActive(false);
	}
}
