/*
 * Instantiates a Resources prefab under the object when it is enabled and destroys it on disable,
 * calling optional listeners each time. Loaded prefabs live in a static, reference-counted cache
 * shared by every LoadOnEnable, so a prefab is reused across callers until its count drops to
 * zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadOnEnableAsset
{
    /// <summary>
    /// Number of GetCachedPrefab calls not yet matched by FreeCachedPrefab.
    /// </summary>
    public int instances;
    public GameObject prefab;
}

public class LoadOnEnable : MonoBehaviour
{
    private static Dictionary<string, LoadOnEnableAsset> loadedObjects = new Dictionary<string, LoadOnEnableAsset>();
    public System.Action<GameObject> onEnableListener;
    public System.Action<GameObject> onDisableListener;
    public string resourcePath;
    private GameObject instance;
    public bool IsLoadOnce;

    //Must be static so multiple callers will have the same pool utilized
    public static GameObject GetCachedPrefab(string resourcePath)
    {
        LoadOnEnableAsset asset = null;
        if (!loadedObjects.TryGetValue(resourcePath, out asset))
        {
            asset = new LoadOnEnableAsset { instances = 1, prefab = Resources.Load(resourcePath) as GameObject };
            loadedObjects[resourcePath] = asset;
        }
        else
        {
            ++asset.instances;
        }
        return asset.prefab;
    }

    public static void FreeCachedPrefab(string resourcePath)
    {
        LoadOnEnableAsset asset = null;
        if (loadedObjects.TryGetValue(resourcePath, out asset))
        {
            // For example, two enabled users give a count of 2; the second free drops it to 0 and
            // removes the entry, so the next get loads from Resources again.
            if(--asset.instances == 0)
            {
                loadedObjects.Remove(resourcePath);
            }
        }
    }

    void OnEnable()
    {
        // With IsLoadOnce, an existing instance is kept across disable and enable: it is not
        // reloaded or freed, and neither listener is called.
        if (IsLoadOnce && instance != null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(resourcePath))
        {
            instance = UnityExtension.LoadFromPrefab(gameObject, GetCachedPrefab(resourcePath), string.Empty);
        }

        if (onEnableListener != null)
        {
            onEnableListener(gameObject);
        }
    }
        

    void OnDisable()
    {
        if (IsLoadOnce && instance != null)
        {
            return;
        }
        if (instance)
        {
            Destroy(instance);
            FreeCachedPrefab(resourcePath);
        }

        if (onDisableListener != null)
        {
            onDisableListener(gameObject);
        }
    }
}
