using UnityEngine;

public class PooledObject : MonoBehaviour
{

	private ObjectPool _parentPool = null;
	private bool _active = false;
	
	PooledComponentInterface[] CachedNotifyComponents;

	public bool Active { get { return _active;} }

	public void Retrieve() {
		// The count is raised before any handler runs.
		_parentPool.ActiveCount++;

		_active = true;

		transform.localPosition = _parentPool.LocalPosition;
		transform.localRotation = _parentPool.LocalRotation;
		transform.localScale= _parentPool.LocalScale;

		bool refreshNeeded = false;
		// Destroyed entries read as null, which triggers one rescan afterwards. That rescan takes
		// effect from the next call.
		for(int i = 0;i < CachedNotifyComponents.Length; i++) {
			if(CachedNotifyComponents[i]) {
				CachedNotifyComponents[i].OnRetrieve();
			}
			else {
				refreshNeeded = true;
			}
		}

		if(refreshNeeded) RefreshPooledChildren();

		// Activated last, so OnRetrieve handlers run while the object is still inactive.
		gameObject.SetActive(true);
	}
	
	public void Recycle() {
		// A copy with no pool, after teardown for example, is destroyed.
		if(!_parentPool) {
			//parent-less object is being recycled, so can't go back to the pool,
			//destroy instead
			Destroy(gameObject);
		}
		else {
			_parentPool.ActiveCount--;
			
			_active = false;

			bool refreshNeeded = false;
			for(int i = 0;i < CachedNotifyComponents.Length; i++) {
				if(CachedNotifyComponents[i]) {
					CachedNotifyComponents[i].OnRecycle();
				}
				else {
					refreshNeeded = true;
				}
			}
			
			if(refreshNeeded) RefreshPooledChildren();

			gameObject.SetActive(false);
			// Deactivated first, then parked back under the pool.
			transform.SetParent(_parentPool.transform);
		}
	}

	public void RefreshPooledChildren() {
		CachedNotifyComponents = GetComponentsInChildren<PooledComponentInterface>(true);
	}

	public void OnDestroy() {

		//On destroy is called several times during the tear-down process
		//well before the game actually closes...so checking to make sure we aren't quitting
		// will prevent this from firing unless we are about to end the game.
		if( Game.ApplicationQuitting )
			return;

		//Thanks Unity! Destroy gets called again during game shutdown, and the parent reference
		//gets cleared out. Since the app is already shutting down, we can just return without issue

		if( _parentPool == null )
			return;

		//Cleanup
		_parentPool.RemovePooledObject( this );

		// Only copies out at the time count toward ActiveCount.
		if(Active) {
            _parentPool.ActiveCount--;
        }

		if(!Game.Instance.disableVFX) {
			Debug.LogError("PooledObject has been destroyed: [" + gameObject.name+"]");
		}
	}

	public void Initialize(ObjectPool parent)
	{
		//pull in a reference from the pool
		CachedNotifyComponents = GetComponentsInChildren<PooledComponentInterface>(true);
		
		_parentPool = parent;
		_active = false;
		
		gameObject.SetActive(false);
		// A new copy starts idle, inactive and parented under its pool.
		transform.SetParent(_parentPool.transform);
	}

	/// <summary>
	/// Makes later Recycle calls destroy the copy and OnDestroy skip pool cleanup. ActiveCount
	/// stays accurate.
	/// </summary>
	public void DisassociateParentPool(){
		if(Active) {
			if(_parentPool)
				_parentPool.ActiveCount--;
		}

		_parentPool = null;
	}
}
