using UnityEngine;

/// <summary>
/// Menu sheet with a funds label and in-app purchases. A purchase is only queued here;
/// MenuGameManager sends it to the server and reports back through OnBuyIAPCompleted.
/// </summary>
public class SSMenuSheet : MenuSheet
{
	public UILabel Funds;
	public GameObject Locked;
	public GameObject BuyIAP;
	public float TransitionTime = 2f;

	public override void ActivateSheet()
	{
		base.ActivateSheet();
		UpdateFunds();
	}

	public virtual void UpdateFunds()
	{
		if (Funds)
			Funds.text = "$" + _local.Funds.ToString();
	}

	public virtual void OnBuyIAPCompleted(APIResponse r)
	{
		if (r.IsResponseSuccess())
			UpdateFunds();
	}

	protected void DoBuyIAP(string iapId)
	{
		if (string.IsNullOrEmpty(iapId))
			return;

		_manager.Notification.Add("Please wait...", true);
		_local.AddPurchase(iapId);
	}

	protected virtual string GetActiveIAPItem()
	{
		return null;
	}
}
