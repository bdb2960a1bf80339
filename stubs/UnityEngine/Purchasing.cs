// Stand-in for Unity IAP (the billing service): every product is unpaid and has no receipt; only a test can mark one paid.
// The host lists each product's title, description and price, as a store's console holds them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Products added to a builder take the host's listing for their metadata, and Initialize hands
	/// the listener a store over them; paid ids are held statically.
	/// </summary>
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
		internal ProductMetadata(string priceString, string title, string description)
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
		// The stand-in's receipt is the product id, once the product is paid.
		public string receipt => StandardPurchasingModule.IsPaid(definition.id) ? definition.id : null;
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
		private static readonly HashSet<string> _paid = new HashSet<string>();
		private static readonly Dictionary<string, ProductMetadata> _listing = new Dictionary<string, ProductMetadata>();

		public static StandardPurchasingModule Instance() => _instance;

		// TEST ONLY: the product is paid, so it holds its receipt.
		public static void MarkPaid(string productId) => _paid.Add(productId);

		// HOST ONLY: the store's listing of a product (its title, description and price), as the store's console holds it.
		public static void List(string productId, string title, string description, string priceString) =>
			_listing[productId] = new ProductMetadata(priceString, title, description);

		internal static bool IsPaid(string productId) => _paid.Contains(productId);

		internal static void Clear() => _paid.Clear();

		internal static ProductMetadata ListingOf(string productId) =>
			_listing.TryGetValue(productId, out ProductMetadata m) ? m : new ProductMetadata("", "", "");
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> _products = new List<Product>();

		/// <summary>
		/// The modules passed in are ignored.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		/// <summary>
		/// The product type is dropped, unlike Unity, which keeps it in the definition.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			_products.RemoveAll(p => p.definition.id == id);
			_products.Add(new Product(new ProductDefinition(id), StandardPurchasingModule.ListingOf(id)));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// OnInitialized runs before Initialize returns and OnInitializeFailed never runs, unlike
		/// Unity, where initialization finishes asynchronously.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(builder._products.ToArray());
			listener.OnInitialized(store, store);
		}

		private class Store : IStoreController, IExtensionProvider
		{
			public Store(Product[] products)
			{
				this.products = new ProductCollection(products);
			}

			public ProductCollection products { get; }
		}
	}
}
