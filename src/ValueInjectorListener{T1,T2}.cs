/*
 * Listens for a Messenger message carrying two values and passes both to InjectValue, but only
 * while the component is alive, active and enabled. The message name is read from
 * _messageToListenForFallback at each OnEnable, so a subclass sets it first; while it is null
 * nothing is subscribed, a changed name swaps the subscription, and disabling keeps it until
 * OnDestroy.
 */
using SharedCore;
using UnityEngine;

/// <summary>
/// ValueInjectorListener for a message with a second argument that the injection reads.
/// </summary>
public abstract class ValueInjectorListener<T1, T2> : MonoBehaviour
{
    protected string _messageToListenForFallback;
    private string _listeningTo;

    protected virtual void OnEnable()
    {
        if (_listeningTo == _messageToListenForFallback)
            return;
        StopListening();
        _listeningTo = _messageToListenForFallback;
        Messenger.AddListener<T1, T2>(_listeningTo, OnMessage);
    }

    protected virtual void OnDestroy()
    {
        StopListening();
    }

    private void StopListening()
    {
        if (_listeningTo != null)
            Messenger.RemoveListener<T1, T2>(_listeningTo, OnMessage);
        _listeningTo = null;
    }

    private void OnMessage(T1 value, T2 data)
    {
        if (DetectInjectionRequirementsMet())
            InjectValue(ref value, data);
    }

    protected virtual bool DetectInjectionRequirementsMet()
    {
        return this && isActiveAndEnabled;
    }

    protected abstract void InjectValue(ref T1 value, T2 data);
}
