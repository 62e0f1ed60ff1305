/*
 * Runs the base activation while SetMaintainActivationAnimation is on. It waits for the board to
 * settle before switching it on, and after the base routine it waits one frame, one second and
 * another settle before switching it off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;
using Random = UnityEngine.Random;

public class TargetingMinigame : IMinigame
{
    public string chipHighlightAnimName;
    public float animWaitTime;

    public float speed = 6;

    public override IEnumerator Activate()
    {
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, true);
        
        yield return base.Activate();
        
        yield return null;
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, false);
    }
}
