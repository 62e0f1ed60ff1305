/*
 * Regions assistant for the limited-time level event map. It takes the event id and level count
 * from the current event, points the profile's active path at the event progression, and shifts
 * level numbers by the chest progress stored in the profile, so node ids include the chests. Init
 * registers itself, runs event setup and repairs chests that are complete but not granted. On
 * return from a level, InitializeRegionView queues a camera-locked task chain that either walks
 * the avatar to the next node or refreshes the recent level and, when due, opens the perfect
 * chest. Update checks for expiry at a fixed interval and shows the expired popup once.
 */
using Facebook.Unity;
using UnityEngine;
using SharedCore;
using System.Linq;

public class EventRegionsAssistant : RegionsAssistant
{
    public string RegionName;
    
    /// <summary>
    /// Inspector defaults. DoEventInit replaces LevelsForEventRegion and EventId from the current
    /// event when there is one.
    /// </summary>
    public int LevelsForEventRegion = 15;
    public string EventId = "1";
    /// <summary>
    /// Index 0 is the regular chest and index 1 the perfect chest, as the two properties below
    /// expect. The length also widens the clamp in NextLevel.
    /// </summary>
    public EventChestNode[] Chests;
    public float LimitedTimeEventUpdateFrequency = 2f;

    /// <summary>
    /// Message that makes this assistant register analytics monitors for complete chests;
    /// LTLERegularChestNode broadcasts it while building its opening chain.
    /// </summary>
    static public string OnRegisterRewardEventMonitors = "EventRegionsAssistant.OnRegisterRewardEventMonitors";

    protected EventChestNode RegularChest
    {
        get
        {
            return Chests[0];
        }

        set
        {
            Chests[0] = value;
        }
    }

    protected EventChestNode PerfectChest
    {
        get
        {
            return Chests[1];
        }

        set
        {
            Chests[1] = value;
        }
    }

    /// <summary>
    /// Time.time after which the next expiry check may run. It starts at 0, so the first Update
    /// checks at once.
    /// </summary>
    private float _expirationTimer;
    /// <summary>
    /// Set once the expired popup has been shown, which stops further checks.
    /// </summary>
    private bool _isExpired;

    public override string MBLSceneOverrideName()
    {
        return MonoService<LimitedTimeEventAssistant>.Instance.GetEventMblName(LimitedTimeEventAssistant.EventType.LTLE);
    }

    public override bool IsNeedToMoveTheAvatar
    {
        get
        {
            // Also true when the avatar stands behind the chest-adjusted progress; see
            // IsNeedToMoveToChest.
            return base.IsNeedToMoveTheAvatar || IsNeedToMoveToChest();
        }
    }

    /// <summary> Chests have 2 positions.
    /// If one chest is completed and even if player lose reward we deduct
    /// chest value from normalProgression to get his 
    /// real position on the view controller by rendering his progression without chests.
    /// I.e. we have 100 levels with 2 chests.
    /// When chest 1 is taken at level 50, 
    /// We take profile level, and remove one chest from 100. I.e. its we set false to all rewards now
    /// </summary>
    public override int RegionOffset
    {
        // The value is the profile's chest progression for this event, which LTLERegularChestNode
        // writes with its ChestOffset.
        get { return MonoService<BackendService>.Instance.LocalProfile.GetChestsProgressionForEvent(EventId); }
    }

    public override int NextLevel()
    {
        // Example: path next level 10 with offset 1 gives 11. The clamp keeps the result in 0 to
        // LevelsForEventRegion + Chests.Length, so 15 levels and two chests cap it at 17.
        var l = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath.NextLevel() + RegionOffset;
        return Mathf.Clamp(l, 0, LevelsForEventRegion + Chests.Length); ;
    }

    public override int MaxLevelOfActivePath()
    {
        var c = NextLevel();
        return Mathf.Max(0, c);
    }

    
    public int ChestsComplete
    {
        get
        {
            // Counts the chests whose IsComplete is true; the base node's IsComplete always
            // returns false.
            return Chests.Count(chest => chest.IsComplete());
        }
    }

