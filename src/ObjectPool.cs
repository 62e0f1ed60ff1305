using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Object pool per item we want to pool
/// </summary>
public class ObjectPool : MonoBehaviour
{
	[Config("Max Object Pool Instantiate Time Per Frame.")]
	public static float MaxInstantiateTimePerFrame = 0.01f; //10ms assumes we are running at 100fps

	private const float MaxSizeImpact = 10f;

	public string Category;

	public GameObject prefab;

	public bool InitializeOnLoad = true;

	public string pathIfPrefabNull = "ObjectPoolPrefabs";

	public int startSize = 1;

	public int warnSize = 100;

	bool wasResourceLoaded;

	[NonSerialized] 
	private List<PooledObject> _instances;

	int _highWaterMark = 1;

	[SerializeField]
	float _totalSizeImpact = 1f;

	/// <summary>
	/// Seconds to whole milliseconds, truncated: 0.01 gives 10. A budget under 0.001 gives 0, so
	/// the fill loop yields after every copy.
	/// </summary>
	public static long MaxInstantiateTimePerFrameMilliseconds {get{ return (long)(MaxInstantiateTimePerFrame*1000); } }

	//logic properties
	public int Size { get { return _instances.Count; } }
	public int InstanceCount { get { return _instances == null ? 0 : _instances.Count;} }

	public float LoadPercent { get; private set; }
	/// <summary>
	/// Estimate from the fraction filled. For example, startSize 20 at LoadPercent 0.5 gives 10.
	/// </summary>
	public int LoadedCount { get { return (int)(startSize*LoadPercent); } }

	public bool Initialized() {
		// True once the list holds at least startSize copies. Growing past startSize keeps it
		// true.
		return !(_instances == null || _instances.Count < startSize);
	}

	public int ActiveCount {
		get {
			return _activeCount;
		}
		set {
			_activeCount = value;
			// The high water mark only rises. It records the most copies out at once, which
			// StartSizeToHighWater uses.
			_highWaterMark = Mathf.Max(_activeCount,_highWaterMark);
		}
	}

	private bool hadPrefabOnAwake;

	[NonSerialized]
	public Vector3 LocalPosition;
	
	[NonSerialized]
	public Quaternion LocalRotation;
	
	[NonSerialized]
	public Vector3 LocalScale;

	int _activeCount;

	void Awake()
	{
		hadPrefabOnAwake = prefab != null;
	}

	void CacheTransform(Transform target) {
		LocalPosition = target.localPosition;
		LocalRotation = target.localRotation;
		LocalScale = target.localScale;
	}

	/// <summary>
	/// Returns true only when it tried a Resources load here. The flag is set even on failure, so
	/// TearDown later drops the prefab reference.
	/// </summary>
	bool InitializePrefabFromResourcesIfNeeded() {
		if(prefab == null) {
			wasResourceLoaded = true;
			prefab = Resources.Load<GameObject>(pathIfPrefabNull + "/" + name);

			if(prefab == null){
				Debug.LogError("Failed to load: "+name);
			}
			
			return prefab != null;
		}

		return false;
	}

	PooledObject InstantiateNewPooledObject () {
		GameObject GObject = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		var Object = GObject.GetOrAddComponent<PooledObject>();
		
		// Every Retrieve restores these local values, so they come from the first copy made.
		if (_instances.Count == 0) {
			// this is the first object, cache the local transform values
			// so we can restore the instance to this state when retrieving it later
			CacheTransform(Object.transform);
		}
		
		//make sure new object has necessary references and add it to the pool
		Object.Initialize(this);
		
		return Object;
	}

	/// <summary>
	/// Fills the pool synchronously in this frame. It also aborts any async load or multi-frame
	/// fill, which fires that load's cancel callback.
	/// </summary>
	public void Initialize () {
		//Stop further initialization
		CancelInitialize();

		if (_instances == null || _instances.Count == 0) {
			//allocate the pool in memory, so we can use it
			_instances = new List<PooledObject>(startSize);
		}

		InitializePrefabFromResourcesIfNeeded();
		
		for (int i = _instances.Count; i < startSize; i++) {
			_instances.Add(InstantiateNewPooledObject());
		}

		LoadPercent = 1;
	}

	Coroutine _initialize = null;

	Action<ObjectPool> onCancelAction;

