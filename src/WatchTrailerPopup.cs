/*
 * Popup that plays a video full screen and gives a one-time gold reward the first time the profile
 * watches it. Enabling it shows the play icon and either watch or replay text, locks avatar
 * movement and broadcasts an opened message. Disabling undoes both and runs any pending
 * onDisableAction. HitPlay runs PlayMovie once at a time: it checks the connection, fades to
 * white, queues the reward, logs the view once per video id, plays the video in landscape, then
 * restores portrait and fades back. MapScreen's GoldFlyDelay counter holds the reward back until
 * this popup releases it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SharedCore;
using Messenger = SharedCore.Messenger;

public class WatchTrailerPopup : MonoBehaviour
{
	public float WhiteFadeDuration = 0.2f;
	public int OldDeviceYear = 2014;
	public string VideoId = "ilMzs1UHEmw";
	public int AwardAmount = 3;

	public GameObject rewardIndicatorIcon;
	public GameObject readyToPlayIcon;
	public GameObject loadingIcon;
	public GameObject[] LoadingGradients;
	public Image whiteFadeGradient;
	public Image whiteFadeImage;
	public GameObject watchText;
	public GameObject replayText;
	
	public float goldFlyDuration = -1f;
	public float goldIntervalTime = -1f;

	Coroutine loadingRotation = null;

	public bool HideThenShow = false;

	public string gameObjectFindPathForCoinOrigin = "";

	void OnEnable()
	{
		whiteFadeImage.gameObject.SetActive(false);
		ShowReadyToPlayStatus();

		// The reward icon and watch text show only before the first watch, and the replay text
		// only after it.
		rewardIndicatorIcon.SetActive(!MonoService<ProfileAssistant>.Instance.LocalProfile.WatchedObviliaOpeningVideo);
		if (watchText)
		{
			watchText.SetActive(!MonoService<ProfileAssistant>.Instance.LocalProfile.WatchedObviliaOpeningVideo);
		}
		if (replayText)
		{
			replayText.SetActive(MonoService<ProfileAssistant>.Instance.LocalProfile.WatchedObviliaOpeningVideo);
		}
		
		LockWrapper.Lock("LockAvatarMovement");
		Messenger.Broadcast("OpenedWatchTrailer");
	}

	void OnDisable()
	{
		// Releases the reward hold if the popup closes while it is still held.
		if (onDisableAction != null)
		{
			onDisableAction();
		}
		onDisableAction = null;

		loadingRotation = null;
		LockWrapper.Unlock("LockAvatarMovement");
		Messenger.Broadcast("ClosedWatchTrailer");
	}

	private Action onDisableAction;
	
	private void ShowLoadingStatus()
	{
		readyToPlayIcon.SetActive(false);
		loadingIcon.SetActive(true);
		// The handle is kept so that ShowReadyToPlayStatus can stop the spinner.
		loadingRotation = StartCoroutine(RotateLoadingGradient());
	}

	private void ShowReadyToPlayStatus()
	{
		if (loadingRotation != null) {
			StopCoroutine (loadingRotation);
		}
		loadingRotation = null;
		readyToPlayIcon.SetActive(true);
		loadingIcon.SetActive(false);
	}
	
	IEnumerator RotateLoadingGradient()
	{
		while(LoadingGradients != null && LoadingGradients.Length > 0)
		{
			for(int i = 0; i < LoadingGradients.Length; ++i)
			{
				// Each gradient turns 360 degrees per second about z.
				LoadingGradients[i].transform.Rotate(new Vector3(0f, 0f, -360.0f)*Time.smoothDeltaTime);
			}
			yield return 0;
		}
	}

	public void CloseScreen()
	{
		MonoService<UIAssistant>.Instance.ShowMap();
	}

	public void HitPlay(int watchSource)
	{
		// A second press while playRoutine is running is ignored; PlayMovie clears the handle when
		// it ends.
		if(playRoutine == null)
		{
			playRoutine = StartCoroutine(PlayMovie(watchSource));
		}
	}
	
	IEnumerator FadeOut()
	{
		float currentFadeTime = 0.0f;

		while(currentFadeTime != WhiteFadeDuration)
		{
			// Clamping to WhiteFadeDuration makes the loop land on it exactly. At 0.2 s with
			// frames of about 0.016 s, that takes roughly 13 frames.
			currentFadeTime = Mathf.Min(currentFadeTime + Time.smoothDeltaTime, WhiteFadeDuration);
			float alphaValue = 1f - (currentFadeTime / WhiteFadeDuration);
			
			whiteFadeImage.color = new Color(whiteFadeImage.color.r, whiteFadeImage.color.g, whiteFadeImage.color.b, alphaValue);
			yield return 0;
		}

		whiteFadeImage.gameObject.SetActive(false);
	}

	IEnumerator FadeIn()
	{
		whiteFadeImage.gameObject.SetActive(true);
		whiteFadeGradient.gameObject.SetActive(true);

		whiteFadeImage.color = new Color(whiteFadeImage.color.r, whiteFadeImage.color.g, whiteFadeImage.color.b, 0f);
		whiteFadeGradient.color = new Color(whiteFadeGradient.color.r, whiteFadeGradient.color.g, whiteFadeGradient.color.b, 0f);
		yield return 0;
		float currentFadeTime = 0.0f;

		while(currentFadeTime != WhiteFadeDuration)
		{
			currentFadeTime = Mathf.Min(currentFadeTime + Time.smoothDeltaTime, WhiteFadeDuration);
			float alphaValue = currentFadeTime / WhiteFadeDuration;
			
			whiteFadeImage.color = new Color(whiteFadeImage.color.r, whiteFadeImage.color.g, whiteFadeImage.color.b, alphaValue);
			whiteFadeGradient.color = new Color(whiteFadeGradient.color.r, whiteFadeGradient.color.g, whiteFadeGradient.color.b, alphaValue);
			yield return 0;
		}
	}
	
	IEnumerator PlayMovie(int watchSource)
	{
		var original = GetComponent<CPanel>();
		if (!original)
			original = GetComponentInParent<CPanel>();
		
		// Waits for the panel's current animation to finish before checking the connection.
		yield return StartCoroutine(this.WaitForAnimation(original.Animation));
		
		NetworkReachability reachability = Application.internetReachability;
		
		// With no connection only an error popup is shown, and nothing is rewarded or recorded.
		if (reachability == NetworkReachability.NotReachable)
		{
			MonoService<UIAssistant>.Instance.ShowPopup("NoConnectionPopup");
			
		}
		else
		{
			
			
			ShowLoadingStatus();

			// The fade-in runs alongside the optional hide animation and is awaited afterwards.
			Coroutine fadeIn = StartCoroutine(FadeIn());

			if (HideThenShow)
			{
				original.Animation.Play(original.hide);
				yield return StartCoroutine(this.WaitForAnimation(original.Animation));
			}

			yield return fadeIn;

			if (HideThenShow)
			{
				// With HideThenShow the closed message goes out now, because the panel stays
				// hidden while the video plays.
				SharedCore.Messenger.Broadcast("ClosedWatchTrailer");
			}

			var rewardSequence = new Task("GoldRewardFromPopup", quiet: false, canDrop: true);
			
			// This is read before the flag is set just below, so it is true only on this profile's
			// first watch.
			bool displayReward = !MonoService<ProfileAssistant>.Instance.LocalProfile.WatchedObviliaOpeningVideo;
			if (displayReward)
			{
				MonoService<ProfileAssistant>.Instance.LocalProfile.WatchedObviliaOpeningVideo = true;

				// Raises the shared delay counter. The reward task's first step waits until the
				// counter drops back to zero, so gold flies only after every holder has released
				// it. onDisableAction undoes the increment if the popup closes mid-play.
				MapScreen.Instance.GoldFlyDelay++;
				onDisableAction = () =>
				{
					MapScreen.Instance.GoldFlyDelay--;
				};
				rewardSequence.then(
					"WaitToShow",
					(t, dt) => { return MapScreen.Instance.GoldFlyDelay <= 0; },
					runAtTimeZero: true
				);

				// Coins fly from the player avatar by default, or from the object found at the
				// given path.
				if(string.IsNullOrEmpty(gameObjectFindPathForCoinOrigin))
				{
					rewardSequence.then(MapScreen.Instance.FlyGoldTask(MapAvatarsAssistant.Instance.PlayerAvatar.gameObject.transform, AwardAmount, goldFlyDuration, goldIntervalTime));
				}
				else
				{
					rewardSequence.then(MapScreen.Instance.FlyGoldTaskUITransform(GameObject.Find(gameObjectFindPathForCoinOrigin).transform, AwardAmount, goldFlyDuration, goldIntervalTime));
				}

				MapTiming.Instance.root.task.also(rewardSequence);
			}

			const string kWatchedVideoKey = "watchedVideo";
			var keyWatched = kWatchedVideoKey + VideoId;
			// The key is per video id, so the view is logged once per device even across several
			// popups. The award amount is sent only when a reward was given; otherwise -1 is sent.
			if (!PlayerPrefs.HasKey(keyWatched)) // only once if multiple popups ...
			{
				PlayerPrefs.SetString(keyWatched, "true");
				if (displayReward && AwardAmount > 0)
				{
					MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<MovieViewedSentEvent>(
						AwardAmount,
						1,
						watchSource
						);
				}
				else
				{
					MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<MovieViewedSentEvent>(
						-1,
						1,
						watchSource
						);
				}
				PlayerPrefs.Save();
			}

			// High quality is requested only on local network connections; other connections get
			// low quality.
			string movieURL = YoutubeVideo.RequestVideo(VideoId, reachability == NetworkReachability.ReachableViaLocalAreaNetwork ? YoutubeVideo.Quality.High : YoutubeVideo.Quality.Low);

			whiteFadeGradient.gameObject.SetActive(false);
			yield return StartCoroutine(YoutubeVideo.RotateToLandscape());
			whiteFadeGradient.gameObject.SetActive(true);

			yield return StartCoroutine(YoutubeVideo.PlayFullScreenMovie(movieURL));
			
			whiteFadeGradient.gameObject.SetActive(false);
			rewardIndicatorIcon.SetActive(false);

			if (watchText)
			{
				watchText.SetActive(false);
			}
			if (replayText)
			{
				replayText.SetActive(true);
			}

			yield return StartCoroutine(YoutubeVideo.RotateToPortrait());

			ShowReadyToPlayStatus();
			
			yield return StartCoroutine(FadeOut());

			// With HideThenShow the hold is released now, and the routine waits for the reward
			// sequence to finish before showing the panel again.
			if (HideThenShow && displayReward)
			{
				onDisableAction = null;
				MapScreen.Instance.GoldFlyDelay--;
				yield return new WaitWhile(() => { return !rewardSequence.finished(); } );
			}
			else if (displayReward)
			{
				// wait for disable to remove our delay....
				onDisableAction = () =>
				{
					// The hold stays until the popup is disabled, so the coins fly only after it
					// has closed.
					MapScreen.Instance.GoldFlyDelay--;
				};
			}

			if (HideThenShow && original)
			{
				original.Animation.Play(original.show);
			}
		}

		// Clearing the handle lets HitPlay start another playback.
		playRoutine = null;
	}

	Coroutine playRoutine = null;
}
