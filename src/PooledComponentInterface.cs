/*
 * Base for child components that PooledObject notifies whenever their object is retrieved or
 * recycled.
 */
using UnityEngine;

public abstract class PooledComponentInterface : MonoBehaviour {

	public abstract void OnRetrieve();
	public abstract void OnRecycle();
}
