/*
 * Waits until the session's MovesCount changes, pauses 0.3 s, and then, unless the cut scene was
 * skipped, waits for the board to settle. It then broadcasts TutorialStepDone and lowers
 * TutorialActive, which it raised at the start.
 */
using SharedCore;
using System.Collections;
using UnityEngine;

public class WaitNextMoveBehaviour : ScenarioBehaviour
{
    public override IEnumerator Run(ScenarioData input)
    {
        CutSceneManager.TutorialActive++;
        // Baseline count: the loop below ends on the first frame the count differs from it.
        int currentMove = SessionAssistant.Instance.CurrentSession.MovesCount;
        while (currentMove == SessionAssistant.Instance.CurrentSession.MovesCount)
        {
            yield return 0;
        }
        yield return new WaitForSeconds(0.3f);
        if (!cutSceneManager.skipped)
        {
            yield return StartCoroutine(Utils.WaitFor(
                MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled, 0.2f       
            ));
        }
        Messenger.Broadcast("TutorialStepDone");
        CutSceneManager.TutorialActive--;
    }
}
