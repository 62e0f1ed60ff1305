/*
 * Keeps the first instance that wakes, using a static flag; every later instance destroys its own
 * GameObject.
 */
using UnityEngine;

public class EventSystemAsSingleton : MonoBehaviour
{
    protected static bool _hasEventSystem;

    protected void Awake()
    {
        if (!_hasEventSystem) {
            _hasEventSystem = true;
        } else {
            Destroy(gameObject);
        }
    }
}
