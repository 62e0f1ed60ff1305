/*
 * Runs one challenge path on a map region: a short chain of extra level buttons that opens once
 * the player passes a mandatory level, must be played in order, and pays out rewards at the end.
 * Start loads the saved state for ChallengeUniqueID from the local profile and spawns a button at
 * each configured node. ChallengePathAssistant triggers the unlock check, and OnCompleteLevel
 * drives progression through coroutines: it advances currentLevel, restarts from the first level
 * on failure, and completes the challenge after the last one. State changes are written back to
 * the profile through SaveChallengeToVault.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class Reward
{
    public RewardType RewardType;
    public int amount;
}

[Serializable]
public class ChallengeLevel
{
    public Transform levelNode;
    /// <summary>
    /// -1 means the button uses its index in ChallengeLevels as its level id.
    /// </summary>
    public int levelId = -1;
}


[Serializable]
public class ChallengeStateVariables
{
    [SerializeField]
    public bool IsFinished = false;
    [SerializeField]
    public bool IsDiallyQuest = false;
    /// <summary>
    /// ActivationTime defaults to DateTime.MinValue, so a challenge never activated as a daily one
    /// never falls within the 24-hour window.
    /// </summary>
    public DateTime ActivationTime;
    public bool IsOpen = false;
}

public class ChallengePaths : MonoBehaviour
{
    [Header("Challenge id")]
    [Tooltip("Challenge id. To make possible dynamic loading challenges from the backend. Make it unique")]
    [Space(10)]
    public int ChallengeUniqueID = 0;

    [Header("Region")]
    [Tooltip("If not assigned take the region from the hierarchy")]
    [Space(10)]
    public Region ChallengeRegion;
    
    [Header("Mandatory level")]
    [Space(10)]
    [Tooltip("Challenge unlocks after this level completed")]
    public int _mandatoryProgressLevel = 15;

    [Header("Challenge logic states")]
    [SerializeField]
    [Space(10)]
    bool _isMandatoryLevelCompleted = false;
    [SerializeField]
    bool _isFailed = false;
    /// <summary>
    /// Index into _challengeLevels of the level the player must play next; challenge buttons at
    /// other indices report as locked.
    /// </summary>
    int currentLevel = 0;
    [SerializeField]
    private ChallengeStateVariables _state;


    [Header("Challenge nodes")]
    [Space(10)]
    [SerializeField]
    public ChallengeLevel[] ChallengeLevels = new ChallengeLevel[3];
    /// <summary>
    /// InitializeLevelButtons fills this with one spawned button per ChallengeLevels entry, in the
    /// same order.
    /// </summary>
    LevelButton[] _challengeLevels = new LevelButton[3];

    LevelButton _firstUncompletedLevel;

    public static ChallengePaths RecentPlayedChallenge;

    [Header("Reward")]
    [SerializeField]
    [Space(10)]
    public Reward[] Rewards = new Reward[1];

    [Header("Animation timings")]
    [Space(10)]
    [Tooltip("Delay before we hide path markers after challenge completion")]    
    float HideButtonsOnCompleteDelay = 1f;
    [Tooltip("Delay before the next level game start window will be show")]
    public float ShowLevelStartPopup = 0.5f;

    public LevelButton CurrentLevel { get { return _firstUncompletedLevel; } }

    void Awake()
    {
        // With challenges disabled on the profile, neither this fallback nor the Start setup runs,
        // so no buttons are created.
        if (!MonoService<ProfileAssistant>.Instance.LocalProfile.IsChallengeEnabled)
            return;

        if (ChallengeRegion == null)
        {
            ChallengeRegion = GetComponent<Region>();
        }
    }

    // Use this for initialization
    void Start ()
    {
        ProfilingHelper.BeginStart("ChallengePaths");

        if (!MonoService<ProfileAssistant>.Instance.LocalProfile.IsChallengeEnabled)
        {
            ProfilingHelper.FinishStart("ChallengePaths");
            return;
        }

        // An id of 0 takes the region's id, so each region without an explicit id gets its own
        // profile entry.
        if (ChallengeUniqueID == 0 && ChallengeRegion)
        {
            ChallengeUniqueID = ChallengeRegion.regionId;
        }

        // A missing entry gets a fresh closed, unfinished state, which is added to the profile
        // only on the next save.
        if (!MonoService<ProfileAssistant>.Instance.LocalProfile.Challenges.TryGetValue(ChallengeUniqueID, out _state))
        {
            _state = new ChallengeStateVariables();
        }

        // The flag is restored from the saved IsOpen value rather than recomputed, so an already
        // opened challenge is not reported as newly unlocked again.
        _isMandatoryLevelCompleted = _state.IsOpen;
        InitializeLevelButtons();

        ProfilingHelper.FinishStart("ChallengePaths");
    }

    /// <summary>
    /// Update chalenge button appearance 
    /// </summary>
    public void UpdateButtons()
    {
        ShowAllButtons(IsChallengeOpen());
    }


    #region LevelButtonsInteraction

    public void InitializeLevelButtons()
    {
        for (int i = 0; i < ChallengeLevels.Length; i++)
        {
            ChallengeLevel challengeLevel = ChallengeLevels[i];
            
            // Each button is spawned at its node's position and rotation, parented to the node and
            // given the node's local scale.
            GameObject buttonGO = MonoService<ContentAssistant>.Instance.GetItem("ChallengeLevelButton", challengeLevel.levelNode.position, challengeLevel.levelNode.rotation);
            buttonGO.transform.SetParent(challengeLevel.levelNode);
            buttonGO.transform.localScale = challengeLevel.levelNode.localScale;

            ChallengeLevelButton chalengeButton = buttonGO.GetComponent<ChallengeLevelButton>();
            _challengeLevels[i] = chalengeButton;
            int levelID = challengeLevel.levelId == -1 ? i : challengeLevel.levelId;
            chalengeButton.InitializeLevelButton(levelID, ChallengeRegion.regionId );
        }

        // Buttons are shown or hidden according to IsChallengeOpen only after all of them exist.
        UpdateButtons();

        if (_challengeLevels.Length > 0)
        {
            _firstUncompletedLevel = _challengeLevels[0];
        }
    }

    void ShowAllButtons(bool isShow)
    {
        foreach (LevelButton button in _challengeLevels)
        {
            if (button)
            {
                // Reinitializing with the button's own id and region refreshes its appearance
                // before it is shown or hidden; empty slots are skipped.
                button.InitializeLevelButton(button.Level_id, button._region);
                button.gameObject.SetActive(isShow);
            }
        }
        
    }

    public LevelButton GetFirstLevel()
    {
        return _challengeLevels.Length > 0 ? _challengeLevels[0] : null;
    }

    public void OnCompleteLevel(bool isCompleted)
    {
        StartCoroutine(DoOnLevelEnd(isCompleted));
    }

    IEnumerator DoOnLevelEnd(bool isCompleted)
    {
        // verify level and challenge level is the same (touch bubbles dubbling check)
        LevelButton recentlevel = RegionsAssistant.Instance.RecentlyActiveLevel;
        // A completion counts only when the most recently active level is the current challenge
        // button. For example, with currentLevel 1, finishing button 0 again compares as -1 and is
        // ignored. A non-challenge button compares as 0 and passes.
        if (isCompleted && CompareToCurent(recentlevel) != 0)
        {
            yield break;
        }
        if (isCompleted)
        {
            yield return StartCoroutine(CompleteLevel());
        }
        else // Give a chance for additional try
        {
            // A failed level sends the player back to the first challenge level.
            currentLevel = 0;
            _firstUncompletedLevel = _challengeLevels[0];
        }

        // The save runs after CompleteLevel's coroutine finishes, which on the last level includes
        // the hide delay.
        SaveChallengeToVault();

        yield return null;
    }


    #endregion LevelButtonsInteraction

    public void ResetChallenges()
    {
        _isFailed = false;
        _state.IsOpen = false;
        // The state object is replaced, and the save below overwrites this challenge's profile
        // entry with the fresh one.
        _state = new ChallengeStateVariables();
        _isMandatoryLevelCompleted = false;
        currentLevel = 0;
        _firstUncompletedLevel = _challengeLevels[0];
        ShowAllButtons(false);
        SaveChallengeToVault();
    }

    public void OpenChallenge()
    {
        // currentLevel is left as it is; only a failure or a reset sets it back to 0.
        _state.IsOpen = true;
        _isMandatoryLevelCompleted = true;
        _state.IsFinished = false;
        SaveChallengeToVault();
    }

    void ReactivateChallenge()
    {
        // Unlike OpenChallenge, this shows the buttons and points the next level back to the first
        // one, but it does not save or change currentLevel.
        _state.IsOpen = true;
        _isFailed = false;
        _state.IsFinished = false;
        ShowAllButtons(true);
        _firstUncompletedLevel = _challengeLevels[0];
    }

    IEnumerator CompleteLevel()
    {
        // With three levels, completing index 2 raises currentLevel to 3, which ends the
        // challenge.
        currentLevel++;
        if (currentLevel >= _challengeLevels.Length) // Complete challenge
        {
            yield return StartCoroutine(CompleteChallenge());
        }
        else
        {
            _firstUncompletedLevel = _challengeLevels[currentLevel];
            // The next level's start dialog opens only after ShowLevelStartPopup seconds.
            yield return new WaitForSeconds(ShowLevelStartPopup);
            _firstUncompletedLevel.OpenLevelDialog(true);
        }

    }

    IEnumerator CompleteChallenge()
    {
        // Lives and hard currency are captured before the reward is granted, so the analytics
        // event receives the values from before the payout.
        int priorLives = MonoService<ProfileAssistant>.Instance.LocalProfile["life"];
        int priorCurrency = MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount;

        _state.IsFinished = true;
        _state.IsOpen = false;
        // currentLevel stays on the last index after completion instead of moving past the end.
        currentLevel = _challengeLevels.Length - 1;
        _firstUncompletedLevel = _challengeLevels[_challengeLevels.Length - 1];
        ClaimReward();
        MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<ChallengePathPassedEvent>(this, priorLives, priorCurrency);
        yield return new WaitForSeconds(HideButtonsOnCompleteDelay);
        // Buttons are hidden only after HideButtonsOnCompleteDelay seconds.
        ShowAllButtons(false); // hide all challenge level buttons form this area
    }

    /// <summary>
    /// The triger. On first time leve passed we check if there is a challenge for this region is to be  unlocked.
    /// </summary>
    public bool TrigerFirstTimeUnlocked()
    {
        // Returns true only on the change from closed to open; once opened, later calls return
        // false because the flag is already set.
        if (!_isMandatoryLevelCompleted && !_state.IsOpen) // if challenge is sleeping and not finished check for unlock the first challenge level
        {
            GetUpdatedRequiredLevelCompletion();
            if (_isMandatoryLevelCompleted)
            {
                OpenChallenge();

                return true;
            }        
        }
        return false;
    } 

    // check if unlocking condition is met
    bool GetUpdatedRequiredLevelCompletion()
    {
        _isMandatoryLevelCompleted = IsMandatoryLevelCompleted();
        return _isMandatoryLevelCompleted;
    }
    /// <summary>
    /// Determines if determined required level is completed.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance is required level is completed; otherwise, <c>false</c>.
    /// </returns>
    bool IsMandatoryLevelCompleted()
    {
        LevelButton level = RegionsAssistant.Instance.MaxCompletedLevel;
        // The comparison is strict: with _mandatoryProgressLevel 15, the highest completed level
        // id must be 16 or more.
        return (level != null && level.Level_id > _mandatoryProgressLevel);
    }

    public bool IsChallengeCompleted()
    {
        return _state.IsFinished;
    }


    #region ChallengeState

    public bool IsChallengeOpen()
    {
        // Equivalent to not finished and at least one of these: saved as open, mandatory level
        // passed, or daily activation within the last 24 hours.
        return _state.IsOpen && !_state.IsFinished || IsMandatoryLevelCompleted() && !_state.IsFinished || IsDialyChallengeActive() && !_state.IsFinished;
    }
    public bool IsFinished()
    {
        return _state.IsFinished;
    }
    /// <summary>
    /// Claims the challenge reward.
    /// </summary>
    void ClaimReward(Action OnSuccess = null, Action OnFail = null)
    {
        StartCoroutine(DoGetReward(OnSuccess, OnFail));
    }
    IEnumerator DoGetReward(Action OnSuccess, Action OnFail)
    {
        // OnSuccess runs before any reward is added; only hard currency and lives entries change
        // the profile in this loop.
        if (OnSuccess != null)
        {
            OnSuccess();
        }
        foreach (Reward rewardItem in Rewards)
        {
            switch (rewardItem.RewardType)
            {
                case RewardType.HardCurrency:
                    MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount += rewardItem.amount;
                    break;
                case RewardType.Booster:
                    break;
                case RewardType.Lifes:
                    MonoService<ProfileAssistant>.Instance.LocalProfile["life"] += rewardItem.amount;
                    break;
            }
        }
        // Refreshes the displayed counters after the profile values change.
        ItemCounter.RefreshAll();
        yield return null;
    }


    public void ActivateDiallyChallenge()
    {
        ReactivateChallenge();
        // Stored in local time, matching the DateTime.Now comparison in IsDialyChallengeActive.
        _state.ActivationTime = DateTime.Now;
        _state.IsDiallyQuest = true;
        SaveChallengeToVault();
    }

    public bool IsDialyChallengeActive()
    {
        var active = _state.ActivationTime;
        // Example: an activation 30 hours ago gives 30 total hours, so the daily challenge is not
        // active.
        TimeSpan span = DateTime.Now - active;
        if (span.TotalHours < 24)
        {
            return true;
        }
        return false;
    }

    #endregion ChallengeState







    //for parser (maybe in other place?)
    public bool IsButtonLocked(LevelButton button)
    {
        if (button is ChallengeLevelButton)
        {
            // A button that is not in the array gives index -1, which never equals currentLevel,
            // so it counts as locked; non-challenge buttons are never locked here.
            int thisButtonIndex = Array.IndexOf(_challengeLevels, button);
            if (thisButtonIndex != currentLevel)
            {
                return true;
            }
        }
        return false;
    }

    //for parser (maybe in other place1)
    public int CompareToCurent(LevelButton button)
    {
        if (button is ChallengeLevelButton)
        {
            int thisButtonIndex = Array.IndexOf(_challengeLevels, button);
            // Negative for a button before the current one, positive for one after, and 0 for the
            // current button or any non-challenge button.
            return thisButtonIndex.CompareTo(currentLevel);
        }
        return 0;
    }

    #region Saving/Loading
    public void SaveChallengeToVault()
    {
        // Writes the state into the profile's challenge map under this id, then saves the whole
        // profile.
        MonoService<ProfileAssistant>.Instance.LocalProfile.Challenges[ChallengeUniqueID] = _state;
        MonoService<ProfileAssistant>.Instance.SaveProfile();
    }


    #endregion Saving/Loading

}
