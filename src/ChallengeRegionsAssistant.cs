/*
 * Runs the map for the factory challenge limited-time event. It points the profile at the
 * challenge progression, reads the current event's id and level count, and clamps and gates level
 * selection to that count. On each return from a level it clears progress after a loss. It then
 * queues tasks on the MapTiming root chain that lock input, move the avatar or refresh the level,
 * and show the top bar and popups. A lid object and the chests follow whether the event's level
 * count has been reached, and Update polls for event expiry; Init has to run before the view
 * methods, because it sets the event id and level count they read.
 */
using System.Linq;
using SharedCore;
using UnityEngine;

/// <summary>
/// Message keys passed to Messenger; only the string values matter, so listeners must use these
/// same fields.
/// </summary>
public static class ChallengeRegionsAssistantEvents
{
    public static string OnNewLevelCompleted = "ChallengeEventAssistantEvents.OnLevelCompleted";

    public static string OnHideLid = "ChallengeEventAssistantEvents.OnHideLid";
    public static string OnShowLid = "ChallengeEventAssistantEvents.OnShowLid";
}

public class ChallengeRegionsAssistant : RegionsAssistant
{
    public string RegionName;
    
    /// <summary>
    /// Count of levels the challenge needs; DoEventInit replaces it with the active event's
    /// LevelsInEvent.
    /// </summary>
    public int LevelsForEventRegion = 5;
    /// <summary>
    /// Key of the event in progression and reward lookups; DoEventInit replaces it with the active
    /// event's Id.
    /// </summary>
    public string EventId = "1";

    public ChallengeEventChest [] Chests;
	
    public GameObject LidGO;

    /// <summary>
    /// Seconds between expiry checks in Update.
    /// </summary>
    public float LimitedTimeEventUpdateFrequency = 2;
    
    /// <summary>
    /// Time.time after which Update checks expiry again; starting at zero makes the first check run
    /// on the first frame the map chain is empty.
    /// </summary>
    float _expirationTimer;
    /// <summary>
    /// Set once the expired popup is shown, which stops further expiry checks on this component.
    /// </summary>
    bool _isExpired;
    
    protected void OnEnable()
    {
        Debug.LogFormat("<color=yellow>" + IsChestCompleted() + "</color>");
        // The lid stays shown until the challenge's completed levels reach LevelsForEventRegion.
        LidGO.SetActive(!IsChestCompleted());
    }
        
    public override string MBLSceneOverrideName()
    {
        return MonoService<LimitedTimeEventAssistant>.Instance.GetEventMblName(LimitedTimeEventAssistant.EventType.FactoryChallenge);
    }

    public override bool IsNeedToMoveTheAvatar
    {
        get { return (base.IsNeedToMoveTheAvatar || IsNeedToMoveToChest()); }
    }
        
    /// <summary>
    /// Reads the next level from the active progression and clamps it to 0..LevelsForEventRegion+1;
    /// with 5 levels, a next value of 9 becomes 6 and -1 becomes 0.
    /// </summary>
    public override int NextLevel()
    {
        var next = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath.NextLevel();
        return Mathf.Clamp(next, 0, LevelsForEventRegion + 1);
    }

    /// <summary>
    /// Only the event progression's next level can be clicked, so finished and later levels are not
    /// selectable.
    /// </summary>
    public override bool IsClickable(int levelId)
    {
        return levelId == MonoService<LimitedTimeEventAssistant>.Instance.GetProgressionForEvent(EventId, LimitedTimeEventAssistant.EventType.FactoryChallenge).NextLevel();
    }

    /// <summary>
    /// True when the avatar should head to the chest: no next level is open, chest "0" has no
    /// reward value above zero, and the challenge is not completed; false when MapAvatarsAssistant
    /// has no instance.
    /// </summary>
    public bool IsNeedToMoveToChest()
    {
        return (MapAvatarsAssistant.Instance && !MapAvatarsAssistant.Instance.IsNextLevelAvailable() && !IsRewardTakenForChest(EventId, "0") && !IsChestCompleted());
    }

