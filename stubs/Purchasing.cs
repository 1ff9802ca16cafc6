// Stand-in for the engine's purchasing module. It is a billing stand-in and answers unpaid: every
// purchase it is asked for fails, and no product ever gets a receipt from it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {
	public enum ProductType { Consumable, NonConsumable }
	public enum InitializationFailureReason { PurchasingUnavailable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PaymentDeclined, Unknown }

	public interface IStoreListener {
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider {
		T GetExtension<T>();
	}

	public interface IAppleExtensions {
		void RestoreTransactions(Action<bool> callback);
	}

	public class ProductDefinition {
		public string id, storeSpecificId;
	}

	public class ProductMetadata {
		/// <summary>
		/// Every product gets the same fixed price and currency here, whereas Unity fills metadata
		/// from the store's listing.
		/// </summary>
		public string localizedTitle, localizedDescription, isoCurrencyCode = "USD", localizedPriceString = "$0.99";
		public decimal localizedPrice = 0.99m;
	}

	public class Product {
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public bool availableToPurchase = true;
		public bool hasReceipt => false;
	}

	public class ProductCollection {
		public Product[] all;
		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct;
		public PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public class IDs : List<(string, string)> {
		public void Add(string id, string store) { Add((id, store)); }
	}

	public class StandardPurchasingModule {
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder {
		internal readonly List<Product> m_Products = new List<Product>();
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
			m_Products.Add(new Product {
				definition = new ProductDefinition { id = id, storeSpecificId = id },
				metadata = new ProductMetadata { localizedTitle = id, localizedDescription = type.ToString() }
			});
			return this;
		}
	}

	public static class UnityPurchasing {
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			var store = new Store { m_Listener = listener, products = new ProductCollection { all = builder.m_Products.ToArray() } };
			// The listener is told of success before Initialize returns, whereas Unity reports
			// initialisation later, once the store answers.
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions {
			internal IStoreListener m_Listener;
			public ProductCollection products { get; set; }
			public void InitiatePurchase(Product product) { m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); }
			public T GetExtension<T>() => this is T extension ? extension : default;
			/// <summary>
			/// Restore reports success at once and replays no purchase to ProcessPurchase.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback) { callback(true); }
		}
	}
}
