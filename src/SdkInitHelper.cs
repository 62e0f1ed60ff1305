/*
 * On Awake, instantiates each listed SDK prefab as a child of this object, one per frame, through
 * a coroutine. Null entries are logged and skipped. An exception is logged and rethrown, which
 * ends the coroutine before later prefabs are created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SdkInitHelper : MonoBehaviour
{
    [SerializeField]
    List<GameObject> SdkPrefabs = new List<GameObject>();

    void Awake()
    {
        StartCoroutine(StartInit());
    }

    IEnumerator StartInit()
    {
        int initCount = 0;
        foreach (GameObject prefab in SdkPrefabs)
        {
            try
            {
                if (prefab == null)
                {
                    Log.ErrorThreadSafe("SdkInit: prefab ref is null!");
                    continue;
                }

                GameObject go = GameObject.Instantiate(prefab);

                go.transform.SetParent(gameObject.transform);
                initCount++;
            }
            catch(Exception e)
            {
                Log.ErrorThreadSafe("SdkInit: Exception! " + e);
                throw;
            }

            // Reached only after a successful instantiate; a null entry moves straight to the next
            // prefab without waiting a frame.
            yield return null;
        }
    }
}