    /// <summary>
    /// Rewards are stored per event id, then per chest id, as an int; any value above zero counts
    /// as taken, and a missing table, event or chest gives false.
    /// </summary>
    public static bool IsRewardTakenForChest(string eventId, string chestId)
    {
        var rewards = MonoService<BackendService>.Instance.LocalProfile.LocalEventsRewardsInt;
        if (rewards != null)
        {
            if (rewards.ContainsKey(eventId) && rewards[eventId].ContainsKey(chestId))
            {
                return rewards[eventId][chestId] > 0;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Same lookup as IsRewardTakenForChest, but only the value 2 counts as collected, so a value
    /// of 1 is taken yet not collected.
    /// </summary>
    public static bool IsChestCollected(string eventId, string chestId)
    {
        var rewards = MonoService<BackendService>.Instance.LocalProfile.LocalEventsRewardsInt;
        if (rewards != null)
        {
            if (rewards.ContainsKey(eventId) && rewards[eventId].ContainsKey(chestId))
            {
                return rewards[eventId][chestId] == 2;
            }
        }

        return false;
    }

    /// <summary>
    /// Completed means the event progression's highest completed level has reached
    /// LevelsForEventRegion, e.g. 5 &gt;= 5; without a LimitedTimeEventAssistant it is false.
    /// </summary>
    public bool IsChestCompleted()
    {
        if (MonoService<LimitedTimeEventAssistant>.Instance)
        {
            var progress = MonoService<LimitedTimeEventAssistant>.Instance.GetProgressionForEvent(EventId, LimitedTimeEventAssistant.EventType.FactoryChallenge);
            Debug.LogFormat("<color=orange> progress.MaxCompletedLevel() " + progress.MaxCompletedLevel() + " LevelsForEventRegion " + LevelsForEventRegion + " </color>");
            return progress.MaxCompletedLevel() >= LevelsForEventRegion;
        }
        return false;
    }

    public override void OnLevelComplete()
    {
        // Each chest that is complete but not yet collected gets its reward restore scheduled.
        for (int i = 0; i < Chests.Length; i++)
        {
            if (Chests[i].IsComplete() && Chests[i].GetChestRewardState() != ChallengeEventChest.RewardState.Collected)
            {
                Chests[i].SceduleRewardRestore();
            }
        }
    }

    /// <summary>
    /// Copies the current factory challenge event's id and level count onto this component, then
    /// writes them to the shared LevelsPerRegion and the profile; with no event the inspector
    /// values are kept and an error is logged.
    /// </summary>
    public void DoEventInit()
    {
        if (MonoService<LimitedTimeEventAssistant>.Instance)
        {
            LimitedTimeEventAssistant.Event activeEvent = MonoService<LimitedTimeEventAssistant>.Instance.GetCurrentEvent(LimitedTimeEventAssistant.EventType.FactoryChallenge);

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
        
        RegionsAssistant.LevelsPerRegion = LevelsForEventRegion;
        MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveEventId = EventId;
        MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveChallengeProgression;
    }
        
    public override void Init()
    {
        ProfilingHelper.BeginAwake("EventRegionAssistant");

        // Registers this component as the shared RegionsAssistant instance before the rest of
        // setup runs.
        RegionsAssistant._instance = this;

        MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveChallengeProgression;

        // Regions falls back to the child Region components when the inspector left it empty.
        if (Regions == null || Regions.Length == 0)
        {
            Debug.LogError("Assign regions in the inspector");
            Regions = GetComponentsInChildren<Region>();
        }
        
        // DoEventInit runs before the region setup and the chest restore, since both depend on
        // EventId and LevelsForEventRegion.
        DoEventInit();
        // The first region becomes active only when no camera region was set earlier.
        if (RegionsAssistant.CameraRegion == null)
        {
            SetActiveRegion(Regions[0].regionId);
        }

        Messenger.AddListener(SessionAssistant.Events.OnLevelBackToMap, OnBackToMap);

        DoChestRewardRestore();
        
        ProfilingHelper.FinishAwake("EventRegionAssistant");
    }

    private void DoChestRewardRestore()
    {
        // Only the first chest is checked; a completed challenge moves it from ReadyForRestore to
        // the state that grants the reward.
        if (IsChestCompleted() && Chests[0].GetChestRewardState() == ChallengeEventChest.RewardState.ReadyForRestore) {
            Chests[0].SaveStateThatUserShouldGetTheReward();
        }
    }

    public override void InitializeRegionView()
    {
        // The view is rebuilt only after returning from a level; a set skip flag is consumed here,
        // so it suppresses just one call.
        if (IsSkipUpdateTrigger || !_isReturnFromGame)
        {
            IsSkipUpdateTrigger = false;
            return;
        }

        // A level of the challenge lost: the challenge starts again from its first level.
        if (MonoService<ProfileAssistant>.Instance.LocalProfile.RecentLevelCompleted == PlayerProfile.LevelEndCondition.Loose)
        {
            MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath.Data.Clear();
            MonoService<ProfileAssistant>.Instance.SaveProfile();
        }

        UpdateRegionViewForEventPath();
        // Cleared only after the update, because UpdateRegionViewForEventPath reads it to pick its
        // branch.
        _isReturnFromGame = false;
    }

    public void Update()
    {
        // Expiry checks wait while the MapTiming root chain still has tasks, so the popup does not
        // cut into queued map steps.
        if (MapTiming.Instance && !MapTiming.Instance.root.task.empty())
        {
            return;
        }
        
        // With the default frequency of 2, a check at time 10 schedules the next one for after
        // time 12.
        if (!_isExpired && _expirationTimer < Time.time)
        {
            _expirationTimer = Time.time + LimitedTimeEventUpdateFrequency;
            if (LimitedTimeEventAssistant.IsCurrentEventExpired(LimitedTimeEventAssistant.EventType.FactoryChallenge))
            {
                LTEExpiredPopup.Show(LimitedTimeEventAssistant.EventType.FactoryChallenge);
                _isExpired = true;
            }
        }
    }
        
    /// <summary>
    /// Chooses between two task chains on the MapTiming root; both start by taking the
    /// "DisableInput" lock and waiting DelayForPostGameLoadScreen seconds.
    /// </summary>
    void UpdateRegionViewForEventPath()
    {
        // An avatar standing ahead of the best level, as after a loss cleared the progression,
        // triggers a reset of regions, avatars and camera and ends with the progress reset popup.
        if (MapAvatarsAssistant.Instance.IsAvatarAheadOfTheBestLevel() && _isReturnFromGame)
        {
            RegionsAssistant.Instance.Init();
            RegionsAssistant.Instance.InitAllRegions();
                
            MapAvatarsAssistant.Instance.Init();
            MapAssistant.Camera.CenterCameraToRecentLevel();
                
            // Return avatar to proper position after under progressed level win
            var endStartingTasks = MapTiming.Instance.root.task.then("LockMapCamera", new LockWrapper("DisableInput"), true).recent();
                
            endStartingTasks.then("WaitForLoadScreenHide", new BlockForSeconds(MapTiming.Instance.DelayForPostGameLoadScreen), true);
            endStartingTasks.then("ShowMapScreenTopBar", (task, dt) =>
            {
                MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true);
                return true;
            }, true);
            endStartingTasks.then("ShowProgressResetMessage", (task, dt) =>
            {
                MonoService<UIAssistant>.Instance.ShowPopup("FactoryChallengeReset", false);
                return true;
            }, true);
        }
        else
        {
            var startTasks = MapTiming.Instance.root.task.then("LockMapCamera", new LockWrapper("DisableInput"), true).recent();
            startTasks.then("WaitForLoadScreenHide", new BlockForSeconds(MapTiming.Instance.DelayForPostGameLoadScreen), true);
            // If the chain is cancelled, a new task releases the "DisableInput" lock so input is
            // not left disabled.
            startTasks.onCancel += (task) =>
            {
                new Task("UnlockMapCamera", (_, __) =>
                {
                    LockWrapper.Unlock("DisableInput");
                    return true;
                }, true, true);
            };
                
            // Moving the avatar: after the pre-move routine and any avatar-movement lock or region
            // progress animation, AboutToMoveAvatar is broadcast, the top bar is shown, and
            // MoveAvatarTask is attached to the PostAvatarMovementTask marker.
            if (IsNeedToMoveTheAvatar)
            {
                bool needsMoveToNextRegion = IsNeedMoveToNextRegion();

                startTasks.then(MapAvatarsAssistant.Instance.PreAvatarMoveRoutine(true));

                startTasks.then(new BlockWhile(() => LockWrapper.Locked("LockAvatarMovement") || MapScreen.IsRegionProgressViewAnimating), true);

                startTasks.then("AboutToMoveAvatar", (task, dt) =>
                {
                    Messenger.Broadcast(RegionsAssistant.AboutToMoveAvatar);
                    return true;
                }, true);

                startTasks.then("PreAvatarMovementTask", true);
                startTasks.then("ShowMapScreenTopBar", (task, dt) =>
                {
                    MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true);
                    return true;
                }, true);

                startTasks.then("PostAvatarMovementTask", true);
                startTasks.before("PostAvatarMovementTask", MapAvatarsAssistant.Instance.MoveAvatarTask());

                // This task finishes once LevelButton.OpeningLevelDialogue is false; when it
                // starts, it opens the dialog of the highest completed level's button, if one is
                // found.
                startTasks.then("OpenLevelDialog", (task, dt) =>
                {
                    return !LevelButton.OpeningLevelDialogue;
                }, true).recent().onStart += (Task t) =>
                {
                    var lb = GetMaxCompletedLevelButton();
                    if (lb)
                        lb.OpenLevelDialog(false);
                };
                
                // This broadcast fires while the chain is being built, not when its tasks run.
                Messenger.Broadcast(ChallengeRegionsAssistantEvents.OnNewLevelCompleted);
            }
            else if (_isReturnFromGame)
            {
                // Returning without a move: center the camera, wait TimeBeforeMoveAvatar, refresh
                // the recently active level, then show the top bar and, if the event has expired,
                // the expired popup.
                MapAssistant.Camera.CenterCameraToRecentLevel();

                startTasks.then("TimeBeforeMoveAvatar", new BlockForSeconds(MapTiming.Instance.TimeBeforeMoveAvatar), true);
                startTasks.then(GetRecentlyActiveLevel().RefreshAllTask());
                startTasks.then(new BlockWhile(() => LockWrapper.Locked("LockAvatarMovement") || MapScreen.IsRegionProgressViewAnimating), true);
                if (WasLastLoadedLevelPlayed())
                {
                }

                startTasks.then(new BlockWhile(() => LockWrapper.Locked("LockAvatarMovement") || MapScreen.IsRegionProgressViewAnimating), true);
                                
                startTasks.then("ShowMapScreenTopBar", (task, dt) =>
                {
                    MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true);
                    return true;
                }, true);
                
                //  Show expired event popup.
                if (LimitedTimeEventAssistant.IsCurrentEventExpired(LimitedTimeEventAssistant.EventType.FactoryChallenge))
                {
                    startTasks.then("ShowExpiredEventPopup", (task, dt) =>
                    {
                        LTEExpiredPopup.Show(LimitedTimeEventAssistant.EventType.FactoryChallenge);
                        return true;
                    }, true);
                }
            }
        }
    }

    /// <summary>
    /// Returns the button whose Level_id equals the active path's max level and caches it, so
    /// repeat calls for the same level skip the search; when no button matches, the last region's
    /// last level is returned without caching.
    /// </summary>
    public override LevelButton GetMaxCompletedLevelButton()
    {
        var maxLevel = MaxLevelOfActivePath();
        if (_cachedMaxLevel == maxLevel)
        {
            return _cachedLevelMaxButton;
        }

        foreach (Region region in Regions)
        {
            foreach (LevelButton b in region.Levels)
            {
                if (maxLevel == b.Level_id)
                {
                    _cachedMaxLevel = maxLevel;
                    return _cachedLevelMaxButton = b;
                }
            }
        }

        return Regions.LastOrDefault().GetLastLevel();
    }
}
