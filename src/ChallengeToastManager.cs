/*
 * Shows at most one challenge toast per level, chosen by the active board's targets. OnLevelLoaded
 * resets the once-per-level flag and hides every toast. After that, the field-activation event
 * picks a toast whose NotAccesoryTargetName matches a target's type name. The accessory event
 * instead picks a toast by accessory type and number of targets. Either path marks the toast as
 * shown even when none was found, and if no toast is active the multiboard progress indicator is
 * shown instead. Toasts are also hidden when returning to the map or starting a session.
 */
using System.Linq;
using UnityEngine;

public class ChallengeToastManager : MonoBehaviour
{
    private static ChallengeToastManager _instance;

    public System.Collections.Generic.List<ChallengeToastPopup> Toasts;

    #region singleton
    public static ChallengeToastManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ChallengeToastManager>();
            }

            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// Set by either TryShow method, even when nothing is shown, and cleared only by OnLevelLoaded;
    /// while it is set, CanShowToast is false.
    /// </summary>
    private bool _HaveToastShowedOnce;
    private void Awake()
    {
        _instance = this;
    }

    private void OnEnable()
    {
        SharedCore.Messenger.AddListener(SessionAssistant.Events.OnLevelSceneLoaded, OnLevelLoaded);
        SharedCore.Messenger.AddListener(SessionAssistant.Events.OnLevelBackToMap, HideAllToasts);
        SharedCore.Messenger.AddListener(SessionAssistant.Events.OnStartSession, HideAllToasts);
        SharedCore.Messenger.AddListener(SessionAssistant.Events.ShowToastForCharacterFieldActivation, TryShowTargetTost);
        SharedCore.Messenger.AddListener<ChallengeToastPopup.Targets>(CharacterAccessory.OnAccessoryReady, TryShowAccessoryTost);
    }

    private void OnDisable()
    {
        SharedCore.Messenger.RemoveListener(SessionAssistant.Events.OnLevelSceneLoaded, OnLevelLoaded);
        SharedCore.Messenger.RemoveListener(SessionAssistant.Events.OnLevelBackToMap, HideAllToasts);              
        SharedCore.Messenger.RemoveListener(SessionAssistant.Events.OnStartSession, HideAllToasts);
        SharedCore.Messenger.RemoveListener(SessionAssistant.Events.ShowToastForCharacterFieldActivation, TryShowTargetTost);
        SharedCore.Messenger.RemoveListener<ChallengeToastPopup.Targets>(CharacterAccessory.OnAccessoryReady, TryShowAccessoryTost);

    }

    public void OnLevelLoaded()
    {
        _HaveToastShowedOnce = false;
        HideAllToasts();

        if (FieldInfoBarController.Instance)
        {
            FieldInfoBarController.Instance.HideMultiboardProgressIndicator();
        }
    }

    public void TryShowTargetTost()
    {
        if (CanShowToast())
        {
            // Targets are checked in board order and the first one with a matching toast wins;
            // null targets are skipped.
            foreach (TargetData target in Board.Active.Data.Targets)
            {
                if (target != null)
                {
                    ChallengeToastPopup toast = Toasts.Find(t => t.NotAccesoryTargetName == target.TargetTypeName);
                    if (toast)
                    {
                        toast.gameObject.SetActive(true);
                        _HaveToastShowedOnce = true;
                        return;
                    }
                }
            }

        }
        // Reached when no toast was shown, including when showing was not allowed.
        _HaveToastShowedOnce = true;

        if (!IsAnyActive() && FieldInfoBarController.Instance)
        {
            FieldInfoBarController.Instance.ShowMultiboardProgressIndicator();
        }
    }

    public void TryShowAccessoryTost(ChallengeToastPopup.Targets accessoryType)
    {
        if (CanShowToast())
        {
            int targetCount = Board.Active.Data.Targets.Count;
            // Both the accessory type and the board's target count must match, so a level with 2
            // targets only uses a toast whose TargetsCount is 2.
            ChallengeToastPopup toast = Toasts.Find(
                t => t.TargetType == accessoryType && t.TargetsCount == targetCount);

            if (toast)
            {
                toast.gameObject.SetActive(true);

                _HaveToastShowedOnce = true;
                return;
            }
        }
        _HaveToastShowedOnce = true;

        if (!IsAnyActive() && FieldInfoBarController.Instance)
        {
            FieldInfoBarController.Instance.ShowMultiboardProgressIndicator();
        }
    }

    /// <summary>
    /// True exactly when CanShowToast is false, for example after a toast attempt this level.
    /// </summary>
    public bool CanShowMultiboardIndicator()
    {
        return !CanShowToast();
    }

    public bool CanShowToast()
    {
        return !_HaveToastShowedOnce
               && Board.Active
               && !IsBoardWithScreenOverlayTutorials();
    }

    public bool IsAnyActive()
    {
        return Toasts.Any(toast => toast.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// A board counts as having overlay tutorials when it has scenario data and at least one entry
    /// is not SetMinigameTargetsData; absent or empty scenario data gives false.
    /// </summary>
    public static bool IsBoardWithScreenOverlayTutorials()
    {
        bool result = false;
        
        if (Board.Active && Board.Active.Data.ScenarioData != null && Board.Active.Data.ScenarioData.Count > 0)
        {
            result = !Board.Active.Data.ScenarioData.All(data => data is SetMinigameTargetsData);
        }

        return result;
    }

    public void HideAllToasts()
    {
        for (int i = 0; i < Toasts.Count; i++)
        {
            if (Toasts[i])
            {
                Toasts[i].gameObject.SetActive(false);
            }
        }
    }
}
