// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): the validator recognises only receipts
// this stand-in's store issued (see TestStore) and checks they are for this app. The tangle classes hold the store keys
// in obfuscated form in a real build; those keys are not here, and the validator reads no key bytes.
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
	public static class GooglePlayTangle
	{
		public static byte[] Data() { return new byte[0]; }
	}

	public static class AppleTangle
	{
		public static byte[] Data() { return new byte[0]; }
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public interface IPurchaseReceipt { }

	public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; internal set; }
		public string transactionID { get; internal set; }
		public string packageName { get; internal set; }
		public string purchaseToken { get; internal set; }
		public DateTime purchaseDate { get; internal set; }
		public GooglePurchaseState purchaseState { get; internal set; }
	}

	// Apple receipts come only from the App Store, which this build has not: none is ever made.
	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
		public string productID { get; }
		public string transactionID { get; }
		public string originalTransactionIdentifier { get; }
		public int quantity { get; }
		public DateTime purchaseDate { get; }
		public DateTime originalPurchaseDate { get; }
		public DateTime subscriptionExpirationDate { get; }
		public DateTime cancellationDate { get; }
	}

	public class CrossPlatformValidator
	{
		readonly string _appBundleId;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			_appBundleId = appBundleId;
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			string issued;
			string transactionId = null;
			try { transactionId = (string)JObject.Parse(unityIAPReceipt)["TransactionID"]; } catch (Exception) { }
			if (transactionId == null || !TestStore.Issued.TryGetValue(transactionId, out issued) || issued != unityIAPReceipt)
				throw new IAPSecurityException("Receipt not issued by the store");
			var json = TestStore.PurchaseJson(unityIAPReceipt);
			if ((string)json["packageName"] != _appBundleId)
				throw new IAPSecurityException("Receipt is for another application: " + json["packageName"]);
			return new IPurchaseReceipt[]
			{
				new GooglePlayReceipt
				{
					productID = (string)json["productId"],
					transactionID = (string)json["orderId"],
					packageName = (string)json["packageName"],
					purchaseToken = (string)json["purchaseToken"],
					purchaseDate = DateTimeOffset.FromUnixTimeMilliseconds((long)json["purchaseTime"]).UtcDateTime,
					purchaseState = (GooglePurchaseState)(int)json["purchaseState"]
				}
			};
		}
	}
}
