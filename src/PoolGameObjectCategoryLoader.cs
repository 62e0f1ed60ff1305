/*
 * Asks the object pool manager to set up a named category when enabled, at most once per name
 * across all loaders, recording the name in a static set that other loaders check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PoolGameObjectCategoryLoader : MonoBehaviour
{
	public string CategoryToRequest;
    private int _references = 0;
    public static HashSet<string> LoadedCategories = new HashSet<string>();

    public bool isUnloadOnDisables = true; //for legacy support

	public void OnEnable()
    {
        if (!LoadedCategories.Contains(CategoryToRequest) && ObjectPoolManager.Instance)
        {
			// The count belongs to this instance, so only the loader that started the category
			// reaches 1 here.
			_references = _references+1;
            ObjectPoolManager.Instance.InitializeCategory(CategoryToRequest);
            LoadedCategories.Add(CategoryToRequest);
        }
	}

    public void OnDisable()
    {
        if (LoadedCategories.Contains(CategoryToRequest))
        {
            _references = _references - 1;
            if (ObjectPoolManager.Instance && _references == 0 && isUnloadOnDisables)
            {
                // Removing the name lets the next loader to be enabled set the category up again;
                // nothing is unloaded here.
                LoadedCategories.Remove(CategoryToRequest);
            }
        }
    }
}
