/*
 * Shows the limited-time event announcement in a standard or three-star view. Reward containers,
 * progress meters and target descriptions are chosen by chest completion.
 * ShowActiveEventAnnouncement finds the first active event, picks its reward list and opens the
 * page for that event's type, with the event and list as page arguments. IsNeedToShowEventAnnounce
 * holds the shared rule for both announcements, and each class's static shown flag makes that rule
 * return false once set. Update and the Let's go button switch to the expired popup after the
 * event expires, and the static helpers rewrite the current localized text.
 */
using SharedCore;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class LTEAnnouncementPopup : CPanel, ICpanelParametric
{
	private static bool _HaveBeenShown;
	
	private LimitedTimeEventAssistant.Event _currentEvent;

	[Header("Event Announcement Popup Variables"), Space(height: 10)]
	public Image EventPlaceholderRegularImage;
	public Image EventPlaceholderPerfectedImage;

    /// <summary>
    /// True when chest 0 is completed. _isEventComplete also requires chest 1 to be completed.
    /// </summary>
    [Header("Regular/Perfect View"), SerializeField, Space(height: 10)] bool _isThreeStarVariant;
    bool _isEventComplete;
    public GameObject VariantStandartView;
    public GameObject Variant3StarView;

    [Header("Rewards"), Space(height: 10)]
    public LimitedTimeEventRewardContainer RewardBlockRegular;
    public LimitedTimeEventRewardContainer RewardBlockPerfected;
    public GameObject RewardBlockComplete;
    [Tooltip("It is a Reward text itself")]
    public GameObject RewardTitle;

    [Header("Progress Meters"), Space(height: 10)]
    public LTLEProgressMeter RegularProgressMeter;
    public LTLEProgressMeter PerfectedProgressMeter;

    [Header("Target descriptions")]
    public GameObject TargetsDescriptionRegular;
    public GameObject TargetsDescriptionComplete;

    private float _currentExpirationTimeout;
    
    [Space(height: 10), Header("Expiration")]
    public float ExpirationCheckFrequency = 0.5f;

    /// <summary>
    /// Message name that InjectLevelCount broadcasts with the translation holder.
    /// </summary>
    public static string LocalizingLTEAnnouncementEvent = "LocalizingLTEAnnouncementEvent";

    public static void MarkAsShown()
    {
	    _HaveBeenShown = true;
    }
    
	public void Update()
	{
		if (_currentExpirationTimeout < Time.time)
		{
			_currentExpirationTimeout = ExpirationCheckFrequency + Time.time;
			
			if (_currentEvent != null && _currentEvent.HasExpired)
			{
				LTEExpiredPopup.Show(_currentEvent.GetEventType());
			}
		}
	}
	
    /// <summary>
    /// Opens the LTLE page for LTLE events and the factory challenge page for any other type, with
    /// the event and reward list as page arguments.
    /// </summary>
    public static void ShowEventAnnouncementPopup(LimitedTimeEventAssistant.Event CurrentEvent, List<RewardData> Reward)
    {
		MonoService<UIAssistant>.Instance.ShowPage(CurrentEvent.GetEventType() == LimitedTimeEventAssistant.EventType.LTLE ? "LTEAnnouncementPopup" : "FactoryChallengeAnnouncementPopup", CurrentEvent, Reward);
    }

    /// <summary>
    /// A completed chest 0 selects the three-star view. Completed chests 0 and 1 mark the event
    /// complete, which replaces the perfected rewards and target text with their complete versions.
    /// A null or non-list reward argument skips rewards, meters and target descriptions, so they
    /// stay as before.
    /// </summary>
    public void ShowScreen(params object[] input)
    {
	    _HaveBeenShown = true;
        try
        {
            if (input.Length >= 2)
            {
				_currentEvent = input[0] as LimitedTimeEventAssistant.Event;
				_isThreeStarVariant = MonoService<LimitedTimeEventAssistant>.Instance.IsChestCompleted(_currentEvent, 0);
				_isEventComplete = _isThreeStarVariant && MonoService<LimitedTimeEventAssistant>.Instance.IsChestCompleted(_currentEvent, 1);

                VariantStandartView.SetActive(!_isThreeStarVariant);
                Variant3StarView.SetActive(_isThreeStarVariant);

                if (input[1] != null)
                {
					List<RewardData> reward = input[1] as List<RewardData>;
					if (reward != null)
					{
						if(_isThreeStarVariant)
						{
							RewardBlockPerfected.SetReward(reward);
							SetPerfectedProgressMeter();
							RewardBlockPerfected.gameObject.SetActive(!_isEventComplete);
							RewardBlockComplete.gameObject.SetActive(_isEventComplete);
						}
						else
						{
							RewardBlockRegular.SetReward(reward);
							SetRegularProgressMeter();
						}

                        TargetsDescriptionRegular.SetActive(!_isEventComplete);
                        TargetsDescriptionComplete.SetActive(_isEventComplete);
                    }
				}
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

	/// <summary>
	/// Shows the highest completed level out of the event's level count. With no saved progress for
	/// the event id, the meter starts at zero.
	/// </summary>
	void SetRegularProgressMeter()
	{
		if (_currentEvent != null)
		{
			int totalLevelMax = _currentEvent.LevelsInEvent;
			int currentLevel = 0;
			if (MonoService<ProfileAssistant>.Instance.LocalProfile.EventsProgression.ContainsKey(_currentEvent.Id))
			{
				currentLevel = MonoService<ProfileAssistant>.Instance.LocalProfile.EventsProgression[_currentEvent.Id].MaxCompletedLevel();
			}
			RegularProgressMeter.SetMeter(currentLevel, totalLevelMax);
		}
	}

	/// <summary>
	/// Counts stars against a maximum of three per level. For example, 10 levels give a maximum of
	/// 30, and saved levels with 3, 2 and 1 stars fill the meter to 6.
	/// </summary>
	void SetPerfectedProgressMeter()
	{
		if (_currentEvent != null)
		{
			int totalLevelMax = _currentEvent.LevelsInEvent * 3;
			int currentLevel = 0;
			if (MonoService<ProfileAssistant>.Instance.LocalProfile.EventsProgression.ContainsKey(_currentEvent.Id))
			{
				PlayerProfile.LevelCountsCollection levelCountsCollection = MonoService<ProfileAssistant>.Instance.LocalProfile.EventsProgression[_currentEvent.Id];
				foreach (KeyValuePair<int, PlayerProfile.LevelCounts> pair in levelCountsCollection.Data)
				{
					currentLevel += pair.Value.Stars;
				}
			}
			PerfectedProgressMeter.SetMeter(currentLevel, totalLevelMax);
		}
	}

    /// <summary>
    /// Works like the factory popup's handler, but enters the LTLE map and hides this page by its
    /// own name.
    /// </summary>
    public void OnLetsGoButtonClicked()
    {
        if (MonoService<LimitedTimeEventAssistant>.Instance)
        {
            if (_currentEvent.HasExpired)
            {
                MonoService<UIAssistant>.Instance.HidePage("LTEAnnouncementPopup", 0.05f);
                LTEExpiredPopup.Show(_currentEvent.GetEventType());
            }
            else
            {
                MonoService<LimitedTimeEventAssistant>.Instance.GoToTheEventMap(LimitedTimeEventAssistant.EventType.LTLE);    
            }
        }
        else
        {
            Debug.LogError("LimitedTimeEventAssistant is missing");
            MonoService<UIAssistant>.Instance.ShowMap(false);
        }
    }

    public void OnCloseButtonClicked()
    {
        MonoService<UIAssistant>.Instance.ShowMap(false);
    }

    /// <summary>
    /// Requires an assistant instance, an active and unlocked event of the given type, and a first
    /// active event that is active and for which IsLTLEComplete is false. It then returns true only
    /// if the popup has not been shown yet and either no map-task check is requested or the map
    /// timing root exists with an empty task.
    /// </summary>
    public static bool IsNeedToShowEventAnnounce(LimitedTimeEventAssistant.EventType eventType, bool isCheckForMapTask, bool hasBeenShown)
    {
	    if (!MonoService<LimitedTimeEventAssistant>.HasInstance())
	    {
		    return false;
	    }
	    
        if (MonoService<LimitedTimeEventAssistant>.Instance.IsAnyEventOfTypeActiveAndUnlocked(eventType))
        {
	        LimitedTimeEventAssistant.Event firstActiveEvent =
		        MonoService<LimitedTimeEventAssistant>.Instance.GetFirstActiveEvent(eventType);
            
	        if (firstActiveEvent != null && firstActiveEvent.IsActive && !MonoService<LimitedTimeEventAssistant>.Instance.IsLTLEComplete(firstActiveEvent))
            {
	            return !hasBeenShown && (!isCheckForMapTask || isCheckForMapTask &&
	                                     MapTiming.Instance != null && MapTiming.Instance.root != null &&
	                                     MapTiming.Instance.root.task.empty());
            }

        }

        return false;
    }

    public static bool IsNeedToShowEventAnnounce(bool isCheckForMapTask)
    {
	    return IsNeedToShowEventAnnounce(LimitedTimeEventAssistant.EventType.LTLE, isCheckForMapTask, _HaveBeenShown);
    }

    /// <summary>
    /// The task's callback returns true once the matching announcement page is no longer active.
    /// Its start handler opens the announcement for the same type.
    /// </summary>
    public static Task ShowActiveEventAnnouncementUntilInactiveTask(LimitedTimeEventAssistant.EventType EventType)
    {
        Task main = new Task("UIAssistant[LTEAnnouncementPopup]", (t, dt) =>
        {
            return !MonoService<UIAssistant>.Instance.isScreenActive(EventType == LimitedTimeEventAssistant.EventType.LTLE
                                                                         ? "LTEAnnouncementPopup"
                                                                         : "FactoryChallengeAnnouncementPopup");
        }, true, true);

        main.onStart += t => ShowActiveEventAnnouncement(EventType);

        return main;
    }

    public static void ShowActiveEventAnnouncement(LimitedTimeEventAssistant.EventType EventType = LimitedTimeEventAssistant.EventType.LTLE)
    {
        if (MonoService<LimitedTimeEventAssistant>.Instance && MonoService<LimitedTimeEventAssistant>.Instance.IsAnyEventOfTypeActiveAndUnlocked(EventType))
        {
	        LimitedTimeEventAssistant.Event firstActiveEvent =
		        MonoService<LimitedTimeEventAssistant>.Instance.GetFirstActiveEvent(EventType);

            if (firstActiveEvent == null)
            {
	            Log.Error("expected event is null, quitting ShowActiveEventAnouncement()");
	            return;
            }

            bool RegularChestCompleted = MonoService<LimitedTimeEventAssistant>.Instance.IsChestCompleted(EventType, 0);
            MonoService<LimitedTimeEventAssistant>.Instance.CheckForMissingDownloads();
            bool PerfectedChestCompleted = MonoService<LimitedTimeEventAssistant>.Instance.IsChestCompleted(firstActiveEvent, 0);
            bool GoldmastercupCompleted = MonoService<LimitedTimeEventAssistant>.Instance.IsChestCompleted(firstActiveEvent, 1);

            if (firstActiveEvent != null)
            {
                // With both keys "0" and "1", list "0" is used while neither chest 0 nor chest 1
                // of the event is completed, and list "1" otherwise. With only "0", list "0" is
                // used. With neither key, the list is null, so ShowScreen leaves the rewards
                // untouched.
                List<RewardData> AnnouncementReward = null;
                if (firstActiveEvent.Rewards.ContainsKey("0") && firstActiveEvent.Rewards.ContainsKey("1"))
                {
                    if(!PerfectedChestCompleted && !GoldmastercupCompleted)
                    {
                        AnnouncementReward = firstActiveEvent.Rewards["0"];
                    }
                    else
                    {
                        AnnouncementReward = firstActiveEvent.Rewards["1"];
                    }
                }
                else if (firstActiveEvent.Rewards.ContainsKey("0"))
                {
                    AnnouncementReward = firstActiveEvent.Rewards["0"];
                }
                ShowEventAnnouncementPopup(firstActiveEvent, AnnouncementReward);
            }
        }
        else
        {
            // Reports whether the assistant is missing and, when it exists, whether a first active
            // event of the type was found.
            Debug.LogError("[EventAnnouncementPopup] The LimitedTimeEventAssistant.Instance is null ? : " + (MonoService<LimitedTimeEventAssistant>.Instance == null) + (MonoService<LimitedTimeEventAssistant>.Instance != null ? " Is Any Event Active: " + (MonoService<LimitedTimeEventAssistant>.Instance.GetFirstActiveEvent(EventType) != null) : string.Empty));
        }
    }


    /// <summary>
    /// Rewrites the translation the same way as the factory popup's version, but broadcasts under
    /// this class's message name. With 20 levels, "{0} levels" becomes "20 levels".
    /// </summary>
    public static void InjectLevelCount(LimitedTimeEventAssistant.EventType EventType, bool isThreeStarVariant)
    {
        ReferenceValue<string> term = new ReferenceValue<string>(I2.Loc.Localize.MainTranslation);
        Messenger.Broadcast(LocalizingLTEAnnouncementEvent, term, isThreeStarVariant);
        if (string.IsNullOrEmpty(term.Value))
        {
            return;
        }

        int numberOfLevels = MonoService<LimitedTimeEventAssistant>.Instance ? MonoService<LimitedTimeEventAssistant>.Instance.LevelsInActiveEvent(EventType) : 0;
        
        I2.Loc.Localize.MainTranslation = term.Value.Replace("{0}", numberOfLevels.ToString());
    }

    public void InjectLevelCount()
    {
        // Sends the three-star state set by ShowScreen along with the broadcast.
        InjectLevelCount(LimitedTimeEventAssistant.EventType.LTLE, _isThreeStarVariant);
    }

    /// <summary>
    /// Reads the general event name key, not the factory one. The default key keeps the existing
    /// text.
    /// </summary>
    public void InjectEventName()
    {
	    string eventNameKey = MonoService<LimitedTimeEventAssistant>.Instance.GetEventNameKey();
	    if (eventNameKey != MonoService<LimitedTimeEventAssistant>.Instance.DefaultEventNameLocalizationKey)
	    {
		    I2.Loc.Localize.MainTranslation = LocalizationManager.GetTermTranslation(eventNameKey);
	    }
	}
}
