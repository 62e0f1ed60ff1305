/*
 * Shows the skip button and checks every frame until the cut-scene manager's clicked flag is set,
 * then hides the button. Does nothing if the cut scene was already skipped.
 */
using System.Collections;

public class WaitClickBehaviour : ScenarioBehaviour
{
    public override IEnumerator Run(ScenarioData input)
    {
        if (cutSceneManager.skipped) yield break;
        // Cleared first so that an earlier click does not end this wait at once.
        cutSceneManager.clicked = false;
        cutSceneManager.skip_button.gameObject.SetActive(true);
        while (!cutSceneManager.clicked)
        {
            yield return 0;
        }
        cutSceneManager.skip_button.gameObject.SetActive(false);
    }
}
