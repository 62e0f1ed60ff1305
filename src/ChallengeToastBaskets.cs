/*
 * A toast popup kept as a lazy singleton. Awake records the instance, and the getter searches the
 * scene when none is recorded.
 */
using UnityEngine;

public class ChallengeToastBaskets : ChallengeToastPopup
{
    private static ChallengeToastBaskets _instance;
    public float DelayBeforeShowArrow = 1f;

    public void Awake()
    {
        _instance = this;
    }

    public static ChallengeToastBaskets Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ChallengeToastBaskets>();
            }

            return _instance;
        }
    }
}
