using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SharedCore;
using System.Linq;

/// <summary>
/// Object pool manager.
/// </summary>
[Prefab("ObjectPoolManager")]
public class ObjectPoolManager : MonoService<ObjectPoolManager> 
{
	public enum BoundAdjust {
		None,
		Expand,
		Increment,
		HighWaterAdjust,
		HighWaterSet
	}

	[Config("Toggle the object pool on or off.")]
    public static bool ObjectPoolEnabled = true;

	public ObservableValue<float> LoadPercent = new ObservableValue<float>(0f, true);

	Dictionary<string, ObjectPool> _pools = new Dictionary<string, ObjectPool>();

	public List<GameObject> RecycleOnLoadingScreenList = new List<GameObject>();

	#region MultiFrameLoad

	/// <summary>
	/// Fills pools one at a time as their prefabs finish loading. Progress is copies filled over
	/// the total: 20 done plus 10 of the current pool, out of 50, gives 0.6. The counter also drops
	/// when a load is cancelled, so the loop ends once every pool has either started or been
	/// cancelled.
	/// </summary>
	IEnumerator LoadQueuedPools(Queue<ObjectPool> availableForLoad, ReferenceValue<int> poolsLeftToLoad, int totalInstancesToLoad) {
		int totalLoaded = 0;

		//loop until the last pool starts loading
		while(poolsLeftToLoad.Value > 0) {
			yield return 0;

			//if a ready for load pool exists, tell it to finish it's loading
			if(availableForLoad.Count > 0) {
				ObjectPool activePool = availableForLoad.Dequeue();

				poolsLeftToLoad.Value--;

				// The total is 0 when progress isn't tracked; this guard avoids dividing by it.
				if(totalInstancesToLoad > 0) {
					LoadPercent.Value = (float)totalLoaded/totalInstancesToLoad;
				}

				activePool.MultiFrameInitialize();

				while(activePool.LoadPercent < 1) {
					if(totalInstancesToLoad > 0) {
						LoadPercent.Value = (float)(totalLoaded+activePool.LoadedCount)/totalInstancesToLoad;
					}

					yield return 0;
				}

				// Adds the full startSize even if the pool already held some copies.
				totalLoaded += activePool.startSize;
			}
		}

		if(totalInstancesToLoad > 0) {
			LoadPercent.Value = 1;
		}
	}

	IEnumerator AsyncPrefabLoadAndInitialize(List<ObjectPool> pools, bool doLoadPercent) {
		int totalToLoad = 0;

		var poolsLeftToLoad = new ReferenceValue<int>(0);
		var availableForLoad = new Queue<ObjectPool>();

		int maxPerYield = 10;

		for(int i = 0;i < pools.Count;i++) {
			// Starts at most 10 prefab loads per frame. Since 0 % 10 is 0, the first load also
			// waits a frame.
			if(i%maxPerYield == 0) {
				yield return 0;
			}

			poolsLeftToLoad.Value++;

			if(doLoadPercent) {
				totalToLoad += pools[i].startSize;
			}

			// The counter is shared by reference, so the cancel callback can lower it after this
			// loop has finished.
			pools[i].AsyncPrefabLoad((pool)=>{
				availableForLoad.Enqueue(pool);
			},(pool)=>{
				poolsLeftToLoad.Value--;
			});
		}

		//start coroutine to trigger load when they are ready
		StartCoroutine(LoadQueuedPools(availableForLoad, poolsLeftToLoad, totalToLoad));
	}

	#endregion

	void Initialize() {
		if(!ObjectPoolEnabled) {
			return;
		}

		//iterate all Object Pools in the scene, and get their parent references
		ObjectPool[] allChildPools = GetComponentsInChildren<ObjectPool>();

		var availablePools = new List<ObjectPool>();

		//iterate each pool object and initialize it in it's parent reference cache
		for (int i = 0; i < allChildPools.Length; i++) {
			// Keyed by GameObject name. Dictionary.Add throws when two child pools share a name.
			_pools.Add(allChildPools[i].name, allChildPools[i]);

			if(allChildPools[i].InitializeOnLoad) {
				// Skips pools already loading or already filled.
				if(!allChildPools[i].InInitializeCall() && !allChildPools[i].Initialized()) {
					availablePools.Add(allChildPools[i]);
				}
			}
		}

		StartCoroutine(AsyncPrefabLoadAndInitialize(availablePools, true));
	}

