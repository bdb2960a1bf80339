using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static Game.Tests.Host;

namespace Game.Tests
{
	// The publisher's SDK bridge and screens, and the language popup, driven with the player's own commands.
	public class PublisherTests
	{
		[Fact]
		public void TheSdkIsAskedAndOnlyItsAnswersTakeEffect()
		{
			Start();
			Run("send UnityCallSDK StartTime", "click AddFunds", "wait 0.5", "click FundsAds");
			Assert.Equal(("暂无广告", "$5000"), (Text("DialogMgr/Dialog/Info"), Text("Funds")));
			Run("send UnityCallSDK SDKCallU3D 52", "wait 0.5");
			Assert.Equal("$5250", Text("Funds"));
			Assert.False(GameObject.Find("AddFundsUI"));
			Run("wait 3");
			Assert.False(GameObject.Find("DialogMgr/Dialog"));
			Run("click AddFunds", "wait 0.5", "click com.jallerel.fes.30k", "wait 1");
			Assert.Equal(("$5250", null), (Text("Funds"), Local.GetPurchase()));
			// The SDK's answer queues the pack; the billing stand-in has no receipt for it, so the server grants nothing.
			Run("send UnityCallSDK SDKCallU3D 2", "wait 1");
			Assert.Equal(("购买成功！", "$5250", false), (Text("DialogMgr/Dialog/Info"), Text("Funds"), Local.IsIap("com.jallerel.fes.30k")));
			Run("send MaskMgr Show");
			Assert.True(GameObject.Find("MaskMgr/Mask"));
			Run("send UnityCallSDK SDKCallU3D 105");
			Assert.False(GameObject.Find("MaskMgr/Mask"));

			// The timer thread has ended by now; the bridge and its overlays are kept when the loading scene comes.
			System.Threading.Thread.Sleep(1100);
			Run("click Play", "wait 2.5", "click Next", "wait 2.2");
			Assert.True(GameObject.Find("LevelLoader") && GameObject.Find("UnityCallSDK") && GameObject.Find("MaskMgr") && GameObject.Find("DialogMgr") && GameObject.Find("UtilityBlock"));
		}

		[Fact]
		public void ThePeriodicAdIsAskedForAgainWhenNoneWasReady()
		{
			Start();
			// 106 (an ad closed) starts the 50 s countdown to the next query; a "not ready" answer starts it again.
			Run("send UnityCallSDK SDKCallU3D 106", "wait 50.1", "send UnityCallSDK ThreadGetState {\"id\":\"106\",\"state\":\"0\"}");
			Run("wait 50.1", "send UnityCallSDK ThreadGetState {\"id\":\"106\",\"state\":\"1\",\"timeInterval\":\"50\"}");
			Assert.Equal((0f, true), (Time.timeScale, (bool)GameObject.Find("MaskMgr/Mask")));
		}

		[Fact]
		public void TheOverlaysLoadedAgainStayOne()
		{
			Start();
			GameObject ad = null;
			EngineHost.Build(() =>
			{
				ad = new GameObject("UtilityBlockAD");
				new GameObject("Block").transform.parent = ad.transform;
				new GameObject("UguiBlock").transform.parent = ad.transform;
				ad.AddComponent<UtilityBlockAD>();
			});
			// A second load of their scene brings a copy of each.
			UnityEngine.Object.Instantiate(ad);
			UnityEngine.Object.Instantiate(UtilityBlock.instance.gameObject);
			Run("key Q");
			Assert.Equal((1, 1), (UnityEngine.Object.FindObjectsOfType<UtilityBlock>().Length, UnityEngine.Object.FindObjectsOfType<UtilityBlockAD>().Length));
		}

		[Fact]
		public void TheNoticeHidesAndTheAboutPanelsOpenAndClose()
		{
			Start(null, 1.9f);
			Assert.True(GameObject.Find("DisplayWelcom/HealthNotice"));
			Run("wait 0.2");
			Assert.False(GameObject.Find("DisplayWelcom/HealthNotice"));
			Assert.False(GameObject.Find("MoreBrilliant"));
			Run("click AboutButton", "wait 0.5");
			Assert.Equal(("公司名称:Publisher", "游戏名称:Fire engine game", " "), (Text("About/Company"), Text("About/Game"), Text("About/kefu")));
			Assert.Equal((0f, true), (Time.timeScale, (bool)GameObject.Find("UtilityBlock/Block")));
			Run("click PrivacyButton");
			Assert.Equal((false, true), ((bool)GameObject.Find("AboutPanel/About"), (bool)GameObject.Find("AboutPanel/Privacy")));
			Run("click PrivacyBack", "click UserAgreementButton");
			Assert.Equal((false, true), ((bool)GameObject.Find("AboutPanel/About"), (bool)GameObject.Find("AboutPanel/UserAgreement")));
			Run("click UserAgreementBack", "click CloseButton");
			Assert.Equal((1f, false, false), (Time.timeScale, (bool)GameObject.Find("UtilityBlock/Block"), (bool)GameObject.Find("AboutPanel/About")));
		}

		[Fact]
		public void TheAgreementsAreDownloadedFromThePublishersServer()
		{
			// A server on this machine in the publisher's place (the setting keeps the path the game asks for).
			var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string host = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			using var server = new HttpListener();
			server.Prefixes.Add(host);
			server.Start();
			Task.Run(async () =>
			{
				for (int i = 0; i < 2; i++)
				{
					HttpListenerContext c = await server.GetContextAsync();
					byte[] body = Encoding.UTF8.GetBytes("text of " + c.Request.Url.AbsolutePath);
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			});
			Environment.SetEnvironmentVariable("GAME_DOWNLOAD_HOST", host);
			try
			{
				Start();
				Run("click AboutButton");
				About about = UnityEngine.Object.FindObjectOfType<About>();
				for (DateTime until = DateTime.Now.AddSeconds(10); (about.yh.text == "" || about.ys.text == "") && DateTime.Now < until;)
					Run("wait 0.1");
				Run("click UserAgreementButton");
				Assert.Equal("text of /apk/raw/None/yhxy.txt", Text("UserAgreement/Text"));
				Run("click UserAgreementBack", "click PrivacyButton");
				Assert.Equal("text of /apk/raw/None/yszc.txt", Text("Privacy/Text"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_DOWNLOAD_HOST", null);
			}
		}

		[Fact]
		public void ALabelOfTheFirstSceneIsLocalizedInItsAwake()
		{
			Fresh();
			UILabel label = null;
			// The text tables and a localized label, made in one scene as the first scene holds them.
			EngineHost.Build(() =>
			{
				Player.Scenes.Persistent();
				label = new GameObject("Title").AddComponent<UILabel>();
				label.gameObject.AddComponent<Localization_CN>().ID = "51137";
			});
			Assert.Equal("Loading ", label.text);
		}

		[Fact]
		public void TheLanguagePopupListsTheLanguagesAndSetsTheChosenOne()
		{
			Start();
			Run("click Options", "wait 2");
			UIPopupList popup = GameObject.Find("LanguageSelection").GetComponent<UIPopupList>();
			Assert.Equal(new[] { "English", "Chinese" }, popup.items);
			Assert.Equal("English", popup.value);
			Run("send LanguageSelection Set Chinese");
			Assert.Equal("Chinese", Localization.language);
		}
	}
}
