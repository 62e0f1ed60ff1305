/*
 * Boots the app core and runs the app-wide per-frame checks, while holding the tuning values for
 * the map camera, visuals and audio. Awake records in PlayerPrefs whether this is the first launch
 * and loads the core prefab. Start then reads the device year class to choose texture and skinning
 * quality, creates the shared random generator, forces the control, score and OneSignal services
 * into existence, fixes the frame rate and sets Initialized. Each frame, Update counts down its
 * timers, recomputes backButtonEnabled and decides whether Escape opens the QuitGame page. Errors,
 * exceptions and asserts from Unity's log go to Crashlytics, and a static helper downloads level
 * bundles into StreamingAssets.
 */
using Fabric.Answers;
using Fabric.Crashlytics;
using SharedCore;
using Newtonsoft.Json.Linq;
using MiniJSON;
using System.IO;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using SRF.Service;
using SRDebugger.Internal;

#region Documentation

/// <summary>
/// Game is essential, top level singleton. It main function is to init heart beat of the game,
/// it also holds all app-level flags/variables and provides minimal methods to influence application
/// 
/// </summary>

#endregion
public class Game : MonoService<Game>
{
    #region Public Properties And Editors

    /// <summary>
    /// Awake sets this PlayerPrefs key to 1 when it is absent and to 0 when it already exists, so
    /// it reads 1 only during the very first launch.
    /// </summary>
    public const string FirstAppOpenFlag = "FirstAppOpenFlag";
    /// <summary>
    /// The stored key is the string "FirstTimeLevelOneFlag", not the constant's name, so any code
    /// that reads the saved value without this constant must use that string.
    /// </summary>
    public const string FirstTimeFlowCompletedFlag = "FirstTimeLevelOneFlag";

    [Tooltip(("load art test map level, instead of normal map"))]
    public bool useMapArtTestDev = false;
    [HeaderAttribute("General Settings")]
    [Tooltip("show laughing orson anim on region transition")]
    public bool doRegionOrsonSequence = true;
    [Tooltip(("mapCam grippy-stop when hit Z bounds...(if not actively dragging) otherwise, slide down bounds-wall"))]
    public bool mapCamStickyBoundsZ = false;
    [Tooltip(("When dragging across regions... do feedback rubber force when drag is motionless (Note: if disabled, also disabled Power function above)"))]
    public bool rubberDuringDragStill = false;
    [Tooltip(("Show visual region drag separator when zoomed in on region view, and dragging across boundaries"))]
    public bool useMapRegionSeparator = false;
    [Tooltip(("random percent success or failure of purchase in editor, for IAP testing"))]
    public float editorPurchasePercent01 = 0.5f;
    public bool doFinalBoardSting = false;
    public bool doOutOfMovesSting = false;

    /// <summary>
    /// Awake overwrites this with ClampMaxRegionPublish, so a serialized value never survives
    /// startup; with the default of 5 it ends at 5.
    /// </summary>
    [HideInInspector]
    public int ClampMaxRegion = 5;
    public int ClampMaxRegionPublish = 5;
    public int ClampMaxRegionArtTest = 10;

    [HeaderAttribute("Map Camera Settings")]
    public bool useSmoothCamDrag = true;
    [Tooltip(("drag, camera through region boundary with rubber banding"))]
    public bool newRegionDrag = true;
    [Range(0f, 15f)]
    [Tooltip(("max pinch FOV offset before map zoom in/out"))]
    public float pinchCamZoomDegrees = 7f;
    [Range(0.1f, 0.5f)]
    [Tooltip(("fraction of screen to pinch before it activates map zoom"))]
    public float pinchCamScreenWidth = 0.25f;
    [Tooltip(("mapCam grippy-stop when hit X bounds...(if not actively dragging) otherwise, slide down bounds-wall"))]
    public bool mapCamStickyBoundsX = true;
    [Tooltip(("friction for slow down of camera after a touch-flick, on the map"))]
    [Range(0.1f, 9.9f)]
    public float dragFriction = 4f;
    [Tooltip(("stop velocity(squared) for touch-flick momentum"))]
    [Range(0.05f, 100f)]
    public float velocityStopSquared = 0.2f;
    [Tooltip(("Rubber Boundary Force, when camera is near region transition (zoomed in)"))]
    [Range(0.1f, 15f)]
    public float rubberForce = 5f;
    [Tooltip(("Raise rubber forsce to power^ to get squared curve if desired 1=no effect 2=squared force"))]
    [Range(1f, 2.5f)]
    public float rubberForcePower = 1.6f;
    [Tooltip(("How Strong the force is required to drag through a region bounds border 1.0=normal force  1:1 feel"))]
    [Range(0.5f, 2f)]
    public float mapHeavyBorder = 1f;
    [Tooltip(("Make Camera Map region boundary width(x) globaly bigger or smaller"))]
    [Range(-5f, 5f)]
    public float BoundWidthAdjust = 2f;
    [Tooltip(("Make Camera Map region boundary deeper(z) globaly bigger or smaller"))]
    [Range(-5f, 5f)]
    public float BoundDepthAdjust = 1f;
    public float mapZoomInCloudSpeed = 4f;
    public float mapZoomOutCloudSpeed = 3f;

