/*
 * Keeps the map's array of regions and answers level questions over it: which region holds a
 * level, the furthest saved level clamped to the last level node, which button that is, and
 * whether the camera must leave its region. Init registers the instance, sets LevelsPerRegion,
 * fills Regions, picks a camera region and subscribes to the back-to-map message. That message
 * only raises a flag. InitializeRegionView later reads the flag and, for the main path, builds a
 * task chain on MapTiming's root task that moves the avatar, plays factory scenarios, changes
 * region and shows the top bar. Virtual members let event maps change paths, offsets and level
 * limits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;

public class RegionsAssistant : MonoBehaviour
{
    /// <summary>
    /// Message name broadcast by the main-path chain just before the avatar moves.
    /// </summary>
    public static string AboutToMoveAvatar = "AboutToMoveAvater";
    /// <summary>
    /// Levels held by each region. GetRegionForLevel divides by it, and Init overwrites it from
    /// Region.LevelsPerRegion.
    /// </summary>
    public static int LevelsPerRegion = 20;

    /// <summary>
    /// Shared singleton reference. Instance fills it lazily by scene search, and Init overwrites it
    /// with the initialising object.
    /// </summary>
    protected static RegionsAssistant _instance;
    /// <summary>
    /// Clamped profile level that the cached max button was found for. A clamped level is never -1,
    /// so the first lookup always scans.
    /// </summary>
    protected int _cachedMaxLevel = -1;

    #region PublicVariables

    public Region[] Regions; //regions references

    public static int Animations;
    public IEnumerator PreAvatarMovementCoroutine;
    public IEnumerator PostAvatarMovementCoroutine;

    #endregion

    #region PrivateVariables

    private LevelButton _recentlyActiveLevel;
    protected bool _isReturnFromGame;

    #endregion

    public static bool IsSkipUpdateTrigger = false;

    /// <summary>
    /// Region the camera is on. It is static, so it outlives this object, and Init only picks
    /// region 0 when it is still unset.
    /// </summary>
    public static Region CameraRegion;

    public static RegionsAssistant Instance // получаем instance ассистента.
    {
        get
        {
            // Unity's overloaded null check treats a destroyed object as null, so the scene search
            // also runs again after the stored assistant is destroyed.
            if (_instance == null)
            {
                _instance = FindObjectOfType<RegionsAssistant>();
            }
            return _instance;
        }
        set { _instance = value; }
    }

    /// <summary>
    /// We can have multiple LevelButtons in same max level, and if we need to know
    /// which completed, use MaxCompletedLevel
    /// </summary>
    [HideInInspector]
    public LevelButton MaxCompletedLevel
    {
        // Read through GetMaxCompletedLevelButton on every access; that method keeps its own
        // cache.
        get { return GetMaxCompletedLevelButton(); }
    }

    protected LevelButton _cachedLevelMaxButton;

    /// <summary>
    /// Most recently active (not completed) level, will highlight progress from here on.
    /// </summary>
    [HideInInspector]
    public LevelButton RecentlyActiveLevel
    {
        get
        {
            // With no stored level, falls back to the first level of the first region. With no
            // regions it stays null.
            if (_recentlyActiveLevel == null && Regions.Any())
            {               
                _recentlyActiveLevel = Regions.First().GetFirstLevel();
            }
            return _recentlyActiveLevel;
        }

        set { _recentlyActiveLevel = value; }
    }

    public static bool HasInstance
    {
        get { return Instance != null; }
    }

    /// <summary>
    /// Sets the map up (MapAssistant.InitMap calls it before InitAllRegions): the main path is the
    /// active progression; event maps override this for theirs.
    /// </summary>
    public virtual void Init()
    {
        ProfilingHelper.BeginAwake("RegionAssistant");

        _instance = this;
        MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveProgressionPath = MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression;
        // An event map left its own level count here.
        LevelsPerRegion = Region.LevelsPerRegion;
        
        // An empty inspector array is logged as an error, then filled from the Region components
        // under this object.
        if(Regions == null || Regions.Length == 0)
        {
            Debug.LogError("Assign regions in the inspector");
            Regions = GetComponentsInChildren<Region>();
        }

        // Keeps a camera region left by an earlier map instance and only selects region 0 when
        // none is set.
        if (CameraRegion == null)
        {
            SetActiveRegion(0);
        }

        // Pairs with the removal in OnDestroy. The handler only flags a return from a game for
        // InitializeRegionView.
        Messenger.AddListener(SessionAssistant.Events.OnLevelBackToMap, OnBackToMap);
        
        ProfilingHelper.FinishAwake("RegionAssistant");
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(SessionAssistant.Events.OnLevelBackToMap, OnBackToMap);
    }

    public void InitializeRegionsButtons()
    {
        // Level numbers run across all regions. The first region starts at 1, and the value each
        // region returns is where the next region starts numbering.
        int levelNumber = 1;

        foreach (Region region in Regions)
        {
            levelNumber = region.InitializeLevelButtons(levelNumber);
        }
    }

    public virtual void InitializeRegionView()
    {
        // Runs only after a return from a game. A pending skip request is consumed here either
        // way, so it suppresses one call.
        if(IsSkipUpdateTrigger || !_isReturnFromGame)
        {
            IsSkipUpdateTrigger = false;
            return;
        }

        switch (MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevelType)
        {
            case LevelPathType.MainPath:
                UpdateRegionViewForMainPath();
                break;
            case LevelPathType.ChallengePath:
                // The coroutine has no yield before its body ends, so Unity runs it inside
                // StartCoroutine. It therefore still sees the return flag before the flag is
                // cleared below.
                StartCoroutine(UpdateRegionForChallengePath());
                break;
            default:
                UpdateButtonsOnCurrentRegion();
                break;
        }
        // Clearing the flag makes further calls do nothing until the next back-to-map message.
        _isReturnFromGame = false;
    }

    public bool SelectedRegionIsActive
    {
        get
        {
            return !Instance.RecentlyActiveLevel || Instance.RecentlyActiveLevel.gameObject.activeInHierarchy;
        }
    }

    void UpdateRegionViewForMainPath()
    {
        // Both branches append to this one chain, which begins with a LockMapCamera step holding
        // the "DisableInput" lock.
        var mainTask = MapTiming.Instance.root.task.then("LockMapCamera", new LockWrapper("DisableInput"))
            .recent();

        // The factory scenario service is created here if missing, because either branch may chain
        // its Play task.
        if (!MonoService<HappyMosterFactoryMapScenario>.HasInstance())
        {
            MonoService<HappyMosterFactoryMapScenario>.ForceInitialize();
        }

        if (MapAvatarsAssistant.Instance.IsNeedToMoveAvatar())
        {
            // Read while the chain is built, from the camera region as it is now. For example, a
            // camera region ending at level 20 with profile MaxLevel 21 gives true.
            var needMoveToNextRegion = IsNeedMoveToNextRegion();

            mainTask.then(MapAvatarsAssistant.Instance.PreAvatarMoveRoutine(true));

            // A region with a factory to destroy plays the factory scenario. Otherwise the chain
            // blocks while avatar movement is locked or the region progress view is animating.
            if (CameraRegion.GetFactoryToDestroy())
            {
                mainTask.then(MonoService<HappyMosterFactoryMapScenario>.Instance.Play());
            }
            else
            {
                mainTask.then(
                        new BlockWhile(() => LockWrapper.Locked("LockAvatarMovement") ||
                                            (RegionProgressView.Instance != null &&
                                             RegionProgressView.Instance.Animating)));
            }

            if (needMoveToNextRegion)
            {
                mainTask.then(WaitForAnimationsAndUnlocksThenTransitionToNextRegionTask());
            }

            mainTask.then("AboutToMoveAvatar", (t, dt) =>
            {
                Messenger.Broadcast(AboutToMoveAvatar);
                return true;
            }, true);

            // The pre and post steps are named markers that other steps are placed against. The
            // avatar move is inserted ahead of the post step by name, below.
            mainTask.then("PreAvatarMovementTask", true);

            mainTask.then("ShowMapScreenTopBar",
                (t, dt) => { MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true); return true; });

            mainTask.then("PostAvatarMovementTask", true);

            mainTask.before("PostAvatarMovementTask", MapAvatarsAssistant.Instance.MoveAvatarTask());
            // Called while the chain is being built, not appended as a step of it.
            MapAvatarsAssistant.Instance.PostMoveAvatarTask();
        }
        else if (_isReturnFromGame)
        {
            MapAssistant.Camera.CenterCameraToRecentLevel();

            mainTask.then("TimeBeforeMoveAvatar", new BlockForSeconds(MapTiming.Instance.TimeBeforeMoveAvatar));

            mainTask.then(GetRecentlyActiveLevel().RefreshAllTask());

            if (CameraRegion.GetFactoryToDestroy())
            {
                mainTask.then(MonoService<HappyMosterFactoryMapScenario>.Instance.Play());
            }
            else
            {
                mainTask.then(
                        new BlockWhile(() => LockWrapper.Locked("LockAvatarMovement") ||
                                            (RegionProgressView.Instance != null &&
                                             RegionProgressView.Instance.Animating)));
            }

            // Checked once while building and again when the step runs, since progress can change
            // while earlier steps wait. ShowCommingSoon further requires the last result to be a
            // win.
            if (WasLastLevelPlayed())
            {
                mainTask.then("ShowComingSoon", (t, dt) =>
                {
                    if (WasLastLevelPlayed())
                    {
                        StartCoroutine(ShowCommingSoon());
                    }
                    return true;
                }, true);
            }

            // A second wait after the coming-soon step, so the top bar is shown only once locks
            // and progress animation are done.
            mainTask.then(
                     new BlockWhile(() =>
                        LockWrapper.Locked("LockAvatarMovement") ||
                        (RegionProgressView.Instance != null && RegionProgressView.Instance.Animating)));

            mainTask.then("ShowMapScreenTopBar",
                (t, dt) => { MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar", false, true); return true; });
        }
    }

    private IEnumerator DoRegionUnlockIntros()
    {
        yield return StartCoroutine(MapAvatarsAssistant.AvatarRegion.DoHappyMosterFactoriesInto());
    }

    private IEnumerator UpdateRegionForChallengePath()
    {
        Debug.Log("Start UpdateRegionForChallengePath()");
        // Nothing is reported when challenges are off or the map was not reached from a game.
        if (!MonoService<ProfileAssistant>.Instance.LocalProfile.IsChallengeEnabled || !_isReturnFromGame)
        {
            yield break;
        }
        var challenge = ChallengePaths.RecentPlayedChallenge;

        if (challenge)
        {
            // A loss reports false and a win reports true to the challenge that was played. Any
            // other end condition reports nothing.
            switch (MonoService<ProfileAssistant>.Instance.LocalProfile.RecentLevelCompleted)
            {
                case PlayerProfile.LevelEndCondition.Loose:
                    challenge.OnCompleteLevel(false);
                    break;
                case PlayerProfile.LevelEndCondition.Win:
                    challenge.OnCompleteLevel(true);
                    break;
            }
        }

        MapAssistant.Camera.CenterCameraToRecentLevel();
        UpdateButtonsOnCurrentRegion();
        Debug.Log("Exit UpdateRegionForChallengePath()");
    }

    private Task WaitForAnimationsAndUnlocksThenTransitionToNextRegionTask()
    {
        // Waits waitBeforeRegionTransition seconds, then runs the camera's region-unlock
        // transition coroutine, wrapped as a task step owned by this object.
        Task task = new Task("WaitBeforeRegionTansition", new BlockForSeconds(MapTiming.Instance.waitBeforeRegionTransition));
        task.then("DoRegionUnlockedTransition[TODO:UPDATEFROMCOROUTINE]", new CoroutineTaskAdapter(this, MapAssistant.Camera.DoRegionUnlockedTransition()));

        return task;
    }

    public bool UnlockChallengePathForCurrentNodeIfAppropriate()
    {
        // Returns true only when the unlock page was shown. Closing that page opens the dialog of
        // the max completed level.
        if (MonoService<ProfileAssistant>.Instance.LocalProfile.IsChallengeEnabled && ChallengePathAssistant.Instance.IsAnyNewChallenges())
        {
            ScreenChallengeUnlocked.OnCloseCallback = () => MaxCompletedLevel.OpenLevelDialog(true);
            ChallengePathAssistant.Instance.UpdateButtons();
            MonoService<UIAssistant>.Instance.ShowPage("ChallengeUnlocked");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called by RewardAssistant when a level is completed. The main map has no chests to settle;
    /// the event maps override this to schedule their chest rewards.
    /// </summary>
    public virtual void OnLevelComplete()
    {
    }

    public void ResetAllProgress()
    {
        // Refreshes the camera region's buttons before the avatar assistant resets its own
        // progress.
        UpdateButtonsOnCurrentRegion();
        MapAvatarsAssistant.Instance.ResetAllProgress();
    }

    protected void OnBackToMap()
    {
        _isReturnFromGame = true;
    }

    public void UpdateButtonsOnCurrentRegion()
    {
        // Needs CameraRegion to be set, which Init does when regions exist. The last played
        // challenge is refreshed only while challenges are enabled.
        CameraRegion.UpdateLevelButtons();
        if (MonoService<ProfileAssistant>.Instance.LocalProfile.IsChallengeEnabled && ChallengePaths.RecentPlayedChallenge)
        {
            ChallengePaths.RecentPlayedChallenge.UpdateButtons();
        }
    }

    public void InitAllRegions()
    {
        foreach (var region in Regions)
        {
            // Unity's null check skips destroyed or unassigned entries in the array.
            if (region)
            {
                region.Init();
            }
        }
    }

    public void UpdateButtonsOnAllRegions(bool useAnim = true)
    {
        foreach (var region in Regions)
        {
            region.UpdateLevelButtons(useAnim);
            region.ActiveChallenge.UpdateButtons();
        }
    }

    public void UpdateUIForCurrentZoom(int currentRegion, bool bAtRegionZoomLevel)
    {
        if (!MapAssistant.Camera)
        {
            Log.Error(this, "UpdateUIForCurrentZoom: Map Assistant is null");
            return;
        }

        // The region shown comes from the camera's CurrentRegion, with out-of-range indices
        // ignored. Avatar visibility below uses the currentRegion argument instead.
        if (MapAssistant.Camera.CurrentRegion < Regions.Length && MapAssistant.Camera.CurrentRegion >= 0)
        {
            Regions[MapAssistant.Camera.CurrentRegion].ShowRegion(bAtRegionZoomLevel);
        }

        // Avatar visibility is updated unless avatars move with nodes and the view is at region
        // zoom.
        if (!MapTiming.Instance.isEnableAvatarWithNode || !bAtRegionZoomLevel)
        {
            MapAvatarsAssistant.Instance.UpdateVisibility(currentRegion, bAtRegionZoomLevel);
        }
    }

    public void SetActiveRegion(int regionId)
    {
        // Out-of-range ids leave CameraRegion unchanged.
        if (regionId < Regions.Length && regionId >= 0)
        {
            CameraRegion = Regions[regionId];
        }
    }

    public bool IsRegionUnlocked(int regionId)
    {
        // A region counts as unlocked when its index is at most that of the region holding the
        // saved max level.
        return regionId <= GetIndexOfMaxRegion();
    }

    public int GetIndexOfMaxRegion()
    {
        int maxLevel = GetMaxLevelSave();
        Region region = GetRegionForLevel(maxLevel);

        // Falls back to region 0 when no region holds the level.
        return region ? region.regionId : 0;
    }

    public bool IsMaxCompletedOnCurrentRegion()
    {
        // The Unity object checks come first, so a missing region or button gives false.
        return CameraRegion && MaxCompletedLevel && CameraRegion.IsRegionLevel(MaxCompletedLevel);
    }

    public bool IsMaxCompletedOnAvatarRegion()
    {
        return MapAvatarsAssistant.AvatarRegion && MaxCompletedLevel &&
               MapAvatarsAssistant.AvatarRegion.IsRegionLevel(MaxCompletedLevel);
    }

    public bool IsRecentlyActiveOnCurrentRegion()
    {
        return CameraRegion && RecentlyActiveLevel && CameraRegion.IsRegionLevel(RecentlyActiveLevel);
    }

    public LevelButton GetNextActiveLevelOnCurrentRegion()
    {
        // The recent level's Level_id is used as an index into the camera region's Levels. For
        // example, Level_id 5 with 6 buttons returns Levels[5], and with 5 buttons returns null.
        if (CameraRegion && RecentlyActiveLevel &&
            CameraRegion.Levels.Count > RecentlyActiveLevel.Level_id)
        {
            return CameraRegion.Levels[RecentlyActiveLevel.Level_id];
        }
        return null;
    }

    public LevelButton GetRecentlyActiveLevel()
    {
        // RecentlyActiveLevel already falls back to the first level, so MaxCompletedLevel is used
        // only when that is also null.
        return RecentlyActiveLevel == null ? MaxCompletedLevel : RecentlyActiveLevel;
    }

    public bool WasLastLevelPlayed()
    {
        if (Regions.Length < 0 || RecentlyActiveLevel == null)
        {
            Debug.LogError("Regions.Length < 0 || RecentlyActiveLevel == null");
            return false;
        }

        // Compares ids, so any button carrying the last level id matches.
        return GetLastAvailableLevelid() == GetRecentlyActiveLevel().Level_id;
    }

    public virtual LevelButton GetMaxCompletedLevelButton()
    {
        var maxLvl = GetMaxLevelSave();
        // The cache hits when the clamped max level is unchanged. For example, MaxLevel 45 with a
        // last node of 40 clamps to 40 and reuses the button found for 40.
        if (this._cachedMaxLevel == maxLvl) return this._cachedLevelMaxButton;
        
        foreach (var region in Instance.Regions)
        {
            foreach (var levelButton in region.Levels)
            {
                // The first button whose Level_id matches wins, scanning regions in array order. A
                // miss returns null and leaves the cache as it was.
                if (maxLvl == levelButton.Level_id)
                {
                    _cachedMaxLevel = maxLvl;
                    return _cachedLevelMaxButton = levelButton;
                }
            }
        }
        return null;
    }

    /// <summary>The scene of the board for levels of this map; null keeps each level's own.</summary>
    public virtual string MBLSceneOverrideName()
    {
        return null;
    }

    public virtual bool IsNeedToMoveTheAvatar
    {
        get { return MapAvatarsAssistant.Instance.IsNeedToMoveAvatar(); }
    }

    /// <summary>Map slots before the path's levels (event maps count the chests passed); none on the main map.</summary>
    public virtual int RegionOffset
    {
        get { return 0; }
    }

    /// <summary>The next level to play on this map's path.</summary>
    public virtual int NextLevel()
    {
        return MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel;
    }

    /// <summary>Any level up to the next one can be played on the main map.</summary>
    public virtual bool IsClickable(int levelId)
    {
        return levelId <= NextLevel();
    }

    /// <summary>The furthest level of the active path (the one the avatar stands on).</summary>
    public virtual int MaxLevelOfActivePath()
    {
        // For example, NextLevel 45 with a last node of 40 gives 40, and a negative value gives 0.
        return Mathf.Clamp(NextLevel(), 0, GetLastAvailableLevelid());
    }

    /// <summary>The furthest level of the active path that has a node on this map.</summary>
    public int MaxLoadedLevelOfActivePath()
    {
        return Mathf.Min(MaxLevelOfActivePath(), GetLastAvailableLevelid());
    }

    /// <summary>True once the active path has reached this map's last level node.</summary>
    public bool WasLastLoadedLevelPlayed()
    {
        // A map with no last level node has id 0 and never counts as played to the end.
        return GetLastAvailableLevelid() > 0 && MaxLoadedLevelOfActivePath() == GetLastAvailableLevelid();
    }

    public int GetLastAvailableLevelid()
    {
        // A result of 0 means there is no last level node.
        return GetLastAvailableLevel() != null ? GetLastAvailableLevel().Level_id : 0;
    }

    public int GetMaxLevelSave()
    {
        // Reads the limit through Instance, so the clamp uses the registered assistant's regions.
        return Mathf.Clamp(MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel, 0,
            Instance.GetLastAvailableLevelid());
    }

    public LevelButton GetLastAvailableLevel()
    {
        // Takes the last region's last level, or null when there are no regions.
        var result = Regions.LastOrDefault();
        if (result == null)
        {
            return null;
        }
        return result.GetLastLevel();
    }

    public Region GetRegion(int regionID)
    {
        // Returns null when Regions is unset or the id is past its end.
        if (Regions != null && Regions.Length > regionID)
        {
            return Regions[regionID];
        }
        return null;
    }

    public Region GetRegionForLevel(int level)
    {
        // A zero count would divide by zero below, so null is returned instead.
        if (LevelsPerRegion == 0)
        {
            return null;
        }
        // Integer division truncates toward zero. Level 20 gives 19/20 = 0, level 21 gives 1, and
        // level 0 gives -1/20 = 0, the first region.
        var regionId = (level - 1) / RegionsAssistant.LevelsPerRegion;

        if (Regions != null && Regions.Length > regionId)
        {
            return Regions[regionId];
        }
        return null;
    }

    public bool IsNeedMoveToNextRegion()
    {
        var lastLevelInRegion = CameraRegion.GetLastLevel();
        // True once the profile's MaxLevel is past the camera region's last level. A region with
        // no last level gives false.
        return lastLevelInRegion && lastLevelInRegion.Level_id < MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel;
    }

    private IEnumerator ShowCommingSoon()
    {
        if (MonoService<ProfileAssistant>.Instance.LocalProfile.RecentLevelCompleted == PlayerProfile.LevelEndCondition.Win)
        {
            // Only a win shows the page, after the configured delay.
            yield return new WaitForSeconds(MapTiming.Instance.DelayBeforeShowCommingSoon);
            MonoService<UIAssistant>.Instance.ShowPage("ComingSoon", false, true);
        }
    }
}
