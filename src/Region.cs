/*
 * Represents one block of 20 map levels. It numbers and collects the level buttons found under its
 * markers, reports star totals and unlock state from the local profile, and manages the Happy
 * Monster factories tied to star thresholds. Init must run before the rest: it wires Markers,
 * AvatarSpline and ActiveChallenge from child or own components, then builds the button list that
 * the node animation, the first/last getters and the factory logic rely on. When the region is
 * enabled right after the map camera's zoom trigger, its nodes are hidden and switched back on in
 * sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Region : MonoBehaviour
{
    public const int LevelsPerRegion = 20;
    public const int MaxStarsPerLevel = 3;
    /// <summary>
    /// A full region holds 60 stars; GetCompletionPercent divides by this, so 30 stars gives 0.5.
    /// </summary>
    public const int MaxStarsPerRegion = LevelsPerRegion * MaxStarsPerLevel;

    public int regionId;
    public string regionName = "region name";
    public RegionMarkerList Markers;
    public BezierSpline AvatarSpline;

    [Header("HapMoCo Factory")]
    [Space(10)]
    public List<HappyMonsterFactory> Factories;

    [SerializeField]
    [Space(10)]
    [Header("Challenges")]
    public ChallengePaths ActiveChallenge;
    public ChallengePaths[] AllChallenges;

    private List<LevelButton> _createdButtons = new List<LevelButton>();
    [HideInInspector]
    public List<LevelButton> Levels { get { return _createdButtons; } }

    private IEnumerator _turnOnLevelNodesEnumerator;
    public int StarsCollectedVisiblySoFar;

    public bool isUnlocked
    {
        get
        {
            // A region unlocks once the profile's max level reaches its first level id, so
            // regionId 2 needs a MaxLevel of at least 41.
            return MonoService<ProfileAssistant>.Instance.LocalProfile.MaxLevel >= regionId * LevelsPerRegion + 1;
        }
    }

    public virtual void Init()
    {
        ProfilingHelper.BeginStart("Region");
        if (!Markers)
        {
            Markers = GetComponentInChildren<RegionMarkerList>(true);
        }

        if (!AvatarSpline)
        {
            AvatarSpline = GetComponentInChildren<BezierSpline>(true);
        }

        if (!ActiveChallenge)
        {
            ActiveChallenge = GetComponent<ChallengePaths>();
        }

        // Level ids are 1-based and continue across regions, so region 1 numbers its buttons from
        // 21.
        InitializeLevelButtons(regionId * LevelsPerRegion + 1);
        HMCAwakeFactories();

        // Starts the visible counter at the profile's current total for this region.
        StarsCollectedVisiblySoFar = StarsCollectedInThisRegion();
        ProfilingHelper.FinishStart("Region");
    }
    
    public int LevelsCount { get { return Markers.OrderedLevelMarkers.Length; } }
    
    public void ShowRegion(bool IsShow)
    {
        if (gameObject.activeSelf != IsShow)
        {
            gameObject.SetActive(IsShow);
        }
    }


    public static string LocalizationKey(int regionId)
    {
        // Region ids are 0-based but the keys are 1-based and zero-padded to four digits, so
        // regionId 0 gives RegionName_0001.
        return "RegionName_" + (regionId+1).ToString().PadLeft(4, '0');
    }

    #region NodesEnableAnimation
    void OnEnable()
    {
        // Stops any half-finished activation from an earlier enable before deciding whether to
        // start a new one.
        StopNodesRoutine();

        // Transition On Level Enable should be triggered once after successful Zoom Out
        if (MapAssistant.Camera!=null && MapAssistant.Camera.CameraZoomedTrigger)
        {
            // Cleared here, so only the first region enabled after the trigger is set plays the
            // staged animation.
            MapAssistant.Camera.CameraZoomedTrigger = false;
            foreach (var lvlButton in _createdButtons)
            {
                lvlButton.gameObject.SetActive(false);
            }
            _turnOnLevelNodesEnumerator = TurnOnLevelNodes(false);
            StartCoroutine(_turnOnLevelNodesEnumerator);
        }

    }


    private IEnumerator TurnOnLevelNodes(bool simultaneously = true)
    {
        float pauseBetweenActivations = 0;
        if (_createdButtons.Count > 0)
        {
            pauseBetweenActivations = MapTiming.Instance.nodesTurnOnDuration/_createdButtons.Count;
        }
        // On the very first visit (region 0 with level 1 as the recent level), staging is skipped
        // and every node is shown at once.
        if (simultaneously || regionId == 0 && RegionsAssistant.Instance.GetRecentlyActiveLevel().Level_id == 1)
        {
            pauseBetweenActivations = 0;
        }
        if (MapTiming.Instance.isEnableAvatarWithNode)
        {
            MapAvatarsAssistant.Instance.PlayerAvatar.gameObject.SetActive(false);
        }
        LevelButton avatarButton = RegionsAssistant.Instance.GetMaxCompletedLevelButton();
        int avatarRegion = avatarButton._region;
        int avatarLevel = avatarButton.Level_id;
        float frameTime = Time.fixedDeltaTime;
        foreach (var node in _createdButtons)
        {
            node.gameObject.SetActive(true);
            if (MapTiming.Instance.isEnableAvatarWithNode && (avatarRegion == regionId && avatarLevel == node.Level_id))
            {
                MapAvatarsAssistant.Instance.PlayerAvatar.gameObject.SetActive(true);
            }
            // frameTime is a budget for the current frame, and nodes whose pause fits into what is
            // left turn on without waiting. With a 0.02 s budget and a 0.01 s pause, the first
            // three nodes turn on in the same frame (budget 0.02, then 0.01, then 0), and only
            // after the third does it wait. Before waiting, the budget restarts from
            // Time.deltaTime.
            if (pauseBetweenActivations > frameTime && !simultaneously)
            {
                frameTime = Time.deltaTime;
                yield return new WaitForSeconds(pauseBetweenActivations);
            }
            else
            {
                frameTime -= pauseBetweenActivations;
            }
        }
    }

    private void StopNodesRoutine()
    {
        if (_turnOnLevelNodesEnumerator != null)
        {
            StopCoroutine(_turnOnLevelNodesEnumerator);
            _turnOnLevelNodesEnumerator = null;
        }
    }
    #endregion NodesEnableAnimation

    public int InitializeLevelButtons(int startsFrom)
    {
        int levelId = startsFrom;
        // Set up again (a challenge map after its progress was reset), the region lists each button once.
        _createdButtons.Clear();
        foreach (Transform levelMarkerTransform in Markers.OrderedLevelMarkers)
        {
            // Empty marker slots are skipped without using up a level id.
            if (levelMarkerTransform == null)
                continue;

            LevelButton lvlButton = levelMarkerTransform.GetComponentInChildren<LevelButton>(true);
            if (lvlButton)
            {
                lvlButton.name = levelId.ToString();
                lvlButton.InitializeLevelButton(levelId, regionId);
                _createdButtons.Add(lvlButton);
                levelId++;
            }
            else
            {
                // A marker without a LevelButton also uses no id, so the buttons after it shift
                // down by one.
                Debug.LogError("Can't get LevelButtton component on node: " + levelMarkerTransform.name);
            }
        }
        // Returns the id after the last button: starting at 21 with 20 buttons gives 41.
        return levelId;
    }

    public void Update()
    {
    }

    public void UpdateLevelButtons(bool useAnim = true)
    {
        if (ActiveChallenge)
        {
            ActiveChallenge.UpdateButtons();
        }
    }

    public bool IsRegionLevel(LevelButton button)
    {
        // Returns false for a null or destroyed button as well as for one from another region.
        return button && button._region == regionId;
    }

    public HappyMonsterFactory GetFactoryToDestroy()
    {
        HappyMonsterFactory factory = null;
        int stars = StarsCollectedInThisRegion();
        // Picks the first factory in list order whose threshold is met and that is not yet
        // destroyed, or null when none qualifies.
        factory = Factories.Find(f => f && f.StarsThreshold <= stars && !f.IsDestroyed);
        return factory;
    }

    public float GetCompletionPercent()
    {
        return StarsCollectedInThisRegion() / (float)MaxStarsPerRegion;
    }

    public int StarsCollectedInThisRegion()
    {
        int stars = 0;
        int toLevel = (regionId + 1) * LevelsPerRegion;
        for (int i = regionId * LevelsPerRegion; i < toLevel; i++)
        {
            // LevelProgression is indexed by 1-based level id, hence i + 1.
            var bMaxStars = MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression[i + 1].Stars;
            stars += bMaxStars;
            // Counting stops at the first level with no stars, so stars on later levels are
            // ignored: 3, 2, 0, 3 gives 5.
            if (bMaxStars == 0)
                break;
        }
        return stars;
    }

    public void HMCAwakeFactories()
    {
        int starsNow = StarsCollectedInThisRegion();
        // A locked region hides every factory and does nothing else.
        if (!isUnlocked)
        {
            foreach (var fabric  in Factories)
            {
                if (fabric == null)
                    continue;
                fabric.gameObject.SetActive(false);
            }
            return;
        }

        foreach (var factory in Factories)
        {
            if (factory == null)
                continue;
            factory.gameObject.SetActive(true);
            // Factories whose threshold the current stars already meet are shown destroyed instead
            // of playing their intro.
            if (factory.StarsThreshold <= starsNow)
            {
                factory.ShowDestroyedView();
                continue;
            }
            factory.PlayIntroAnimation(false);
        }
    }

    // Show factories intro sequence after unlock the 11
    public IEnumerator DoHappyMosterFactoriesInto()
    {
        foreach (var factory in Factories)
        {
            if (!factory)
                continue;
            factory.gameObject.SetActive(true);
            factory.GardenTransform.gameObject.SetActive(false);
            factory.FactoryRootAnimator.gameObject.SetActive(true);
            factory.AnimationHideFactory();
            // Leaves a fixed 0.23 s between hiding a factory and starting its intro.
            yield return new WaitForSeconds(0.23f);
            factory.PlayIntroAnimation(true);
            yield return new WaitForSeconds(MapTiming.Instance.PauseBetweenFactoryIntros);
        }

        // With three factories and default timings, the whole sequence lasts 3 × (0.23 + 0.5) + 2
        // = 4.19 s.
        yield return new WaitForSeconds(MapTiming.Instance.HapMoCoIntroDuration);
    }

    #region First&Last level getters.
    public LevelButton GetFirstLevel()
    {
        return _createdButtons.FirstOrDefault();
    }

    public LevelButton GetLastLevel()
    {
        return _createdButtons.LastOrDefault();
    }
    #endregion

    public bool TryGetActiveChallenge(out ChallengePaths activeChallenge)
    {
        activeChallenge = ActiveChallenge;
        // Uses Unity's null check, so a destroyed challenge component also reports false.
        return activeChallenge != null;
    }
}
