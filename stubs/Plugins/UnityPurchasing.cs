// Stand-in for Unity IAP (UnityEngine.Purchasing): Initialize reports success at once with a
// controller listing the configured products, and every purchase is answered unpaid
// (OnPurchaseFailed with PaymentDeclined). Only a test's own call to
// UnityPurchasing.ApproveNextPurchaseForTest makes the next purchase succeed (ProcessPurchase).
// No store is reached, no receipt is made, nothing is restored.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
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
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IGooglePlayConfiguration
	{
		void SetPublicKey(string key);
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public enum ProductType
	{
		Consumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
		UserCancelled,
	}

	// Initialisation never fails here; the game only passes the value on.
	public enum InitializationFailureReason
	{
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	/// <summary>
	/// The product's id in each store, filled by a collection initializer: { id, store }.
	/// </summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private Dictionary<string, string> storeIds = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
				storeIds[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return storeIds.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		internal ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }

		// Every configured product can be bought.
		public bool availableToPurchase
		{
			get { return true; }
		}

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
		}
	}

	public class ProductCollection
	{
		private List<Product> all;

		internal ProductCollection(List<Product> products)
		{
			all = products;
		}

		/// <summary>
		/// The product with this id, or null.
		/// </summary>
		public Product WithID(string id)
		{
			foreach (Product product in all) {
				if (product.definition.id == id)
					return product;
			}
			return null;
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

	public class ConfigurationBuilder
	{
		private GooglePlayConfiguration googlePlay = new GooglePlayConfiguration();
		internal List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// Only IGooglePlayConfiguration is offered.
		/// </summary>
		public T Configure<T>()
		{
			return (T)(object)googlePlay;
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}

		private class GooglePlayConfiguration : IGooglePlayConfiguration
		{
			public void SetPublicKey(string key)
			{
			}
		}
	}

	public static class UnityPurchasing
	{
		internal static bool approveNextPurchase;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> products = new List<Product>();
			foreach (ProductDefinition definition in builder.products)
				products.Add(new Product(definition));
			StoreController controller = new StoreController(listener, new ProductCollection(products));
			listener.OnInitialized(controller, controller);
		}

		/// <summary>
		/// For tests only (no game code calls it): the next InitiatePurchase succeeds, through the
		/// listener's ProcessPurchase, instead of being answered unpaid.
		/// </summary>
		public static void ApproveNextPurchaseForTest()
		{
			approveNextPurchase = true;
		}

		private class StoreController : IStoreController, IExtensionProvider
		{
			private IStoreListener listener;

			public ProductCollection products { get; private set; }

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(Product product)
			{
				if (approveNextPurchase) {
					approveNextPurchase = false;
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				} else {
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			}

			/// <summary>
			/// Only IAppleExtensions is offered.
			/// </summary>
			public T GetExtension<T>()
			{
				return (T)(object)new AppleExtensions();
			}
		}

		private class AppleExtensions : IAppleExtensions
		{
			// There is nothing to restore; the restore reports success.
			public void RestoreTransactions(Action<bool> callback)
			{
				callback(true);
			}
		}
	}
}
