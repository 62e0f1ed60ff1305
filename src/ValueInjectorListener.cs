using SharedCore;
using UnityEngine;

/// <summary>
/// Answers a Messenger message whose argument is a value to fill in (a ReferenceValue): once
/// enabled it listens for _messageToListenForFallback, and keeps listening while disabled, but only
/// fills the value in while DetectInjectionRequirementsMet (by default: while enabled).
/// </summary>
public abstract class ValueInjectorListener<T> : MonoBehaviour
{
    protected string _messageToListenForFallback;
    private string _listeningTo;

    protected virtual void OnEnable()
    {
        if (_listeningTo == _messageToListenForFallback)
            return;
        StopListening();
        _listeningTo = _messageToListenForFallback;
        Messenger.AddListener<T>(_listeningTo, OnMessage);
    }

    protected virtual void OnDestroy()
    {
        StopListening();
    }

    private void StopListening()
    {
        if (_listeningTo != null)
            Messenger.RemoveListener<T>(_listeningTo, OnMessage);
        _listeningTo = null;
    }

    private void OnMessage(T value)
    {
        if (DetectInjectionRequirementsMet())
            InjectValue(ref value);
    }

    protected virtual bool DetectInjectionRequirementsMet()
    {
        return this && isActiveAndEnabled;
    }

    protected abstract void InjectValue(ref T value);
}
