/*
 * Coordinates all ChallengePaths components in the scene. Awake registers the instance and creates
 * the list, and Start collects every active ChallengePaths, so the other methods rely on Start
 * having run. IsAnyNewChallenges asks each challenge to check its unlock condition and records the
 * ones that just opened. The two getters then return the first level button of either the last
 * opened challenge or the first one in the list. UpdateButtons and ResetAllChallengeProgress
 * forward to every challenge.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengePathAssistant : MonoBehaviour
{
    private static ChallengePathAssistant _instance;

    List<ChallengePaths> activeChallenges;
    private ChallengePaths activeChallenge;
    private ChallengePaths[] allChallenges;

    public static ChallengePathAssistant Instance
    {
        get
        {
            if (_instance == null)
            {
                // Falls back to a scene search when no Awake has set the instance yet.
                _instance = FindObjectOfType<ChallengePathAssistant>();
            }
            return _instance;
        }
        set { _instance = value; }
    }

    void Awake ()
    {
        _instance = this;
        activeChallenges = new List<ChallengePaths>();
    }

    void Start()
    {
        allChallenges = FindObjectsOfType<ChallengePaths>();
    }

    void OnEnable ()
    {
	    
    }
	
    void OnDisable()
    {
	}
    
    /// <summary>
    /// Call this by game play flow to check if any new challenges should be started
    /// </summary>
    public bool IsAnyNewChallenges()
    {

        bool isNewChallengeStarted = false;
        // activeChallenge is not cleared here, so when nothing opens it keeps the challenge from
        // an earlier call.
        activeChallenges.Clear();
		foreach (ChallengePaths item in allChallenges)
		{
			if (item.TrigerFirstTimeUnlocked())
			{
				isNewChallengeStarted = true;
				activeChallenges.Add (item);
				activeChallenge = item;
			}
		}
        return isNewChallengeStarted;
    }

    public LevelButton GetFirstButtonOnChallenge()
    {
        if (activeChallenge)
        {
            return activeChallenge.GetFirstLevel();
        }
        return null;
    }

    public LevelButton GetFirstButtonOnChallenges()
    {
        return activeChallenges.Count > 0 ? activeChallenges[0].GetFirstLevel() : null;
    }

    public void UpdateButtons()
    {
        foreach( ChallengePaths challenge in allChallenges)
        {
            challenge.UpdateButtons();
        }
    }

    public void ResetAllChallengeProgress()
    {
        foreach (ChallengePaths challenge in allChallenges)
        {
            challenge.ResetChallenges();
        }
    }

}
