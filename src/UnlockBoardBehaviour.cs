/*
 * Waits one frame, then allows swipes during the tutorial and leaves them allowed.
 */
using System.Collections;

public class UnlockBoardBehaviour : ScenarioBehaviour
{
    public override IEnumerator Run(ScenarioData input)
    {
        yield return 0;
        CutSceneManager.SwipesAllowedDuringTutorial = true;
    }
}