	public void InitializeCategories(HashSet<string> categoryNames) 
	{

		var availablePools = (from kv in _pools
							  where categoryNames.Contains(kv.Value.Category) && !kv.Value.InInitializeCall() && !kv.Value.Initialized()
			          		  select kv.Value).ToList();

		StartCoroutine(AsyncPrefabLoadAndInitialize(availablePools, false));
	}

	public void TearDownCategories(HashSet<string> categoryNames) 
	{
		//iterate all Object Pools in the scene, and get their parent references
		foreach(var kv in _pools) {
			if(categoryNames.Contains(kv.Value.Category)) {
				// Passes false so assets are unloaded once after all pools, not once per pool.
				kv.Value.TearDown(false);
			}
		}

		Resources.UnloadUnusedAssets();
	}

	public void InitializeCategory(string categoryName) {
		HashSet<string> temp = new HashSet<string>();
		temp.Add(categoryName);
		InitializeCategories(temp);
	}

	public void TearDownCategory(string categoryName) {
		HashSet<string> temp = new HashSet<string>();
		temp.Add(categoryName);
		TearDownCategories(temp);
	}

	// initialize before any awake functions are called, but after basic unity initialization has occurred.
	protected override void Awake()
	{
		ProfilingHelper.BeginAwake("ObjectPoolManager");

		base.Awake();
		Initialize();

		ProfilingHelper.FinishAwake("ObjectPoolManager");
	}

/// <summary>
/// Keyed by prefab.name, so a different prefab with the same name gets the existing pool. A new
/// pool is filled synchronously.
/// </summary>
public ObjectPool GetPool(GameObject prefab, int startSize = 1)
	{
		ObjectPool pool = null;
		
		// if we don't have a cached version of the object pool, we need to add one
		if (!_pools.TryGetValue (prefab.name, out pool)) {
			// create an empty gameobject to add an ObjectPool component to
			// attach it to the object pool manager
			var go = new GameObject (prefab.name);
			go.transform.SetParent (this.transform);
			pool = go.AddComponent<ObjectPool>();
			
			pool.prefab = prefab;
			pool.startSize = startSize;

			//initialize our new pool to assure we always have objects ready
			pool.Initialize();

			// cache the pool object in our parent dictionary,
			// so it can be re-used later
			_pools.Add( prefab.name, pool );
		}
		
		// return the pool object to the caller
		return pool;
	}

	public ObjectPool GetPool( string prefabName, bool logErrorIfNotFound = true )
	{
		ObjectPool pool = null;
		
		if( !_pools.TryGetValue( prefabName, out pool ) ) {

			if(logErrorIfNotFound) {
				Log.Error("Failed to find pool: ["+prefabName+"]");
			}
		}
		
		// Null when not found, whether or not the error was logged.
		return pool;
	}

	public void StripAndSave( BoundAdjust boundAdjust = BoundAdjust.HighWaterAdjust )
	{
	}
	public void AddToRecycleOnLoadingScreenList( GameObject go)
    {
        RecycleOnLoadingScreenList.Add( go);
    }

    public void RecycleForLoadingScreen()
    {
        foreach( var go in RecycleOnLoadingScreenList)
        {
            // Destroyed entries are skipped. The list is cleared either way.
            if(go) go.Recycle();
        }
        RecycleOnLoadingScreenList.Clear();
    }
}

public static class ObjectPoolManagerExtension
{
	
	/// <summary>
	/// PooledObject caches its notify components, so one added later would miss callbacks without
	/// this refresh.
	/// </summary>
	public static T AddPooledComponent<T>(this GameObject go) where T : Component
	{
		// add the component
		T component = go.AddComponent<T>();

		// reinitialize the object pool to grab the new references
		PooledObject pooled = go.GetComponent<PooledObject>();
		if(pooled)
			pooled.RefreshPooledChildren();
		
		return component;
	}
	
