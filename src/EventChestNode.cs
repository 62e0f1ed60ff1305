/*
 * Base map node for an event reward chest. It reads and writes the chest's state in the profile
 * under its event id and chest id as LOCKED, REWARD_POSTPONED or REWARD_GRANTED, and it builds the
 * task that shows the reward screen and then marks the reward granted. The event and its reward
 * list are fetched lazily from LimitedTimeEventAssistant, with the serialized list kept when the
 * server gives none. Awake and Start both call RecoverReward, and OnEnable sets the open flag and
 * animator from the saved state. The open animation's callback sets the flag that the opening
 * tasks wait on.
 */
using System.Collections.Generic;
using UnityEngine;
using SharedCore;

public class EventChestNode : LevelButton
{
    public string ChestId;
    public Animator Animator;
    public LimitedTimeEventAssistant.EventType EventType;
    /// <summary>
    /// True once the chest is collected (set in OnEnable) or its open animation has finished.
    /// OnClick and the opening tasks read it.
    /// </summary>
    protected bool _isChestCompleteAndOpen;
    public bool IsFinalPerfectChest;
    public int ChestOffset;
    protected LimitedTimeEventAssistant.Event _cachedActiveEvent;
    [SerializeField]
    protected List<RewardData> _chestReward = new List<RewardData>();

    protected List<RewardData> chestReward
    {
        get
        {
            // The server list replaces the serialized one only when it has at least one entry. The
            // replacement is stored back into _chestReward.
            if (_activeEvent != null && _activeEvent.Rewards.ContainsKey(ChestId) && _activeEvent.Rewards[ChestId].Count > 0)
            {
                _chestReward = _activeEvent.Rewards[ChestId]; // Update reward from server

            }

            return _chestReward;
        }
    }

    public string EventId
    {
        get
        {
            if (_activeEvent != null)
            {
                return _activeEvent.Id;
            }

            // With no active event the id is "NONE", so profile entries are then read and written
            // under that key.
            return "NONE";
        }
    }


    protected LimitedTimeEventAssistant.Event _activeEvent
    {
        get
        {
            // Only a non-null result is cached; a null lookup is tried again on the next read.
            if (_cachedActiveEvent == null)
            {
                _cachedActiveEvent = MonoService<LimitedTimeEventAssistant>.Instance.GetFirstActiveEvent(EventType);
            }

            return _cachedActiveEvent;
        }
    }

    public virtual bool IsComplete()
    {
        return false;
    }

    public bool IsChestCollected()
    {
        // Only REWARD_GRANTED (2) counts as collected; POSTPONED (1), LOCKED (0) and missing
        // entries do not.
        return GetChestRewardState() > (int)ChestState.REWARD_POSTPONED;
    }

    public virtual bool IsChestGrantedButUserLoseTheRewardEvent()
    {
        // True for a complete chest still at LOCKED or POSTPONED. RecoverReward and region init
        // use it to find lost rewards.
        return IsComplete() && GetChestRewardState() < (int)ChestState.REWARD_GRANTED;
    }

    /// <summary>
    /// Gets the current state of the chest reward.
    /// </summary>
    /// <returns>The 0 - not taken 1 - in work 2 - completed.</returns>
    public virtual int GetChestRewardState()
    {
        // A missing event or chest entry reads as 0.
        if (MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt.ContainsKey(EventId)
            && MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt[EventId].ContainsKey(ChestId))
        {

            return MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt[EventId][ChestId];
        }

        return 0;
    }

    protected override void Awake()
    {
        base.Awake();

        // Falls back to an Animator on the same object, because OnEnable sets its IsOpen
        // parameter.
        if (!Animator)
        {
            Animator = GetComponent<Animator>();
        }

        // RecoverReward runs here and again in Start. Once the state is saved as granted, the
        // second call finds nothing to do.
        RecoverReward();
    }

    protected override void Start()
    {
        RecoverReward();
    }

    protected override void OnEnable()
    {
        // Recomputed from the saved state on every enable, so a collected chest shows open at
        // once.
        _isChestCompleteAndOpen = IsChestCollected();
        Animator.SetBool("IsOpen", _isChestCompleteAndOpen);

    }

    /// <summary>
    /// States are compared with &lt; and &gt;, so their order matters as well as the stored
    /// numbers.
    /// </summary>
    public enum ChestState // IMPORTANT !!!! THIS IS SAVED TO PROFILE AS INTEGER 
    {
        LOCKED = 0,
        REWARD_POSTPONED = 1, // The reward has been postponed.
        REWARD_GRANTED = 2 // The chest has been opened.
    }

