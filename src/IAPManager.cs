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
		foreach (string id in ProductIds())
		{
			builder.AddProduct(id, System.Array.IndexOf(Packs, id) >= 0 ? ProductType.Consumable : ProductType.NonConsumable);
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

	private static HashSet<string> ProductIds()
	{
		var ids = new HashSet<string>(Packs);
		var gdp = Object.FindObjectOfType<GameDataProperties>();
		if (gdp)
		{
			foreach (DepotProperties p in gdp.DepotMods)
			{
				ids.Add(p.IAPId);
			}
			foreach (VehicleProperties v in gdp.Vehicles)
			{
				ids.Add(v.IAPId);
				foreach (PaintProperties p in v.Paints)
				{
					ids.Add(p.IAPId);
				}
				foreach (WheelProperties p in v.Wheels)
				{
					ids.Add(p.IAPId);
				}
				foreach (UpgradeProperties p in v.Upgrades)
				{
					ids.Add(p.IAPId);
				}
				foreach (PumpProperties p in v.Pumps)
				{
					ids.Add(p.IAPId);
				}
				foreach (AccessoryProperties p in v.Prefab.GetComponent<VehicleInputManager>().Accessories)
				{
					ids.Add(p.IAPId);
				}
			}
		}
		ids.RemoveWhere(string.IsNullOrEmpty);
		return ids;
	}
}