    public bool IsNeedToMoveToChest()
    {
        // Logs the same comparison that is returned below, followed by its three inputs.
        Debug.LogFormat("<color=pink> " +
            (MapAvatarsAssistant.Instance.CurrentAvatarLevelId < MonoService<BackendService>.Instance.LocalProfile.GetChestsProgressionForEvent(EventId) + MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath.MaxCompletedLevel()) +
            "  " +
            MapAvatarsAssistant.Instance.CurrentAvatarLevelId +
            " " +
            MonoService<BackendService>.Instance.LocalProfile.GetChestsProgressionForEvent(EventId) +
            " " +
            MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath.MaxCompletedLevel() +
            " </color>");
        
        // Example: chest progression 1 and max completed level 10 give 11, so an avatar on node 9
        // has to move.
        return MapAvatarsAssistant.Instance.CurrentAvatarLevelId <
               MonoService<BackendService>.Instance.LocalProfile.GetChestsProgressionForEvent(EventId) +
               MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath.MaxCompletedLevel();
    }


    public static bool IsRewardTakenForChest(string eventId, string chestId)
    {
        // A missing profile table, event entry or chest entry all mean not taken.
        var evData = MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt;

        if (evData != null)
        {
            if (evData.ContainsKey(eventId))
            {
                var chestsForEvent = evData[eventId];

                if (chestsForEvent.ContainsKey(chestId))
                {
                    var chestState = chestsForEvent[chestId];
                    // Any state above LOCKED counts, so a POSTPONED reward is taken here, while
                    // IsChestCollected below needs GRANTED.
                    return chestState > (int) EventChestNode.ChestState.LOCKED;
                }
            }
        }

        return false;
    }

    public static bool IsChestCollected(string eventId, string chestId)
    {
        var evData = MonoService<BackendService>.Instance.LocalProfile.EventsRewardsInt;

        if (evData != null)
        {
            if (evData.ContainsKey(eventId))
            {
                var chestsForEvent = evData[eventId];

                if (chestsForEvent.ContainsKey(chestId))
                {
                    var chestState = chestsForEvent[chestId];
                    return chestState == (int) EventChestNode.ChestState.REWARD_GRANTED;
                }
            }
        }

        return false;
    }

    #region Level Complete
    public override void OnLevelComplete()
    {
        for (int i = 0; i < Chests.Length; i++)
        {
            // Each complete chest that is not yet granted gets a scheduled restore and the
            // POSTPONED state. The restore stays scheduled until DoRewardEarnedFlow's popup
            // closes.
            if (Chests[i].IsComplete() && Chests[i].GetChestRewardState() != (int) EventChestNode.ChestState.REWARD_GRANTED)
            {
                Chests[i].SceduleRewardRestore();
            }
        }
    }
    #endregion
    public void DoEventInit()
    {
        if (MonoService<LimitedTimeEventAssistant>.Instance)
        {
            // Without the event service, or with no current event (which is logged as an error),
            // the inspector defaults stay in place.
            var activeEvent = MonoService<LimitedTimeEventAssistant>.Instance.GetCurrentEvent(LimitedTimeEventAssistant.EventType.LTLE);

            if (activeEvent != null)
            {
                EventId = activeEvent.Id;
                LevelsForEventRegion = activeEvent.LevelsInEvent;

            }
            else
            {
				Debug.LogError("activeEvent == null");
            }
        }

        // Runs in every case, so the base region logic uses this event's level count and the
        // profile path points at the event progression.
        LevelsPerRegion = LevelsForEventRegion;
        MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveEventId = EventId;
        MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveEventProgression;
    }

    protected void Awake()
    {
        // Lets chest nodes ask for analytics monitors by message, without a reference to this
        // assistant.
        Messenger.AddListener(OnRegisterRewardEventMonitors, RegisterChestRewardEventMonitors);
    }