	public bool InInitializeCall() {
		return _initialize != null;
	}

	/// <summary>
	/// When the prefab is already set, onCompleteAction runs inside this call rather than on a
	/// later frame.
	/// </summary>
	public void AsyncPrefabLoad(Action<ObjectPool> onCompleteAction, Action<ObjectPool> aOnCancelAction)
	{
		CancelInitialize(); //possibly abort any previous initialize
		onCancelAction = aOnCancelAction;
		
		if (prefab == null) {
			var result = Resources.LoadAsync<GameObject>(pathIfPrefabNull +"/" + name);
			_initialize = StartCoroutine(WatchLoadRequest(result, onCompleteAction));
		}
		else {
			onCompleteAction(this);
		}
	}

	//allow prefab pool initializations to be cancelled for various reasons (scene load for example)
	void CancelInitialize()
	{
		if(_initialize != null) {
			//first abort the initialize coroutine
			StopCoroutine(_initialize);
			_initialize = null;

			//then call the cancel function
			CallOnCancel();
		}
		else {
			//there was no initialize running, so just clear out the cancel function
			onCancelAction = null;
		}
	}

	// call cancel function and clear out accordingly
	void CallOnCancel() {
		var action = onCancelAction;
		onCancelAction = null; //clear before call, to avoid regressive calls.
		if(action != null) action(this);
	}

	IEnumerator WatchLoadRequest(ResourceRequest result, Action<ObjectPool> onCompleteAction)
	{
		while(!result.isDone) yield return 0;

		wasResourceLoaded = true;
		prefab = result.asset as GameObject;
		// Cleared before the callbacks run, so MultiFrameInitialize can start from them; it
		// refuses while _initialize is set.
		_initialize = null;

		if(prefab == null) {
			Debug.LogError("Failed to load: "+name);
			CallOnCancel();
		}
		else {
			onCancelAction = null;
			onCompleteAction(this);
		}
	}

	/// <summary>
	/// Starts only when nothing is loading or filling and the pool is short of startSize.
	/// </summary>
	public void MultiFrameInitialize() {
		if (_initialize == null) {
			if (_instances == null || _instances.Count < startSize) {
				Coroutine routine = StartCoroutine(MultiFrameInitializeCoroutine());
				// A fill that completes within this call has already finished, so keep no handle.
				if (!Initialized()) _initialize = routine;
			}
		}
	}

	private IEnumerator MultiFrameInitializeCoroutine() {
		// This function should only be invoked by 'MultiFrameInitialize' method.
		// 'MultiFrameInitialize' acts as an interface that ensures that this method will not execute unless absolutely required.
		if (_initialize != null) yield break;

		if (_instances == null || _instances.Count == 0) {
			//allocate the pool in memory, so we can use it
			_instances = new List<PooledObject>(startSize);
		}

		var timer = new Stopwatch();
		var thresholdTime = MaxInstantiateTimePerFrameMilliseconds;

		// A synchronous Resources load gets a frame of its own before instantiation begins.
		if (InitializePrefabFromResourcesIfNeeded()) 
			yield return null;

		timer.Start();

		for (int i = _instances.Count; i < startSize; i++) {
			_instances.Add(InstantiateNewPooledObject());
			LoadPercent = (float)_instances.Count / (float)startSize;

			// Keeps instantiating until the frame budget is used up, then yields and restarts the
			// timer. At least one copy is made per frame. With 10ms and 3ms per copy, it yields
			// after the fourth.
			if (i > startSize || timer.ElapsedMilliseconds < thresholdTime) continue;

		    //Heat, Pause, and Wait
		    timer.Reset();
		    yield return 0;
		    timer.Start();
		}

		timer.Stop();
		LoadPercent = 1;
		_initialize = null;
	}

	public void ExpandStartSize(){
		_totalSizeImpact = 1;
		// Raises startSize to the current size and never lowers it. It also resets the damping
		// count.
		startSize = Mathf.Max(startSize, Size);
	}

	public void ExpandStartSizeIncrementally() {
		_totalSizeImpact++;
		// Moves startSize part of the way toward Size, damped more with each call and capped at a
		// tenth of the gap. From 10 toward 30: impact 2 gives 20, then impact 3 gives 23. It can
		// also move down.
		startSize = startSize + Mathf.RoundToInt((Size - startSize)/Mathf.Min(_totalSizeImpact,MaxSizeImpact));
	}

