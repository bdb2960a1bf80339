using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The store: registers the fund packs and every catalogue item sold for real money. A paid
/// purchase is queued on the local player, which sends it to the server's /iap/.
/// </summary>
public class IAPManager : IStoreListener
{
	private static readonly string[] Packs = { "com.jallerel.fes.5k", "com.jallerel.fes.12k", "com.jallerel.fes.30k", "com.jallerel.fes.100k" };
	private static readonly string[] PackTitles = { "5,000 Funds", "12,000 Funds", "30,000 Funds", "100,000 Funds" };
	private static readonly string[] PackDescriptions = { "Adds $5,000 to your funds", "Adds $12,000 to your funds", "Adds $30,000 to your funds and removes ads", "Adds $100,000 to your funds and removes ads" };
	private static readonly string[] PackPrices = { "$0.99", "$1.99", "$4.99", "$9.99" };
	private const string ItemDescription = "Unlocks '{0}' for good";
	private const string ItemPrice = "$1.99";

	private static IAPManager _instance;
	private IStoreController _controller;

	private IAPManager()
	{
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		for (int i = 0; i < Packs.Length; i++)
		{
			builder.AddProduct(Packs[i], ProductType.Consumable, PackTitles[i], PackDescriptions[i], PackPrices[i]);
		}
		foreach (KeyValuePair<string, string> p in CatalogueProducts())
		{
			builder.AddProduct(p.Key, ProductType.NonConsumable, p.Value, string.Format(ItemDescription, p.Value), ItemPrice);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	public static IAPManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new IAPManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Null until the store is ready or for an unknown id.
	/// </summary>
	public Product GetProduct(string id)
	{
		return _controller != null ? _controller.products.WithID(id) : null;
	}

	/// <summary>
	/// Queues again every product the store holds a receipt for.
	/// </summary>
	public void Restore()
	{
		if (_controller == null)
		{
			return;
		}
		foreach (Product p in _controller.products.all)
		{
			if (p.hasReceipt)
			{
				LocalPlayer.Instance().AddPurchase(p.definition.id);
			}
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		_controller = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("IAP initialization failed: " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		LocalPlayer.Instance().AddPurchase(e.purchasedProduct.definition.id);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.Log("IAP purchase failed: " + product.definition.id + " " + reason);
	}

	/// <summary>
	/// The IAP id of every catalogue vehicle and part sold for real money, with its name.
	/// </summary>
	private static Dictionary<string, string> CatalogueProducts()
	{
		var products = new Dictionary<string, string>();
		var gdp = Object.FindObjectOfType<GameDataProperties>();
		if (gdp)
		{
			foreach (VehicleProperties v in gdp.Vehicles)
			{
				products[v.IAPId ?? ""] = v.Name;
			}
		}
		foreach (var p in APIManager.Parts(gdp))
		{
			products[p.IAPId ?? ""] = p.Name;
		}
		products.Remove("");
		return products;
	}
}
