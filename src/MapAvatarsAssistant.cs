/*
 * Places the player's avatar on the map and builds the task chains that walk it from its recorded
 * level to the active path's furthest level. Init spawns the avatar on the max completed level's
 * button and records the active path's max level as the avatar's current level. MoveAvatarTask
 * compares that stored id with a later, larger max to walk the avatar. PreAvatarMoveRoutine and
 * PostMoveAvatarTask build the steps around that walk. Many steps wait while the
 * LockAvatarMovement lock is held, so other code can pause a sequence by taking that lock. The
 * static AvatarRegion, set through SetAvatarRegion, decides whether UpdateVisibility shows the
 * avatar.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapAvatarsAssistant : MonoBehaviour
{
    /// <summary>
    /// Lock name polled by the BlockWhile steps below; while it is locked, the sequence holds at
    /// that step.
    /// </summary>
    public const string LockAvatarMovementKey = "LockAvatarMovement";

    public static string AvatarArrived = "AvatarArrived";
    
    private static MapAvatarsAssistant _instance;
    public static MapAvatarsAssistant Instance
    {
        get
        {
            // Falls back to a scene search when Awake has not yet stored the instance.
            if (_instance == null)
            {
                _instance = FindObjectOfType<MapAvatarsAssistant>();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }
    
    public static Region AvatarRegion;
    [HideInInspector]
    public int regionID = -1;
    
    [SerializeField]
    private PlayerAvatar _playarAvatar;
    public PlayerAvatar PlayerAvatar
    {
        get
        {
            if (_playarAvatar == null)
            {
                Debug.LogError("Please assign PlayerAvatar prefab in the editor.");
                // With no editor reference, it logs an error, then loads the UI item
                // "PlayerAvatar" through ContentAssistant and caches its component, so later reads
                // skip this branch.
                _playarAvatar = MonoService<ContentAssistant>.Instance.GetItem(ResourceCategory.UI, "PlayerAvatar", null).GetComponent<PlayerAvatar>();
                PlayerAvatar = _playarAvatar;
            }
            return _playarAvatar;
        }
        set
        {
            _playarAvatar = value;
        }
    }

    private int _currentAvatarLevelId;
    public int CurrentAvatarLevelId
    {
        get { return _currentAvatarLevelId; }
    }
    
    private void Awake()
    {
        ProfilingHelper.BeginAwake("ProfileAssistant");
        Instance = this;
        ProfilingHelper.FinishAwake("ProfileAssistant");
    }

    public void Init()
    {
        // The avatar is spawned first, and then the current level is set to the active path's max,
        // so no walk is pending until that max grows.
        SpawnAvatarAtMaxLevel();
        _currentAvatarLevelId = RegionsAssistant.Instance.MaxLevelOfActivePath();
    }

    public bool IsNewLevelUnlocked()
    {
        // True only when the max passed the avatar and does not go beyond the last available
        // level. Example: current 4, max 5, last available 10 gives true; a max of 11 gives false.
        return _currentAvatarLevelId < RegionsAssistant.Instance.MaxLevelOfActivePath() &&
               !(RegionsAssistant.Instance.MaxLevelOfActivePath() > RegionsAssistant.Instance.GetLastAvailableLevelid());
    }

    public bool IsNeedToMoveAvatar()
    {
        return IsNewLevelUnlocked();
    }
    
    public SharedCore.Task MoveAvatarTask()
    {
        var rootTask = new SharedCore.Task("MoveAvatar", new SharedCore.BlockWhile(
            () => SharedCore.LockWrapper.Locked(MapAvatarsAssistant.LockAvatarMovementKey)), true, true);

        // The later steps are added to the step returned by recent(), the one holding the
        // DisableInputUI and DisableInput locks.
        var movementTask = rootTask.then("DisableUserInput",
            new SharedCore.LockWrapper(new List<string> { "DisableInputUI", "DisableInput" })).recent();

        movementTask.then(new SharedCore.BlockWhile(() => SharedCore.LockWrapper.Locked(LockAvatarMovementKey)));
        
        // Walks the spline from the stored level to the current max over WalkAnimationDuration.
        movementTask.then(
                PlayerAvatar.SplineWalker.Walk(_currentAvatarLevelId,
                    RegionsAssistant.Instance.MaxLevelOfActivePath(),
                    MapTiming.Instance.WalkAnimationDuration, null, null))
            .recent().onFinishAll += task => 
        {
            MapAssistant.Camera.StopFollowing();
            // The max is read again when the walk finishes, so IsNewLevelUnlocked turns false for
            // the level just reached.
            _currentAvatarLevelId = RegionsAssistant.Instance.MaxLevelOfActivePath();
        };
        
        movementTask.then("WaitForAvatarMovementLock", new SharedCore.BlockWhile(() => SharedCore.LockWrapper.Locked(LockAvatarMovementKey)));
        
        // MaxCompletedLevel is read when the chain is built, not when this step runs.
        movementTask.then(
            RegionsAssistant.Instance.MaxCompletedLevel.PlayerMovedOnThisButtonTask());
        
        movementTask.then("WaitForAvatarMovementLock", new SharedCore.BlockWhile(() => SharedCore.LockWrapper.Locked(LockAvatarMovementKey)));

        // Two timed pauses run one after the other; they share a name but use different durations.
        movementTask.then("WaitForAvatarTimeout", new SharedCore.BlockForSeconds(MapTiming.Instance.TimeoutBeforeAvatarEndOfSequence));
        movementTask.then("WaitForAvatarTimeout", new SharedCore.BlockForSeconds(MapTiming.Instance.showLevelPopupForNewLevel));

        return rootTask;
    }

    /// <summary>
    /// Queues what follows the avatar's walk (a character intro or the new level's dialog) under
    /// the chain's PostAvatarMovementTask step.
    /// </summary>
    public void PostMoveAvatarTask()
    {
        var root = MapTiming.Instance.root.task;
        // Steps are added only while this node is empty, so a repeat call does not queue a second
        // intro or dialog.
        var startLevelTask = root.getDeep("PostAvatarMovementTask", true);

        if (startLevelTask.empty())
        {
            // A pending character unlock shows the intro instead of the level dialog.
            if (CharacterUnlock.instance.checkCharacterUnlock(-1))
            {
                startLevelTask.then("IntroduceCharacter", true).recent().onStart += task =>
                { 
                    CharacterUnlock.instance.doCharIntro();
                };
            }
            else
            {
                startLevelTask.then("OpenLevelDialog", true).recent().onStart += task =>
                {
                    // MaxCompletedLevel is checked when the step starts, because the button may be
                    // gone by then. A challenge path unlocked here shows its page first; its
                    // close opens the dialog.
                    if (RegionsAssistant.Instance.MaxCompletedLevel && !RegionsAssistant.Instance.UnlockChallengePathForCurrentNodeIfAppropriate())
                    {
                        RegionsAssistant.Instance.MaxCompletedLevel.OpenLevelDialog(false);
                    }
                };
            }
        }
    }

    /// <summary>True when the active path's next level has a level node (not a chest) on this map.</summary>
    public bool IsNextLevelAvailable()
    {
        int next = RegionsAssistant.Instance.NextLevel();
        // False when no node in any region has the next level's id, or when only chest nodes do.
        return RegionsAssistant.Instance.Regions.Any(r => r.Levels.Any(l => l.Level_id == next && !(l is EventChestNode)));
    }

    /// <summary>True when the avatar stands past the active path's furthest level, as after a progress reset.</summary>
    public bool IsAvatarAheadOfTheBestLevel()
    {
        return _currentAvatarLevelId > RegionsAssistant.Instance.MaxLevelOfActivePath();
    }

    public void CenterCameraOnAvatar()
    {
        // Starts a coroutine that polls once per frame until the selected region is active, then
        // clamps the camera to the avatar.
        StartCoroutine(CenterCameraOnAvatarAfterTransition());
    }

    public void DisableUserInput(bool disableInput)
    {
        // True blocks both camera input and UI button clicks; false re-enables both.
        MapAssistant.Camera.DisableAllInput = disableInput;
        MonoService<UIAssistant>.Instance.AllowButtonClicks = !disableInput;
    }

    private IEnumerator CenterCameraOnAvatarAfterTransition()
    {
        while (!RegionsAssistant.Instance.SelectedRegionIsActive )
        {
            yield return null;
        }
        MapAssistant.Camera.ClampToTarget(PlayerAvatar.transform);
    }

    public SharedCore.Task PreAvatarMoveRoutine(bool immediateFollow = false)
    {
        // Follows at once, before the chain runs. Otherwise following starts when AvatarInitialize
        // starts.
        if (immediateFollow)
        {
            MapAssistant.Camera.StartFollowing(PlayerAvatar.transform, false, true);
        }
        
        var initItem = new SharedCore.Task("PreAvatarMove", false, true, true);
        
        initItem.then(new AvatarInitialize(this))
            .then("DelayRecentLevelUpdate", new SharedCore.BlockForSeconds(MapTiming.Instance.DelayRecentLevelUpdate))
            .then("WaitForAvatarMovement", new SharedCore.BlockWhile(
                    () => SharedCore.LockWrapper.Locked(LockAvatarMovementKey)));

        // Only when a recently active button exists, its moved-off task plays, followed by another
        // wait on the movement lock.
        if (RegionsAssistant.Instance.RecentlyActiveLevel)
        {
            initItem.then(
                    RegionsAssistant.Instance.RecentlyActiveLevel.PlayerMovedOffThisButtonTask())
                .then("WaitForAvatarMovement", new SharedCore.BlockWhile(
                    () => SharedCore.LockWrapper.Locked(LockAvatarMovementKey)));
        }

        initItem.then("DelayBeforeWalk", new SharedCore.BlockForSeconds(MapTiming.Instance.DelayBeforeWalk));
        
        return initItem;
    }

    /// <summary>
    /// Chain step that shows the avatar and starts the camera following it on start, then polls
    /// Update with the selected region's active state.
    /// </summary>
    public class AvatarInitialize : SharedCore.ActionBase 
    {
        private MapAvatarsAssistant _assistant;
            
        public AvatarInitialize(MapAvatarsAssistant assistant)
        {
            _assistant = assistant;
        }
        
        public override void OnStart(SharedCore.Task a_self)
        {
            _assistant.PlayerAvatar.transform.gameObject.SetActive(true);
            MapAssistant.Camera.StartFollowing(_assistant.PlayerAvatar.transform, false, true);
        }	
        
        public override bool Update(SharedCore.Task a_self, double a_dt)
        {
            return RegionsAssistant.Instance.SelectedRegionIsActive;
        }
    }

    public void DisplayLevelStart()
    {
        LevelButton maxCompleted = RegionsAssistant.Instance.MaxCompletedLevel;

        // A Unity object tests false when it is missing or destroyed, so no dialog opens without a
        // max completed button.
        if (maxCompleted)
        {
            maxCompleted.OpenLevelDialog(false);
        }
    }

    public void SetAvatarRegion(int region)
    {
        // regionID is stored before the bounds check, so an index past the end updates regionID,
        // logs an error and leaves AvatarRegion unchanged.
        regionID = region;
        if( RegionsAssistant.Instance.Regions.Length > region )
            MapAvatarsAssistant.AvatarRegion = RegionsAssistant.Instance.Regions[region];
        else
            Debug.LogError("[MapAvatarsAssistant] you are trying to set region "+region+" RegionsAssistant.Instance.Regions.Length "+ RegionsAssistant.Instance.Regions.Length);
    }

    public void SetAvatarTolevel(int level)
    {
        // The avatar is activated before the spline walker places it on the level.
        PlayerAvatar.gameObject.SetActive(true);
        PlayerAvatar.SplineWalker.SetAvatarTolevel(level);
    }

    public void ResetAllProgress()
    {
        // Resetting the current level to 0 means any later max above 0 counts as a newly unlocked
        // level.
        _currentAvatarLevelId = 0;
        PlayerAvatar.gameObject.SetActive(true);
        SetAvatarRegion(0);
        SetAvatarTolevel(0);
    }

    public void SetAvatar(int region, int level)
    {
        SetAvatarRegion(region);
        SetAvatarTolevel(level);
    }

    public PlayerAvatar SpawnAvatarAtMaxLevel()
    {
        var l = RegionsAssistant.Instance.GetMaxCompletedLevelButton();

        // The transform is cleared to identity and origin before SetAvatar places the avatar on
        // the button's region and level.
        PlayerAvatar.transform.localRotation = Quaternion.identity;
        PlayerAvatar.transform.localPosition = Vector3.zero;
        PlayerAvatar.transform.position = Vector3.zero;
        PlayerAvatar.gameObject.SetActive(true);

        SetAvatar(l._region, l.Level_id);
        
        return PlayerAvatar;
    }

    public void UpdateVisibility(int region, bool bAtRegionZoomLevel)
    {
        if (PlayerAvatar && AvatarRegion)
        {
            // Hidden unless the given region is the avatar's region and the map is at region zoom.
            // Nothing changes when the avatar or region is missing.
            PlayerAvatar.gameObject.SetActive(region == AvatarRegion.regionId && bAtRegionZoomLevel);
        }
    }
}
