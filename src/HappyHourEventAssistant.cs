/*
 * Offers a Happy Hour reward of unlimited lives once per event. HappyHourEventRewardClaimable
 * reads the enable flag and reward minutes from TGConfig, stores the minutes in a static property
 * and, when they change, calls the static OnRewardUpdated so every instance refreshes its texts.
 * It reports true only for an active Happy Hour event whose claim status in the profile is below
 * 2. ClickClaimButton checks again, sets that status to 2, grants the lives and logs analytics,
 * then hides the popup. A static task helper shows the popup and completes once it is no longer
 * active.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG;
using UnityEngine;
using I2.Loc;
using SharedCore;
using TMPro;

public class HappyHourEventAssistant : MonoBehaviour
{
    const string _happyHourEnabledAppConfigKey = "features.happy_hour.enabled";
    /// <summary>
    /// Also used as the key of the event's claim status in EventsRewardsInt: 0 until claimed, 2
    /// after.
    /// </summary>
    const string _happyHourRewardValueAppConfigKey = "features.happy_hour.unlimited_lives_minutes";
    public TextMeshProUGUI LivesCounterHoursText;
    public Localize DescriptionLocalizer;

    /// <summary>
    /// Static, so one config change refreshes every instance that subscribed in Awake.
    /// </summary>
    static Action OnRewardUpdated;

    public string SingleHourLocalizationKey = "HH_Desc";
    public string MultipleHourLocalizationKey = "PLACEHOLDER";

    /// <summary>
    /// 0 until HappyHourEventRewardClaimable reads the config.
    /// </summary>
    public static int UnlimitedLivesMinutesReward { get; private set; }

    public class HappyHourEvent : LimitedTimeEventAssistant.Event
    {
        public HappyHourEvent(SyleRex.TG.Config.Models.GameEvents.GameEvent gameEvent) : base(gameEvent)
        {
        }
    }

    public void SetUiText()
    {
        // In hours, so 90 minutes shows "1.5h" and 30 minutes "0.5h".
        var eventHoursAmount = UnlimitedLivesMinutesReward / 60f;

        if (LivesCounterHoursText)
        {
            LivesCounterHoursText.text = eventHoursAmount + "h";
        }

        if (DescriptionLocalizer)
        {
            // Only exactly 60 minutes uses the single-hour term.
            DescriptionLocalizer.Term = eventHoursAmount == 1 ? SingleHourLocalizationKey : MultipleHourLocalizationKey;
            DescriptionLocalizer.OnLocalize(false);
        }
    }

    /// <summary>
    /// Puts the hour count into the {0} placeholder of the translation; at exactly one hour the
    /// text is left as is.
    /// </summary>
    public void LocalizationCallback()
    {
        var eventHoursAmount = UnlimitedLivesMinutesReward / 60f;

        if (eventHoursAmount != 1)
        {
            Localize.MainTranslation = Localize.MainTranslation.Replace("{0}", eventHoursAmount.ToString());
        }
    }

    void Awake()
    {
        OnRewardUpdated += SetUiText;
    }

    void OnEnable()
    {
        SetUiText();
    }

    public void ClickClaimButton()
    {
        // The check refreshes the reward minutes and creates the profile entries for the current
        // event, which the direct indexing below needs.
        if (HappyHourEventRewardClaimable())
        {
            var happyHourEvent = MonoService<LimitedTimeEventAssistant>.Instance.GetCurrentEvent(LimitedTimeEventAssistant.EventType.HappyHour);
            if (happyHourEvent != null &&
                MonoService<ProfileAssistant>.Instance.LocalProfile.EventsRewardsInt[happyHourEvent.Id]
                    [_happyHourRewardValueAppConfigKey] < 2)
            {
                var rewards = new List<RewardData>
                {
                    new RewardData
                    {
                        Amount = UnlimitedLivesMinutesReward,
                        Type = RewardType.UnlimitedLives
                    }
                };

                // Status 2 is stored before the grant, so later checks see the reward as claimed.
                MonoService<ProfileAssistant>.Instance.LocalProfile.EventsRewardsInt[happyHourEvent.Id]
                    [_happyHourRewardValueAppConfigKey] = 2;
                MonoService<RewardAssistant>.Instance.GrantReward(rewards, true, false);

                int idConverted = -1;
                int.TryParse(happyHourEvent.Id, out idConverted);

                MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<EventRewardClaimedEvent>(new object[]
                {
                    new EventRewardClaimedEvent.EventRewardAnalyticsData()
                    {
                        EventId = idConverted,
                        RewardData = rewards,
                        EventTypeRewarded = LimitedTimeEventAssistant.EventType.HappyHour,
                        RewardVariant = EventRewardClaimedEvent.EventRewardAnalyticsData.EventRewardVariant.HappyHour
                    }
                });
            }
        }

        // The popup is hidden whether or not a reward was granted.
        MonoService<UIAssistant>.Instance.HidePage("HappyHourAnnouncementPopup", false, false);
    }

    public static bool HappyHourEventRewardClaimable()
    {
        var claimable = false;
        MonoService<ABTestManager>.Instance.ReportEnteredExperiments("HappyHourEvent", true);
        var isHappyHourEnabled = false;
        try
        {
            isHappyHourEnabled = TGConfig.GetBool(_happyHourEnabledAppConfigKey);
            var oldReward = UnlimitedLivesMinutesReward;
            UnlimitedLivesMinutesReward = (int) TGConfig.GetFloat(_happyHourRewardValueAppConfigKey);

            // Listeners run only on a change, as from 60 to 90 minutes, not on every check.
            if (oldReward != UnlimitedLivesMinutesReward && OnRewardUpdated != null)
            {
                OnRewardUpdated();
            }

            if (isHappyHourEnabled && BackendService.IsInit && MonoService<ProfileAssistant>.HasInstance() && MonoService<ProfileAssistant>.Instance.LocalProfile != null && MonoService<LimitedTimeEventAssistant>.HasInstance())
            {
                var currentEvent = MonoService<LimitedTimeEventAssistant>.Instance.GetCurrentEvent(LimitedTimeEventAssistant.EventType.HappyHour);
                if (currentEvent != null && currentEvent.IsActive)
                {
                    if (!MonoService<ProfileAssistant>.Instance.LocalProfile.EventsRewardsInt.ContainsKey(currentEvent.Id))
                    {
                        MonoService<ProfileAssistant>.Instance.LocalProfile.EventsRewardsInt.Add(currentEvent.Id, new Dictionary<string, int>());
                    }

                    if (!MonoService<ProfileAssistant>.Instance.LocalProfile.EventsRewardsInt[currentEvent.Id]
                        .ContainsKey(_happyHourRewardValueAppConfigKey))
                    {
                        MonoService<ProfileAssistant>.Instance.LocalProfile.EventsRewardsInt[currentEvent.Id].Add(_happyHourRewardValueAppConfigKey, 0);
                    }


                    // Below 2 means not yet claimed; ClickClaimButton stores 2.
                    if (MonoService<ProfileAssistant>.Instance.LocalProfile.EventsRewardsInt[currentEvent.Id][_happyHourRewardValueAppConfigKey] < 2)
                    {
                        claimable = true;
                    }
                }
               
            }
        }
        catch (Exception arg)
        {
            // Any exception leaves claimable false, while values read before it keep their new
            // contents.
            Log.WarningThreadSafe($"{arg.Message}");
        }

        return claimable;
    }

    public static SharedCore.Task ShowActiveEventAnnouncementUntilInactiveTask()
    {
        // The task finishes once the announcement popup is no longer active, and the popup is
        // shown when the task starts.
        var result = new SharedCore.Task("UIAssistant[HappyHourEventPopup]", (task, dt) =>
            {
                return !MonoService<UIAssistant>.Instance.isScreenActive("HappyHourAnnouncementPopup");
            }, true, true);

        result.onStart += task => { ShowEventAnnouncementPopup(); };

        return result;
    }

    public static void ShowEventAnnouncementPopup()
    {
        // Over the page now shown, which comes back when the popup is hidden.
        MonoService<UIAssistant>.Instance.ShowPage("HappyHourAnnouncementPopup", false, true);
    }
}
