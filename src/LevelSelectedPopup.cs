/*
 * Drives the popup for the selected level: on enable it resets every star to unfilled and then
 * fills as many as the profile's progression records for that level, and its buttons open pages,
 * return to the map or start the level. A shared real-time click guard blocks repeat taps within
 * clickProtectionTime seconds; the gold-gift and play buttons restart the guard, while the
 * description button only checks it. IsHidden mirrors whether the popup is enabled.
 */
using UnityEngine;
using SharedCore;
using I2.Loc;

public class LevelSelectedPopup : MonoBehaviour
{
    private static LevelSelectedPopup _instance;
    /// <summary>
    /// Lazily finds a scene instance when Awake has not yet set _instance.
    /// </summary>
    public static LevelSelectedPopup Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<LevelSelectedPopup>();

            return _instance;
        }
    }

    public GameObject[] Stars;
    public GameObject[] StarsUnfilled;

    public bool IsHidden = true;

    [Header("Play! Button")]
    public float clickProtectionTime = 0.5f;
    private float _lastTimeButtonClicked = 0f;

    void Awake()
    {
        _instance = this;
    }

    void OnEnable()
    {
        // Stars and StarsUnfilled are indexed together, so StarsUnfilled needs at least as many
        // entries as Stars.
        for (var i = 0; i < Stars.Length; i++)
        {
            Stars[i].SetActive(false);
            StarsUnfilled[i].SetActive(true);
        }

        if (MonoService<ProfileAssistant>.Instance && MonoService<ProfileAssistant>.Instance.LocalProfile != null)
        {
            var currentLevel = MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevel;

            var dict = MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression;

            if (dict.Data.ContainsKey(currentLevel))
            {
                var levelData = dict[currentLevel];

                var stars = levelData.Stars;
                for (var i = 0; i < Stars.Length; i++)
                {
                    // Example: 2 stars earned with three icons fills indices 0 and 1 and leaves
                    // index 2 unfilled.
                    var starToInflate = i < stars;
                    Stars[i].SetActive(starToInflate);
                    StarsUnfilled[i].SetActive(!starToInflate);
                }
            }
        }

        IsHidden = false;
    }

    void OnDisable()
    {
        IsHidden = true;
    }

    public void ShowTargetModeDescription()
    {
        if (IsClickable())
        {
            MonoService<UIAssistant>.Instance.ShowPage("TargetModeDescription");
        }
    }

    public void PlayHide()
    {
        MonoService<UIAssistant>.Instance.ShowMap();
    }

    public void OpenGoldGiftScreen()
    {
        if (IsClickable())
        {
            DoTimerClick();
            GoldGiftScreen.RequestSource = FacebookRequestSentEvent.ERequestSource.LEADERBOARD;
            MonoService<UIAssistant>.Instance.ShowPage(nameof(SendReceiveGoldPopup));
        }
    }

    public void OnPlayButtonClick()
    {
        if (IsClickable())
        {
            DoTimerClick();
            var profile = MonoService<ProfileAssistant>.Instance.LocalProfile;

            // Both branches play the same sound. With no lives left (and none unlimited), the
            // NotEnoughLives page opens instead of the level.
            if (profile["life"] > 0 || profile.HasUnlimitedLives)
            {
                AudioAssistant.Shot("button_press_large");

                LevelLoaderAssistant.Instance.StartLevel(false, true);
            }
            else
            {
                AudioAssistant.Shot("button_press_large");

                MonoService<UIAssistant>.Instance.ShowPage(nameof(NotEnoughLives));
            }
        }
    }

    private void DoTimerClick()
    {
        _lastTimeButtonClicked = Time.realtimeSinceStartup;
    }

    private bool IsClickable()
    {
        // Example: a last click at 10.0 s with 0.5 s protection allows a new click only after 10.5
        // s; realtimeSinceStartup ignores the time scale.
        return _lastTimeButtonClicked + clickProtectionTime < Time.realtimeSinceStartup;
    }
}
