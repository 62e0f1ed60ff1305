/*
 * An animator state behaviour that broadcasts LoadingScreenIntroFinished when its state exits;
 * UiScreenPreWarmer listens for that message.
 */
using UnityEngine;
using SharedCore;

public class LoadingScreenIntroBehaviour : StateMachineBehaviour
{
    public const string LoadingScreenIntroFinished = "LoadingScreenIntroFinished";

    public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        Messenger.Broadcast(LoadingScreenIntroFinished);
    }
}
