/*
 * Takes a named object from the pool at zero position when enabled and recycles it when disabled,
 * holding at most one.
 */
using UnityEngine;

public class PoolGameObjectLoadHelper : MonoBehaviour {

	public string PoolObjectName;

	GameObject _loadedItem;

	void OnEnable()
	{
		if (!_loadedItem)
		{
			_loadedItem = gameObject.Retrieve(PoolObjectName, Vector3.zero);
		}
	}
	
	void OnDisable()
	{
		if (_loadedItem)
		{
			_loadedItem.Recycle();
			_loadedItem = null;
		}
	}
}
