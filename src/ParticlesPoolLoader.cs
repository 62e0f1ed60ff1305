/*
 * Retrieves a named pooled object on enable, under Root when set or else under this object, and
 * keeps it across re-enables. On disable, with isDestroy set and this object itself inactive, the
 * object is recycled or queued with the pool manager, then forgotten.
 */
using UnityEngine;

public class ParticlesPoolLoader : MonoBehaviour {
	
	public string PoolObjectName = string.Empty;
	
	public Transform Root;
	
	GameObject _object;

	public bool isDestroy;
	
	public void OnEnable()
	{
		if(_object == null)
		{
			if(Root)
			{
				_object = Root.Retrieve(PoolObjectName);
			}
			else
			{
				_object = gameObject.Retrieve(PoolObjectName);
			}
			if(_object)
			{
				_object.transform.localScale = Vector3.one;
				_object.SetActive(true);
			}
		}
	}
	
	public void OnDisable()
	{
		if(isDestroy && ! gameObject.activeSelf)
		{
			if(_object && gameObject.activeInHierarchy) _object.Recycle();
			else if(_object && MonoService<ObjectPoolManager>.Instance)
			{
				MonoService<ObjectPoolManager>.Instance.AddToRecycleOnLoadingScreenList(_object);
			}
			_object = null;
		}
	}


	
	public void ReplayParticle()
	{
	}
}
