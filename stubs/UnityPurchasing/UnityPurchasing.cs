// Stand-in for Unity IAP (UnityEngine.Purchasing): a Google Play store with no payment behind it. Initialisation makes
// the configured products available (no store catalogue here, so their metadata is empty); every purchase fails as
// cancelled by the user unless a test's own call first sets it with TestStore.SetPaid. A paid purchase
// issues a Unity IAP receipt (Store, TransactionID, Payload with the Google purchase json) that only this store's
// validator recognises; a purchase left Pending is delivered again at the next initialisation until confirmed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Imitates Unity IAP's purchasing types over an in-memory store. ProductType has only
	/// Consumable here, while Unity IAP also has NonConsumable and Subscription.
	/// </summary>
	public enum ProductType { Consumable }
	public enum AndroidStore { GooglePlay }
	public enum PurchaseProcessingResult { Complete, Pending }
	/// <summary>
	/// Only these two reasons exist here. Unity IAP has more, such as PurchasingUnavailable and
	/// PaymentDeclined.
	/// </summary>
	public enum PurchaseFailureReason { SignatureInvalid, UserCancelled }
	/// <summary>
	/// Only NoProductsAvailable exists here. Unity IAP also has PurchasingUnavailable and
	/// AppNotKnown.
	/// </summary>
	public enum InitializationFailureReason { NoProductsAvailable }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider { }

	public interface IAmazonConfiguration
	{
		void WriteSandboxJSON(HashSet<ProductDefinition> products);
	}

	/// <summary>The stand-in's own entry for tests only (not part of Unity IAP); the host never sets a purchase paid.</summary>
	public static class TestStore
	{
		internal static readonly HashSet<string> Paid = new HashSet<string>();
		internal static readonly Dictionary<string, string> Issued = new Dictionary<string, string>();
		internal static readonly Dictionary<string, string> Unfinished = new Dictionary<string, string>();

		/// <summary>The player pays for the next purchase of this product (its id or its store id).</summary>
		public static void SetPaid(string productId)
		{
			Paid.Add(productId);
		}

		/// <summary>True when this store issued a receipt with that transaction id for that product (its store id).</summary>
		public static bool WasIssued(string transactionId, string productId)
		{
			string receipt;
			return transactionId != null && Issued.TryGetValue(transactionId, out receipt) && (string)PurchaseJson(receipt)["productId"] == productId;
		}

		internal static JObject PurchaseJson(string receipt)
		{
			return JObject.Parse((string)JObject.Parse((string)JObject.Parse(receipt)["Payload"])["json"]);
		}
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> _byStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var s in stores)
				_byStore[s] = id;
		}

		internal string For(string store, string fallback)
		{
			string id;
			return _byStore.TryGetValue(store, out id) ? id : fallback;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return _byStore.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class StandardPurchasingModule : IAmazonConfiguration
	{
		internal string Store { get; private set; }

		public static StandardPurchasingModule Instance(AndroidStore store)
		{
			return new StandardPurchasingModule { Store = store.ToString() };
		}

		// Amazon's sandbox file only matters on the Amazon store; on Google Play the SDK ignores it, as here.
		public void WriteSandboxJSON(HashSet<ProductDefinition> products) { }
	}

	public class ConfigurationBuilder
	{
		internal StandardPurchasingModule Module { get; private set; }
		public HashSet<ProductDefinition> products { get; private set; }

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder { Module = module, products = new HashSet<ProductDefinition>() };
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.RemoveWhere(p => p.id == id);
			products.Add(new ProductDefinition(id, storeIDs.For(Module.Store, id)));
			return this;
		}

		public T Configure<T>()
		{
			// Returns the module itself cast to T, so any T that the module does not implement
			// throws InvalidCastException. Unity IAP returns the store's configuration extension
			// for T.
			return (T)(object)Module;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			var controller = new StoreController(listener, builder);
			// OnInitialized runs synchronously inside Initialize, before any unfinished purchase
			// is delivered. Unity IAP calls it later, once the store has answered.
			listener.OnInitialized(controller, controller);
			foreach (var pending in TestStore.Unfinished.ToList())
			{
				var product = controller.products.all.FirstOrDefault(p => p.definition.storeSpecificId == pending.Value);
				if (product != null)
					controller.Deliver(product, pending.Key);
			}
		}
	}

	class StoreController : IStoreController, IExtensionProvider
	{
		readonly IStoreListener _listener;

		public ProductCollection products { get; private set; }

		public StoreController(IStoreListener listener, ConfigurationBuilder builder)
		{
			_listener = listener;
			products = new ProductCollection(builder.products.Select(d => new Product(d)).ToList());
		}

		public void InitiatePurchase(Product product)
		{
			var def = product.definition;
			if (!TestStore.Paid.Remove(def.id) && !TestStore.Paid.Remove(def.storeSpecificId))
			{
				_listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				return;
			}
			var transactionId = "GPA." + Guid.NewGuid().ToString("N");
			var purchase = new JObject
			{
				["orderId"] = transactionId,
				["packageName"] = Application.bundleIdentifier,
				["productId"] = def.storeSpecificId,
				["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				["purchaseState"] = 0,
				["purchaseToken"] = Guid.NewGuid().ToString("N")
			};
			var receipt = new JObject
			{
				["Store"] = "GooglePlay",
				["TransactionID"] = transactionId,
				["Payload"] = new JObject { ["json"] = purchase.ToString(Newtonsoft.Json.Formatting.None) }.ToString(Newtonsoft.Json.Formatting.None)
			}.ToString(Newtonsoft.Json.Formatting.None);
			TestStore.Issued[transactionId] = receipt;
			TestStore.Unfinished[transactionId] = def.storeSpecificId;
			Deliver(product, transactionId);
		}

		internal void Deliver(Product product, string transactionId)
		{
			product.transactionID = transactionId;
			product.receipt = TestStore.Issued[transactionId];
			if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
				TestStore.Unfinished.Remove(transactionId);
		}

		public void ConfirmPendingPurchase(Product product)
		{
			if (product != null && product.transactionID != null)
				TestStore.Unfinished.Remove(product.transactionID);
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }

		public ProductDefinition(string id, string storeSpecificId)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get { return string.Empty; } }
		public string localizedTitle { get { return string.Empty; } }
		public string isoCurrencyCode { get { return string.Empty; } }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true in this stub. In Unity IAP it depends on the store's catalogue.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
		}
	}

	public class ProductCollection
	{
		internal readonly List<Product> all;

		internal ProductCollection(List<Product> products)
		{
			all = products;
		}

		public Product WithID(string id)
		{
			return all.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}
}
