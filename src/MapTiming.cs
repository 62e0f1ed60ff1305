/*
 * Holds inspector-tuned timing values (delays, durations, velocity curves, camera lag) that map
 * sequences read through one shared instance, and it ticks a task tree every frame. Instance
 * resolves lazily, so callers can read values before this component's Awake has run, provided a
 * MapTiming exists in the scene. Awake makes sure a RootTask is present and logs any exception it
 * reports. Update then advances that task by the smoothed frame delta.
 */
using System;
using DG.Tweening;
using SharedCore;
using UnityEngine;

public class MapTiming : MonoBehaviour
{
    private static MapTiming _instance;
    public static MapTiming Instance
    {
        get
        {
            // Falls back to a scene search when Awake has not yet set the field or the cached
            // object was destroyed, since Unity's == null is also true for destroyed objects. The
            // result stays null if no MapTiming exists.
            if (_instance == null)
                _instance = UnityEngine.Object.FindObjectOfType<MapTiming>();
            return _instance;
        }
    }

    #region UI for Settings
    [Header("Camera - Unlock 11 sequence")]
    [Space(10)]
    public AnimationCurve TutorialCameraMovingVelocity;

    [Header("Camera - Avatar Moving velocity")]
    [Space(10)]
    public AnimationCurve AvatarMovingVelocity;

    #region Map Animation Settings
    [Header("Map Animation Settings")]
    [Tooltip("Delay after unlock Node, before playing StarsPipNoneCollected anim")]
    public float showLevelPopupForNewLevel = 0.25f;

    [Tooltip("Delay after last level of region, before transition to next region")]
    public float waitBeforeRegionTransition = 2.0f;


    /// <summary>
    /// This is the total spread, not a per-node delay: Region divides it by its button count, so
    /// 0.5 over 20 nodes gives 0.025 s between activations.
    /// </summary>
    [Tooltip("How long it takes to enable all nodes on the region")]
    public float nodesTurnOnDuration = 0.5f;
    /// <summary>
    /// When true, Region hides the player avatar as node activation starts and shows it again when
    /// the node matching the max completed level button turns on.
    /// </summary>
    [Tooltip("If set to true the avatar will be enabled with the assigned level node")]
    public bool isEnableAvatarWithNode = true;

    [Space(10)]
    [Tooltip("Prize Flying zoom up time")]
    [Header("House Ui Popup Prizes ")]
    // prizes - speed
    public float boxFlightTime = 0.3f;

    [Tooltip("Prize Flying zoom down/back time")]
    public float returnFlightTime = 0.3f;

    [Tooltip("Prize Flying up relative size")]
    public float tweakScaleUpMax = 2.2f;

    [Tooltip("gold coin flight time to Ui")]
    public float tweakGoldFlightTime = 1.0f;

    [Tooltip("gold coin time inverval between coins")]
    public float tweakGoldIntervalTime = 0.2f;

    [Space(10)]
    [Tooltip("Camera Lag on map. smaller=more lag(smoother),  bigger = less lag")]
    [Header("Map Camera Settings")]
    public float lagCameraCatchUpSpeed = 5f;

    [Header("UI")]
    public float DelayBeforeShowCommingSoon = 1.35f;
    #endregion

    #region Avatar Animation Timings
    [Tooltip("Delay after cherry anim, before avatar control begins")]
    [Header("Avatar Animation Timings")]

    [Space(10)]
    public float DelayRecentLevelUpdate = 0.1f;


    [Tooltip("Delay after cherry anim, while update level button")]
    public float DelayCherryAnim = 0.1f;

    [Tooltip("Delay For updating cherry counter anims, before walking")]
    public float DelayBeforeWalk = 0.1f;

    [Tooltip("Time to walk nodes (all 20 nodes)")]
    public float WalkAnimationDuration = 20.0f;

    #endregion

    #region Avatar Post Timings
    [Tooltip("Pause after show challenge Unlock, till show level start screen")]
    [Space(10)]
    [Header("Avatar Post Timings")]
    public float ChallengeUnlockDialogTimeout = 1.0f;

    [Tooltip("Delay before move end sequence")]
    public float TimeoutBeforeAvatarEndOfSequence = .3f;

    public float TimeBeforeMoveAvatar = 0.66f;

    [Tooltip("Delay after coming back from a level, while the loading screen hides")]
    public float DelayForPostGameLoadScreen = 0.5f;
    #endregion
    #region Happy Monster 
    [Header("Happy Monster")]
    [Space(10)]
    public float HapMoCoIntroDuration = 2.0f;
    /// <summary>
    /// Region waits this long after each factory intro, then HapMoCoIntroDuration once after the
    /// last one.
    /// </summary>
    public float PauseBetweenFactoryIntros = 0.5f;
    #endregion
    #region HMC Destroy
    [Header("HMC Destroy")]
    public float HMC_RotateToFacePlayer = .7f;
    public float HMC_ShowRewardsPopup = 0.5f;
    public float HMC_PauseBeforeDoReward = 0.354f;
    public float HMC_PauseBeforeMoveCameraBack = 0.15f;
    public float HMC_GoldTotalFlyTime = 2.0f;
    public float HMC_ShowOrsonFactoryDestructionPopup = 0.2f;
    public float HMC_HideOrsonFactoryDestructionPopup = 2f;
    public float HMC_PauseBeforeShowReplayLevelsPopup = 1f;
    #endregion

    #region Gameplay
    [Header("Gameplay")]
    public float PauseBeforeCharacterRunToBoard = 0.1f;
    #endregion

    #endregion

    #region MB
    public Camera mapCamera3d;

    public RootTask root;

    void Awake()
    {
        // Assigned here so later Instance reads skip the scene search; the most recently awakened
        // MapTiming wins.
        _instance = this;
        if (root == null)
        {
            // Ensures a RootTask exists on this object so Update has a task to tick and the
            // handler below has something to attach to.
            root = this.GetOrAddComponent<SharedCore.RootTask>();
        }
        root.task.onException += (t, e) =>
        {
            Debug.LogError("Exception Caught in MapTiming.Task: " + e);
        };
    }

    void Update()
    {
        // Uses smoothDeltaTime rather than deltaTime, so tasks advance by an averaged step and one
        // slow frame does not make them jump.
        root.task.update(Time.smoothDeltaTime);
    }
    #endregion
}
