// The publisher's uGUI screens of the menu scene: the overlays the SDK bridge shows (MaskMgr, UtilityBlock,
// DialogMgr), kept from the first load on; the health notice of the start (DisplayWelcom); the about panel
// (AboutPanel, About) with the privacy and user agreement panels, the customer-service line (kefu) and the
// more-games button (MoreBrilliant). Buttons are tapped with `click <name>`.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class Publisher
	{
		public static void Build()
		{
			// The first load only: the overlays last across scenes, and the health notice is the start's.
			if (!UtilityBlock.instance)
			{
				GameObject go = MenuScene.Obj("MaskMgr", null);
				go.AddComponent<MaskMgr>().mask = Hidden(go, "Mask");
				go = MenuScene.Obj("UtilityBlock", null);
				go.AddComponent<UtilityBlock>();
				Hidden(go, "Block");
				go = MenuScene.Obj("DialogMgr", null);
				DialogMgr dialog = go.AddComponent<DialogMgr>();
				dialog.dialog = Hidden(go, "Dialog");
				dialog.info = Text(dialog.dialog, "Info");
				go = MenuScene.Obj("DisplayWelcom", null);
				go.AddComponent<DisplayWelcom>().healthNoticePanel = MenuScene.Obj("HealthNotice", go);
			}

			GameObject root = MenuScene.Obj("AboutPanel", null);
			AboutPanel panels = root.AddComponent<AboutPanel>();
			GameObject bar = MenuScene.Obj("GameObject", root);
			Button(bar, "AboutButton");
			Button more = Button(bar, "MoreBrilliant");
			more.gameObject.AddComponent<MoreBrilliant>().morebrilliantBtn = more;

			panels.panel = Hidden(root, "About");
			About about = panels.panel.AddComponent<About>();
			about.releaseInf = ScriptableObject.CreateInstance<ReleaseInf>();
			about.releaseInf.gameName = "Fire engine game";
			about.releaseInf.baseInf_CompanyName = "Publisher";
			about.releaseInf.yyDownloadName = "";
			about.company = Text(panels.panel, "Company");
			about.game = Text(panels.panel, "Game");
			Text(panels.panel, "kefu").gameObject.AddComponent<kefu>();
			panels.closeButton = Button(panels.panel, "CloseButton");
			panels.privacyBtn = Button(panels.panel, "PrivacyButton");
			panels.userAgreementBtn = Button(panels.panel, "UserAgreementButton");
			panels.privacyPanel = Hidden(root, "Privacy");
			about.ys = Text(panels.privacyPanel, "Text");
			panels.userAgreementPanel = Hidden(root, "UserAgreement");
			about.yh = Text(panels.userAgreementPanel, "Text");
			Back(panels.privacyPanel, panels.panel);
			Back(panels.userAgreementPanel, panels.panel);
		}

		static GameObject Hidden(GameObject parent, string name)
		{
			GameObject go = MenuScene.Obj(name, parent);
			go.SetActive(false);
			return go;
		}

		static Text Text(GameObject parent, string name)
		{
			return MenuScene.Obj(name, parent).AddComponent<Text>();
		}

		static Button Button(GameObject parent, string name)
		{
			return MenuScene.Obj(name, parent).AddComponent<Button>();
		}

		// The way back from a text panel to the about panel, as the scene wires its button.
		static void Back(GameObject from, GameObject to)
		{
			Button(from, from.name + "Back").onClick.AddListener(() =>
			{
				from.SetActive(false);
				to.SetActive(true);
			});
		}
	}
}
