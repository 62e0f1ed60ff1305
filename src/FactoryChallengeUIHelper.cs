/*
 * Handles two UI choices by the current session's moves count: above zero, losing shows the lose
 * popup and buying just unpauses; at zero or below, both go through the no-more-moves screen.
 */
using UnityEngine;

public class FactoryChallengeUIHelper : MonoBehaviour
{
    private void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {

    }

    public void ContinueToLose()
    {
        if (MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount > 0)
        {
            MonoService<SessionAssistant>.Instance.ShowLosePopup();
        }
        else
        {
            ScreenNoMoreMoves.TransitionToLosePopup();
        }
    }

    public void TryToBuyMoreMoves()
    {
        if (MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount > 0)
        {
            MonoService<UIAssistant>.Instance.UnPause();
        }
        else
        {
            // No moves remain, so the purchase page is shown instead of resuming play.
            MonoService<UIAssistant>.Instance.ShowPage("NoMoreMoves");
        }
    }
}
