/*
 * Shop menu sheet that builds a scrollable list of in-app purchase packs, tracks which pack is
 * centered, and shows that pack's store text, price and a matching preview object. Awake indexes
 * the preview objects under IAPParent by name. OnFadeInStarted rebuilds the grid items and leaves
 * layout to the next Update, whose centering fires OnCenterFinished. That callback recolors the
 * labels, refreshes the purchase panel and records the centered id in _current, which OnPurchase,
 * OnBuyIAPCompleted and DeactivateSheet then act on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ShopSheet : SSMenuSheet
{

	public Transform IAPParent;

	public UILabel IAPDescription;

	public UILabel IAPPrice;


	public GameObject MenuItemPrefab;

	public UIGrid Grid;

	public UICenterOnChild CoC;

	public Color CenteredColor;

	public Color DefaultColor;

	public string DefaultItem;


	private bool _init;

	private Transform _initialCenterOn;

	private String _current;


	/// <summary>
	/// Preview objects keyed by child name. A name must equal the product id stored on a list item
	/// for its preview to show, and duplicate names make Add throw in Awake.
	/// </summary>
	private Dictionary<string, GameObject> _iapObjects = new Dictionary<string, GameObject>();

	protected override void Awake()
	{
		base.Awake();

		CoC.onFinished += OnCenterFinished;

		for (int i = 0; i < IAPParent.childCount; i++)
		{
			Transform child = IAPParent.GetChild(i);
			_iapObjects.Add(child.name, child.gameObject);
		}
	}

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();
	
		// Old items are destroyed immediately rather than deferred, so the grid holds only the new
		// items when it is repositioned.
		List<Transform> items = Grid.GetChildList();
		foreach (Transform item in items)
		{
			DestroyImmediate(item.gameObject);
		}

      		// Display labels and product ids are paired by index, so both arrays must keep the
      		// same length and order.
      		string[] iaplist = { "$5000", "$12000", "$30000", "$100000" };
		string[] iapids = { 
			"com.jallerel.fes.5k", 
			"com.jallerel.fes.12k", 
			"com.jallerel.fes.30k",
            		"com.jallerel.fes.100k"
        	};
		
		for (int i = 0; i < iapids.Length; i++)
        	{
			GameObject go = NGUITools.AddChild(Grid.gameObject, MenuItemPrefab);
            		UILabel label = go.GetComponentInChildren<UILabel>();
			string t = iaplist[i];
			// Text from the first '(' onward is cut, e.g. "$5000 (bonus)" shows as "$5000 ". A '('
			// at index 0 is left in place.
			int idx = t.IndexOf('(');
			if (idx > 0)
				t = t.Substring(0, idx);

			label.text = t;

			Tag tag = go.GetComponent<Tag>();
			tag.StringValue = iapids[i];

			if (iapids[i] == DefaultItem)
				_initialCenterOn = go.transform;
		}

		BuyIAP.SetActive(true);

		// Layout and centering wait for the next Update so that anchors and the grid are computed
		// with the new children in place.
		_init = true;
 	}

	protected override void Update()
	{
		base.Update();

		if (_init)
		{
			_init = false;

			UIPanel panel = NGUITools.FindInParents<UIPanel>(Grid.gameObject);
			panel.UpdateAnchors();

			Grid.Reposition();
			CoC.CenterOn(_initialCenterOn);
		}
	}

	private void OnCenterFinished()
	{
		GameObject go = CoC.centeredObject;
		if (go == null)
			return;

		Tag tag = go.GetComponent<Tag>();
		if (tag == null)
			return;

		for (int i = 0; i < Grid.transform.childCount; i++)
		{
			Transform item = Grid.transform.GetChild(i);
			UILabel label = item.GetComponentInChildren<UILabel>();
			label.color = DefaultColor;
		}

		UILabel center = go.GetComponentInChildren<UILabel>();
		center.color = CenteredColor;

		// Runs before _current is overwritten so UpdatePurchasableItem can still hide the previous
		// pack's preview.
		UpdatePurchasableItem(tag.StringValue);
		_current = tag.StringValue;
	}

	private void UpdatePurchasableItem(string p)
	{
		if (_current != null && _iapObjects.ContainsKey(_current))
			_iapObjects[_current].SetActive(false);

		if (_iapObjects.ContainsKey(p))
			_iapObjects[p].SetActive(true);

		// Ids containing "com." always take the store branch, so only other ids can be shown as
		// already owned.
		if (p.Contains("com.") == false && (_local.IsIap(p) || IsOwned(p)) == true)
		{
			IAPDescription.text = "Thanks! You own this item!";
			BuyIAP.GetComponent<UIButton>().isEnabled = false;
			IAPPrice.text = string.Empty;
		}
		else
		{
			BuyIAP.GetComponent<UIButton>().isEnabled = true;
			WidgetHelper helper = BuyIAP.GetComponent<WidgetHelper>();
			UnityEngine.Purchasing.Product product = IAPManager.Instance.GetProduct(p);
			IAPDescription.text = product.metadata.localizedDescription;
			IAPPrice.text = product.metadata.localizedPriceString;
		}
	}

	/// <summary>
	/// Owned when any vehicle listed on the preview's IAPData is owned or any listed item exists
	/// locally. Ids without a preview object count as not owned.
	/// </summary>
	private bool IsOwned(string iapid)
	{
		if (_iapObjects.ContainsKey(iapid) == false)
			return false;

		IAPData data = _iapObjects[iapid].GetComponent<IAPData>();
		if (data != null)
		{
			if (data.Vehicles != null)
			{
				foreach (int v in data.Vehicles)
				{
					if (_data.GetVehicle(v).Owned == true)
						return true;
				}
			}

			if (data.Items != null)
			{
				foreach (int i in data.Items)
				{
					if (_local.IsItem(i) == true)
						return true;
				}
			}
		}

		return false;
	}
	
	public override void OnBuyIAPCompleted(APIResponse r)
	{
		if(r.IsResponseSuccess() == true)
		{
			UpdatePurchasableItem(_current);
		}
	}

	public void OnRestorePurchases()
	{
		IAPManager.Instance.Restore();
	}

	public void OnPurchase()
	{
		if (_current != null)
		{
			_manager.Notification.Add("Please wait...", true);
			_local.AddPurchase(_current);
		}
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();

		// Hides the centered pack's preview so it does not stay visible after the sheet closes.
		if (_current != null && _iapObjects.ContainsKey(_current))
			_iapObjects[_current].SetActive(false);
	}
}