    [HeaderAttribute("Visuals Settings")]
    public bool BoardMaskEnabled = false;
    [Tooltip(("use camera lens flare on MBL levels"))]
    public bool lensFlaresEnabled = false;
    [Tooltip(("use hand painted backdrops on MBL levels"))] // show all hand painted env, cutscenes(static and full)
    public bool paintedBackdropsOn = false;
    [Tooltip(("turn off VFX in game (unstable test)"))]
    public bool disableVFX = false;

    [HeaderAttribute("Audio Settings")]
    [Tooltip(("it takes this many seconds to fade out the music, when starting a musical sting"))]
    public float stingFadeMusicOutTime = 2f;
    [Tooltip(("it takes this many seconds to fade the music back in"))]
    public float stingFadeMusicInTime = 2f;
    [Tooltip(("wait this long, after starting music fade, to start the sting playing"))]
    public float stingDelayStart = 1f;
    public float stingVolume = 0.7f;

    [HeaderAttribute("Tool Settings")]
    public bool ToolDeleteBoardEnabled = false;

    [HeaderAttribute("Other Settings")]
    public bool logProfileTimingInfo = false;
    public int FPS_target = 30;

    public static DropboxBrowser Files;

    /// <summary>
    /// Created in Start, so it stays null for any code that runs before Game's Start, including
    /// other components' Awake methods.
    /// </summary>
    public static SharedCore.RandomGenerator Random;
    /// <summary>
    /// Set near the end of Start, after the random generator and the control and score services
    /// exist but before the tracking and OneSignal setup.
    /// </summary>
    public static bool Initialized;
    public static bool IsProductionBuild = true;
    public static bool ProfileLoading = true;
    public static System.Threading.Thread MainThread;
    /// <summary>
    /// This default holds until Start replaces it with the measured year class, and because 2017 is
    /// above 2014 an unmeasured device counts as fast.
    /// </summary>
    public static int YearClassDevice = 2017;
    /// <summary>Devices rated 2014 or older, the ones Start gives half-resolution textures.</summary>
    public static bool slowOldDevice { get { return YearClassDevice <= 2014; } }
    /// <summary>The main map scene, loaded beside "Game" by GamePreloadScene.</summary>
    public static string GetMapSceneName { get { return "MapRegions_3D"; } }

    /// <summary>
    /// Only OnApplicationQuit sets this and nothing here clears it, so it stays true for the rest
    /// of the process.
    /// </summary>
    public static bool ApplicationQuitting { get; private set; }

    #endregion

    #region Private Properties

    /// <summary>
    /// Reads the ToolsMenu service's Instance on every access; nothing is cached here.
    /// </summary>
    public static ToolsMenu Editor
    {
        get { return MonoService<ToolsMenu>.Instance; }
    }

    /// <summary>
    /// Passed to gameObject.LoadFromPrefab in Awake, so it must be assigned in the inspector before
    /// the object wakes.
    /// </summary>
    public GameObject corePrefab;

    public GameObject emphaticContainer;
    #endregion

    #region Internal Mechanics
    public void QuitGame()
    {
        // Unity ignores Application.Quit while running inside the editor.
        Application.Quit();
    }

    [HideInInspector]
    public bool jonTest = false;
    [HideInInspector]
    public bool otherTest = false;

