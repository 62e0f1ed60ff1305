/*
 * Waits for the Messenger event named in the step data, then broadcasts TutorialStepDone. The
 * listener removes itself on the first hit and clears eventId. OnDisable unregisters only while
 * eventId is non-empty, that is, while still listening.
 */
using System.Collections;
using UnityEngine;
using SharedCore;

public class WaitMessengerEventBehaviour : ScenarioBehaviour
{
    private string eventId;
    private bool eventHit;

    public void OnDisable()
    {
        if (!string.IsNullOrEmpty(eventId))
        {
            Unregister();
        }
    }

    private void ListenForEvent()
    {
        eventHit = true;
        Unregister();
    }

    private void Unregister()
    {
        Messenger.RemoveListener(eventId, ListenForEvent);
        eventId = string.Empty;
    }

    public override IEnumerator Run(ScenarioData input)
    {
        // Reset before the skip check so that a hit from a previous run is not carried over.
        eventHit = false;
        if (cutSceneManager.skipped) yield break;
        eventId = ((WaitMessengerEventData)input).eventName;
        Messenger.AddListener(eventId, ListenForEvent);
        while(!eventHit) 
            yield return 0;
        Messenger.Broadcast("TutorialStepDone");
    }
}
