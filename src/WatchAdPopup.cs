using SharedCore;
using UnityEngine;

/// <summary>
/// The popup offering a rewarded video for its placement's rewards (page "WatchAdPopup"). It listens while the UI
/// lives: AdService.TrySurfaceRewardedVideoPopup shows it when a video can be watched for the placement,
/// AdService.TryWatchRewardedVideo (its Watch button) plays one; with no video to show it says so.
/// </summary>
public class WatchAdPopup : MonoBehaviour
{
	public const string PageName = "WatchAdPopup";

	public string PlacementId;
	public GameObject NoAdMessage;

	void OnEnable()
	{
		Messenger.AddListener("OnTryShowPopupWatchRewardVideo", Surface);
		Messenger.AddListener("OnTryWatchRewardVideoEvent", Watch);
		Messenger.AddListener<bool>(AdService.AdAvailableMessage, OnAdAvailable);
	}

	void OnDisable()
	{
		Messenger.RemoveListener("OnTryShowPopupWatchRewardVideo", Surface);
		Messenger.RemoveListener("OnTryWatchRewardVideoEvent", Watch);
		Messenger.RemoveListener<bool>(AdService.AdAvailableMessage, OnAdAvailable);
	}

	void Surface()
	{
		if (MonoService<AdService>.Instance.CanWatchRewardedVideoForPlacement(PlacementId))
		{
			NoAdMessage.SetActive(false);
			MonoService<UIAssistant>.Instance.ShowPage(PageName, false, true);
		}
	}

	void Watch()
	{
		MonoService<AdService>.Instance.WatchVideo(PlacementId);
	}

	/// <summary>A video plays: the popup goes (the reward screen follows the video); none: the popup says so.</summary>
	void OnAdAvailable(bool available)
	{
		if (available)
			MonoService<UIAssistant>.Instance.HidePage(PageName);
		else
			NoAdMessage.SetActive(true);
	}

	public void OnWatchButtonClick()
	{
		AdService.TryWatchRewardedVideo();
	}

	public void OnCloseButtonClick()
	{
		MonoService<UIAssistant>.Instance.HidePage(PageName);
	}
}