    public bool MapTimingBusy()
    {
        // The map counts as idle only when the MapTiming singleton, its root and its root task all
        // exist and that task has finished. Any missing link counts as busy, so while
        // MapTiming.Instance is null this returns true.
        if (MapTiming.Instance != null && MapTiming.Instance.root != null
            && MapTiming.Instance.root.task != null && MapTiming.Instance.root.task.finished())
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Recomputed every frame by CheckBackButtonEnabled, which starts it at true and lets any
    /// blocking condition turn it off.
    /// </summary>
    public bool backButtonEnabled = false;
    /// <summary>
    /// Each check can only clear the flag, and the FacebookLogin branch merely restates true before
    /// any blocker runs, so a later blocker always wins.
    /// </summary>
    void CheckBackButtonEnabled()
    {
        string currentPage = MonoService<UIAssistant>.Instance.GetCurrentPage();
        bool atMapScreen = true;

        backButtonEnabled = true;

        // An active session means a board is being played rather than the map being shown.
        if (MonoService<SessionAssistant>.Instance != null && MonoService<SessionAssistant>.Instance.CurrentSession != null)
        {
            atMapScreen = false;
        }

        if (atMapScreen == true)
        {
            if (currentPage.Contains("FacebookLogin"))
            {
                backButtonEnabled = true;
            }
        }

        if (MonoService<UIAssistant>.Instance != null && MonoService<UIAssistant>.Instance.IsAnyAnimationPlaying)
        {
            backButtonEnabled = false;
        }

        // Active tutorials, a playing cutscene, or an existing and active Darkener.m each disable
        // the back button.
        if (CutSceneManager.IsAnyTutorialActive || CutSceneManager.isPlaying || (Darkener.m && Darkener.m.IsActive))
        {
            backButtonEnabled = false;
        }

        if (Darkener.m != null && Darkener.m.DarkenerRootObject.activeInHierarchy)
        {
            backButtonEnabled = false;
        }

        // The back button also follows UIAssistant's global click lock.
        if (MonoService<UIAssistant>.Instance && !MonoService<UIAssistant>.Instance.AllowButtonClicks)
        {
            backButtonEnabled = false;
        }
    }
    /// <summary>
    /// Seconds left before another Escape press is honoured. Each accepted press sets it to 1, so
    /// repeat presses within that window are ignored.
    /// </summary>
    private float escapeTimer;
    /// <summary>
    /// While this is positive, Escape is ignored. It is public so other code can hold off the quit
    /// prompt for a set time.
    /// </summary>
    [HideInInspector]public float pauseTimer = 0;
    /// <summary>
    /// Decays by one per frame until it reaches zero.
    /// </summary>
    private int touchAccumulate;
    void Update()
	{
        if (pauseTimer > 0)
        {
            pauseTimer -= Time.deltaTime;
        }

        CheckBackButtonEnabled();

        if (touchAccumulate > 0)
        {
            touchAccumulate--;
        }

        if (Input.GetKeyDown(KeyCode.U) && jonTest == true)
        {
            string page = MonoService<UIAssistant>.Instance.GetCurrentPage();
        }
        // These countdowns use Time.deltaTime, which is scaled by the timeScale that Start loads
        // from PlayerPrefs. At a stored scale of 0.5, the 1 second escape window lasts 2 real
        // seconds.
        if (escapeTimer > 0)
        {
            escapeTimer -= Time.deltaTime;
        }
        // Unity reports the Android back button as KeyCode.Escape, so this branch handles both the
        // back button and the desktop Escape key.
        if (Input.GetKeyDown(KeyCode.Escape) && escapeTimer <= 0 && pauseTimer <= 0)
        {
            escapeTimer = 1;
            string page = MonoService<UIAssistant>.Instance.GetCurrentPage();
            bool atMapScreen = false;
            bool atSession = false;
            // The map counts as current when the page name contains "mapscreen" in any letter case
            // or is exactly Map3D; an active session overrides this below.
            if (page.ToLower().Contains("mapscreen") || page == "Map3D")
            {
                atMapScreen = true;
            }
            if (MonoService<SessionAssistant>.Instance != null && MonoService<SessionAssistant>.Instance.CurrentSession != null)
            {
                atMapScreen = false;
                atSession = true;
            }

            // When the quit dialog is already showing, the map flag is cleared so Escape does not
            // open the dialog again.
            if (page == "QuitGame")
            {
                atMapScreen = false;
            }
            // Pause pages are blanked here, so during a session the check below treats them like
            // any non-result page and shows nothing.
            if (page == "Pause" || page == "FieldPauseButton")
            {
                page = string.Empty;
            }
           
            bool okToShowQuit = true;


            // On the map, a root task that is still running blocks the quit prompt.
            if (atMapScreen && MapTiming.Instance != null && MapTiming.Instance.root.task.finished() == false)
            {
                okToShowQuit = false;
            }

            if (MonoService<UIAssistant>.Instance && !MonoService<UIAssistant>.Instance.AllowButtonClicks)
            {
                okToShowQuit = false;
            }

            if (MonoService<UIAssistant>.Instance != null && MonoService<UIAssistant>.Instance.IsAnyPageAnimating)
            {
                okToShowQuit = false;
            }
            

            if (okToShowQuit == true)
            {
                // Outside a session the else branch runs: the title screen always gets the quit
                // dialog, and the map gets it only when atMapScreen is still true.
                if (atSession == true && page != "Pause" && page != "YouLose" && page != "YouWin")
                {
                    // in session, dont show at all
                }
                else
                {
                    if (page == "TitleScreen")
                    {
                        MonoService<UIAssistant>.Instance.ShowPage("QuitGame");
                        return;
                    }

                    if (atMapScreen == true)
                    {
                        MonoService<UIAssistant>.Instance.ShowPage("QuitGame");
                    }
                }
            }
        }
    }

    // for testing only
    #region Complete Board
    public void CompleteBoard()
    {
        // Acts only while a session is playing. It marks the target as reached, records a Win on
        // the local profile, then damages or crushes every blocker type found in the scene.
        if (MonoService<SessionAssistant>.Instance.IsPlaying)
        {
            UnityEngine.Debug.LogWarning("Complete the level!!");
            MonoService<SessionAssistant>.Instance.CurrentSession.ReachedTheTarget = true;

            // Mathf.Max keeps at least one move: 0 moves left becomes 1, while 7 stays 7.
            MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount = Mathf.Max(1, MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount);
            MonoService<SessionAssistant>.Instance.CurrentSession.TimeLeft = 0;

            MonoService<ProfileAssistant>.Instance.LocalProfile.RecentLevelCompleted = PlayerProfile.LevelEndCondition.Win;

            var baskets = FindObjectsOfType<BasketBlock>();
            if (baskets.Length > 0)
            {
                for (int i = 0; i < baskets.Length; i++)
                {
                    baskets[i].TakeDamage(50, true);
                }
            }
            var foodFightBlocks = FindObjectsOfType<FoodFightBlock>();
            for (int i = 0; i < foodFightBlocks.Length; i++)
            {
                foodFightBlocks[i].TakeDamage(300);
            }

            // hack, in case of chip blocks (chocolate) since chip plates are not getting validated since they are not playable
            if (MonoService<SessionAssistant>.Instance.CurrentSession.Board)
            {
                MonoService<SessionAssistant>.Instance.CurrentSession.Board.ReduceTargetCount(ChipColor.MatchOnPowerId, 20, String.Empty, 99);
            } 

            // hack 2 w boss levels
            if (MonoService<SessionAssistant>.Instance.CurrentSession.Board)
            {
                MonoService<SessionAssistant>.Instance.CurrentSession.Board.ClearAllTargets();
            }

            var blockers = FindObjectsOfType<Under>();

            for (int i = 0; i < blockers.Length; i++)
            {
                blockers[i].Level = 1;
                blockers[i].Crush(false);
            }

            // Listeners of OnChipReachSlot receive null as the chip from this broadcast and must
            // accept it.
            SharedCore.Messenger.Broadcast<Chip>(Board.OnChipReachSlot, null);
        }
    }
    #endregion
    #endregion
    #region Device Settings

    /// <summary>
    /// A value of 0 means the diagonal has not been computed yet; the getter recomputes while the
    /// cached value is zero or below.
    /// </summary>
    private static float _deviceDiagonalSizeInInches = 0;

    public static float DeviceDiagonalSizeInInches
    {
        get
        {
            if (_deviceDiagonalSizeInInches <= 0)
            {
                _deviceDiagonalSizeInInches = GetDeviceDiagonalSizeInInches();
            }

            return _deviceDiagonalSizeInInches;
        }
    }

    /// <summary>
    /// Pixel sizes are divided by dpi to get inches, then combined as a hypotenuse. For example,
    /// 1080x1920 at 480 dpi gives 2.25 by 4 inches and a diagonal of about 4.59. If Screen.dpi is
    /// 0, which Unity returns when it cannot tell, the divisions give infinity, and that value is
    /// cached because it is above zero.
    /// </summary>
    public static float GetDeviceDiagonalSizeInInches()
    {
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

        return diagonalInches;
    }

    /// <summary>
    /// Unity calls this both when the app pauses and when it resumes. pauseStatus is not read, so
    /// the Facebook init is requested in both cases.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        FacebookAssistant.InitFacebook(null);
    }

