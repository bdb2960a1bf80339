/// <summary>
/// Roadside help dialog: pay adValue or watch an ad; the car wash dialog with its own ad text.
/// </summary>
public class HelpUI : CarwashUI {

	public new void Show(int adValue, bool ads, SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback) {
		base.Show(adValue, ads, buyMoneyCallback, buyAdsCallback, cancelCallback);
		AdLbl.text = ads ? "View ad to receive free help!" : "Free help not available!";
	}
}
