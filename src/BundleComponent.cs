using UnityEngine;

/// <summary>A component of a prefab that came in an asset bundle; Init tells it which bundle.</summary>
public class BundleComponent : MonoBehaviour
{
	protected string BundleId;
	protected AssetBundle MyAssetBundle;

	public virtual void Init(string id, AssetBundle bundle)
	{
		BundleId = id;
		MyAssetBundle = bundle;
	}
}
