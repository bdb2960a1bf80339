// The store's listing of the game's products (title, description, price), as the store's console holds it;
// the billing stand-in shows each product with it.
using UnityEngine.Purchasing;

namespace Player
{
	public static class Store
	{
		public static void List()
		{
			StandardPurchasingModule.List("com.jallerel.fes.5k", "5,000 Funds", "Adds $5,000 to your funds", "$0.99");
			StandardPurchasingModule.List("com.jallerel.fes.12k", "12,000 Funds", "Adds $12,000 to your funds", "$1.99");
			StandardPurchasingModule.List("com.jallerel.fes.30k", "30,000 Funds", "Adds $30,000 to your funds and removes ads", "$4.99");
			StandardPurchasingModule.List("com.jallerel.fes.100k", "100,000 Funds", "Adds $100,000 to your funds and removes ads", "$9.99");
			// The catalogue's items sold for real money (GameData).
			StandardPurchasingModule.List("rescue", "Rescue", "Unlocks 'Rescue' for good", "$1.99");
			StandardPurchasingModule.List("lime", "Lime", "Unlocks 'Lime' for good", "$1.99");
		}
	}
}