    /// <summary>
    /// A chest has no level to open: the map opening the dialog of the node the avatar stands on, or a tap, shows
    /// what the perfect chest still asks for (three stars on every level).
    /// </summary>
    public override void OpenLevelDialog(bool focusCamera)
    {
        // Regular chests, and a perfect chest that is already collected, do nothing here.
        if (IsFinalPerfectChest && !IsChestCollected())
        {
            LTE3StarPopup.Show();
        }
    }

    public virtual void SelfRecover()
    {
    }

    public virtual void SceduleRewardRestore()
    {
        // Schedules a restore with the reward service and then saves POSTPONED. DoRewardEarnedFlow
        // unschedules the restore when its reward screen closes.
        MonoService<RewardAssistant>.Instance.SceduleRewardRestoreForEvent(chestReward, EventId, ChestId, GetEventRewardObject());
        SaveStateThatUserShouldGetTheReward();
    }

    public virtual void RecoverReward()
    {
        // SelfRecover is empty here. Subclasses use it to restore their map progress before the
        // state becomes REWARD_GRANTED.
        if (IsChestGrantedButUserLoseTheRewardEvent())
        {
            SelfRecover();

            SaveStateRewardGrantedEventToProfile();
            Debug.LogWarning("Found the missed chest ;( Doing revover, and grant some reward! :D");
        }
    }

    public virtual Task DoRewardEarnedFlow()
    {
        var task = new Task("ShowRewardsPopupTask", lockInput: false, recentTask: true, autoDeactivateOnFinished: true);

        // Shared by the close callback and the waiting step, so the step sees when the screen
        // closes.
        var isClosed = new ReferenceValue<bool>(false);

        task.then(
            new Task(
                "ShowRewardsPopup",
                delegate (Task t, double dt)
                {
                    // The step ends at once. The close callback sets isClosed and cancels the
                    // restore scheduled for this chest.
                    MonoService<RewardAssistant>.Instance.ShowRewardScreen(chestReward, RewardAssistant.RewardMoment.RewardOnButtonClick, () => { isClosed.Value = true; MonoService<RewardAssistant>.Instance.UnsceduleRewardRestoreForEvent(EventId, ChestId); });
                    return true;
                },
                true,
                true
                )
        );

        task.then(
            new Task(
                "ShowRewardsPopup-WaitToBeClosed",
                delegate (Task t, double dt)
                {
                    return isClosed.Value;
                },
                true,
                true
                )
        );


        // With a null reward list, the chain ends with an empty "NoRewards" step and does not save
        // the granted state.
        if (chestReward == null)
        {
            task.then("NoRewards");
            return task;
        }

        task.then("SaveRewardToProfile", delegate (Task t, double dt)
        {
            SaveStateRewardGrantedEventToProfile();
            return true;
        });

        return task;
    }

    public virtual void RegisterEventMonitor()
    {
        // Cancels any analytics event scheduled under the joined key EventId + ChestId before
        // registering a new monitor.
        if (!string.IsNullOrEmpty(EventId) && !string.IsNullOrEmpty(ChestId))
        {
            MonoService<RewardAssistant>.Instance.UnsceduleAnalyticsEvent(EventId + ChestId);
        }

        MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<EventRewardClaimedEvent>(GetEventRewardObject());
    }

    public virtual EventRewardClaimedEvent.EventRewardAnalyticsData GetEventRewardObject()
    {
        var eventRewardAnalyticData = new EventRewardClaimedEvent.EventRewardAnalyticsData();
        eventRewardAnalyticData.EventId = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveEventProgression.PathEventId;
        eventRewardAnalyticData.RewardData = chestReward;
        eventRewardAnalyticData.EventTypeRewarded = LimitedTimeEventAssistant.EventType.LTLE;

        // Only the perfect chest reports the final variant; every other chest reports the regular
        // one.
        eventRewardAnalyticData.RewardVariant = IsFinalPerfectChest
            ? EventRewardClaimedEvent.EventRewardAnalyticsData.EventRewardVariant.FinalPerfectChest
            : EventRewardClaimedEvent.EventRewardAnalyticsData.EventRewardVariant.EarlierRegularChest;

        return eventRewardAnalyticData;
    }

    public virtual void SaveStateThatUserShouldGetTheReward()
    {
        // Saved locally only, while the granted state uses SaveProfile.
        MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt.GetOrAdd(EventId, new Dictionary<string, int>())[ChestId] = (int)ChestState.REWARD_POSTPONED;
        MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
    }

    public virtual void SaveStateRewardGrantedEventToProfile()
    {
        MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt.GetOrAdd(EventId, new Dictionary<string, int>())[ChestId] = (int)ChestState.REWARD_GRANTED;
        MonoService<ProfileAssistant>.Instance.SaveProfile();
    }

    /// <summary>
    /// Animation callback.
    /// </summary>
    public void OnAnimationChestOpenFinished()
    {
        // Ends the waits in the opening tasks, which block while this flag is false.
        _isChestCompleteAndOpen = true;
    }
}
