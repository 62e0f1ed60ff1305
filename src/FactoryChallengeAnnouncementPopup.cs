/*
 * Shows the factory challenge announcement, switching between a complete and an incomplete
 * description and filling one reward container. IsNeedToShowEventAnnounce decides whether it
 * should appear, using a config feature flag and a static shown flag that ShowScreen and
 * MarkAsShown set. While the panel is open, Update checks the stored event on a timer and raises
 * the expired popup. The Let's go button opens either the event map or that same popup.
 * InjectLevelCount and InjectEventName rewrite the current localization translation.
 */
using SharedCore;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using UnityEngine;
using SyleRex.TG;

public class FactoryChallengeAnnouncementPopup : CPanel, ICpanelParametric
{
    private static bool _isExperimentParsed;
    private static bool _isFeatureEnabled;

    /// <summary>
    /// Reads the config flag once and caches it. If the read throws, the feature counts as enabled,
    /// and because the parsed flag stays false, the next access tries the read again.
    /// </summary>
    public static bool FeatureEnabled
    {
        get
        {
            if (!_isExperimentParsed)
            {
                try
                {
                    _isFeatureEnabled = TGConfig.GetBool("features.factory_challenge.enabled");
                    _isExperimentParsed = true;
                }
                catch
                {
                    _isFeatureEnabled = true;
                }
            }

            return _isFeatureEnabled;
        }
    }

    private LimitedTimeEventAssistant.Event _currentEvent;
    private static bool _HaveBeenShown;
    
    [Header("Regular/Perfect View"), SerializeField, Space(height: 10)] bool _isEventComplete;
    public GameObject eventCompleteDescription;
    public GameObject eventIncompleteDescription;
    
    [Header("Rewards"), Space(height: 10)]
    public LimitedTimeEventRewardContainer RewardBlockRegular;
    
    /// <summary>
    /// Time.time after which Update runs its next expiration check. It starts at zero, so the first
    /// frame runs a check.
    /// </summary>
    private float _currentExpirationTimeout;
    
    [Space(height: 10), Header("Expiration")]
    public float ExpirationCheckFrequency = 0.5f;

    public static string LocalizingLTEAnnouncementEvent = "LocalizingFactoryChallengeAnnouncementEvent";

    public static void MarkAsShown()
    {
        _HaveBeenShown = true;
    }

    /// <summary>
    /// With ExpirationCheckFrequency 0.5 and Time.time 10.2, the check runs and the next one waits
    /// until after 10.7. Each check that finds the event expired calls LTEExpiredPopup.Show again.
    /// </summary>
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

    public static void ShowEventAnnouncementPopup(LimitedTimeEventAssistant.Event CurrentEvent, List<RewardData> Reward)
    {
        MonoService<UIAssistant>.Instance.ShowPage("FactoryChallengeAnnouncementPopup", CurrentEvent, Reward);
    }

    /// <summary>
    /// Returns false at once when the feature is off. Otherwise it applies the shared rule for
    /// FactoryChallenge, using this class's own shown flag.
    /// </summary>
    public static bool IsNeedToShowEventAnnounce(bool isCheckForMapTask)
    {
        if (!FeatureEnabled)
        {
            return false;
        }
        
        return LTEAnnouncementPopup.IsNeedToShowEventAnnounce(LimitedTimeEventAssistant.EventType.FactoryChallenge, isCheckForMapTask, _HaveBeenShown);
    }

    /// <summary>
    /// Expects input[0] as the event and input[1] as its reward list. A completed chest 0 marks the
    /// event complete, and then an empty list clears every reward icon. Otherwise, a null or
    /// non-list input[1] leaves the container as it was.
    /// </summary>
    public void ShowScreen(params object[] input)
    {
        _HaveBeenShown = true;
        try
        {
            if (input.Length >= 2)
            {
                _currentEvent = input[0] as LimitedTimeEventAssistant.Event;
                _isEventComplete = MonoService<LimitedTimeEventAssistant>.Instance.IsChestCompleted(_currentEvent, 0);

                eventCompleteDescription.SetActive(_isEventComplete);
                eventIncompleteDescription.SetActive(!_isEventComplete);
                
                if (_isEventComplete)
                {
                    RewardBlockRegular.SetReward(new List<RewardData>());
                }
                else if (input[1] != null)
                {
                    List<RewardData> reward = input[1] as List<RewardData>;
                    if (reward != null)
                    {
                        RewardBlockRegular.SetReward(reward);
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
    /// An expired event hides this page and opens the expired popup instead of entering the map.
    /// </summary>
    public void OnLetsGoButtonClicked()
    {
        if (MonoService<LimitedTimeEventAssistant>.Instance)
        {
            if (_currentEvent.HasExpired)
            {
                MonoService<UIAssistant>.Instance.HidePage("FactoryChallengeAnnouncementPopup", 0.05f);
                LTEExpiredPopup.Show(_currentEvent.GetEventType());
            }
            else
            {
                MonoService<LimitedTimeEventAssistant>.Instance.GoToTheEventMap(LimitedTimeEventAssistant.EventType.FactoryChallenge);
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
    /// Copies the current translation into a shared holder and broadcasts it, so listeners can swap
    /// the term. An empty result leaves the translation untouched. Otherwise "{0}" is replaced by
    /// the level count, or by 0 when there is no assistant; with 8 levels, "Play {0} levels"
    /// becomes "Play 8 levels".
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
        InjectLevelCount(LimitedTimeEventAssistant.EventType.FactoryChallenge, false);
    }

    /// <summary>
    /// Leaves the text alone when the event uses the default name key; otherwise it shows that
    /// key's translation.
    /// </summary>
    public void InjectEventName()
    {
        string eventNameKey = MonoService<LimitedTimeEventAssistant>.Instance.GetFactoryEventNameKey();
        if (eventNameKey != MonoService<LimitedTimeEventAssistant>.Instance.DefaultFactoryChallengeNameLocalizationKey)
        {
            I2.Loc.Localize.MainTranslation = LocalizationManager.GetTermTranslation(eventNameKey);
        }
    }
}
