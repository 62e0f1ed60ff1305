/*
 * Loads one typed asset from an asset bundle over frames on this service's coroutine, then hands
 * the finished request to a callback.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>Loads assets out of asset bundles over frames.</summary>
public class AssetBundleHelper : MonoService<AssetBundleHelper>
{
	public class LoadResult
	{
		public AssetBundleRequest request;
	}

	public void LoadSingleAssetAsync<T>(AssetBundle bundle, string assetName, Action<LoadResult> callback) where T : UnityEngine.Object
	{
		StartCoroutine(Load<T>(bundle, assetName, callback));
	}

	IEnumerator Load<T>(AssetBundle bundle, string assetName, Action<LoadResult> callback) where T : UnityEngine.Object
	{
		var request = bundle.LoadAssetAsync<T>(assetName);
		// Waits until the request is done, so its asset is ready when the callback runs.
		yield return request;
		callback(new LoadResult { request = request });
	}
}