    public void OnApplicationQuit()
    {
        // The flag is raised before the broadcast so listeners, and anything they trigger, already
        // see ApplicationQuitting as true.
        ApplicationQuitting = true;

        SharedCore.Messenger.Broadcast(GameEvents.OnApplicationQuit);
    }

    #endregion

    public static float TimeSinceStartup
    {
        get
        {
            // Any exception thrown while reading the Unity clock yields 0 instead of propagating
            // to the caller.
            try
            {
                return Time.realtimeSinceStartup;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    protected override void Awake()
    {
        ClampMaxRegion = ClampMaxRegionPublish;

        base.Awake();

        Application.backgroundLoadingPriority = ThreadPriority.Normal;

        // This toggle runs on every Awake, so the flag describes the current launch only.
        if (!PlayerPrefs.HasKey(FirstAppOpenFlag))
        {
            PlayerPrefs.SetInt(FirstAppOpenFlag, 1);
        }
        else
        {
            PlayerPrefs.SetInt(FirstAppOpenFlag, 0);
        }

        gameObject.LoadFromPrefab(corePrefab, string.Empty);

        NanigansPlugin.SendUserId();
    }

    private static Camera _uiCamera;

    /// <summary>
    /// The camera is found by name on first use and then cached. An active object named UI_Camera
    /// must exist at the first read. Since Unity's == treats a destroyed camera as null, the lookup
    /// repeats once the cached camera is destroyed.
    /// </summary>
    public static Camera UICamera
    {
        get
        {
            if (_uiCamera == null)
            {
                _uiCamera = GameObject.Find("UI_Camera").GetComponent<Camera>();
            }

            return _uiCamera;
        }
    }

    protected void Start()
    {
        // Paired with FinishAwake at the end of Start, so the profile covers the whole method.
        ProfilingHelper.BeginAwake("Game.cs");

        // The stored TimeScale preference, defaulting to 1, persists across launches and scales
        // every deltaTime-based timer.
        Time.timeScale = PlayerPrefs.GetFloat("TimeScale", 1f);

        var yearClass = new deviceYearClass.YearClass();
        if (yearClass != null)
        {
            YearClassDevice = yearClass.initYearClass();
            UnityEngine.Debug.Log("Device Year Class (year considered best in class performance) = " + YearClassDevice);
        }

        // Devices rated 2014 or older get masterTextureLimit 1, which makes Unity skip the top mip
        // level and use half-resolution textures, plus two-bone skin weights; newer devices get
        // four bones.
        if (YearClassDevice <= 2014)
        {
            if (jonTest == true)
            {
                QualitySettings.masterTextureLimit = 1;
            } else
            {
                QualitySettings.masterTextureLimit = 1;
            }

            QualitySettings.blendWeights = BlendWeights.TwoBones;
        } else
        {
            QualitySettings.blendWeights = BlendWeights.FourBones;
        }

        Random = new SharedCore.RandomGenerator();

        MonoService<ControlAssistant>.ForceInitialize();
        MonoService<ScoreAssistant>.ForceInitialize("Scripts/ScoreAssistant");

        // Subscribed here and removed in OnDestroy, so logs reach Crashlytics only while this Game
        // exists.
        Application.logMessageReceived += HandleLog;

        Application.targetFrameRate = FPS_target;
        // With vSync enabled Unity ignores targetFrameRate, so vSync is turned off for FPS_target
        // to take effect.
        QualitySettings.vSyncCount = 0;

        Initialized = true;

        SetDataTrackingSDK();

        // The service is created only when no instance exists yet, so one created elsewhere first
        // is not duplicated.
        if (!MonoService<OneSignalAssistant>.HasInstance())
        {
            MonoService<OneSignalAssistant>.ForceInitialize();
        }

        ProfilingHelper.FinishAwake("Game.cs");

        // The message carries a Text that SendBugReport fills with identifiers.
        Messenger.AddListener<Text>("SendBugReport", SendBugReport);
    }

    public void SetDataTrackingSDK()
    {
    }

    protected void OnDestroy()
	{
        // Undoes both subscriptions made in Start, so a destroyed Game receives no more log or
        // bug-report callbacks.
        Application.logMessageReceived -= HandleLog;

        Messenger.RemoveListener<Text>("SendBugReport", SendBugReport);
    }

	// here we filter unity logs for exceptions and pass them to crashlytics
	void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Empty inputs are replaced with placeholders, so Crashlytics always receives non-empty
        // text.
        if (String.IsNullOrEmpty(stackTrace))
        {
            stackTrace = " HandleLog() empty Stack Trace";
        }

        if (String.IsNullOrEmpty(logString))
        {
            logString = " HandleLog() empty log String";
        }

        switch (type)
        {
            // these determine which logs go to crashlytics
            case LogType.Error:
            case LogType.Exception:
            case LogType.Assert:
                // The stack trace is logged before the message with no separator, then recorded as
                // a custom exception named after the log type, for example "Error" or "Assert".
                // Log and Warning entries are dropped.
                Crashlytics.Log(stackTrace + logString);
                Crashlytics.RecordCustomException(type.ToString(), logString, stackTrace);
                break;

            case LogType.Log:
            case LogType.Warning:
                break;
            default:
                break;
        }
    }

    public void SendBugReport(Text field)
    {
        var report = SRF.Service.SRServiceManager.GetService<SRDebugger.Services.IBugReportService>();

        var localReport = new SRDebugger.Services.BugReport();
        // The environment reads "prd" when BackendService.Env is null or empty.
        localReport.UserDescription = "ENVIRONMENT = " + (String.IsNullOrEmpty(BackendService.Env) ? "prd" : BackendService.Env);
        // ToList copies the console entries as they stand when the report is built.
        localReport.ConsoleLog = SRDebugger.Internal.Service.Console.AllEntries.ToList();
        localReport.SystemInformation = SRF.Service.SRServiceManager.GetService<SRDebugger.Services.ISystemInformationService>().CreateReport(false);

        if (field != null)
        {
            // When a Text field is supplied, it receives the advertising id and the backend
            // primary id alongside the sent report.
            field.text = "DID:" + UserData.AdvertisingId + " PQID:" + MonoService<BackendService>.Instance.Client.StateManager.PrimaryId;
        }

        // The result callback does nothing, so success and failure of the send are not reported.
        report.SendBugReport(localReport, (didSucceed, errorMessage) =>
        {
        }, null);
    }


    public static void ResetBoostVault()
    {
        // Nothing happens when the profile service or its local profile is missing; otherwise the
        // boosts are cleared and PlayerPrefs is flushed to storage.
        if (MonoService<ProfileAssistant>.Instance && MonoService<ProfileAssistant>.Instance.LocalProfile != null)
        {
            MonoService<ProfileAssistant>.Instance.LocalProfile.BoostsInventory.Clear();
           
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Rebuilds StreamingAssets/levels/launch from scratch. It saves the downloaded config.json,
    /// then walks map.regions.region_*.levels.level_* and, for each value.location, downloads that
    /// file and unzips it when its name contains ".zip". Every network call is synchronous and
    /// blocks the calling thread.
    /// </summary>
    public static void PreBuildBundleLevels()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();

        string assetDir  = Path.Combine(Application.streamingAssetsPath, "levels/launch/");

        if (Directory.Exists(assetDir))
        {
            // The whole folder is deleted recursively first, so earlier downloads never survive a
            // run.
            Directory.Delete(assetDir, true);
        }
        Directory.CreateDirectory(assetDir);

        // This sets the certificate callback process-wide on ServicePointManager, so it also
        // governs every later request made through that class.
        ServicePointManager.ServerCertificateValidationCallback = BackendService.RemoteCertificateValidationCallback;

        // get configjson
        string url = EVDEFEN.BackendConfigHelper.levelsEndpoint;
        string jsonText = EVDEFEN.BackendConfigHelper.GetSync(url + "config.json");
        File.WriteAllText(Path.Combine(assetDir, "config.json"), jsonText);

        // parse configjson
        NiceDictionary<string, object> json = Json.Deserialize(jsonText).CreateIgnoreCaseDictionary();
        // get regions json
        if (!json.ContainsKey("map"))
        {
            // An early return here leaves only config.json in the output folder.
            Log.Error("Config is missing expected map directory!");
            return;
        }

        NiceDictionary<string, object> map = json["map"].CreateIgnoreCaseDictionary();
        if (!map.ContainsKey("regions"))
        {
            Log.Error("Config is missing regions list");
            return;
        }

        ReferenceValue<int> extractedCount = new ReferenceValue<int>();
        extractedCount.Value = 0;

        // now parse configjson for url couple
        string outputDirectory = Path.Combine(Application.streamingAssetsPath, "levels/launch/");

        NiceDictionary<string, object> regionList = map["regions"].CreateIgnoreCaseDictionary();
        foreach (var region in regionList)
        {
            // Any entry whose key does not contain "region_" is skipped, and the same filter is
            // applied to "level_" keys below.
            if (!(region.Key.Contains("region_")))
            {
                continue;
            }

            NiceDictionary<string, object> regionObject = region.Value.CreateIgnoreCaseDictionary();
            if (!regionObject.ContainsKey("levels"))
            {
                continue;
            }

            NiceDictionary<string, object> regionLevels = regionObject["levels"].CreateIgnoreCaseDictionary();

            foreach (var level in regionLevels)
            {
                if (!(level.Key.Contains("level_")))
                {
                    continue;
                }

                // The level number is the key with "level_" removed, so level_12 gives 12. A key
                // such as level_12b makes int.Parse throw, which ends the whole run.
                int levelIndex = int.Parse(level.Key.Replace("level_", string.Empty));

                NiceDictionary<string, object> json2 = level.Value.CreateIgnoreCaseDictionary();
                
                if (json2.ContainsKey("value"))
                {
                    NiceDictionary<string, object> config = json2["value"].CreateIgnoreCaseDictionary();

                    if (config.ContainsKey("location"))
                    { 
                        string path = config["location"].ToString();

                        if (!string.IsNullOrEmpty(path))
                        {
                            var levelName = config.ContainsKey("name") ? config["name"].ToString() : string.Empty;

                            extractedCount.Value++;

                            var bytes = EVDEFEN.BackendConfigHelper.GetSyncBinary(url + path);

                                if (bytes != null)
                                {
                                    // Only files whose name contains ".zip" are extracted; any
                                    // other download is fetched and then dropped.
                                    if (levelName.Contains(".zip"))
                                    {
                                        // For example, level_12 is unzipped into
                                        // levels/launch/map/12.
                                        string extractedFolderName = "map/" + (levelIndex);
                                        var newDir = Path.Combine(outputDirectory, extractedFolderName);
                                        bytes.ExtractZipFileSynch(newDir, true, 262144, true);
                                    }
                                }

                           extractedCount.Value--;
                        }
                    }
                }
            }
        }

        sw.Stop();
    }

    public static class GameEvents
    {
        public static string OnApplicationQuit = "OnApplicationQuit";
    }
}

/// <summary>
/// Opens HelpUrl whenever the help message is broadcast while this component is enabled. The
/// listener is added in OnEnable and removed in OnDisable, so a disabled or destroyed instance
/// stops reacting.
/// </summary>
public class GameHelpAssistant : MonoService<GameHelpAssistant>
{
    /// <summary>
    /// The removal uses the current value of this field, so change it only while the component is
    /// disabled; otherwise the listener stays registered under the old name.
    /// </summary>
    public string HelpButtonClickedMessage = "HelpButtonClicked";
    public string HelpUrl = "https://help.example";

    protected void OnEnable()
    {
        SharedCore.Messenger.AddListener(HelpButtonClickedMessage, ReactToGameHelpRequest);
    }

    protected void OnDisable()
    {
        SharedCore.Messenger.RemoveListener(HelpButtonClickedMessage, ReactToGameHelpRequest);
    }

    protected void ReactToGameHelpRequest()
    {
        Application.OpenURL(HelpUrl);
    }
}