	public void StartSizeToHighWater(){
		_totalSizeImpact = 1;
		// Can lower startSize if fewer copies were ever out at once.
		startSize = _highWaterMark;
	}

	public void StartSizeToHighWaterIncrementally() {
		_totalSizeImpact++;
		startSize = startSize + Mathf.RoundToInt((_highWaterMark - startSize)/Mathf.Min(_totalSizeImpact,MaxSizeImpact));
	}

	/// <summary>
	/// Destroys the instances created by this pool. 
	/// </summary>
	/// <returns>true if there are still active instances</returns>
	bool TearDownInstancesList () {
		if (_instances == null) return false;
		
		//to tear down the prefab, we need to check all instances generated,
		//destroying them if they are inactive, and returning true if at least one is active when we're done
		bool someActive = false;
		
		for (int i = 0; i < _instances.Count; i ++) {
			// Disassociating first makes each copy's OnDestroy return early, so this list isn't
			// modified while the loop walks it. Active copies stay in the scene without a pool.
			_instances[i].DisassociateParentPool(); //disassociate the instance from the pool so OnDestroy doesn't worry about tear down
			if (!_instances[i].Active) {
				DestroyImmediate(_instances[i].gameObject);
			}
			else {
				someActive = true;
			}
		}

		//null it out on the way out
		_instances = null;
		return someActive;
	}

	public void TearDown (bool unloadUnusedAssets = true)
	{
		// Static, so it is shared by all pools while this teardown runs.
		IsTearDown = true;

		CancelInitialize();

		LoadPercent = 0;

		TearDownInstancesList();
		
		// if we loaded the resource, null it out so it can get GC'd
		if (wasResourceLoaded) {
			// Only a prefab this pool loaded is dropped; an assigned one is kept.
			prefab = null;

			// if require, unload up any asset the main thread isn't actively referencing
			if (unloadUnusedAssets) {
				Resources.UnloadUnusedAssets();
			}
		}

		IsTearDown = false;
    }

    //allow our pool objects to restore to their default state
    // this is needed because references to the original prefab can be lost during the serialization process
    // we want to restore them after the save process is complete, so they are ready to go next time they are needed
    public void PrepareToSave() {
		// A prefab set after Awake is parked and cleared for the save. One present at Awake stays.
		if (!hadPrefabOnAwake) {
			parkedPrefabForSave = prefab;
			prefab = null;
		}

    	// Requires the instance list to exist. Copies under the pool move to the scene root;
    	// RestoreAfterSave reparents any copy found at the root.
    	for (int i = 0; i < _instances.Count; i++) {
    		if (_instances[i].transform.parent == transform) {
    			// keep the world position
    			_instances[i].transform.SetParent( null, true );
    		}
    	}
    }

    public void RestoreAfterSave() {
		if (!hadPrefabOnAwake) {
			prefab = parkedPrefabForSave;
		}

    	for (int i = 0; i < _instances.Count; i++) {
    		if (_instances[i].transform.parent == null) {
    			// keep the world position
    			_instances[i].transform.SetParent(transform, true);
    		}
    	}
    }

	public GameObject Retrieve() {
		// Always tops up synchronously first, cancelling any pending async load or multi-frame
		// fill.
		Initialize();

		PooledObject obj = null;

		// Linear scan; the first idle copy wins.
		int index = _instances.FindIndex( item => !item.Active );

		if (index >= 0) {
			obj = _instances[index];
		}
		else {
			obj = InstantiateNewPooledObject();
			_instances.Add(obj);

			// Only warns. The pool keeps growing with no cap.
			if (_instances.Count > warnSize) {
				Log.Warning("Object Pool exceeds warn size! ["+prefab.name+"] => ("+Size+" > "+warnSize+")");
			}
		}

		obj.Retrieve();

		return obj.gameObject;
	} 

	GameObject parkedPrefabForSave;

	/// <summary>
	/// Called from PooledObject.OnDestroy so the list stops holding destroyed copies.
	/// </summary>
	public void RemovePooledObject( PooledObject destroyedObject ) {
		if(_instances != null)		
			_instances.Remove( destroyedObject );
	}

	public static bool IsTearDown;
}
