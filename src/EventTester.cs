/*
 * Debug input hook that fires entries of the serialized events array from the keyboard. Z, X and
 * the digits 2 to 6 map to indices 0 through 6, and the keys are checked every frame in Update.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventTester : MonoBehaviour
{
    public UnityEvent[] events;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Z))
        {
            this.TriggerEvent(0);
        }
        if (Input.GetKeyDown(KeyCode.X))
        {
            this.TriggerEvent(1);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            this.TriggerEvent(2);
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            this.TriggerEvent(3);
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            this.TriggerEvent(4);
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            this.TriggerEvent(5);
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            this.TriggerEvent(6);
        }
    }

    public void TriggerEvent(int index)
    {
        // An index with no matching element is ignored, so an array shorter than seven leaves the
        // extra keys doing nothing.
        if (index >= 0 && index < this.events.Length)
        {
            this.events[index].Invoke();
        }
    }
}
