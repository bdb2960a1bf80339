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
	private static IAPManager _instance;
	private IStoreController _controller;

	private IAPManager()
	{
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (string id in Packs)
		{
			builder.AddProduct(id, ProductType.Consumable);
		}
		foreach (string id in CatalogueProducts())
		{
			builder.AddProduct(id, ProductType.NonConsumable);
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
	/// The IAP id of every catalogue vehicle and part sold for real money.
	/// </summary>
	private static HashSet<string> CatalogueProducts()
	{
		var products = new HashSet<string>();
		var gdp = Object.FindObjectOfType<GameDataProperties>();
		if (gdp)
		{
			foreach (VehicleProperties v in gdp.Vehicles)
			{
				products.Add(v.IAPId ?? "");
			}
		}
		foreach (var p in APIManager.Parts(gdp))
		{
			products.Add(p.IAPId ?? "");
		}
		products.Remove("");
		return products;
	}
}
