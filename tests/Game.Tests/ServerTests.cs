/*
 * Calls the game's server endpoints directly through APIManager, with no scene involved. The
 * constructor runs before each test, and it registers a profile the way the welcome sheet does,
 * keeping the id and save key that later requests use. Each test then sends requests through Send
 * and checks the reply's fields or its error code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
	public class ServerTests
	{
		readonly LocalPlayer _local = LocalPlayer.Instance();
		readonly APIManager _api = APIManager.Instance;
		readonly GameDataProperties _gdp;
		readonly int _id;

		// A fresh engine, catalogue and server; the profile is registered as WelcomeSheet.SaveProfile does it.
		public ServerTests()
		{
			Host.Fresh();
			_gdp = Host.GameData();
			_api.Deserialize(null);
			IDictionary r = Send("/save/", "uniqueid", _local.ActiveProfile.UniqueId, "description", "test", "device", _local.DeviceID).Dict;
			// The registered id is written into the profile and also kept in _id for the request
			// bodies.
			_id = _local.ActiveProfile.ID = SSTools.GetDictInt("id", r);
			_local.ActiveProfile.SaveKey = SSTools.GetDictString("savekey", r);
		}

		/// <summary>
		/// Takes alternating keys and values; an odd count would make the last key read past the
		/// array. The reply is read as soon as SendRequest returns, so it stays null unless the
		/// callback runs before that.
		/// </summary>
		APIResponse Send(string url, params object[] keysAndValues)
		{
			var data = new Dictionary<string, object>();
			for (int i = 0; i < keysAndValues.Length; i += 2)
				data[(string)keysAndValues[i]] = keysAndValues[i + 1];
			APIResponse reply = null;
			_api.SendRequest(url, data, r => reply = r);
			return reply;
		}

		IDictionary Introduce()
		{
			return Send("/introduce/", "id", _id, "uniqueid", _local.ActiveProfile.UniqueId, "device", _local.DeviceID, "description", "test", "worldid", 1, "platform", 0).Dict;
		}

		[Fact]
		public void ADepotModStaysLockedUntilItsFires()
		{
			// With four fires item 902 is still locked even with plenty of funds; one more fire,
			// the fifth, unlocks it.
			Send("/devadd/", "vid", 0, "fires", 4, "funds", 10000);
			Assert.Equal("errLocked", Send("/buyitem/", "itemid", 902, "id", _id).Error);

			Send("/devadd/", "vid", 0, "fires", 1, "funds", 0);
			Assert.True(Send("/buyitem/", "itemid", 902, "id", _id).IsResponseSuccess());
		}

		[Fact]
		public void AFireIsRewardedByCategoryAndSpeed()
		{
			// Fire 360 is category 4.
			IDictionary quick = Send("/fire/", "id", _id, "vid", 0, "time", 0, "nr", 360).Dict;
			IDictionary slow = Send("/fire/", "id", _id, "vid", 0, "time", APIManager.FireRewardTime, "nr", 360).Dict;

			Assert.Equal(APIManager.StartFunds + 4 * APIManager.FireReward, SSTools.GetDictInt("funds", quick));
			// A fire taking FireRewardTime earns only the FireRewardMin share of that reward,
			// which is the difference between the two funds totals.
			Assert.Equal(Mathf.RoundToInt(4 * APIManager.FireReward * APIManager.FireRewardMin), SSTools.GetDictInt("funds", slow) - SSTools.GetDictInt("funds", quick));
			Assert.Equal(2, SSTools.GetDictInt("fires", slow));
			Assert.Equal(2, SSTools.GetDictInt("total_fires", slow));
		}

		[Fact]
		public void APurchaseIsGrantedOnlyOncePaid()
		{
			const string pack = "com.jallerel.fes.12k";
			// Before the pack is marked paid, the server refuses the receipt.
			Assert.Equal("errIAPReceipt", Send("/iap/", "id", _id, "iapid", pack, "store", 0, "receipt", pack).Error);

			StandardPurchasingModule.MarkPaid(pack);
			APIResponse r = Send("/iap/", "id", _id, "iapid", pack, "store", 0, "receipt", pack);

			Assert.Equal(APIManager.StartFunds + 12000, SSTools.GetDictInt("funds", r.Dict));
			// Once paid, the pack appears in the profile's purchase list returned by introduce.
			Assert.Contains(pack, (List<object>)Introduce()["iap"]);
		}

		[Fact]
		public void ASecondRatingIsRefused()
		{
			// The rating token comes from introduce; using it a second time is refused.
			string token = SSTools.GetDictString("token", Introduce());

			Assert.True(Send("/rate/", "id", _id, "token", token).IsResponseSuccess());
			Assert.Equal("errRated", Send("/rate/", "id", _id, "token", token).Error);
		}
	}
}
