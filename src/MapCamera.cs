/*
 * Drives a map camera that moves between a world view of each region (zoom level 0) and deeper
 * region zoom levels, and slides horizontally from one region to the next. Init reads a transform
 * hierarchy into per-region lists of zoom targets and corner boxes; those boxes become drag bounds
 * that clamp every scripted move. Each frame, Update turns the held pointer into a horizontal axis
 * from -1 to 1, checks the edges, snaps pinch zooms to the nearest level and runs the
 * edge-transition state machine. Every animated move ends in DoZoomTransition, which re-enables
 * input and runs a callback, usually TransitionFinished. The transition flags (bTransStarted,
 * bTransInProgress) and the saved start region, zoom and position are shared by all these paths.
 * Pointer handlers keep the latest event for Update and raycast for tagged objects, sending them
 * OnTapDown, OnClick and OnTapUp messages.
 */
using SharedCore;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The required collider gives the EventSystem's physics raycast something to hit on this object,
/// so the pointer and drag interfaces below receive events.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class MapCamera : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    #region Fields
    /// <summary>
    /// Lazily found singleton. Init also assigns it, so the instance that ran Init wins. main
    /// returns null while no MapCamera exists in the scene.
    /// </summary>
    private static MapCamera _instance = null;
    public static MapCamera main
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MapCamera>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The same key is checked through LockWrapper.Locked in DisableAllInput and matched against
    /// the key sent with the lock and unlock messages.
    /// </summary>
    public const string DisableInputKey = "DisableInput";

    [SerializeField]
    private TouchCamera _touchCam;

    #region Public Vars
    /// <summary>
    /// Init reads this hierarchy: children are regions, their children are zoom levels, and each
    /// zoom level's children are corner markers.
    /// </summary>
    public Transform RegionProperties;
    /// <summary>
    /// Raw backing field. Writing it directly skips the clamp, the RegionProgress notice and the
    /// SetActiveRegion call that the CurrentRegion setter performs.
    /// </summary>
    [HideInInspector]
    public int _currentRegion;
    public int CurrentRegionIndex { get { return CurrentRegion; } }
    public int CurrentRegion
    {
        get { return _currentRegion; }
        // The value is clamped to the last region that is both built and allowed by
        // ClampMaxRegion. With 5 built regions and ClampMaxRegion 2, a request for 4 becomes 2 and
        // a request for -1 becomes 0. RegionProgress hears only real changes, but SetActiveRegion
        // runs on every assignment.
        set
        {
            // don't allow accessing a region that will not be shown in the UI...
            value = Mathf.Clamp(value, 0, Mathf.Min(_regionProperties.Count - 1, Game.Instance.ClampMaxRegion));
            if (value != _currentRegion && RegionProgress.m != null)
            {
                RegionProgress.m.MapStartedRegionChange(value);
            }
            _currentRegion = value;
            RegionsAssistant.Instance.SetActiveRegion(CurrentRegion);
        }
    }
    private int _curZoom;
    public int curZoom
    {
        get { return _curZoom; }
        // The change notice and the sound use the incoming value before the clamp. Level 1 plays
        // the zoom-in sound and any other new level plays zoom-out. Both sounds are skipped while
        // the title screen is active and during the first app flow.
        set
        {
            if (value != _curZoom)
            {
                if (RegionProgress.m != null)
                {
                    RegionProgress.m.MapStartedZooming(value);
                }

                if (!TitleScreen.Instance || !TitleScreen.Instance.gameObject.activeInHierarchy)
                {
                    if (!GamePreloadScene.isFirstAppFlow)
                    {
                        if (value == 1)
                            AudioAssistant.Shot("sfx_map_zoom_in", 0.7f);
                        else
                            AudioAssistant.Shot("sfx_map_zoom_out", 0.85f);
                    }
                }
            }
            _curZoom = value;
            // The upper bound is the level count, not the last index, so the stored value can be
            // one past the last level.
            _curZoom = Mathf.Clamp(_curZoom, 0, _curRegionLevels.Count);
        }

    }
    /// <summary>
    /// Raised when a drag transition begins and cleared only by ResetTransistionEffects.
    /// DoRegionUnlockedTransition polls it to wait for a zoom to end.
    /// </summary>
    private bool bTransStarted = false;
    /// <summary>
    /// True while a DoZoomTransition coroutine is animating. DoTransition ignores calls made while
    /// it is set.
    /// </summary>
    [HideInInspector]
    public bool bTransInProgress = false;
    /// <summary>
    /// Raised by every ZoomToLevel call. This class only sets it.
    /// </summary>
    public bool CameraZoomedTrigger = false;

    public GameObject levelButtonPrefab;

    /// <summary>
    /// Map's Ambient Light
    /// </summary>
    public Color MapAmbientLight = Color.grey;

    /// <summary>
    /// Percent of the horizontal screen delta that will activate a transition
    /// </summary>
    [Range(0, 1)]
    public float TransitionRegionScreenDelta = 0.33f;
    /// <summary>
    /// Both screen deltas are doubled before use because the input axis spans 2 units across the
    /// screen. 0.33 becomes 0.66 axis units and 0.1 becomes 0.2, which is 10% of the screen width.
    /// </summary>
    [Range(0, 1)]
    public float TransitionWorldScreenDelta = 0.1f;

    /// <summary>
    /// OnEdgeToggle writes the chosen edge version into this label.
    /// </summary>
    public Text EdgeToggleText;

    /// <summary>
    /// Hidden in Init. They are shown only when a non-bounce transition starts at region zoom, and
    /// ResetTransistionEffects hides them again.
    /// </summary>
    public GameObject TransitionEffectsRight;
    public GameObject TransitionEffectsLeft;

    private Transform _transEffectsRight;
    private Transform _transEffectsLeft;

    /// <summary>
    /// Scale and start positions captured in Init so ResetTransistionEffects can put both effects
    /// back exactly.
    /// </summary>
    private Vector3 _effectsScale;

    private Vector3 _startPosEffectRight;
    private Vector3 _startPosEffectLeft;
    /// <summary>
    /// Transform of MainCamera, set in Init. Zoom and transition code moves this transform, while
    /// follow and centering code moves the TouchCamera's transform.
    /// </summary>
    private Transform _cachedTransform;
    /// <summary>
    /// Refreshed by UpdateCamBounds. At world zoom it equals level 0's target, and the zoom-bounce
    /// path pulls the camera back to it.
    /// </summary>
    private Vector3 _startPosCamera;

    /// <summary>
    /// Snapshot of the view taken when a transition starts. ResetTransistionEffects restores the
    /// region and zoom from it unless TransitionFinished has overwritten them first.
    /// </summary>
    private Vector3 _startTransPosCamera;
    private int _startTransZoomLevel;
    private int _startTransRegion;
    /// <summary>
    /// Pointer axis at the start of the current gesture. Update holds it at float.NegativeInfinity
    /// whenever no pointer is down.
    /// </summary>
    private float _originInputAxis;
    /// <summary>
    /// Recomputed in every TransitionUpdate that passes its threshold check, from the region or
    /// world screen delta.
    /// </summary>
    private float _transistionDeltaThreshold = 0.33f;

    /// <summary>
    /// Root object toggled by ShowMap and Hide, and searched by RestoreLightMaps.
    /// </summary>
    [SerializeField]
    private GameObject _hider;

    public GameObject RegionUI;

    /// <summary>
    /// One zoom level of a region. Zoom is the camera target clamped inside the level's box. Bounds
    /// are the raw corner points, and GetBounds reads the first four as bottom-right, bottom-left,
    /// top-left and top-right.
    /// </summary>
    private struct RegionProp
    {
        public readonly Vector3 Zoom;
        public readonly Vector3[] Bounds;

        public RegionProp(Vector3 _zoom, Vector3[] _bounds)
        {
            Zoom = _zoom;
            Bounds = _bounds;
        }
    }
    #endregion

    #region Private

    /// <summary>
    /// Outer index is the region and inner index is the zoom level. Level 0 is the world view and
    /// the last level is the deepest.
    /// </summary>
    private List<List<RegionProp>> _regionProperties = new List<List<RegionProp>>();

    /// <summary>
    /// BoundsCheck sets each axis to -1, 0 or 1 to mark which drag-bound edge the camera is near.
    /// Update zeroes it only when no transition runs, so during a transition it keeps the side
    /// where the transition began.
    /// </summary>
    private Vector3 _atBoundsCoords = Vector3.zero;
    private bool bAtHorBounds { get { return Mathf.Abs(_atBoundsCoords.x) > 0; } }

    /// <summary>
    /// Measured in axis units, so 0.05 is 2.5% of the screen width. Smaller changes just move the
    /// gesture origin along with the pointer.
    /// </summary>
    [Range(0, 0.1f)]
    public float HorizontalInputThreshold = 0.05f;

    /// <summary>
    /// Speeds scale Time.deltaTime in DoZoomTransition. ZoomToTarget uses a duration of 1, so a
    /// speed of 3 finishes in about a third of a second.
    /// </summary>
    [Range(1, 10)]
    public float SingleTapZoomSpeed = 1;
    [Range(1, 10)]
    public float TransitionZoomSpeed = 3;
    [Range(1, 10)]
    public float TransitionEdgeSpeed = 1.5f;
    [Range(1, 5)]
    public float TransitionEasingCoefficient = 2;
    /// <summary>
    /// Fraction of _zoomStep. A pinch snaps to the next level once the camera's z is within this
    /// share of the step from that level's z.
    /// </summary>
    [Range(0, 1)]
    public float TransitionZoomDelta = 0.75f;

    public bool DisableAllInput
    {
        // Input counts as disabled if this object's own flag, any interactivity request or the
        // DisableInput lock says so. The setter writes only the own flag, so clearing it leaves
        // input off while a request or lock is active.
        get { return (_disableAllInput || DisableMapIteractivityRequests > 0 || LockWrapper.Locked(DisableInputKey)); }
        set
        {
            _disableAllInput = value;
            SetCameraInput(!DisableAllInput, !DisableAllInput);
        }
    }
    private bool _disableAllInput = false;
    /// <summary>
    /// Request counter. Any value above zero disables input through DisableAllInput.
    /// </summary>
    public int DisableMapIteractivityRequests;
    private int myFrameCount = 0;

    private bool bIsInputDown = false;
    /// <summary>
    /// Saved at the end of TransitionUpdate, which returns early while movement is under the
    /// threshold. So this still reads false on the first frame a held pointer moves past the
    /// threshold, and that is the only frame a transition can start.
    /// </summary>
    private bool bLastInputDown = false;

    /// <summary>
    /// Latest pointer event from any handler. Update reads its position only while bIsInputDown is
    /// set.
    /// </summary>
    private PointerEventData _inputEventData;

    /// <summary>
    /// Set when a region-zoom transition starts under edge version v2 or v3. It selects the bounce
    /// branches in TransitionUpdate.
    /// </summary>
    private bool bIsZoomBounce = false;
    private bool bIsEdgeV3 = false;

    /// <summary>
    /// count is the number of real versions. OnEdgeToggle uses it as the modulus.
    /// </summary>
    private enum EEdgeVersion
    {
        v1,
        v2,
        v3,
        count,
    }
    private EEdgeVersion EdgeVersion = EEdgeVersion.v3;

    #region Follow Target Logic
    private bool _isCameraFollow = false;
    public Transform PrevTarget;
    private Transform _TargetToFollow;
    private Vector3 _TargetToFollowPrevPosition;
    /// <summary>
    /// Target movement that has not yet been applied to the camera. CameraFollow drains a share of
    /// it each frame.
    /// </summary>
    private Vector3 _smoothDelta = Vector3.zero;
    #endregion

    public GameObject AchievementsImage;

    /// <summary>
    /// Indexed by region. UpdateUIForCurrentZoom shows only the current region's entry, and only at
    /// world zoom.
    /// </summary>
    public List<GameObject> RegionNameImages;

    public Camera MainCamera;


    /// <summary>
    /// Axis-aligned box of the current zoom level, built by UpdateDragBounds and also handed to the
    /// TouchCamera. Follow, focus and centering moves are clamped into it with ClosestPoint.
    /// </summary>
    private Bounds _dragBounds;
    public bool DisableBounds = false;

    private bool bAtWorldZoomLevel { get { return curZoom == 0; } }
    public bool bAtRegionZoomLevel { get { return !bAtWorldZoomLevel; } }
    /// <summary>
    /// True when the camera has drifted off its level: at world zoom with z beyond level 0's target
    /// z, or at region zoom with z below the drag box's minimum. The pinch-snap check in Update
    /// needs this.
    /// </summary>
    private bool bBtwnZoomLevels
    {
        get
        {
            return (bAtWorldZoomLevel && _cachedTransform.position.z > _curRegionLevels[0].Zoom.z)
                || (bAtRegionZoomLevel && _cachedTransform.position.z < _dragBounds.min.z);
        }
    }

    /// <summary>
    /// Width of the soft zone inside each drag-bound edge. BoundsCheck measures boundsPush against
    /// it.
    /// </summary>
    [Tooltip("Soft/rubber edge boundary size on map regions")]
    [Range(0, 6)]
    public float EdgeBuffer = 2;

    /// <summary>
    /// Set by CancelTransition. It blocks a new transition from starting until TransitionUpdate
    /// sees the pointer released.
    /// </summary>
    private bool _transCanceled = false;
    private bool atBounds = false;
    /// <summary>
    /// BoundsCheck sets x as a ratio across the soft zone, 0 at its inner side and ±1 at the bound.
    /// With max.x 20, EdgeBuffer 2 and camera x 19, it is (19-18)/2 = 0.5. It is cleared only when
    /// BoundsCheck runs at region zoom.
    /// </summary>
    public Vector3 boundsPush = Vector3.zero;
    /// <summary>
    /// True from the end of the edge transition until the zoom back in, inside
    /// DoRegionUnlockedTransition.
    /// </summary>
    public bool inRegionUnlockTransition = false;

    /// <summary>
    /// While set, Update returns at once and UpdateCamBounds and CenterCameraToRecentLevel do
    /// nothing. OnClosedRegionUnlockedPopup clears it.
    /// </summary>
    private bool bShowingNewRegionPopup = false;

    /// <summary>
    /// Objects that got OnTapDown and still need OnTapUp. OnDragStart is the one that got
    /// OnTapDown, so OnClick goes only to an object both pressed and released.
    /// </summary>
    private List<GameObject> ItemsToRelease = new List<GameObject>();
    private GameObject OnDragStart = null;

    #endregion
    #endregion



    #region Property Accessors
    /// <summary>
    /// Depends on CurrentRegion and on Init having filled _regionProperties.
    /// </summary>
    private List<RegionProp> _curRegionLevels
    {
        get { return _regionProperties[CurrentRegion]; }
    }
    private RegionProp _curZoomLevel
    {
        get
        {
            // Returns the entry for curZoom in the current region. An index at or past the level
            // count is logged as an error before it is read.
            if (curZoom >= _curRegionLevels.Count)
            {
                Debug.LogError("bad index _curZoomLevel, or not setup yet. curZoom ix=" + curZoom);
                return _curRegionLevels[curZoom];
            }
            return _curRegionLevels[curZoom];
        }
    }

    /// <summary>
    /// Negative speed makes DoZoomTransition skip its loop, so ZoomToAvatarRegion places the camera
    /// instantly.
    /// </summary>
    private float _zoomToAvatarOnStartSpeed = -999;
    #endregion

    #region Variables
    // Camera Position Variables
    [Range(0, 5)]
    public float TapDuration = 0.3f;

    private float _zoomStep
    {
        get
        {
            // Distance between the world target and the deepest level's target. For example,
            // (0,30,-40) and (0,10,-20) give sqrt(400+400) ≈ 28.3. Pinch snapping and the zoom
            // bounce scale their thresholds by it.
            return (_curRegionLevels[0].Zoom - _curRegionLevels[_curRegionLevels.Count - 1].Zoom).magnitude;
        }
    }
    #endregion

    public void ShowMap()
    {
        // The double negation uses Unity's object-to-bool conversion, which reads destroyed
        // objects as false.
        if (!!_hider)
        {
            _hider.SetActive(true);
        }
    }

    public void ShowUI()
    {
        if (!!RegionUI)
        {
            RegionUI.SetActive(true);
        }
    }

    public void Show()
    {
        ShowMap();
        ShowUI();
    	// Unloading unused assets is started every time the map is shown.
    	Resources.UnloadUnusedAssets();
    }

    public void Hide()
    {
        if (!!_hider)
        {
            _hider.SetActive(false);
        }
    }


    protected void Awake()
    {
    }


    public void Init()
    {
        // Must run before anything that reads region data, since every level lookup indexes
        // _regionProperties.
        _instance = this;

        _cachedTransform = this.MainCamera.transform;
        _transEffectsRight = TransitionEffectsRight.transform;
        _transEffectsLeft = TransitionEffectsLeft.transform;
        _transEffectsRight.gameObject.SetActive(false);
        _transEffectsLeft.gameObject.SetActive(false);
        _startPosEffectRight = _transEffectsRight.position;
        _startPosEffectLeft = _transEffectsLeft.position;        
        _effectsScale = _transEffectsLeft.localScale;

        // Region data is built only once, so a second Init does not push the corner markers out
        // again.
        if (_regionProperties.Count < 1)
        {
            foreach (Transform region in RegionProperties)
            {
                _regionProperties.Add(new List<RegionProp>());
                foreach (Transform zoomLevel in region)
                {
                    var bounds = new Vector3[zoomLevel.childCount];

                    int i = 0;

                    var pos = zoomLevel.localPosition + region.localPosition;
                    foreach (Transform corner in zoomLevel)
                    {
                        // Pushes each corner marker's local z away from zero by BoundDepthAdjust,
                        // which changes the scene transform itself. With an adjust of 1, z 5
                        // becomes 6 and z -5 becomes -6. Unity's Mathf.Sign returns 1 for zero, so
                        // z 0 becomes 1.
                        corner.localPosition = corner.localPosition + (Vector3.forward * Game.Instance.BoundDepthAdjust * Mathf.Sign(corner.localPosition.z));

                        // Corner points are summed local positions of corner, zoom level and
                        // region, with no rotation or scale applied.
                        bounds[i++] = corner.localPosition + pos;
                    }
                    if (bounds.Length > 0)
                    {
                        var b = GetBounds(bounds);
                        // The zoom target is moved onto the corner box, so a level whose marker
                        // lies outside its bounds still gets a reachable target. Levels without
                        // corners keep their raw position.
                        pos = b.ClosestPoint(pos);
                    }

                    _regionProperties[_regionProperties.Count - 1].Add(new RegionProp(pos, bounds));
                }
            }
        }

        // Needs CurrentRegion to index a built region, because UpdateCamBounds reads its first and
        // last levels.
        UpdateCamBounds();
    }


    private void Start()
    {
        // Subscribes to page changes. OnDestroy removes the handler.
        ProfilingHelper.BeginStart("MapCamera");
        UIAssistant.onShowPage += OnShowPageCallback;
        ProfilingHelper.FinishStart("MapCamera");
    }

    // set the camera's target to the current region, will be overriden once a new avatar position is set
    public void ZoomToAvatarRegion(System.Action OnComplete = null)
    {
        // The region difference is passed as a direction, and DoTransition adds it as an int, so
        // several regions can be crossed at once. A difference of 0 still re-zooms to the current
        // region's world view. If a transition is already animating, DoTransition returns and
        // OnComplete is not called.
        var region = MapAvatarsAssistant.AvatarRegion;
        if (region)
        {
            if (RegionsAssistant.Instance)
            {
                RegionsAssistant.Instance.SetActiveRegion(region.regionId);
            }
            DoTransition(region.regionId - CurrentRegion, _zoomToAvatarOnStartSpeed, OnComplete);
        }
    }

    private void OnShowPageCallback(string page)
    {
        // Any page whose name contains "map", ignoring case, enables map input. Only the exact
        // name "Map3D" also rebuilds the region view. Every other page disables input.
        if (page.ToLower().Contains("map"))
        {
            if (page == "Map3D")
            {
                RegionsAssistant.Instance.InitializeRegionView();
            }
            EnableMapRegionCamera();
        }
        else
        {
            DisableMapRegionCamera();
        }
    }

    protected void OnDestroy()
    {
        UIAssistant.onShowPage -= OnShowPageCallback;
    }

    public void ReturnToMainMenu()
    {
        SceneManager.LoadScene("Game");
    }

    private void Update()
    {
        if (bShowingNewRegionPopup)
            return;

        // The pointer is clamped to the screen. A pointer at exactly (0,0) matches Vector3.zero
        // and is read as no input.
        var inputPos = (_inputEventData != null && bIsInputDown) ? new Vector3(Mathf.Clamp(_inputEventData.position.x, 0f, Screen.width), Mathf.Clamp(_inputEventData.position.y, 0f, Screen.height), 0f) : Vector3.zero;
        // Maps screen x to the range -1 to 1, with float.NegativeInfinity meaning no input. With a
        // width of 1080, x 270 gives 270*2/1080 - 1 = -0.5.
        float inputAxis = inputPos != Vector3.zero ? inputPos.x * 2f / Screen.width + -1f : float.NegativeInfinity;


        // The first frame of a press fixes the gesture origin, and a release clears it. This is
        // why TransitionUpdate sees NegativeInfinity minus NegativeInfinity, which is NaN, on
        // release frames.
        if (inputAxis > float.NegativeInfinity && _originInputAxis == float.NegativeInfinity)
        {
            _originInputAxis = inputAxis;
        }
        else if (inputAxis == float.NegativeInfinity)
        {
            _originInputAxis = float.NegativeInfinity;
        }

        UpdateUIForCurrentZoom();

        if (_isCameraFollow && _TargetToFollow)
        {
            // While following, no pan, bounds or transition logic runs.
            CameraFollow();
        }
        else
        {
            // edge case where target dest reached but still lagging...
            if (_smoothDelta.sqrMagnitude > 0.005f)
                CameraFollow();

            // CameraFollow sets DisableAllInput, so a frame that drains leftover lag skips this
            // block. Input then stays off until DisableAllInput is cleared, for example by
            // EnableMapRegionCamera.
            if (!DisableAllInput)
            {
                // Panning is allowed only at region zoom and outside transitions, and it is
                // re-evaluated every frame.
                _touchCam.AllowPan = !bAtWorldZoomLevel && !bTransStarted && !bTransInProgress;

                if (!bTransStarted && !bTransInProgress)
                {
                    // Edge flags are rebuilt from scratch each idle frame. Skipping BoundsCheck
                    // leaves them zero.
                    _atBoundsCoords = Vector3.zero;
                    if (!DisableBounds)
                    {
                        BoundsCheck();
                    }
                    else
                    {
                        // With bounds disabled, the TouchCamera is given a zero-size box.
                        _touchCam.DragBounds.SetMinMax(Vector3.zero, Vector3.zero);
                    }
                    // check for pinching to zoom transition
                    if (_touchCam.AllowZoom && _touchCam.ZoomStarted && bBtwnZoomLevels)
                    {
                        // Pinch snapping needs two touches on mobile, but any zoom input on other
                        // platforms. The next level follows the sign of ZoomDir. With _zoomStep 20
                        // and TransitionZoomDelta 0.75, the snap fires within 15 units of that
                        // level's z.
                        if ((Input.touchCount > 1) || !Application.isMobilePlatform)
                        {
                            var nextZoom = _touchCam.ZoomDir > 0 ? curZoom + 1 : curZoom - 1;
                            if (nextZoom >= 0 && nextZoom < _curRegionLevels.Count)
                            {
                                var dist = Mathf.Abs(_cachedTransform.position.z - _curRegionLevels[nextZoom].Zoom.z);
                                if (dist < Mathf.Abs(_zoomStep * TransitionZoomDelta))
                                {
                                    ZoomToLevel(nextZoom, TransitionZoomSpeed, TransitionFinished);
                                }
                            }
                        }
                    }
                }


                // With newRegionDrag set, the rubber-edge path handles region-zoom edges.
                // TransitionUpdate still runs, but its start branch then fires only at world zoom.
                if (Game.Instance.newRegionDrag)
                {
                    newRubberTransitionUpdate();
                }
                TransitionUpdate(inputAxis);
            }
        }
    }

    public void DisableMapRegionCamera()
    {
        DisableAllInput = true;
    }
    public void EnableMapRegionCamera()
    {
        DisableAllInput = false;
    }

    /// <summary>
    /// Change whether the MapCamera is panning or zooming
    /// </summary>
    public void SetCameraInput(bool IsPanAllowed, bool IsZoomAllowed)
    {
        // Panning stays off at world zoom whatever the caller asks.
        _touchCam.AllowPan = IsPanAllowed && !bAtWorldZoomLevel;
        _touchCam.AllowZoom = IsZoomAllowed;
    }

    void OnEnable()
    {
        // The lock handlers react only to DisableInputKey.
        Messenger.AddListener<string>("LockWrapper.Lock", OnLockInput);
        Messenger.AddListener<string>("UnlockWrapper.Lock", OnUnlockInput);
        // A map scene just shown comes in from its world view.
        Messenger.AddListener(MapEvents.OnCameraZoomIn, zoomIn);
    }

    void OnDisable()
    {
        Messenger.RemoveListener<string>("LockWrapper.Lock", OnLockInput);
        Messenger.RemoveListener<string>("UnlockWrapper.Lock", OnUnlockInput);
        Messenger.RemoveListener(MapEvents.OnCameraZoomIn, zoomIn);
    }

    public void OnLockInput(string key)
    {
        if (key == DisableInputKey)
        {
            SetCameraInput(false, false);
        }
    }

    public void OnUnlockInput(string key)
    {
        if (key == DisableInputKey)
        {
            // Unlocking turns pan and zoom back on directly, without checking the other sources
            // behind DisableAllInput.
            SetCameraInput(true, true);
        }
    }

    /// <summary>
    /// Camera will always follow the object it is assigned to
    /// </summary>
    public void StartFollowing(Transform target, bool isNextRegion = false, bool clampToTarget = true)
    {

        // The old target moves to PrevTarget. Recording the target's current position makes the
        // first CameraFollow delta zero.
        if (_TargetToFollow)
            PrevTarget = _TargetToFollow;
        _TargetToFollow = target;
        _TargetToFollowPrevPosition = target.position;
        _isCameraFollow = true;

        if (!isNextRegion && clampToTarget)
        {
            // Snap camera to its location
            var pos = target.position;
            // Snapping is skipped for next-region follows or when clampToTarget is false.
            // Otherwise the camera moves by the ground-plane offset from GetDeltaToCenterOfObject
            // and is clamped into the drag box.
            _touchCam.transform.Translate(GetDeltaToCenterOfObject(pos));
            _touchCam.transform.position = _dragBounds.ClosestPoint(_touchCam.transform.position);
        }

        // Clearing the lag prevents movement left over from the old target from carrying into the
        // new one.
        _smoothDelta = Vector3.zero;
    }

    public IEnumerator SmoothTranslateTo(Transform target)
    {
        // Follow mode and disabled input are set here and left set when the coroutine ends.
        _isCameraFollow = true;
        DisableAllInput = true;

        float timeTranslate = 0;

        // The destination is computed once, so later target motion is not tracked. The loop runs
        // about one second, since time advances by Time.deltaTime until it reaches 1.
        var deltaToTarget = GetDeltaToCenterOfObject(target.position);
        var cameraTargetPosition = _touchCam.transform.position + deltaToTarget;
        var cameraStartPosition = _touchCam.transform.position;

        while (timeTranslate < 1.0f)
        {
            _touchCam.transform.position = Vector3.Lerp(cameraStartPosition, cameraTargetPosition, timeTranslate);
            _touchCam.transform.position = _dragBounds.ClosestPoint(_touchCam.transform.position);
            timeTranslate += Time.deltaTime;
            yield return null;
        }
    }
    public Task SmoothTranslateTask(Transform target, float totalTime = 1f, bool makeCurrent = true)
    {
        // The drag box is a struct, so Focus works with a copy of the bounds as they are when the
        // task is made.
        return new Task(new Focus(_touchCam, target, _dragBounds, totalTime), true, makeCurrent);
    }

    public class Focus : ActionBase
    {
        TouchCamera camera;
        Bounds dragBounds;
        Transform target;

        double time;

        Vector3 cameraStartPosition;
        Vector3 cameraTargetPosition;

        public Focus(TouchCamera camera, Transform target, Bounds dragBounds, double time = 1f)
        {
            this.camera = camera;
            this.target = target;

            this.time = time;
            this.dragBounds = dragBounds;
        }

        public override void OnStart(Task t)
        {
            // Start and end are fixed when the task starts, not when Focus is constructed.
            var deltaToTarget = GetDeltaToCenterOfObject(camera, target.position);
            cameraTargetPosition = camera.transform.position + deltaToTarget;
            cameraStartPosition = camera.transform.position;
        }

        public override bool Update(Task t, double dt)
        {
            // Progress is elapsed time over the total time, clamped to 0–1. With time 2 and 0.5
            // elapsed, sample is 0.25. The method returns true once the sample reaches 1.
            float sample = Mathf.Clamp01((float)(t.localElapsed() / time));
            camera.transform.position = dragBounds.ClosestPoint(Vector3.Lerp(cameraStartPosition, cameraTargetPosition, sample));
            return sample >= 1.0f;
        }
    }

    public void StopFollowing()
    {
        // PrevTarget is overwritten even when nothing was being followed.
        PrevTarget = _TargetToFollow;
        _TargetToFollow = null;
        _isCameraFollow = false;
    }

    private void CameraFollow()
    {
        // With no target, the zero vector skips reading the delta and just drains the remaining
        // lag.
        if (_TargetToFollow == null)
            CameraFollow(Vector3.zero);
        else
            CameraFollow(_TargetToFollow.position);
    }

    public void ClampToTarget(Transform target)
    {
        // Same snap as StartFollowing, without changing the follow state.
        _touchCam.transform.Translate(GetDeltaToCenterOfObject(target.position));
        _touchCam.transform.position = _dragBounds.ClosestPoint(_touchCam.transform.position);
    }

    private void CameraFollow(Vector3 target, bool lagCamera = true)
    {
        var p = Vector3.zero;

        DisableAllInput = true;

        // A target exactly at the world origin is treated like no target, so its movement is not
        // added.
        if (target != Vector3.zero)
        {
            p = _TargetToFollow.position - _TargetToFollowPrevPosition;
            _TargetToFollowPrevPosition = _TargetToFollow.position;
        }

        if (lagCamera)
        {
            _smoothDelta += p;

            // Each frame applies a share of the pending lag and keeps the rest. With a catch-up
            // speed of 5 and a frame time of 0.02, the factor is 0.1: a 1-unit move shifts the
            // camera 0.1, then 0.09 of the remaining 0.9, and so on.
            var factor = Mathf.Clamp01(Time.deltaTime * MapTiming.Instance.lagCameraCatchUpSpeed);

            var deltaSmooth = _smoothDelta * factor;

            _smoothDelta -= deltaSmooth;

            _touchCam.transform.position += deltaSmooth;
        }
        else
        {
            _touchCam.transform.Translate(p);
        }

        _touchCam.transform.position = _dragBounds.ClosestPoint(_touchCam.transform.position);
    }




    private void newRubberTransitionUpdate()
    {
        // Runs only when no transition has started and no pinch is in progress.
        if ((!bTransStarted && !_touchCam.ZoomStarted && Input.touchCount < 2))
        {
            {
                bool bAtEdge = false;
                // The edge counts as reached only when the TouchCamera reports dragBoundPos.x of
                // exactly 1 or -1.
                if (Mathf.Abs(_touchCam.dragBoundPos.x) == 1)
                {
                    bAtEdge = true;
                }

            	if (atBounds)
        		{
                    var curRubberForce = Game.Instance.rubberForce;
		            if(Game.Instance.rubberDuringDragStill)	{
		                // While rubberDuringDragStill is set, the force is raised to
		                // rubberForcePower before use.
		                curRubberForce = Mathf.Pow(curRubberForce, Game.Instance.rubberForcePower);
		            }					
                	
                    Vector3 vecOffset = boundsPush;
                    if(vecOffset.sqrMagnitude > 0)
                    {
                        vecOffset += vecOffset.normalized * 0.1f;
                    }
                    
                    Vector3 offset = boundsPush * Time.deltaTime * curRubberForce;
                	
                    // The camera is pulled back toward the inner side of the soft zone. The same
                    // offset goes to the TouchCamera's accumulated drag so both stay in step.
                    _cachedTransform.position -= offset;
                    _touchCam.accumulateDragTouchOffset(-offset);

                    // The separator sits on the bound on the push side at height 3.5. With a
                    // center x of 0, a size of 40 and a positive push, it is placed at x 20.
                    Vector3 vecSepartorPosition = new Vector3(_dragBounds.center.x+(_dragBounds.size.x*0.5f)*Mathf.Sign(boundsPush.x)
                                                            , 3.5f
                                                            , 0.0f);

	                // Region 0 has no neighbour on the negative side, so no separator is shown
	                // there.
	                if(CurrentRegion == 0 && Mathf.Sign(boundsPush.x) < 0)
	                {
	               		_touchCam.setMapSeparator(false, 0, Vector3.zero);
	                }
	                else
	                {
	               		_touchCam.setMapSeparator(true, boundsPush.x, vecSepartorPosition);
	                }
		        }
                else
                {
               		_touchCam.setMapSeparator(false, 0, Vector3.zero);
                }


                if (bAtEdge && bAtRegionZoomLevel && !_transCanceled)
                {
                    var direction = Mathf.Sign(_touchCam.dragBoundPos.x);

                    // The transition commits at once. The start state is saved first so
                    // TransitionFinished and ResetTransistionEffects have values to restore.
                    bTransStarted = true;
                    SetCameraInput(false, false);
                    _startTransZoomLevel = curZoom;
                    _startTransRegion = CurrentRegion;
                    _startTransPosCamera = _cachedTransform.position;

                    _touchCam.dragBoundPos = Vector3.zero;
                    _touchCam.clearAccumulateDrag();

                    UpdateEdgeV4(1, direction);
                }
            }
        }

    }


    private void TransitionUpdate(float inputAxis)
    {
        // On a release frame both values are NegativeInfinity, so delta is NaN. NaN fails the
        // threshold test, so release frames reach the logic below with direction 0.
        float delta = Mathf.Abs(_originInputAxis - inputAxis);

        if (delta < HorizontalInputThreshold)
        {
            if (delta > 0)
            {
                // Small moves drag the origin along, so delta only grows after a single frame
                // moves at least HorizontalInputThreshold.
                _originInputAxis = inputAxis;
            }
            return;
        }

        // Origin minus current gives +1 when the pointer moves left, which heads to the next
        // region. An origin of 0.2 and an input of -0.3 give +1.
        float direction = _originInputAxis - inputAxis;
        direction = (Mathf.Abs(direction) > 0) ? direction / Mathf.Abs(direction) : 0;
        _transistionDeltaThreshold = TransitionRegionScreenDelta * 2f;

        // Undo transition if moving away from bounds
        if (!bAtWorldZoomLevel && bIsInputDown && bTransStarted && !bTransInProgress && direction * _atBoundsCoords.x < 0)
        {
            // A started, not yet animating transition at region zoom is cancelled when the drag
            // turns away from the edge recorded in _atBoundsCoords.x.
            CancelTransition();
        }

        // Cancellation lasts until the pointer is released.
        if (_transCanceled && !bIsInputDown)
            _transCanceled = false;


        if ((!_touchCam.ZoomStarted && Input.touchCount < 2))
        {
            if (!bLastInputDown && !bTransStarted && inputAxis > float.NegativeInfinity)
            {
                if (Game.Instance.newRegionDrag == false || bAtWorldZoomLevel)
                {
                    // start transition only if at the horizontal edge
                    if (bAtWorldZoomLevel || bAtHorBounds)
                    {
                        // Starting requires world zoom or a horizontal edge. The saved start state
                        // is what a later cancel or reset returns to.
                        if (!_transCanceled)
                        {
                            bTransStarted = true;
                            SetCameraInput(false, false);

                            if (bAtRegionZoomLevel)
                            {
                                // At world zoom bIsZoomBounce stays false, so world-level drags
                                // always take the non-bounce branch below.
                                bIsZoomBounce = (EdgeVersion == EEdgeVersion.v2 || EdgeVersion == EEdgeVersion.v3);

                                if (!bIsZoomBounce)
                                {
                                    _transEffectsRight.gameObject.SetActive(true);
                                    _transEffectsLeft.gameObject.SetActive(true);
                                }
                            }
                            _startTransZoomLevel = curZoom;
                            _startTransRegion = CurrentRegion;
                            _startTransPosCamera = _cachedTransform.position;
                        }
                    }
                }
            }
            else if (bTransStarted && !bTransInProgress)
            {
                if (bIsZoomBounce)
                {
                    if (EdgeVersion == EEdgeVersion.v2)
                    {
                        if (!bIsInputDown)
                        {
                            // Under v2, releasing sends the camera to the deepest level and then
                            // resets the transition state.
                            ZoomToLevel(_curRegionLevels.Count - 1, TransitionZoomSpeed, ResetTransistionEffects);
                        }
                        else
                        {
                            UpdateZoomBounceTransition(delta);
                        }
                    }
                    else if (EdgeVersion == EEdgeVersion.v3)
                    {
                        if (!bIsInputDown)
                        {
                            // Under v3, releasing before the threshold cancels and returns toward
                            // the start.
                            CancelTransition();
                        }
                        else
                        {
                            UpdateEdgeV3(delta, direction);
                        }
                    }
                }
                else
                {
                    // The non-bounce branch replaces the threshold with the world screen delta, by
                    // default 0.2 axis units.
                    _transistionDeltaThreshold = TransitionWorldScreenDelta * 2f;

                    if (!bIsInputDown)
                    {
                        // Releasing re-zooms to the current level and then restores the saved
                        // state.
                        ZoomToLevel(curZoom, TransitionEdgeSpeed, ResetTransistionEffects);
                    }
                    else if (bAtWorldZoomLevel && delta >= _transistionDeltaThreshold)
                    {
                        DoTransition(direction);
                    }
                    else
                    {
                        UpdateTransitionEffects(delta, direction);
                    }
                }
            }

        }
        bLastInputDown = bIsInputDown;
    }

    private void CancelTransition()
    {
        _transCanceled = true;
        // The camera returns to its start position, pushed inward by 1.5 × EdgeBuffer on the side
        // opposite the recorded edge. At the right edge with EdgeBuffer 2, that is x - 3. If the
        // camera never moved, the state is reset without animation.
        var backOnBounds = _startTransPosCamera != _cachedTransform.position ? new Vector3(-1 * _atBoundsCoords.x * EdgeBuffer * 1.5f, 0, 0) : Vector3.zero;
        var approachPos = _startTransPosCamera + backOnBounds;

        if (backOnBounds != Vector3.zero)
        {
            ZoomToTarget(approachPos, TransitionZoomSpeed, ResetTransistionEffects);
        }
        else
        {
            ResetTransistionEffects();
        }
    }
    // Converts the points into an axis aligned bounds
    private Bounds GetBounds(Vector3[] points)
    {
        // With no corners, a zero-size box at the origin is returned.
        if (points.Length == 0)
        {
            Bounds bounds = new Bounds();
            bounds.SetMinMax(Vector3.zero, Vector3.zero);
            return bounds;
        }

        // x comes from the bottom corners and y and z from the top ones: min is (bl.x, tr.y, tr.z)
        // and max is (br.x, tl.y, tl.z). With bl.x -10, br.x 10, tr (·,2,-5) and tl (·,8,5), the
        // box runs from (-10,2,-5) to (10,8,5).
        var br = points[0]; br.y = 0; br.z = 0;
        var bl = points[1]; bl.y = 0; bl.z = 0;
        var tl = points[2]; tl.x = 0;
        var tr = points[3]; tr.x = 0;
        Bounds b = new Bounds();
        b.SetMinMax(tr + bl, tl + br);
        return b;
    }
    private void UpdateDragBounds(int zoomLvl = -1)
    {
        if (zoomLvl < 0) zoomLvl = curZoom;

        // An invalid level is logged and the previous drag box is kept.
        if (zoomLvl < 0 || zoomLvl >= _curRegionLevels.Count)
        {
            Debug.LogWarning("UpdateDragBounds() bad index = " + zoomLvl);
            return;
        }

        _dragBounds = GetBounds(_curRegionLevels[zoomLvl].Bounds);
        _touchCam.DragBounds = _dragBounds;
    }

    private void BoundsCheck()
    {
        atBounds = false;
        if (!bAtWorldZoomLevel)
        {
            // Only region zoom is checked, so the world view never reports an edge.
            UpdateDragBounds();
            boundsPush = Vector3.zero;
            // Only x fills boundsPush. y only marks _atBoundsCoords, and z marks it and raises
            // atBounds. If the box is narrower than twice EdgeBuffer, both x tests pass and the
            // min side, checked second, wins.
            if (_cachedTransform.position.x > _dragBounds.max.x - EdgeBuffer)
            {
                _atBoundsCoords.x = 1;
                atBounds = true;
                boundsPush.x = (_cachedTransform.position.x - (_dragBounds.max.x - EdgeBuffer)) / EdgeBuffer;
            }
            if (_cachedTransform.position.x < _dragBounds.min.x + EdgeBuffer)
            {
                _atBoundsCoords.x = -1;
                atBounds = true;
                boundsPush.x = (_cachedTransform.position.x - (_dragBounds.min.x + EdgeBuffer)) / EdgeBuffer;
            }
            if (_cachedTransform.position.y > _dragBounds.max.y - EdgeBuffer)
            {
                _atBoundsCoords.y = 1;
            }
            if (_cachedTransform.position.z > _dragBounds.max.z - EdgeBuffer)
            {
                _atBoundsCoords.z = 1;
                atBounds = true;
            }
            if (_cachedTransform.position.y < _dragBounds.min.y + EdgeBuffer)
            {
                _atBoundsCoords.y = -1;
            }
            if (_cachedTransform.position.z < _dragBounds.min.z + EdgeBuffer)
            {
                _atBoundsCoords.z = -1;
                atBounds = true;
            }
        }
    }

    private void ZoomToTarget(Vector3 target, float speed, System.Action callback = null)
    {
        // Input stays off until DoZoomTransition ends and turns it back on. The duration of 1
        // makes speed equal to one over the number of seconds.
        SetCameraInput(false, false);
        StartCoroutine(DoZoomTransition(target, 1, true, speed, callback));
    }

    public Vector3 GetDeltaToCenterOfObject(Vector3 target)
    {
        return GetDeltaToCenterOfObject(_touchCam, target);
    }
    /// <summary>
    /// Viewport point at the horizontal center, a third of the way up. It is public and static, so
    /// changing it shifts every centering, including Focus.
    /// </summary>
    static public Vector3 v3Center = new Vector3(0.5f, 0.33f, 0f);
    public static Vector3 GetDeltaToCenterOfObject(TouchCamera camera, Vector3 target)
    {
        Vector3 camoffset = Vector3.zero;
        // The ray through that point is intersected with the TouchCamera's ground plane.
        // Plane.Raycast fails for a parallel ray or a hit behind the origin, and then the offset
        // is zero.
        Ray scenter = camera.Camera.ViewportPointToRay(v3Center);
        float d = 0;
        if (camera._groundPlane.Raycast(scenter, out d))
        {
            Vector3 hitc = scenter.GetPoint(d);
            camoffset = target - hitc;
            return camoffset;
        }
        return camoffset;
    }
    public void CenterCameraToRecentLevel()
    {
        // Centering is skipped at world zoom, when the region has no recently active level and
        // while the unlock popup is shown.
        if (!RegionsAssistant.Instance.IsRecentlyActiveOnCurrentRegion() || curZoom == 0)
            return;
        if (bShowingNewRegionPopup)
            return;

        var pos = RegionsAssistant.Instance.GetRecentlyActiveLevel().transform.position;
        _touchCam.transform.Translate(GetDeltaToCenterOfObject(pos));
        _touchCam.transform.position = _dragBounds.ClosestPoint(_touchCam.transform.position);
    }

    public void ZoomToCurrentRegionLevel(bool instant = false)
    {
        // A negative speed makes the zoom instant.
        ZoomToLevel(_curRegionLevels.Count - 1, instant ? -1 : TransitionZoomSpeed, TransitionFinished);
    }

    IEnumerator TellMapStartedZooming(int lev)
    {
        // The one-frame wait makes this notice arrive after the curZoom setter's own notice. It is
        // sent even when the level does not change.
        yield return null;
        RegionProgress.m.MapStartedZooming(lev);
    }

    private void ZoomToLevel(int level, float speed, System.Action callback = null)
    {
        CameraZoomedTrigger = true;
        if (RegionProgress.m != null)
        {
            StartCoroutine(TellMapStartedZooming(level));
        }
        
        // The setter clamps and notifies first, so _curZoomLevel below reads the level actually
        // stored.
        curZoom = level;
        var target = _curZoomLevel.Zoom;

        // At region zoom, with this region's furthest completed level known, the camera aims at
        // that level button instead of the stored level target.
        if (level != 0 && RegionsAssistant.Instance.IsMaxCompletedOnCurrentRegion())
        {
            var maxCompleted = RegionsAssistant.Instance.MaxCompletedLevel;

            if (RegionsAssistant.Instance.IsMaxCompletedOnCurrentRegion())
            {
                target = maxCompleted.transform.position;
            }

            // offset target by messing with z depth
            Vector3 scrTest1 = _touchCam.Camera.ViewportToScreenPoint(Vector3.up);
            scrTest1 = _touchCam.Camera.ScreenToWorldPoint(scrTest1);
            // The lift is 0.135 of the world y found by mapping the viewport's top-left corner
            // back through the camera.
            float lift = scrTest1.y * 0.135f;

            target.y += lift;

            float yDelta = target.y - this._curZoomLevel.Zoom.y; // delta for map target point vs where camera is

            var camDir = _touchCam.transform.forward.normalized;

            var ratioZ = camDir.z / camDir.y; // ratio of z change / y change done by camera

            var deltaZAffectWithDeltaY = yDelta * ratioZ; // what delta z does our y delta require?

            // The lift is turned into a pull-back along the camera's forward axis. With yDelta 2
            // and forward z/y of -1.5, the z part is -3 and the pull-back length is sqrt(9+4) ≈
            // 3.61.
            var deltaZYCam = Mathf.Sqrt((deltaZAffectWithDeltaY * deltaZAffectWithDeltaY) + (yDelta * yDelta)); // calculate extra z offset needed to make sure target is centered based off cams depth

            target -= camDir * deltaZYCam;

            // clamp
            UpdateDragBounds(curZoom);
            // The final aim point is clamped into the requested level's drag box.
            target = _dragBounds.ClosestPoint(target);
        }
        else
        {
            UpdateDragBounds(curZoom);
        }

        // No callback is passed by ZoomInOut, so TransitionFinished does not run for those zooms.
        ZoomToTarget(target, speed, callback);
    }

    private IEnumerator DoZoomTransition(Vector3 target, float duration = .7f, bool newSize = false, float speed = 10, System.Action callback = null)
    {
        bTransInProgress = true;

        float time = 0;
        Vector3 curPos = _cachedTransform.position;
        // Seconds taken equal duration divided by speed. A speed or duration of 0 or less skips
        // the animation entirely.
        if (speed > 0 && duration > 0)
        {
            while (time < duration)
            {
                time += Time.deltaTime * speed;
                float lerp = time / duration;
                lerp = Mathf.Clamp01(lerp);
                _cachedTransform.position = curPos.MixInOut(target, lerp, TransitionEasingCoefficient);
                yield return null;

            }
        }


        bTransInProgress = false;
        // The exact target is set after the loop, since the last eased step may fall short of it.
        _cachedTransform.position = target;
        // Pan and zoom are re-enabled without checking DisableAllInput, so the callback runs with
        // input on.
        SetCameraInput(true, true);


        if (callback != null)
            callback();
    }



    private void UpdateEdgeV3(float progress, float direction)
    {
        // Clamped the same way as CurrentRegion, so at the first or last allowed region the target
        // is the current region's own world view.
        int newRegion = Mathf.Clamp(direction > 0 ? CurrentRegion + 1 : CurrentRegion - 1, 0, Mathf.Min(_regionProperties.Count - 1, Game.Instance.ClampMaxRegion));
        Vector3 zoomVal = _regionProperties[newRegion][0].Zoom;

        // progress is the axis delta, so with the default 0.66 threshold the switch commits after
        // about a third of the screen width.
        if (progress > _transistionDeltaThreshold)
        {
            CurrentRegion = newRegion;
            curZoom = 0;
            ZoomToTarget(zoomVal, TransitionEdgeSpeed, TransitionFinished);
        }
        else
        {
            // Below the threshold the camera eases from its start toward the neighbour's world
            // view. Progress 0.4 gives SmoothStep of 0.2, which is 3×0.04 − 2×0.008 = 0.104 of the
            // way.
            float t = Mathf.SmoothStep(0, 1, progress / 2f);
            _cachedTransform.position = Vector3.Lerp(_startTransPosCamera, zoomVal, t);
        }
    }

    private void UpdateEdgeV4(float progress, float direction)
    {
        int newRegion = Mathf.Clamp(direction > 0 ? CurrentRegion + 1 : CurrentRegion - 1, 0, Mathf.Min(_regionProperties.Count - 1, Game.Instance.ClampMaxRegion));
        Vector3 zoomVal = _regionProperties[newRegion][0].Zoom;

        Debug.Log("drag map Border transition, direction =" + direction + "    progress="+progress + "  region=" + CurrentRegion + "    newRegion=" + newRegion);


        // UI is refreshed for the region being left, at world-level settings, before the region
        // switch.
        RegionsAssistant.Instance.UpdateUIForCurrentZoom(CurrentRegion, false);

        CurrentRegion = newRegion;
        curZoom = 0;
        ZoomToTarget(zoomVal, TransitionEdgeSpeed, TransitionFinished);

    }


    private void UpdateZoomBounceTransition(float progress)
    {
        var vEntrance = _curRegionLevels[0].Zoom;
        vEntrance.z = _startPosCamera.z;
        // Within _zoomStep × threshold of the world start depth, the camera snaps out to world
        // zoom. Otherwise it eases from the transition start toward that depth.
        if (Mathf.Abs(_cachedTransform.position.z - _startPosCamera.z) < Mathf.Abs(_zoomStep * _transistionDeltaThreshold))
        {
            curZoom = 0;
            ZoomToTarget(_startPosCamera, TransitionZoomSpeed, TransitionFinished );
        }
        else
        {
            float t1 = Mathf.SmoothStep(0, 1, progress);
            // SmoothStep is applied twice, which flattens both ends: progress 0.25 becomes 0.156
            // and then about 0.066.
            _cachedTransform.position = Vector3.Lerp(_startTransPosCamera, _startPosCamera, Mathf.SmoothStep(0, 1, t1));
        }
    }

    private void UpdateTransitionEffects(float progress, float direction)
    {
        // Only the second test matters: the switch fires once progress reaches twice the
        // threshold. With the world threshold of 0.2, that is 0.4.
        if (progress > _transistionDeltaThreshold * 2f - 0.05f && progress >= _transistionDeltaThreshold * 2f)
        {
            DoTransition(direction);
        }
        else
        {
            int newRegion = CurrentRegion + (int)direction;

            if (newRegion >= 0 && newRegion < _regionProperties.Count)
            {
                // Bounds come from zoom level 1 of the current region and replace _dragBounds.
                UpdateDragBounds(1);

                var vNext = _regionProperties[newRegion][0].Zoom;
                var size = _dragBounds.extents.x;
                // The camera heads toward the neighbour's world target, shifted to this box's edge
                // on the drag side. Lerping from the current position each frame makes the motion
                // ease in cumulatively.
                vNext.x = _dragBounds.center.x + (size * direction);
                _cachedTransform.position = Vector3.Lerp(_cachedTransform.position, vNext, Mathf.SmoothStep(0, 1, progress));
            }
        }
    }

    private void ResetTransistionEffects()
    {
        bTransStarted = false;
        bTransInProgress = false;
        bIsZoomBounce = false;
        SetCameraInput(true, true);

        // Assigning through the setters replays their notice and sound whenever the saved values
        // differ from the current ones.
        curZoom = _startTransZoomLevel;
        CurrentRegion = _startTransRegion;

        _transEffectsRight.gameObject.SetActive(false);
        _transEffectsLeft.gameObject.SetActive(false);

        _transEffectsRight.position = _startPosEffectRight;
        _transEffectsLeft.position = _startPosEffectLeft;

        _transEffectsRight.localScale = _effectsScale;
        _transEffectsLeft.localScale = _effectsScale;
    }

    private void DoTransition(float direction)
    {
        DoTransition(direction, TransitionEdgeSpeed);
    }


    private void DoTransition(float direction, float transitionSpeed, System.Action OnFinished = null)
    {
        if (bTransInProgress)
            return;
        
        // The highest reachable region honours ClampMaxRegion. Moving past either end returns
        // without any callback.
        int maxRegionIdx = _regionProperties.Count - 1;
        maxRegionIdx = Mathf.Clamp(maxRegionIdx, 0, Game.Instance.ClampMaxRegion);
        if((direction < 0 && CurrentRegion <= 0) || direction > 0 && CurrentRegion >= maxRegionIdx)
            return;
        
        bTransInProgress = true;
        _transEffectsRight.gameObject.SetActive(false);
        _transEffectsLeft.gameObject.SetActive(false);
        // The direction is truncated to an int, so 0.9 moves 0 regions and ZoomToAvatarRegion's
        // difference of 2 moves two.
        int newRegion = CurrentRegion + (int)direction;
        newRegion = Mathf.Clamp(newRegion, 0, maxRegionIdx);

        // Only an empty region entry reaches the else branch. There the finish callbacks still run
        // and an error is logged.
        if( newRegion < _regionProperties.Count && _regionProperties[newRegion] != null && _regionProperties[newRegion].Count > 0 )
        {
            var zoomVal = _regionProperties[newRegion][0].Zoom;
            CurrentRegion = newRegion;
            curZoom = 0;
            UpdateDragBounds();
            // Finishing always refreshes bounds, clears the transition flags and then runs the
            // caller's callback.
            ZoomToTarget(zoomVal, transitionSpeed, () => { TransitionFinished(); if ( OnFinished != null ) OnFinished.Invoke(); } );
        }
        else
        {
            TransitionFinished();
            if ( OnFinished != null ) 
                OnFinished.Invoke();
            Log.Error( " [It's not an exception] There are something wrong with the MapCamera.Transition. newIdx: " + newRegion + "_regionProperties.Count" + _regionProperties.Count );
        }
    }

    private IEnumerator MoveCamToNextRegion(Vector3 start, Vector3 target)
    {
        float time = 0;
        while (time < 1)
        {
            // Speed 5 finishes the move in about 0.2 seconds. A zero target vector skips the final
            // placement.
            time += Time.deltaTime * 5;
            _cachedTransform.position = Vector3.Lerp(start, target, Mathf.Clamp(time, 0, 1));
            yield return 0;
        }
        curZoom = 0;
        if (target != Vector3.zero)
            _cachedTransform.position = target;
        TransitionFinished();

    }

    private void TransitionFinished()
    {
        UpdateCamBounds();
        // The snapshot is updated before the reset, so ResetTransistionEffects keeps the new
        // region and zoom instead of reverting them.
        _startTransZoomLevel = curZoom;
        _startTransRegion = CurrentRegion;

        ResetTransistionEffects();

        _touchCam.TransitionFinished();
        Messenger.Broadcast("FinishedMapCameraTransition");
    }

    private void UpdateCamBounds(bool bSubBounds = false)
    {
        if (bShowingNewRegionPopup)
            return;

        // At world zoom the camera is placed exactly on level 0's target. _startPosCamera then
        // records wherever the camera is.
        if (curZoom == 0)
        {
            _cachedTransform.position = _curZoomLevel.Zoom;
        }
        _startPosCamera = _cachedTransform.position;

        _touchCam.MaxZoomOutDepth = _curRegionLevels[0].Zoom.z;
        // The deepest zoom-in depth comes from the z of the last level's third corner, the
        // top-left one in GetBounds.
        _touchCam.MaxZoomInDepth = _curRegionLevels[_curRegionLevels.Count - 1].Bounds[2].z;
    }

    private void UpdateUIForCurrentZoom()
    {
        // Called every Update frame, so the region UI always follows the current region and zoom.
        RegionsAssistant.Instance.UpdateUIForCurrentZoom(CurrentRegion, bAtRegionZoomLevel);

        // adujust RegionNameImages
        for (int i = 0; i < RegionNameImages.Count; i++)
        {
            if (!!RegionNameImages[i])
            {
                RegionNameImages[i].SetActive(i == CurrentRegion && bAtWorldZoomLevel);
            }
        }
    }

    public void OnEdgeToggle()
    {
        // Cycles v1 → v2 → v3 → v1. From v3, (2+1) % 3 = 0 gives v1.
        EdgeVersion = (EEdgeVersion)(((int)this.EdgeVersion + 1) % (int)EEdgeVersion.count);

        EdgeToggleText.text = "Edge " + EdgeVersion;
    }

    public IEnumerator DoRegionUnlockedTransition()
    {
        Debug.Log("START DoRegionUnlockedTransition");

        // Every wait below relies on TransitionFinished clearing bTransStarted through
        // ResetTransistionEffects.
        bTransStarted = true;
        ZoomToLevel(0, SingleTapZoomSpeed, TransitionFinished);
        while (bTransStarted) // wait for zoom to finish
        {
            yield return null;
        }

        inRegionUnlockTransition = true;

        bTransStarted = true;

        // Moves one region forward at edge speed.
        DoTransition(1); // do edge transition
        while (bTransStarted) // wait for edge transition to finish
        {
            yield return null;
        }
        // This position is written back every frame while the sequence and popup play, so nothing
        // else can move the camera meanwhile.
        var camPos = _touchCam.transform.position;

        MapAvatarsAssistant.Instance.SetAvatarRegion(RegionsAssistant.CameraRegion.regionId);

        if( Game.Instance.doRegionOrsonSequence )
        {
            float wait = 1;
            MonoService<UIAssistant>.Instance.ShowPage("OrsonTalkingHeadCenter", "Orson_Laugh");
            StartCoroutine( RegionsAssistant.CameraRegion.DoHappyMosterFactoriesInto() );

            wait = 1.5f;
            // The talking-head sequence holds the camera for 1.5 + 2.5 + 1.5 = 5.5 seconds in
            // total.
            while( wait > 0 )
            {
                _touchCam.transform.position = camPos;
                wait -= Time.deltaTime;
                yield return null;
            }
            RegionProgress.m.showUnlockRegionAnim();

            wait = 2.5f;
            while( wait > 0 )
            {
                _touchCam.transform.position = camPos;
                wait -= Time.deltaTime;
                yield return null;
            }

            MonoService<UIAssistant>.Instance.HidePage("OrsonTalkingHeadCenter", false);

            wait = 1.5f;
            while( wait > 0 )
            {
                _touchCam.transform.position = camPos;
                wait -= Time.deltaTime;
                yield return null;
            }
        }

        bShowingNewRegionPopup = true;
        MonoService<UIAssistant>.Instance.ShowPage("RegionUnlockedPopup");
        // Update is suspended while the popup shows. OnClosedRegionUnlockedPopup ends this wait.
        while (bShowingNewRegionPopup) // wait for popup to close
        {
            _touchCam.transform.position = camPos;
            yield return null;
        }

        _touchCam.transform.position = camPos;

        inRegionUnlockTransition = false;

        bTransStarted = true;
        // From world zoom this zooms into level 1.
        ZoomToLevel(curZoom + 1, SingleTapZoomSpeed, TransitionFinished); // zoom back in
        while (bTransStarted) // wait for zoom to finish
        {
            yield return null;
        }
        Debug.Log("EXIT DoRegionUnlockedTransition Finished OK!");
    }

    public void ZoomInOut(bool zoomIN)
    {
        if (zoomIN)
        {
            // Zooming in never goes past level 1. Neither call passes a callback.
            ZoomToLevel(Mathf.Clamp(curZoom + 1, 0, 1), SingleTapZoomSpeed);
        }
        else
        {
            ZoomToLevel(0, SingleTapZoomSpeed);
        }
    }

    public void OnClosedRegionUnlockedPopup()
    {
        bShowingNewRegionPopup = false;
    }

    Vector2 _dragStart = Vector2.zero;
    public void OnBeginDrag(PointerEventData eventData)
    {
        _inputEventData = eventData;
        // The drag start position lets GetHitedObjects tell a small drag from a real one.
        _dragStart = eventData.position;
    }
    public void OnDrag(PointerEventData eventData)
    {
        _inputEventData = eventData;
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        _inputEventData = eventData;
        _dragStart = Vector2.zero;
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        // A tagged object under the pointer takes the tap and no OnClick is sent here, because
        // OnPointerUpClickable already sends it.
        if (TapButtonUnderPoint(eventData, false))
            return;
        // The dragging flag is read from the previously stored event before it is replaced. A
        // plain tap at world zoom zooms in one level.
        if (!_inputEventData.dragging && !bTransInProgress && !bAtRegionZoomLevel && !DisableAllInput)
        {
            ZoomToLevel(curZoom + 1, SingleTapZoomSpeed, TransitionFinished);
        }

        _inputEventData = eventData;
    }

    public void zoomIn()
    {
        // Reached through the zoom-in message, and unlike a tap it does not check DisableAllInput.
        if (!bTransInProgress && !bAtRegionZoomLevel)
        {
            ZoomToLevel(curZoom + 1, SingleTapZoomSpeed, TransitionFinished);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _inputEventData = eventData;
        // bIsInputDown drives the gesture logic in Update and TransitionUpdate.
        bIsInputDown = true;
        OnPointerDownClickable(eventData);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        _inputEventData = eventData;
        bIsInputDown = false;
        OnPointerUpClickable(eventData);
    }

    public void ReleaseExistingObjects()
    {
        // Pending objects get OnTapUp even if the pointer has moved off them.
        foreach (var i in ItemsToRelease)
        {
            i.transform.SendMessage("OnTapUp", SendMessageOptions.DontRequireReceiver);
        }
        ItemsToRelease.Clear();
    }

    public void OnPointerDownClickable(PointerEventData eventData, bool isSendOnClick = true)
    {
        ReleaseExistingObjects();

        OnDragStart = null;
        // Hits come nearest first, so only the closest matching object is pressed.
        var rays = GetHitedObjects(eventData);

        foreach (var clickable in rays)
        {
            var tag = clickable.transform.tag;
            if (!!clickable.transform)
            {
                // ZoomInClickable objects respond only at region zoom.
                if (tag == "LevelButton" || tag == "Clickable" || (tag == "ZoomInClickable" && bAtRegionZoomLevel))
                {
                    clickable.transform.SendMessage("OnTapDown", SendMessageOptions.DontRequireReceiver);
                    ItemsToRelease.Add(clickable.transform.gameObject);
                    OnDragStart = clickable.transform.gameObject;
                    break;
                }
            }
        }
    }

    public void OnPointerUpClickable(PointerEventData eventData, bool isSendOnClick = true)
    {
        var rays = GetHitedObjects(eventData);
        foreach (var clickable in rays)
        {
            var tag = clickable.transform.tag;
            if (!!clickable.transform)
            {
                if (tag == "LevelButton" || tag == "Clickable" || (tag == "ZoomInClickable" && bAtRegionZoomLevel))
                {
                    // OnClick goes only to the object that received OnTapDown.
                    if (isSendOnClick && OnDragStart == clickable.transform.gameObject)
                    {
                        clickable.transform.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                        break;
                    }
                }
            }
        }

        ReleaseExistingObjects();
        OnDragStart = null;
    }

    RaycastHit[] GetHitedObjects(PointerEventData eventData)
    {
        // Raycasting happens unless the drag has moved too far. Distance is divided by the mean
        // screen side: on 1920×1080 the mean is 1500, so 30 pixels is 0.02, compared with
        // DragDistanceToPreventButtonClick.
        if (!eventData.dragging || Vector2.Distance(eventData.position, _dragStart) /((Screen.width+Screen.height)/2f) < SRConfig.Current.DragDistanceToPreventButtonClick)
        {
            var position = eventData.position;

            Ray ray = MainCamera.ScreenPointToRay(position);

            {
                // RaycastAll returns hits in no set order, so they are sorted by distance. The ray
                // stops at 100 units.
                var hitedObject = Physics.RaycastAll(ray.origin, ray.direction, 100.0f)
                    .OrderBy(h => h.distance)
                    .ToArray();

                return hitedObject;
            }
        }
        // Long drags return an empty array, so nothing is tapped.
        return new RaycastHit[0];
    }

    public bool TapButtonUnderPoint(PointerEventData eventData, bool isSendOnClick = true)
    {
        var rays = GetHitedObjects(eventData);

        foreach (var clickable in rays)
        {
            var tag = clickable.transform.tag;
            if (!!clickable.transform)
            {
                if (tag == "LevelButton" || tag == "Clickable" || (tag == "ZoomInClickable" && bAtRegionZoomLevel))
                {
                    if (isSendOnClick)
                    {
                        clickable.transform.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                    }

                    // Returns true for the first matching hit, whether or not OnClick was sent.
                    return true;
                }
            }
        }
        return false;
    }


    private LightMapManager _lm;

    public void RestoreLightMaps()
    {
        if (_lm == null)
        {
            // GetComponentInChildren without includeInactive skips inactive children, so the
            // lookup fails while the map is hidden and is tried again on the next call.
            _lm = _hider.GetComponentInChildren<LightMapManager>();
        }

        if (_lm != null)
        {
            // The manager's Start is called directly, so it runs again each time lightmaps are
            // restored.
            _lm.Start();
        }
        else
        {
            Debug.LogWarning("missing LightMapManager component! cannot start it currently, object probably not active");
        }
    }

}
