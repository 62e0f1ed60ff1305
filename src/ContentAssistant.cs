/*
 * Loads Unity Resources assets by a "CategoryName/resourceName" path, caches them, and hands out
 * instances, either freshly instantiated or retrieved from a pool. NameToCategory maps a bare
 * resource name to its category, so the overloads that take only a key can build the path. The
 * synchronous and asynchronous loaders share _resourcesCache and asyncLoadState. A synchronous
 * load for a path that is still loading asynchronously cancels that load and passes its result to
 * the waiting callbacks. Awake rebuilds the chip, block and under lookups from ResourceTypes when
 * the serialized copies are empty. A messenger event triggers FreeMemory, which empties the cache
 * and unloads unused assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Newtonsoft.Json;
using SharedCore;
using UnityEngine;

[Prefab]
public class ContentAssistant : MonoService<ContentAssistant>
{
    /// <summary>
    /// Keyed by the full load path. Only successful loads are stored, so a failed path is tried
    /// again on the next request.
    /// </summary>
    private Dictionary<string, UnityEngine.Object> _resourcesCache = new Dictionary<string, UnityEngine.Object>();
    private Dictionary<ResourceCategory, string> _resourceCategoryStrings = new Dictionary<ResourceCategory, string>();

    /// <summary>
    /// Caps how many finished async requests may run their callbacks in one frame. The shared
    /// counter below is reset in Update.
    /// </summary>
    private const int MaxAsyncLoadRequestsToResolvePerFrame = 8;
    private static int asyncLoadsCompleteThisFrame = 0;

    /// <summary>
    /// One entry per path still loading. onComplete is a multicast delegate that collects every
    /// caller asking for the same path.
    /// </summary>
    private class AsyncLoadState
    {
        public Coroutine coroutine;
        public Action<UnityEngine.Object> onComplete;
    }

    private Dictionary<string, AsyncLoadState> asyncLoadState = new Dictionary<string, AsyncLoadState>();

    /// <summary>
    /// Holds the most recent instance. InitializeLoadedItem and the position and rotation overloads
    /// act on this field, so each instantiate must be followed directly by its initialisation.
    /// </summary>
    private GameObject _zObj;

    [NonSerialized] 
    public bool profileContentAssistant = false;
    
	/// <summary>
	/// Seconds; compared against elapsed realtime in the profiling blocks.
	/// </summary>
	public float profileLogThreshold = 0.01f;
    
	[SerializeField] 
    StringToChip _chipByType;

    [SerializeField]
    IntToChip _chipById;

    [SerializeField]
    StringToBlock _blockById;

    [SerializeField]
    StringToUnder _underById;

    [SerializeField] 
    StringToCatergoryType _nameToCategory;

    public Dictionary<string, Chip> ChipByType
    {
        get { return _chipByType; }
        // The setter replaces the wrapper's inner dictionary rather than the serialized wrapper
        // itself.
        private set { _chipByType.dictionary = value; }
    }

    public Dictionary<int, Chip> ChipById
    {
        get { return _chipById; }
        private set { _chipById.dictionary = value; }
    }

    public Dictionary<string, IBlock> BlockById
    {
        get { return _blockById; }
        private set { _blockById.dictionary = value; }
    }

    public Dictionary<string, Under> UnderById
    {
        get { return _underById; }
        private set { _underById.dictionary = value; }
    }

    [SerializeField]
    public TypeToListOfComponents ResourceTypes;

	
    // resourcename to category
    public Dictionary<string, ResourceCategory> NameToCategory
    {
        get { return _nameToCategory; }
        private set { _nameToCategory.dictionary = value; }
    }


    protected override void Awake()
    {
        ProfilingHelper.BeginAwake("ContentAssistant");
        base.Awake();
        // The lookups are built before the category-name cache is filled; LoadResource fills any
        // missing category names itself.
        CreateDictionaries();

        // Caches the names of enum values 0 to 28 so later loads skip ToString. Any value outside
        // that range is added on its first use in LoadResource or LoadResourceAsync.
        int len = 29;
        for (int i = 0; i < len; i++) {
            ResourceCategory category = (ResourceCategory)i;
            _resourceCategoryStrings[category] = category.ToString();
        }
        ProfilingHelper.FinishAwake("ContentAssistant");
    }

    void OnEnable()
    {
        // This subscription is paired with the removal in OnDisable, so a disabled assistant does
        // not react to dealloc requests.
        Messenger.AddListener<Action>(ResourceEvents.OnRequestMemoryDealloc, FreeMemory);
    }

    void OnDisable()
    {
        Messenger.RemoveListener<Action>(ResourceEvents.OnRequestMemoryDealloc, FreeMemory);
    }

    /// <summary>
    /// Each lookup is rebuilt only when it is null or empty, so data serialized in the editor is
    /// kept as is.
    /// </summary>
    void CreateDictionaries()
    {
        float time = 0.0f;
        DateTime t = DateTime.Now;
        if (profileContentAssistant)
        {
            time = Time.realtimeSinceStartup;
        }

        if ((NameToCategory == null) || NameToCategory.Count == 0)
        {
            if (NameToCategory == null)
            {
                NameToCategory = new Dictionary<string, ResourceCategory>();
            }

            Log.Error(this, "Update Content Assistant in the editor and hit apply");
            FillNamesDictionary();
        }

        if ((ResourceTypes == null) || (ResourceTypes.Value == null) || (ResourceTypes.Value.Count == 0))
        {
            if (ResourceTypes == null)
            {
                ResourceTypes = new TypeToListOfComponents();
            }

            if (ResourceTypes.Value == null)
            {
                ResourceTypes.Value = new Dictionary<Type, List<KeyValuePair<string, ResourceCategory>>>();
            }

            Log.Error(this, "Update Content Assistant in the editor and hit apply");
            FillTypesDictionary();
        }

        if ((ChipById == null) || (ChipByType == null) || (ChipById.Count == 0) || (ChipByType.Count == 0))
        {
            if (ChipById == null)
            {
                ChipById = new Dictionary<int, Chip>();
            }

            if (ChipByType == null)
            {
                ChipByType = new Dictionary<string, Chip>();
            }

            // Both chip tables are cleared even when only one was empty, so they are always
            // rebuilt from the same set of chips.
            ChipByType.Clear();
            ChipById.Clear();
            var chips = GetResourcesWithComponent<Chip>();
            foreach (var chip in chips)
            {
                // Uses Unity's object-to-bool conversion, so destroyed objects are skipped as well
                // as null ones.
                if(chip == false)
                {
                    Log.Error(this, " found chip equal to null ");
                    continue;
                }
                if (ChipByType.ContainsKey(chip.chipType))
                {
                    // The first chip of each chipType wins in ChipByType.
                    continue; //We can ignore if we already have a chip of that type
                }
                ChipByType[chip.chipType] = chip;
                // In ChipById a later chip overwrites an earlier one with the same PowerId. The
                // error is logged only for PowerId above zero; for example, two chips with PowerId
                // 0 give no error and the second is kept.
                if (_chipById.dictionary.ContainsKey(chip.PowerId) && chip.PowerId > 0)
                {
                    Log.Error(this, "The chip '" + chip.chipType + "' aka '" + chip.name + "' has the same powerId '" + chip.PowerId + "' as [" + _chipById.dictionary[chip.PowerId].name + "]. Make it unique");
                }
                _chipById.dictionary[chip.PowerId] = chip;
            }
        }


        if ((BlockById == null) || (BlockById.Count == 0))
        {
            if (BlockById == null)
            {
                BlockById = new Dictionary<string, IBlock>();
            }

            BlockById.Clear();

            var blocks = GetResourcesWithComponent<IBlock>();
            foreach (var block in blocks)
            {
                // Keyed by asset name; a later block with the same name replaces the earlier one.
                BlockById[block.name] = block;
            }
        }

        if ((UnderById == null) || (UnderById.Count == 0))
        {
            if (UnderById == null)
            {
                UnderById = new Dictionary<string, Under>();
            }

            UnderById.Clear();

            var unders = GetResourcesWithComponent<Under>();
            foreach (var under in unders)
            {
                UnderById[under.name] = under;
            }
        }

        if (profileContentAssistant)
        {
            time = Time.realtimeSinceStartup - time;
            if (time >= profileLogThreshold)
            {
            }
        }
    }

    /// <summary>
    /// Nulling the lookups makes CreateDictionaries treat each one as missing and rebuild it.
    /// </summary>
    public void FillAllDictionaries()
    {
        NameToCategory = null;
        ResourceTypes = null;
        UnderById = null;
        BlockById = null;
        ChipById = null;
        CreateDictionaries();
        FillNamesDictionary();
        FillTypesDictionary();
    }

    public void FillNamesDictionary()
    {
    }

    public void FillTypesDictionary()
    {
    }

    /// <summary>
    /// Creates the list for a type on first use. Repeated name and category pairs are appended
    /// again and are not merged.
    /// </summary>
    void AddToResourceDictionary(Type type, ResourceCategory category, string name)
    {
        if (ResourceTypes.Value.ContainsKey(type) == false)
        {
            ResourceTypes.Value[type] = new List<KeyValuePair<string, ResourceCategory>>();
        }

        var pair = new KeyValuePair<string, ResourceCategory>(name, category);

        ResourceTypes.Value[type].Add(pair);
    }

    /// <summary>
    /// TypeNameHandling.All writes .NET type names into the JSON, so deserialising recreates the
    /// concrete types instead of generic JSON objects.
    /// </summary>
    static readonly JsonSerializerSettings TypedJson = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

    /// <summary>
    /// Serialises obj to JSON with type names, encodes it as UTF-8 and returns it as Base64.
    /// StringToObject is the reverse.
    /// </summary>
    public string ObjectToString(object obj)
    {
        float time = 0.0f;
        DateTime t = DateTime.Now;
        if (profileContentAssistant)
        {
            t = DateTime.Now;
            time = Time.realtimeSinceStartup;
        }

        using (var ms = new MemoryStream())
        {
            // JSON that records the types stands in for BinaryFormatter (gone from .NET).
            var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, TypedJson));
            ms.Write(json, 0, json.Length);

            if (profileContentAssistant)
            {
                time = Time.realtimeSinceStartup - time;
                if (time > profileLogThreshold)
                {
                }
            }

            return Convert.ToBase64String(ms.ToArray());
        }
    }

    /// <summary>
    /// Decodes Base64 to bytes, reads them back as UTF-8 JSON and rebuilds the object with its
    /// recorded types. Invalid Base64 throws a FormatException.
    /// </summary>
    public object StringToObject(string base64String)
    {
        float time = 0.0f;
        DateTime t = DateTime.Now;
        if (profileContentAssistant)
        {
            t = DateTime.Now;
            time = Time.realtimeSinceStartup;
        }

        var bytes = Convert.FromBase64String(base64String);
        using (var ms = new MemoryStream(bytes, 0, bytes.Length))
        {
            ms.Write(bytes, 0, bytes.Length);
            ms.Position = 0;
            if (profileContentAssistant)
            {
                time = Time.realtimeSinceStartup - time;
                if (time > profileLogThreshold)
                {
                }
            }

            return JsonConvert.DeserializeObject(new StreamReader(ms).ReadToEnd(), TypedJson);
        }
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not in
    /// ResourceCategory.
    /// </summary>
    ResourceCategory StringToCategory(string text)
    {
        return (ResourceCategory)Enum.Parse(typeof(ResourceCategory), text);
    }


    // ReSharper disable once UnusedMember.Local
    static void ConvertParticleSystems()
    {
    }

    /// <summary>
    /// Returns false both for unknown names and for names registered under another category.
    /// </summary>
    public bool HasItem(ResourceCategory category, string key)
    {
        if (NameToCategory.ContainsKey(key))
        {
            return NameToCategory[key] == category;
        }

        return false;
    }

    /// <summary>
    /// Throws for unknown names. Every key-only GetItem and GetPooledItem overload passes through
    /// here.
    /// </summary>
    public ResourceCategory GetCategory(string resourceName)
    {
        if (!NameToCategory.ContainsKey(resourceName))
        {
            throw new Exception("Missing key" + resourceName);
        }
        return NameToCategory[resourceName];
    }

    // ReSharper disable once UnusedMember.Global
    public List<string> GetResourceNamesByCategory(string category)
    {
        var resourceCategoy = StringToCategory(category);
        return GetResourceNamesByCategory(resourceCategoy);
    }

    // ReSharper disable once UnusedMember.Global
    public List<string> GetResourceNamesByCategory(ResourceCategory category)
    {
        var list = new List<string>();
        foreach (KeyValuePair<string, ResourceCategory> name in NameToCategory)
        {
            if (name.Value == category)
            {
                list.Add(name.Key);
            }
        }

        return list;
    }

    /// <summary>
    /// Builds the path as category name plus "/" plus resourceName, for example "Chips/Red" for a
    /// category named Chips. A cache hit returns at once. On a miss, any async load in flight for
    /// the same path is stopped and removed, and the asset is loaded synchronously. The async
    /// load's waiting callbacks then receive the loaded asset, or null on failure. Returns null
    /// when the asset cannot be loaded.
    /// </summary>
    public T LoadResource<T>(ResourceCategory resourceType, string resourceName) where T : UnityEngine.Object
    {
        ProfilingHelper.StartEvent("LoadResource " + resourceName);

        if (!_resourceCategoryStrings.ContainsKey(resourceType)) {
            _resourceCategoryStrings[resourceType] = resourceType.ToString();
        }
        string resourceTypeName = _resourceCategoryStrings[resourceType];
        
        float time = 0.0f;
        DateTime t = DateTime.Now;
        if (profileContentAssistant)
        {
            time = Time.realtimeSinceStartup;
            if (resourceName.Contains("Region"))
            {
            }
        }

        var loadStr = resourceTypeName + "/" + resourceName;

        UnityEngine.Object cachedResource = null;
        if (!_resourcesCache.TryGetValue(loadStr, out cachedResource))
        {
            AsyncLoadState state = null;
            if (asyncLoadState.TryGetValue(loadStr, out state)) {
                StopCoroutine(state.coroutine);
                asyncLoadState.Remove(loadStr);
            }

            // Only successful loads are cached, so a missing asset logs a warning on every call.
            cachedResource = Resources.Load<T>(loadStr);
            if (cachedResource)
            {
                _resourcesCache.Add(loadStr, cachedResource);
                state?.onComplete?.Invoke(cachedResource);
                if (profileContentAssistant)
                {
                    time = Time.realtimeSinceStartup - time;
                    if (time > profileLogThreshold)
                    {
                    }
                }
                ProfilingHelper.FinishEvent("LoadResource " + resourceName, true, false, ProfilingHelper.VerboseLevel.DEBUG);
                return (T)cachedResource;
            }
            else
            {
                Log.Warning(this, "Can't load resource name: " + resourceName + " category: " + resourceTypeName + " type: " + typeof(T));
                state?.onComplete?.Invoke(null);
            }
            if (profileContentAssistant)
            {
                time = Time.realtimeSinceStartup - time;
                if (time > profileLogThreshold)
                {
                }
            }

            ProfilingHelper.FinishEvent("LoadResource " + resourceName, true, false, ProfilingHelper.VerboseLevel.DEBUG);
            return null;
        }
        else
        {
            ProfilingHelper.FinishEvent("LoadResource " + resourceName, true, false, ProfilingHelper.VerboseLevel.DEBUG);
            return (T)cachedResource;
        }
    }

    /// <summary>
    /// A cached asset calls onComplete immediately and synchronously. Otherwise one request per
    /// path is started, and later callers for that path join its onComplete. Only the first
    /// caller's priority is applied to the request.
    /// </summary>
    public void LoadResourceAsync(ResourceCategory resourceType, string resourceName, Action<UnityEngine.Object> onComplete, int priority = 0) {
        if (!_resourceCategoryStrings.ContainsKey(resourceType)) {
            _resourceCategoryStrings[resourceType] = resourceType.ToString();
        }
        string resourceTypeName = _resourceCategoryStrings[resourceType];

        string loadStr = resourceTypeName + "/" + resourceName;

        UnityEngine.Object cachedResource = null;
        if (!_resourcesCache.TryGetValue(loadStr, out cachedResource)) 
        {
            AsyncLoadState state = null;
            if (!asyncLoadState.TryGetValue(loadStr, out state)) 
            {
                var result = Resources.LoadAsync(loadStr);
                result.priority = priority;
                state = new AsyncLoadState {
                    onComplete = onComplete
                };
                asyncLoadState.Add(loadStr, state);
                state.coroutine = StartCoroutine(WatchLoadRequest(result, loadStr, state));
            }
            else
            {
                state.onComplete += onComplete;
            }
        }
        else onComplete?.Invoke(cachedResource);
    }

    /// <summary>
    /// Waits one frame, then until the request is done, then one more frame. After that it joins
    /// the per-frame throttle: the counter rises on every attempt, and a coroutine whose increment
    /// passes the cap waits for the next frame. Example: ten loads finish together; eight proceed,
    /// and the ninth and tenth see 9 and 10, wait, then get 1 and 2 after Update resets the
    /// counter.
    /// </summary>
    private IEnumerator WatchLoadRequest(ResourceRequest result, string key, AsyncLoadState state) 
    {
        yield return null;
        while (!result.isDone) yield return null;
        yield return null;
        while ((asyncLoadsCompleteThisFrame = asyncLoadsCompleteThisFrame + 1) > MaxAsyncLoadRequestsToResolvePerFrame) yield return null;

        // A failed load is logged but not cached. Its callbacks still run and receive null.
        if (result.asset) 
        {
            _resourcesCache.Add(key, result.asset);
        } 
        else 
        {
            Log.Error("ContentAssistant Failed to load: [" + key + "]");
        }

        // The state is cleared and removed before the callbacks run. A callback that asks for the
        // same path then finds it in the cache, or, after a failure, starts a fresh request
        // instead of joining finished state.
        Action<UnityEngine.Object> onComplete = state.onComplete;
        state.coroutine = null;
        state.onComplete = null;
        asyncLoadState.Remove(key);

        onComplete?.Invoke(result.asset);
    }

    /// <summary>
    /// Resets the throttle counter. The coroutines waiting on yield return null resume after
    /// Update, so each frame they count from zero.
    /// </summary>
    void Update() 
    {
        asyncLoadsCompleteThisFrame = 0;
    }

    public GameObject GetPrefab(ResourceCategory category, string key)
    {
        return LoadResource<GameObject>(category, key);
    }
    /// <summary>
    /// Loads every prefab registered for T in ResourceTypes synchronously, through the cache, and
    /// collects its T component. Prefabs that fail to load are skipped, and the same component is
    /// added only once. When T is not registered, an error is logged and the list is empty.
    /// </summary>
    public List<T> GetResourcesWithComponent<T>() where T : Component
    {
        var resources = new List<T>();
        if (ResourceTypes.Value.ContainsKey(typeof(T)))
        {
            var resourceNames = ResourceTypes.Value[typeof(T)];
            foreach (var name in resourceNames)
            {
                var gameObject = LoadResource<GameObject>(name.Value, name.Key);
                if (gameObject == null)
                {
                    continue;
                }

                var res = gameObject.GetComponent<T>();
                if (!resources.Contains(res))
                {
                    resources.Add(res);
                }
            }
        }
        else
        {
            Log.Error(this, "Cannot find " + typeof(T) + "type");
        }
        return resources;
    }

    public T GetItem<T>(ResourceCategory category, string key, Transform parent = null) where T : Component
    {
        return GetItem(category, key, parent).GetComponent<T>();
    }

    /// <summary>
    /// Logs an error in addition to LoadResource's warning, and returns null on failure.
    /// </summary>
    GameObject GetLoadedItem(ResourceCategory category, string key) {
        GameObject prefab = LoadResource<GameObject>(category, key);

        if (!prefab) {
            Log.Error(this, "Cannot load resource: " + key + " category: " + category);
            return null;
        }

        return prefab;
    }

    /// <summary>
    /// Casts the loaded object to GameObject, so every asset requested this way must be a
    /// GameObject.
    /// </summary>
    public void GetLoadedItemAsync(ResourceCategory category, string key, Action<GameObject> onLoadComplete, int priority = 0) {
        LoadResourceAsync(category, key, item => onLoadComplete?.Invoke((GameObject)item), priority);
    }

    /// <summary>
    /// Renames the instance to the key, dropping Unity's "(Clone)" suffix. SetParent keeps the
    /// world transform by default, which would change localScale, so the prefab's local scale is
    /// put back afterwards.
    /// </summary>
    void InitializeLoadedItem(string key, Transform parent) {
        _zObj.name = key;
        
        if (parent) {
            var originalScale = _zObj.transform.localScale;
            _zObj.transform.SetParent(parent);
            _zObj.transform.localScale = originalScale;
        }
    }

    /// <summary>
    /// The callback receives the new instance, or null when the prefab failed to load.
    /// </summary>
    public void GetItemAsync(ResourceCategory category, string key, Transform parent, Action<GameObject> onLoadComplete, int priority = 0) {
        GetLoadedItemAsync(category, key, go => {
            if (go != null) {
                _zObj = Instantiate(go);
                InitializeLoadedItem(key, parent);
            }
            onLoadComplete?.Invoke(go == null ? null : _zObj);
        }, priority);
    }

    /// <summary>
    /// Loads the prefab, through the cache, instantiates it and names and parents it. Returns null
    /// when the load fails.
    /// </summary>
    public GameObject GetItem(ResourceCategory category, string key, Transform parent = null)
    {
        ProfilingHelper.StartEvent("GetItem " + key);

        float time = Time.realtimeSinceStartup;
        DateTime t = DateTime.Now;

        GameObject originalObj = GetLoadedItem(category, key);
        if (originalObj == null)
        {
            return null;
        }

        _zObj = Instantiate(originalObj);
        InitializeLoadedItem(key, parent);

		if (profileContentAssistant)
		{
			time = Time.realtimeSinceStartup - time;
			if (time > profileLogThreshold)
			{
			}
		}

        ProfilingHelper.FinishEvent("GetItem " + key, true, false, ProfilingHelper.VerboseLevel.DEBUG);

        return _zObj;
    }

    /// <summary>
    /// Takes an instance from an existing pool registered under the key. When there is none, the
    /// prefab is loaded and Retrieve is called on it. The result is then named and parented like a
    /// fresh instance.
    /// </summary>
    public GameObject GetPooledItem(ResourceCategory category, string key, Transform parent = null)
    {
        ProfilingHelper.StartEvent("GetPooledItem " + key);

        float time = Time.realtimeSinceStartup;
        DateTime t = DateTime.Now;

        var pool = MonoService<ObjectPoolManager>.Instance.GetPool(key, false);
        if (pool != null)
        {
            _zObj = pool.Retrieve();
        }
        else
        {
            GameObject originalObj = GetLoadedItem(category, key);

            _zObj = originalObj.Retrieve();
        }

        InitializeLoadedItem(key, parent);

		if (profileContentAssistant)
		{
			time = Time.realtimeSinceStartup - time;
			if (time > profileLogThreshold)
			{
			}
		}

        ProfilingHelper.FinishEvent("GetPooledItem " + key, true, false, ProfilingHelper.VerboseLevel.DEBUG);
        return _zObj;
    }

    public T GetItem<T>(string key, Transform parent = null) where T : Component
    {
        return GetItem(key, parent).GetComponent<T>();
    }

    /// <summary>
    /// The category comes from NameToCategory, so an unregistered key throws in GetCategory.
    /// </summary>
    public GameObject GetItem(string key, Transform parent = null)
    {
        ResourceCategory category = GetCategory(key);
        var item = GetItem(category, key, parent);

        return item;
    }

    public T GetPooledItem<T>(string key, Transform parent = null) where T : Component
    {
        return GetPooledItem(key, parent).GetComponent<T>();
    }

    public GameObject GetPooledItem(string key, Transform parent = null)
    {
        ResourceCategory category = GetCategory(key);
        var item = GetPooledItem(category, key, parent);

        return item;
    }

    public T GetItem<T>(string key, Vector3 position) where T : Component
    {
        return GetItem(key, position).GetComponent<T>();
    }

    public GameObject GetItem(string key, Vector3 position)
    {
        ResourceCategory category = GetCategory(key);

        return GetItem(category, key, position);
    }

    /// <summary>
    /// The world position is set after the instance is created without a parent.
    /// </summary>
    public GameObject GetItem(ResourceCategory category, string key, Vector3 position)
    {
        _zObj = GetItem(category, key);

        _zObj.transform.position = position;

        return _zObj;
    }

    public T GetPooledItem<T>(string key, Vector3 position) where T : Component
    {
        return GetPooledItem(key, position).GetComponent<T>();
    }

    public GameObject GetPooledItem(string key, Vector3 position)
    {
        ResourceCategory category = GetCategory(key);

        return GetPooledItem(category, key, position);
    }

    public GameObject GetPooledItem(ResourceCategory category, string key, Vector3 position)
    {
        _zObj = GetPooledItem(category, key);

        _zObj.transform.position = position;

        return _zObj;
    }

    public T GetItem<T>(string key, Vector3 position, Quaternion rotation) where T : Component
    {
        return GetItem(key, position, rotation).GetComponent<T>();
    }

    /// <summary>
    /// The position is applied first and the rotation after it.
    /// </summary>
    public GameObject GetItem(string key, Vector3 position, Quaternion rotation)
    {
        ResourceCategory category = GetCategory(key);
        _zObj = GetItem(category, key, position);

        _zObj.transform.rotation = rotation;

        return _zObj;
    }

    public GameObject GetItem(ResourceCategory category, string key, Vector3 position, Quaternion rotation)
    {
        _zObj = GetItem(category, key, position);

        _zObj.transform.rotation = rotation;

        return _zObj;
    }

    public T GetPooledItem<T>(string key, Vector3 position, Quaternion rotation) where T : Component
    {
        return GetPooledItem(key, position, rotation).GetComponent<T>();
    }

    public GameObject GetPooledItem(string key, Vector3 position, Quaternion rotation)
    {
        ResourceCategory category = GetCategory(key);
        _zObj = GetPooledItem(category, key, position);

        _zObj.transform.rotation = rotation;

        return _zObj;
    }

    public GameObject GetPooledItem(ResourceCategory category, string key, Vector3 position, Quaternion rotation)
    {
        _zObj = GetPooledItem(category, key, position);

        _zObj.transform.rotation = rotation;

        return _zObj;
    }

    /// <summary>
    /// Parents the item to the first panel of the first page with the given name. The zero local
    /// position and offsets make its RectTransform edges match its anchors. The cast throws
    /// InvalidCastException when the prefab's root has no RectTransform.
    /// </summary>
    public GameObject GetUiItem(ResourceCategory category, string key, string uiPage)
    {	//find the appropriate page and then the panel underneath, we don't have to ue a specific panel to keep depths in check, since buttons dont appear to be cullable
		Transform parent = MonoService<UIAssistant>.Instance.pages.Find(p => p.name == uiPage).panels[0].transform;
		var itemGo = GetItem(category, key, parent); //spawn our guy
				
		//force standard ui item layout and position
		itemGo.transform.localPosition = Vector3.zero;
		var rt = (RectTransform)itemGo.transform;
		rt.offsetMax = Vector2.zero;
		rt.offsetMin = Vector2.zero;
        
        return itemGo;
    }

    float freeMemoryTime;
    IEnumerator _FreeMemoryRoutine;
    /// <summary>
    /// Holds the callbacks of the free that is running, so a restarted free can still call them.
    /// </summary>
    Action _freeMemoryPending;

    /// <summary>
    /// The cache is cleared first because its references would keep assets loaded during
    /// UnloadUnusedAssets. If a free is already running, it is stopped and its callbacks are
    /// chained before the new one. Example: A is requested, then B before A finishes; one routine
    /// runs and calls A and then B.
    /// </summary>
    public void FreeMemory(Action OnComplete)
    {
	    if (profileContentAssistant)
	    {
		    freeMemoryTime = Time.realtimeSinceStartup;
	    }

        _resourcesCache.Clear();
        if(_FreeMemoryRoutine != null) 
        {
            StopCoroutine(_FreeMemoryRoutine);
            _FreeMemoryRoutine = null;
            OnComplete = _freeMemoryPending + OnComplete;
        }
        _freeMemoryPending = OnComplete;
        _FreeMemoryRoutine = DoFreeMemory(OnComplete);
        StartCoroutine(_FreeMemoryRoutine);
    }

    /// <summary>
    /// Waits for UnloadUnusedAssets to finish and then forces a GC. The routine state is cleared
    /// before OnComplete, so the callback may start another free.
    /// </summary>
    IEnumerator DoFreeMemory(Action OnComplete)
    {
        yield return Resources.UnloadUnusedAssets(); 
        GC.Collect();
        _FreeMemoryRoutine = null;
        _freeMemoryPending = null;

        if (OnComplete != null) 
        {
            OnComplete();

            if (profileContentAssistant)
            {
                freeMemoryTime = Time.realtimeSinceStartup - freeMemoryTime;
            }
        }
    }
}