    public override void Init()
    {
        ProfilingHelper.BeginAwake("EventRegionAssistant");
        _instance = this;
        MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveEventProgression;

        // With no regions set in the inspector, an error is logged and the child Region components
        // are used.
        if (Regions == null || Regions.Length == 0)
        {
            Debug.LogError("Assign regions in the inspector");
            Regions = GetComponentsInChildren<Region>();
        }

        DoEventInit();

        if (CameraRegion == null)
        {
            // With no camera region yet, the first region becomes active.
            SetActiveRegion(Regions[0].regionId);
        }

        Messenger.AddListener(SessionAssistant.Events.OnLevelBackToMap, OnBackToMap);
        // Runs after DoEventInit, so the chest checks use this event's level count.
        DoChestRewardRestore();
        ProfilingHelper.FinishAwake("EventRegionAssistant");
    }

    private void DoChestRewardRestore()
    {
        // A complete chest still below GRANTED is first marked POSTPONED, then RecoverReward runs
        // SelfRecover and marks it GRANTED.
        if (RegularChest.IsComplete() && RegularChest.IsChestGrantedButUserLoseTheRewardEvent())
        {
            RegularChest.SaveStateThatUserShouldGetTheReward();
            RegularChest.RecoverReward();
        }

        if (PerfectChest.IsComplete() && PerfectChest.IsChestGrantedButUserLoseTheRewardEvent())
        {
            PerfectChest.SaveStateThatUserShouldGetTheReward();
            PerfectChest.RecoverReward();
        }

        // SelfRecover also runs for a complete regular chest that is already granted, so its chest
        // progression is rewritten on every Init.
        if (RegularChest.IsComplete())
        {
            RegularChest.SelfRecover();
        }
    }

    public override void InitializeRegionView()
    {
        // The view tasks are built only on a return from a game without the skip flag. A set skip
        // flag is cleared here instead.
        if (IsSkipUpdateTrigger || !_isReturnFromGame)
        {
            IsSkipUpdateTrigger = false;
            return;
        }

        UpdateRegionViewForEventPath();
        _isReturnFromGame = false;
    }

    public override LevelButton GetMaxCompletedLevelButton()
    {
        var c = MaxLevelOfActivePath();

        // The cache is keyed on the max level; a new value triggers a search of all region
        // buttons.
        if (_cachedMaxLevel == c)
        {
            return _cachedLevelMaxButton;
        }

        foreach (var r in Regions)
        {
            foreach (var l in r.Levels)
            {
                
                if (c == l.Level_id)
                {
                    _cachedMaxLevel = c;
                    _cachedLevelMaxButton = l;
                    return _cachedLevelMaxButton;
                }
            }
        }

        // When no button has that id, the last button of the last region is returned, and nothing
        // is cached.
        return Regions.LastOrDefault().Levels.LastOrDefault();
    }

    public void Update()
    {
        // Expiry checks wait while the map's root task queue has work.
        if (MapTiming.Instance && !MapTiming.Instance.root.task.empty())
            return;

        if (!_isExpired && _expirationTimer < Time.time)
        {
            // With a frequency of 2, checks run at most once every 2 seconds of game time.
            _expirationTimer = Time.time + LimitedTimeEventUpdateFrequency;

            if (LimitedTimeEventAssistant.IsCurrentEventExpired(LimitedTimeEventAssistant.EventType.LTLE))
            {
                LTEExpiredPopup.Show(LimitedTimeEventAssistant.EventType.LTLE);
                _isExpired = true;
            }
        }
    }
    