	//No Arg Retrieve functions: just take a prefab and run with it!
	public static GameObject Retrieve(this GameObject prefab)
	{
		// With pooling off, a plain copy is made and no pool is created.
		if(ObjectPoolManager.ObjectPoolEnabled) {
			return ObjectPoolManager.Instance.GetPool(prefab).Retrieve();
		}
		
		return GameObject.Instantiate(prefab) as GameObject;
	}
	
	//Function to allow class code to retrieve resources by name
	// This allows us to serialize these components instead of GameObjects, but still instantiate them.
	public static GameObject Retrieve(string prefabName)
	{
		//by definition of this overload, we assume the pool is setup at design time (dev-time should be ok with an editor pass)
		//so we can trust that the referenced prefab can find it's pool -if we didn't do this, we would be using Retrieve all wrong.
		// With pooling off, no pool is set up: a plain copy of the pool's prefab is made.
		if(!ObjectPoolManager.ObjectPoolEnabled) {
			return Resources.Load<GameObject>("ObjectPoolPrefabs/" + prefabName).Retrieve();
		}
		return ObjectPoolManager.Instance.GetPool(prefabName).Retrieve();
	}
	
	//No need to call retrieve and then set parent and layer, we can just do all in one fell swoop!
	public static GameObject Retrieve(this GameObject parent, GameObject prefab, string layerName = "")
	{
		GameObject go = prefab.Retrieve();
		
		if(go != null)
		{
			// Keeps the local values restored at retrieval, now relative to the new parent.
			go.transform.SetParent(parent.transform, false);
			
			// An empty name leaves the layer unchanged.
			if(layerName != string.Empty)
			{
				go.layer = LayerMask.NameToLayer(layerName);
			}
		}
		
		return go;
	}
	
	public static GameObject Retrieve(this GameObject parent, GameObject prefab, Vector3 position, string layerName = "")
	{
		GameObject go = parent.Retrieve(prefab, layerName);
		
		if(go != null)
		{
			// Set after parenting, so this is a world position.
			go.transform.position = position;
		}
		
		return go;
	}
	
	//Extend transform functions for the Extend GameObject functions.
	public static GameObject Retrieve(this Transform parent, GameObject prefab, string layerName = "")
	{
		return parent.gameObject.Retrieve(prefab, layerName);
	}
	
	public static GameObject Retrieve(this Transform parent, GameObject prefab, Vector3 position, string layerName = "")
	{
		return parent.gameObject.Retrieve(prefab, position, layerName);
	}

	public static GameObject Retrieve(this Transform parent, GameObject prefab, Vector3 position, float scaleBy, string layerName = "")
	{
		var go = parent.gameObject.Retrieve(prefab, position, layerName);
		// Multiplies the restored local scale; 2 doubles it.
		go.transform.localScale *= scaleBy;
		return go;
	}
	
	
	//Now lets get these retrieve functions implemented for strings.
	// This allows us to serialize these "Retrieve" component classes instead of GameObject
	public static GameObject Retrieve(this GameObject parent, string prefab, string layerName = "")
	{
		GameObject go = Retrieve(prefab);
		
		go.transform.SetParent(parent.transform, false);
		
		if(layerName != string.Empty)
		{
			go.layer = LayerMask.NameToLayer(layerName);
		}
		return go;
	}
	
	public static GameObject Retrieve(this GameObject parent, string prefab, Vector3 position, string layerName = "")
	{
		GameObject go = parent.Retrieve(prefab, layerName);
		
		if(go != null)
		{
			go.transform.position = position;
		}
		
		return go;
	}
	
	//Extend transform functions for the Extend GameObject string retrieve functions.
	public static GameObject Retrieve(this Transform parent, string prefab, string layerName = "")
	{
		return parent.gameObject.Retrieve(prefab, layerName);
	}
	
	public static GameObject Retrieve(this Transform parent, string prefab, Vector3 position, string layerName = "")
	{
		return parent.gameObject.Retrieve(prefab, position, layerName);
	}

	public static GameObject Retrieve(this Transform parent, string prefab, Vector3 position, float scaleBy, string layerName = "")
	{
		var go = parent.gameObject.Retrieve(prefab, position, layerName);
		go.transform.localScale *= scaleBy;
		return go;
	}

}
