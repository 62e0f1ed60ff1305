using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A shop button that buys the in-app product with this sku (StoreAssistant.PurchaseIAP).
/// </summary>
public class StorePurchaserIAP : MonoBehaviour
{
	public string sku;

	void Awake()
	{
		var button = GetComponent<Button>();
		if (button)
			button.onClick.AddListener(() => StoreAssistant.Instance.PurchaseIAP(this));
	}
}
