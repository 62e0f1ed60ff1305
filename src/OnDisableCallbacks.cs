/*
 * Invokes each configured UnityEvent, in array order, whenever the component is disabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnDisableCallbacks : MonoBehaviour
{
	public UnityEvent[] Callbacks;

	private void OnDisable()
	{
		if( Callbacks!= null )
		{
			foreach( var callback in Callbacks)
			{
				callback.Invoke();
			}
		}
	}
}
