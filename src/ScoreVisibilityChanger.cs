/*
 * Shows one set of objects when the current level has a positive target score, and another set
 * when the target is 0 or less. It applies this on enable and again on each level-loaded message
 * received while enabled.
 */
using SharedCore;
using UnityEngine;

public class ScoreVisibilityChanger : MonoBehaviour 
{
    public GameObject[] ShowForScoreTargetGreaterThanZero;
    public GameObject[] ShowForScoreTargetIsZero;

    void OnEnable()
    {
        UpdateVisibility(string.Empty);
        Messenger.AddListener<string>(SessionAssistant.Events.OnLevelLoaded, UpdateVisibility);
    }

    void OnDisable()
    {
        Messenger.RemoveListener<string>(SessionAssistant.Events.OnLevelLoaded, UpdateVisibility);
    }

    void UpdateVisibility(string level)
    {
		// Without a session or level, every object keeps its current state.
		if (MonoService<SessionAssistant>.Instance.CurrentSession == null || MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel == null) return;
		foreach (var gameObject in ShowForScoreTargetGreaterThanZero)
        {
            // Each object is deactivated before being set, so one that stays active still goes
            // through a disable and enable cycle.
            gameObject.SetActive(false);
            gameObject.SetActive(MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.TargetScore > 0);
        }

        foreach (var gameObject in ShowForScoreTargetIsZero)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(MonoService<SessionAssistant>.Instance.CurrentSession.CurrentLevel.TargetScore <= 0);
        }
    }
}
