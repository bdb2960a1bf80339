// Stand-in for Unity IAP (the billing service): every product is unpaid and has no receipt; only a test can mark one paid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id)
		{
			this.id = id;
		}

		public string id { get; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
		}

		public string localizedPriceString { get; }
		public string localizedTitle { get; }
		public string localizedDescription { get; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public bool hasReceipt => receipt != null;
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		private readonly Product[] _products;

		internal ProductCollection(Product[] products)
		{
			_products = products;
		}

		public Product[] all => (Product[])_products.Clone();

		public Product WithID(string id) => _products.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; }
	}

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
		void InitiatePurchase(string productId);
	}

	// The store's platform extensions; the stand-in has none.
	public interface IExtensionProvider
	{
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();
		// Payments made and not yet confirmed, by product id.
		private static readonly Dictionary<string, int> _payments = new Dictionary<string, int>();

		public static StandardPurchasingModule Instance() => _instance;

		// TEST ONLY: records one payment for the product, so its next purchase succeeds and one receipt confirms.
		public static void MarkPaid(string productId) => _payments[productId] = PaymentsFor(productId) + 1;

		// For the game's own server: true once for each payment of the product the receipt names (the
		// stand-in's receipts are product ids); the payment is then used up.
		public static bool ConfirmReceipt(string receipt)
		{
			if (receipt == null || PaymentsFor(receipt) == 0)
				return false;
			_payments[receipt]--;
			return true;
		}

		internal static int PaymentsFor(string productId) => _payments.TryGetValue(productId, out int n) ? n : 0;
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> _products = new List<Product>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, id, "", "");

		// Stand-in: the store's listing of the product (title, description, price) given with it.
		public ConfigurationBuilder AddProduct(string id, ProductType type, string title, string description, string priceString)
		{
			_products.RemoveAll(p => p.definition.id == id);
			_products.Add(new Product(new ProductDefinition(id), new ProductMetadata(priceString, title, description)));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(listener, builder._products.ToArray());
			listener.OnInitialized(store, store);
		}

		private class Store : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener _listener;

			public Store(IStoreListener listener, Product[] products)
			{
				_listener = listener;
				this.products = new ProductCollection(products);
			}

			public ProductCollection products { get; }

			public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));

			public void InitiatePurchase(Product product)
			{
				if (product == null)
				{
					_listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (StandardPurchasingModule.PaymentsFor(product.definition.id) == 0)
				{
					_listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
					return;
				}
				product.receipt = product.definition.id;
				_listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
		}
	}
}