    // On Moving to other page and came back
    private void UpdateRegionViewForEventPath()
    {
        // Input stays locked through the chain. The cancel handler below queues an unlock if any
        // step cancels.
        var task = MapTiming.Instance.root.task.then("LockMapCamera", new LockWrapper("DisableInput"), true).recent();

        task.then("WaitForLoadScreenHide", new BlockForSeconds(MapTiming.Instance.DelayForPostGameLoadScreen), true);

        // Instructing other Tasks to unlock the camera if any of them cancels.
        // If any child task cancels, all the following tasks in the task tree will also cancel
        task.onCancel += delegate (Task task_)
        {
            new Task("UnlockMapCamera",
            delegate (Task t, double td)
            {
                LockWrapper.Unlock("DisableInput");
                return true;
            }, true, makeCurrent: true);
        };

        if (IsNeedToMoveTheAvatar)
        {
            MapAssistant.Camera.CenterCameraToRecentLevel();
            var needMoveNext = IsNeedMoveToNextRegion();

            task.then(MapAvatarsAssistant.Instance.PreAvatarMoveRoutine(true));
            // Waits while avatar movement is locked or the region progress view is animating.
            task.then(new BlockWhile(delegate { return LockWrapper.Locked("LockAvatarMovement") || MapScreen.IsRegionProgressViewAnimating; }), true);

            task.then("AboutToMoveAvatar",
                delegate (Task t, double dt)
                {
                    Messenger.Broadcast(AboutToMoveAvatar);
                    return true;
                });

            task.then("PreAvatarMovementTask", true);

            task.then("ShowMapScreenTopBar",
                delegate (Task t, double dt)
                {
                    MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true);
                    return true;
                }, true);

            task.then(MapAvatarsAssistant.Instance.MoveAvatarTask());

            task.then("PostAvatarMovementTask", true);
            // Called now, while the chain is being built, not as a queued step.
            MapAvatarsAssistant.Instance.PostMoveAvatarTask();
            task.then(
                "OpenLevelDialog",
                delegate (Task t, double dt)
                {
                    // The step ends once no level dialog is opening. Its start opens the dialog of
                    // the node for the max level, which for a perfect chest may show the
                    // three-star popup.
                    return LevelButton.OpeningLevelDialogue == false;
                }, true)
                .recent().onStart += delegate (Task t)
                {
                    LevelButton l = GetMaxCompletedLevelButton();
                    if (l)
                    {
                        l.OpenLevelDialog(false);
                    }
                };
        }
        else if (_isReturnFromGame)
        {
            MapAssistant.Camera.CenterCameraToRecentLevel();
            task.then("TimeBeforeMoveAvatar", new BlockForSeconds(MapTiming.Instance.TimeBeforeMoveAvatar), true);
            task.then(GetRecentlyActiveLevel().RefreshAllTask());
            task.then(new BlockWhile(delegate { return LockWrapper.Locked("LockAvatarMovement") || MapScreen.IsRegionProgressViewAnimating; }), true);

            task.then(new BlockWhile(delegate { return LockWrapper.Locked("LockAvatarMovement") || MapScreen.IsRegionProgressViewAnimating; }), true);

            task.then("ShowMapScreenTopBar",
                delegate (Task t, double dt)
                {
                    MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true);
                    return true;
                }, true);

            // A perfect chest that is complete but not collected gets its monitor registered now,
            // then a camera move to it and its opening chain are queued.
            if (!PerfectChest.IsChestCollected() && PerfectChest.IsComplete())
            {
                PerfectChest.RegisterEventMonitor();
                task.then(MapCamera.main.SmoothTranslateTask(PerfectChest.transform, 1, false));
                task.then(PerfectChest.PlayerMovedOnThisButtonTask());
            }

            // Expiry is checked while the chain is built, and the popup is queued as the last
            // step.
            if (LimitedTimeEventAssistant.IsCurrentEventExpired(LimitedTimeEventAssistant.EventType.LTLE))
            {
                task.then("ShowExpiredEventPopup", delegate (Task t, double dt)
                {
                    LTEExpiredPopup.Show(LimitedTimeEventAssistant.EventType.LTLE);
                    return true;
                }, true);
            }
        }
    }

    public void RegisterChestRewardEventMonitors()
    {
        // Only complete chests get monitors; this runs on the OnRegisterRewardEventMonitors
        // message.
        if (RegularChest.IsComplete())
        {
            RegularChest.RegisterEventMonitor();
        }
        if (PerfectChest.IsComplete())
        {
            PerfectChest.RegisterEventMonitor();
        }
    }
}
