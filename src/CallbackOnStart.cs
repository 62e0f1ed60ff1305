/*
 * Invokes the inspector-configured UnityEvent once, when Unity calls Start.
 */
using UnityEngine;
using UnityEngine.Events;

public class CallbackOnStart : MonoBehaviour
{
    [SerializeField] UnityEvent callback;

    private void Start()
    {
        callback.Invoke();
    }
}
