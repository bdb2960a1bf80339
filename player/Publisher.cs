// The publisher's uGUI screens of the menu scene: the overlays the SDK bridge shows (MaskMgr, UtilityBlock,
// DialogMgr), kept from the first load on.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class Publisher
	{
		public static void Build()
		{
			// The first load only: the overlays last across scenes.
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
			}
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
	}
}
