/*
 * Wraps the IronSource rewarded-video SDK. On Awake it starts the agent, subscribes to its
 * callbacks and loads capping state from an encrypted file. A video is offered only when config
 * flags allow it, the SDK has one ready, and the cap permits it: a cooldown after each claimed
 * reward and a maximum number of views per 24 hours counted from the first view. WatchVideo stores
 * the placement in PlayerPrefs and clears rewardedOK. The rewarded callback sets that flag, and
 * the closed callback then grants the placement's configured rewards and updates the cap. Each
 * step is announced to other code through Messenger broadcasts.
 */
using SyleRex.TG;
using SyleRex.TG.Core.Persistence;
using SyleRex.TG.Mediator.Config;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SharedCore
{
    public class AdService : MonoService<AdService>
    {
        public const string RewardedVideoAdOpenedEventMessage = "[AdService] RewardedVideoAdOpenedEvent";
        public const string RewardedVideoAdClosedEventMessage = "[AdService] RewardedVideoAdClosedEvent";
        public const string RewardedVideoAvailabilityChangedEventMessage = "[AdService] RewardedVideoAvailabilityChangedEvent";
        public const string RewardedVideoAdStartedEventMessage = "[AdService] RewardedVideoAdStartedEvent";
        public const string RewardedVideoAdEndedEventMessage = "[AdService] RewardedVideoAdEndedEvent";
        public const string RewardedVideoAdRewardedEventMessage = "[AdService] RewardedVideoAdRewardedEvent";
        public const string RewardedVideoAdShowFailedEventMessage = "[AdService] RewardedVideoAdShowFailedEvent";
        public const string AdAvailableMessage = "AdAvailableMessage";
        private const string configRootPath = "features.rewarded_video";
        private const string pendingAdPlacementContextKey = "pendingAdPlacementContext";

        public AdRewardClaimedEvent.AdSource InGameAdSource = AdRewardClaimedEvent.AdSource.DailyDraw;

        /// <summary>
        /// The largest number of reward entries read per placement: indices 0 to 9.
        /// </summary>
        private const int maxRewards = 10;

        private PersistenceManager adCappingPersistance;
        private AdCapInfo adCappingInfo = new AdCapInfo();
        /// <summary>
        /// The view-count window, measured from FirstWatchedAdTime rather than from calendar
        /// midnight.
        /// </summary>
        private TimeSpan maxViewsTimeSpan = new TimeSpan(24, 0, 0);

        /// <summary>
        /// Read from config on first access and cached for the life of the service.
        /// </summary>
        private TimeSpan? _cooldownTimeSpan;

        private bool isPendingFocus;
        private bool previousAudioMuted;
        private bool rewardedOK;
        /// <summary>
        /// Kept in PlayerPrefs so the placement chosen in WatchVideo survives until the closed
        /// callback reads it, even across app restarts, until OnRewardClaimed empties it.
        /// </summary>
        public string pendingAdPlacementContext
        {
            get
            {
                return PlayerPrefs.GetString(pendingAdPlacementContextKey);
            }
            private set
            {
                PlayerPrefs.SetString(pendingAdPlacementContextKey, value);
            }
        }

        public AdCapInfo AdCappingInfo
        {
            get
            {
                return adCappingInfo;
            }
            set
            {
                adCappingInfo = value;
            }
        }

        public TimeSpan CooldownTimeSpan
        {
            get
            {
                if (!_cooldownTimeSpan.HasValue)
                {
                    float hours = TGConfig.GetFloat(configRootPath + ".cooldown_hours");
                    _cooldownTimeSpan = TimeSpan.FromHours(hours);
                }
                return _cooldownTimeSpan.Value;
            }
        }

        private int maxViews
        {
            get
            {
                // Read from config on every access and truncated, so 3.9 becomes 3.
                return (int)TGConfig.GetFloat(configRootPath + ".max_views_per_day");
            }
        }

        private bool isRewardedVideoAdCapped
        {
            get
            {
                // Once 24 hours have passed since the first counted view, the count resets to 0
                // and is saved. The next claimed reward then starts a new window.
                if (adCappingInfo.NumberOfViews > 0 && DateTime.Now - adCappingInfo.FirstWatchedAdTime >= maxViewsTimeSpan)
                {
                    adCappingInfo.NumberOfViews = 0;
                    SaveAdCappingInfoState();
                }

                // With a default LastWatchedAdTime (DateTime.MinValue), the difference is huge, so
                // no cooldown applies before the first view.
                bool withinCooldown = DateTime.Now - adCappingInfo.LastWatchedAdTime < CooldownTimeSpan;
                bool overTheLimit = adCappingInfo.NumberOfViews >= maxViews;

                // Either condition caps the feature. For example, with a 1-hour cooldown and a
                // last view 30 minutes ago, the result is capped even if only one view was
                // counted.
                return withinCooldown || overTheLimit;
            }
        }

        private bool isRewardedVideoAvailable
        {
            get
            {
                return IronSource.Agent.isRewardedVideoAvailable();
            }
        }

        private bool isFeatureEnabled
        {
            get
            {
                try
                {
                    // Paying players need both flags set. Any exception while reading config makes
                    // the feature report disabled instead of passing the error on.
                    bool result = TGConfig.GetBool(configRootPath + ".enabled");

                    if (ProfileAssistant.IsPayingPlayer)
                    {
                        result &= TGConfig.GetBool(configRootPath + ".enabled_for_payers");
                    }

                    return result;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize();
        }

        private void Initialize()
        {
            IronSource.Agent.reportAppStarted();
            IronSource.Agent.getAdvertiserId();

            // Add Delegates for Rewarded Video callback events
            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
            IronSource.Agent.setUserId(UserData.AdvertisingId);
            IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY");

            // Capping state is stored under persistentDataPath. The empty AdCapInfo given to Load
            // has a zero count and default times, so it imposes no cap.
            adCappingPersistance = new PersistenceManager
            (
                path: Path.Combine(Application.persistentDataPath, "adservice.tg"),
                encryptionKey: "YOUR_CRYPTO_KEY"
            );

            adCappingInfo = adCappingPersistance.Load(new AdCapInfo());
        }

        void OnApplicationFocus(bool hasFocus)
        {
            // Clears the flag that WatchVideo sets, on the first regained focus after an ad
            // starts.
            if (isPendingFocus && hasFocus)
            {
                Debug.Log("[AdService] Returning focus from ad, setting orientation to portrait");
                isPendingFocus = false;
            }
        }

        // On pause signal from the system, it's required to call the following methods
        // EXTREMELY IMPORTANT to have the call from OnApplicationPause to the IronSource Unity Plugin
        // since onPause() will occur whenever the user plays a video as interruptions are not supported in Unity
        void OnApplicationPause(bool isPaused)
        {
            IronSource.Agent.onApplicationPause(isPaused);
        }

    /// <summary>
    /// Checks only whether the SDK has a video ready. The config flags and the cap are checked by
    /// CanWatchRewardedVideoForPlacement.
    /// </summary>
    public void WatchVideo(string placementId = "")
		{
			if (isRewardedVideoAvailable)
			{
				Messenger.Broadcast(AdAvailableMessage, true);
				// Stored before the ad so RewardedVideoAdClosedEvent knows which placement's
				// rewards to grant. An empty id makes GetRewardListForPlacement return null, so no
				// reward is given.
				pendingAdPlacementContext = placementId;

				if (string.IsNullOrEmpty(placementId))
				{
					Log.Warning("[AdService] Showing a rewarded video ad without a placement specified, is this intended?");
				}

				MonoService<AudioAssistant>.Instance.PauseMusic();
                MonoService<AudioAssistant>.Instance.StopAllAudio(true);

				previousAudioMuted = MonoService<AudioAssistant>.Instance.muteEffects;

                // Cleared so a reward flag left over from an earlier ad can't grant rewards for
                // this one; only RewardedVideoAdRewardedEvent sets it.
                rewardedOK = false;
				isPendingFocus = true;
				Messenger.Broadcast(RewardedVideoAdStartedEventMessage);
                IronSource.Agent.showRewardedVideo();
            }
			else
			{
				Messenger.Broadcast(AdAvailableMessage, false);
			}
		}

		// Events *************************************************************************
		/************* RewardedVideo Delegates *************/
		public void RewardedVideoAdOpenedEvent()
		{
			MonoService<AudioAssistant>.Instance.PauseMusic();
			Messenger.Broadcast(RewardedVideoAdOpenedEventMessage);
		}

		public void RewardedVideoAdClosedEvent()
		{
			MonoService<AudioAssistant>.Instance.UnPauseMusic();
            // Rewards are granted on close, and only if the rewarded callback fired. The flag is
            // reset first so a repeated close can't grant twice.
            if (rewardedOK)
            {
                rewardedOK = false;

                //player finished video and received reward
                List<RewardData> rewards = GetRewardListForPlacement(pendingAdPlacementContext);
                

                // A null or empty list skips granting and leaves the cap data and the pending
                // placement unchanged.
                if (rewards != null && rewards.Count > 0)
                {
                    MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<AdRewardClaimedEvent>(rewards, InGameAdSource, AdRewardClaimedEvent.AdType.VideoAd);
                    MonoService<RewardAssistant>.Instance.ShowRewardScreen(rewards, RewardAssistant.RewardMoment.RewardOnScreenShow);
                    OnRewardClaimed();
                }
            }

			Messenger.Broadcast(RewardedVideoAdClosedEventMessage);
		}

		public void RewardedVideoAvailabilityChangedEvent(bool available)
		{
			Messenger.Broadcast(RewardedVideoAvailabilityChangedEventMessage);
		}

		public void RewardedVideoAdStartedEvent()
		{
			MonoService<AudioAssistant>.Instance.PauseMusic();
		}

		public void RewardedVideoAdEndedEvent()
		{
			Messenger.Broadcast(RewardedVideoAdEndedEventMessage);
		}

		public void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
		{
			Messenger.Broadcast(RewardedVideoAdRewardedEventMessage);
			// Granting is deferred to RewardedVideoAdClosedEvent; this flag is what lets it pay
			// out.
			rewardedOK = true;
		}

		public void RewardedVideoAdShowFailedEvent(IronSourceError error)
		{
			// Resumes the music that WatchVideo paused, since the ad failed to show.
			MonoService<AudioAssistant>.Instance.UnPauseMusic();
			Messenger.Broadcast(RewardedVideoAdShowFailedEventMessage);
        }

        public bool CanWatchRewardedVideoForPlacement(string placementId)
		{
			// Check if this particular placement is enabled
			bool placementEnabled = TGConfig.GetBool(GetConfigPathForPlacement(placementId) + ".enabled");
			// Because of short-circuiting, the cap is evaluated only when config allows the ad,
			// and the SDK is asked only if the cap isn't reached. Evaluating the cap may reset and
			// save the daily count.
			bool isAdAvailable = isFeatureEnabled && placementEnabled && !isRewardedVideoAdCapped && isRewardedVideoAvailable;

			return isAdAvailable;
		}

		private string GetConfigPathForPlacement(string placementId)
		{
			// For a placement id such as "daily", this gives
			// features.rewarded_video.placements.daily.
			string configPath = configRootPath + ".placements." + placementId;
			return configPath;
		}

		public List<RewardData> GetRewardListForPlacement(string placementId)
		{
			if (string.IsNullOrEmpty(placementId))
			{
				Log.Error("[AdService] Can't get rewards for null placementId!");
				return null;
			}

			List<RewardData> rewards = new List<RewardData>();
			string rewardPath = GetConfigPathForPlacement(placementId) + ".rewards";

			// Reads rewards.0, rewards.1 and so on, stopping at the first index where
			// RewardFromConfig throws. So entries 0, 1 and 3 yield only two rewards.
			for (int i = 0; i < maxRewards; i++)
			{
				try
				{

					RewardData reward = RewardData.RewardFromConfig(ConfigController.Instance.DataAgregator, rewardPath + "." + i);
					rewards.Add(reward);
				}
				catch (Exception)
				{
					// Handle gracefully by breaking out of the loop
					break;
				}
			}

			// An empty list is logged but still returned; the closed callback then grants nothing.
			if (rewards.Count < 1)
			{
				Log.Error("[AdService] Placement " + placementId + " is missing reward data!");
			}

			return rewards;
		}

		private void OnRewardClaimed()
		{
			// LastWatchedAdTime starts the cooldown. FirstWatchedAdTime is set only when the count
			// becomes 1, which starts the 24-hour window that the capping check resets.
			adCappingInfo.LastWatchedAdTime = DateTime.Now;
			adCappingInfo.NumberOfViews++;
			if (adCappingInfo.NumberOfViews == 1)
			{
				adCappingInfo.FirstWatchedAdTime = DateTime.Now;
			}

			SaveAdCappingInfoState();

			// Clears the pending placement so a later close without a new WatchVideo finds no
			// placement.
			pendingAdPlacementContext = string.Empty;
		}

		public static void TrySurfaceRewardedVideoPopup()
		{
			// Only broadcasts a message name; whatever is subscribed to it decides what happens.
			Messenger.Broadcast("OnTryShowPopupWatchRewardVideo");
		}

		public static void TryWatchRewardedVideo()
		{
			Messenger.Broadcast("OnTryWatchRewardVideoEvent");
		}

		public void SaveAdCappingInfoState()
		{		
			// Called after every change to the cap data: from the reset in the capping check and
			// from OnRewardClaimed.
			adCappingPersistance.Save(adCappingInfo);
		}

		// Helper class to store the necessary prefs
		public class AdCapInfo
		{
			/// <summary>
			/// All three fields use local DateTime.Now, and so do the cap comparisons, so they stay
			/// consistent with each other.
			/// </summary>
			public DateTime FirstWatchedAdTime;
			public DateTime LastWatchedAdTime;
			public int NumberOfViews;
		}

    }

}
