using UnityEngine.Purchasing;

/// <summary>Gold bought in the store: product, pack, price in USD, balance before and gold added.</summary>
public class CurrencyPurchasedEvent : ObviLiaEventMonitor
{
	public CurrencyPurchasedEvent() { EventName = "Currency Purchased"; EventID = 4; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		var purchase = (PurchaseEventArgs)pars[0];
		Add("product_id", purchase.purchasedProduct.definition.storeSpecificId);
		Add("good_type", (int)pars[1]);
		Add("PackageConsumed", (int)pars[2]);
		Add("TotalPaid", (float)pars[3]);
		Add("old_balance", (int)pars[4]);
		Add("added", (int)pars[5]);
	}
}
