// The scenes "menu" (the garage menu: sheets, dialogs, depot and garage) and "Levelloader", built from the
// real classes of src/ as the scenes hold them. Buttons are named after what they do (`click Garage`);
// sliders take `send <slider> Set <0..1>`; carousels browse with `click Next<Item>`/`Prev<Item>`.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Player
{
	public static class MenuScene
	{
		/// <summary>
		/// The highlight marks centred carousel items, selected toggles and the pulsing challenge
		/// button.
		/// </summary>
		static readonly Color Highlight = Color.yellow;
		/// <summary>
		/// The camera's start position. Every camera path begins here, whatever sheet the camera is
		/// on.
		/// </summary>
		static readonly Vector3 CameraHome = new Vector3(0f, 2f, -10f);
		/// <summary>
		/// _camera and _paths are set in Build before the first Path call. Path reads both: it
		/// animates _camera and parents its objects under _paths.
		/// </summary>
		static Transform _camera;
		static GameObject _paths;

		public static void Build()
		{
			// These calls come first so the shared scene parts and the publisher exist before the
			// menu's own objects.
			Scenes.Persistent();
			Publisher.Build();
			// The prefab has one Tag and a child "Label". Every carousel sheet, including the
			// shop, uses it as its menu item prefab.
			GameObject item = EngineHost.Prefab(() =>
			{
				GameObject go = new GameObject("Item");
				go.AddComponent<Tag>();
				Label(go, "Label");
				return go;
			});

			Camera cam = Obj("MainCamera", null).AddComponent<Camera>();
			cam.tag = "MainCamera";
			cam.gameObject.AddComponent<AudioListener>();
			_camera = cam.transform;
			_camera.position = CameraHome;
			_paths = Obj("CameraPaths", null);
			Light mainLight = Obj("MainLight", null).AddComponent<Light>();
			Transform spawn = Obj("SpawnPoint", Obj("Garage3D", null)).transform;

			// The depot's parts, named as the catalogue's DepotProperties.ObjectName say, shown when owned.
			GameObject depot3D = Obj("Depot3D", null);
			DepotConfigurator depConf = depot3D.AddComponent<DepotConfigurator>();
			depConf.DepotAudios = new[] { Obj("Ambience", depot3D).AddComponent<AudioSource>() };
			// Passing true includes inactive parts. This is also where the catalogue is first
			// built if it doesn't exist yet. One inactive Depot3D child is made for each
			// ObjectName entry, for example "Furnace".
			DepotProperties[] depotMods = GameData.Prefab.GetComponentsInChildren<DepotProperties>(true);
			foreach (DepotProperties p in depotMods)
				foreach (string n in p.ObjectName)
					Obj(n, depot3D).SetActive(false);

			GameObject gm = Obj("_GameManager_", null);
			AudioSource music = gm.AddComponent<AudioSource>();
			music.loop = true;
			music.Play();
			// The volume tween starts from 0, and the exit and loading sheets are given it.
			TweenVolume volume = gm.AddComponent<TweenVolume>();
			volume.from = 0f;
			MenuGameManager mgm = gm.AddComponent<MenuGameManager>();
			MessageManager messages = gm.AddComponent<MessageManager>();
			mgm.GameDataPrefab = GameData.Prefab;
			mgm.MenuAudio = music;
			mgm.RadioChatter = Obj("RadioChatter", gm).AddComponent<AudioSource>();
			mgm.MainLight = mainLight;

			GameObject root = Obj("MenuSheetManager", null);
			MenuSheetManager manager = root.AddComponent<MenuSheetManager>();
			// Both overlays fade from opaque to clear and stay disabled until played.
			manager.Overlay = Fader(Obj("Overlay", root), 1f, 0f);
			manager.BlackOverlay = Fader(Obj("BlackOverlay", root), 1f, 0f);
			manager.Notification = Obj("Notification", root).AddComponent<SSNotification>();
			manager.Notification.Label = Label(manager.Notification.gameObject, "Text");
			mgm.SheetManager = manager;

			GameObject dialogs = Obj("Dialogs", root);
			messages.Message = Message(dialogs);
			mgm.Offer = Offer(dialogs);
			RateUI rate = Rate(dialogs);
			BuyFuelUI fuelUI = BuyFuel(dialogs);
			BuyWaterUI waterUI = BuyWater(dialogs);
			mgm.AddFunds = AddFunds(dialogs);

			GameObject sheets = Obj("Sheets", root);
			mgm.Sheets = sheets;
			// ProfileSheet and ChallengeSheet are plain MenuSheet, used only as targets with a
			// Back button.
			WelcomeSheet welcome = Sheet<WelcomeSheet>(sheets, "WelcomeSheet");
			GarageSheet garage = Sheet<GarageSheet>(sheets, "GarageSheet");
			VehiclesSheet vehicles = Sheet<VehiclesSheet>(sheets, "VehiclesSheet");
			PaintsSheet paints = Sheet<PaintsSheet>(sheets, "PaintsSheet");
			WheelsSheet wheels = Sheet<WheelsSheet>(sheets, "WheelsSheet");
			AccessoriesSheet accessories = Sheet<AccessoriesSheet>(sheets, "AccessoriesSheet");
			AccessorySheet accessory = Sheet<AccessorySheet>(sheets, "AccessorySheet");
			PumpSheet pump = Sheet<PumpSheet>(sheets, "PumpSheet");
			DepotSheet depot = Sheet<DepotSheet>(sheets, "DepotSheet");
			ShopSheet shop = Sheet<ShopSheet>(sheets, "ShopSheet");
			OptionsSheet options = Sheet<OptionsSheet>(sheets, "OptionsSheet");
			AdvOptionsSheet adv = Sheet<AdvOptionsSheet>(sheets, "AdvOptionsSheet");
			ControlsSheet controls = Sheet<ControlsSheet>(sheets, "ControlsSheet");
			ExitGameSheet exit = Sheet<ExitGameSheet>(sheets, "ExitGameSheet");
			LoadLevelSheet load = Sheet<LoadLevelSheet>(sheets, "LoadLevelSheet");
			BonusSheet bonus = Sheet<BonusSheet>(sheets, "BonusSheet");
			MenuSheet profile = Sheet<MenuSheet>(sheets, "ProfileSheet");
			MenuSheet challenge = Sheet<MenuSheet>(sheets, "ChallengeSheet");
			mgm.WelcomeSheet = welcome;
			mgm.GarageSheet = garage;

			// Welcome: the hub with the gauges, the counters and the way to every other sheet.
			GameObject ui = UI(welcome);
			welcome.DepConf = depConf;
			welcome.FuelLevel = Label(ui, "FuelLevel");
			welcome.FuelFace = Sprite(ui, "FuelGauge");
			welcome.FuelBtn = Button(ui, "BuyFuel", welcome.OnBuyFuel);
			welcome.WaterLevel = Label(ui, "WaterLevel");
			welcome.WaterFace = Sprite(ui, "WaterGauge");
			welcome.WaterBtn = Button(ui, "BuyWater", welcome.OnBuyWater);
			welcome.ProfileSheet = profile;
			// The camera offsets from home in x and z: Profile (-10, 0), Options (10, 0), Shop (0,
			// -10), Garage (0, 10), Depot (-10, 10), Challenge (10, 10).
			welcome.ProfileAnim = Path("ToProfile", -10f, 0f);
			welcome.OptionsSheet = options;
			welcome.OptionsAnim = Path("ToOptions", 10f, 0f);
			welcome.ShopSheet = shop;
			welcome.ShopAnim = Path("ToShop", 0f, -10f);
			welcome.Garage = garage;
			welcome.GarageAnim = Path("ToGarage", 0f, 10f);
			welcome.Depot = depot;
			welcome.DepotAnim = Path("ToDepot", -10f, 10f);
			welcome.ChallengeSheet = challenge;
			welcome.ChallengeAnim = Path("ToChallenge", 10f, 10f);
			welcome.ChallengeTween = Button(ui, "Challenge", welcome.OnChallenge).gameObject.AddComponent<TweenColor>();
			// PingPong swings the button's colour back and forth toward the highlight once the
			// tween is enabled. It starts disabled.
			welcome.ChallengeTween.style = UITweener.Style.PingPong;
			welcome.ChallengeTween.to = Highlight;
			welcome.ChallengeTween.enabled = false;
			welcome.Loadlevel = load;
			welcome.ExitGame = exit;
			// The same clip is shared with the Controls sheet further down.
			welcome.StartEngine = new AudioClip();
			welcome.BuyFuel = fuelUI;
			welcome.BuyWater = waterUI;
			welcome.Message = messages.Message;
			welcome.Rate = rate;
			welcome.Controls = controls;
			welcome.AchievementsBtn = Button(ui, "Achievements", welcome.OnAchievements);
			welcome.BonusSheet = bonus;
			welcome.Version = Label(ui, "Version");
			welcome.TMP_Funds = Tmp(ui, "Funds");
			welcome.TMP_Fires = Tmp(ui, "Fires");
			welcome.TMP_Vehicle = Tmp(ui, "Vehicle");
			Button(ui, "Profile", welcome.OnProfileChange);
			Button(ui, "Options", welcome.OnOptions);
			Button(ui, "Shop", welcome.OnShop);
			Button(ui, "Garage", welcome.OnGarage);
			Button(ui, "Depot", welcome.OnDepot);
			Button(ui, "Bonus", welcome.OnBonus);
			Button(ui, "Play", welcome.OnStartGame);
			Button(ui, "Exit", welcome.OnExitGame);
			Button(ui, "AddFunds", mgm.OnAddFundsBtn);
			// Both offer buttons call OnOfferBtn; the handler tells them apart by Tag.IntValue, 1
			// or 3.
			mgm.OfferBtns = new[] { TagButton(ui, "OfferFunds", 1, mgm.OnOfferBtn), TagButton(ui, "OfferWash", 3, mgm.OnOfferBtn) };
			Back(profile, welcome, welcome.ProfileAnim, "Profile");
			Back(challenge, welcome, welcome.ChallengeAnim, "Challenge");
			// With a null path, going back from Bonus has no camera move to play.
			Back(bonus, welcome, null, "Bonus");

			// Garage: the chosen vehicle with its LCD panels, and the customising sheets.
			ui = UI(garage);
			Back(garage, welcome, welcome.GarageAnim, "Garage");
			garage.Funds = Label(ui, "Funds");
			garage.SpawnPoint = spawn;
			LCDVehicle lcdv = Obj("VehicleLCD", ui).AddComponent<LCDVehicle>();
			// Labels keeps the order of the names, so l[0] to l[6] follow the list. Property1 gets
			// the "Torque" label and Property4 gets "Flow". Renaming or reordering the list
			// changes which field each label fills.
			UILabel[] l = Labels(lcdv.gameObject, "Name", "Power", "Torque", "Gears", "FireCount", "Flow", "Mileage");
			lcdv.VehicleName = l[0];
			lcdv.EnginePower = l[1];
			lcdv.Property1 = l[2];
			lcdv.Property2 = l[3];
			lcdv.Property3 = l[4];
			lcdv.Property4 = l[5];
			lcdv.Mileage = l[6];
			garage.VehicleLCD = lcdv;
			LCDUpgrade lcdu = Obj("UpgradeLCD", ui).AddComponent<LCDUpgrade>();
			l = Labels(lcdu.gameObject, "Name", "Effect", "Requires");
			lcdu.Property1 = l[0];
			lcdu.Property2 = l[1];
			lcdu.Property3 = l[2];
			garage.UpgradeLCD = lcdu;
			garage.Vehicles = vehicles;
			// Garage paths are also measured from the camera's home, not from the garage's
			// position. (3, 14) moves the camera to (3, 2, 4).
			garage.VehiclesAnim = Path("ToVehicles", 3f, 14f);
			garage.Paints = paints;
			garage.PaintsAnim = Path("ToPaints", -3f, 14f);
			garage.Wheels = wheels;
			garage.WheelsAnim = Path("ToWheels", 3f, 6f);
			garage.Accessories = accessories;
			garage.AccessoriesAnim = Path("ToAccessories", -3f, 6f);
			garage.Accessory = accessory;
			garage.Pump = pump;
			garage.PumpAnim = Path("ToPump", 0f, 16f);
			Button(ui, "Vehicles", garage.OnVehicles);
			Button(ui, "Paints", garage.OnPaints);
			Button(ui, "Wheels", garage.OnWheels);
			Button(ui, "Accessories", garage.OnAccessories);
			Button(ui, "Pump", garage.OnPump);

			ui = UI(vehicles);
			Back(vehicles, garage, garage.VehiclesAnim, "Vehicles");
			vehicles.VehicleMenuItemPrefab = item;
			vehicles.Grid = Carousel(ui, "Vehicle", out vehicles.CoC);
			// Store sets Funds, Locked and BuyIAP on the sheet. It returns the buy/sell button and
			// hands back the price label through the out parameter.
			vehicles.BuySellBtn = Store(vehicles, ui, vehicles.OnBuySellButton, vehicles.OnBuyIAP, out vehicles.ItemPrice);
			vehicles.CenteredColor = Highlight;
			vehicles.DefaultColor = Color.white;
			vehicles.Garage = garage;

			ui = UI(paints);
			Back(paints, garage, garage.PaintsAnim, "Paints");
			paints.MenuItemPrefab = item;
			paints.Grid = Carousel(ui, "Paint", out paints.CoC);
			paints.BuySellBtn = Store(paints, ui, paints.OnBuySellButton, paints.OnBuyIAP, out paints.ItemPrice);
			paints.CustomPaintUI = Obj("CustomPaint", ui);
			paints.RedSlider = Slider(paints.CustomPaintUI, "Red", paints.OnCustomPaint_Red);
			paints.GreenSlider = Slider(paints.CustomPaintUI, "Green", paints.OnCustomPaint_Green);
			paints.BlueSlider = Slider(paints.CustomPaintUI, "Blue", paints.OnCustomPaint_Blue);
			paints.CenteredColor = Highlight;
			paints.DefaultColor = Color.white;
			paints.Garage = garage;

			ui = UI(wheels);
			Back(wheels, garage, garage.WheelsAnim, "Wheels");
			wheels.MenuItemPrefab = item;
			wheels.Grid = Carousel(ui, "Wheel", out wheels.CoC);
			wheels.BuySellBtn = Store(wheels, ui, wheels.OnBuySellButton, wheels.OnBuyIAP, out wheels.ItemPrice);
			wheels.CenteredColor = Highlight;
			wheels.DefaultColor = Color.white;
			wheels.Garage = garage;

			ui = UI(accessories);
			Back(accessories, garage, garage.AccessoriesAnim, "Accessories");
			accessories.Accessory = accessory;
			accessories.ToExhaust = Path("ToExhaust", -3f, 3f);
			accessories.ToBullbar = Path("ToBullbar", 0f, 3f);
			accessories.ToMisc = Path("ToMisc", 3f, 3f);
			accessories.ToBeacons = Path("ToBeacons", 0f, 5f);
			accessories.ToSunshade = Path("ToSunshade", 0f, 7f);
			// There is one button per AccessoryType value. Substring(1) drops the first letter, so
			// eExhaust becomes the "Exhaust" button, with the enum's int in its Tag.
			foreach (AccessoryType t in System.Enum.GetValues(typeof(AccessoryType)))
				TagButton(ui, t.ToString().Substring(1), (int)t, accessories.OnAccessory);

			ui = UI(accessory);
			// The accessory list goes back to the accessories sheet, with no camera move.
			Back(accessory, accessories, null, "Accessory");
			accessory.MenuItemPrefab = item;
			accessory.Grid = Carousel(ui, "Accessory", out accessory.CoC);
			accessory.BuySellBtn = Store(accessory, ui, accessory.OnBuySellButton, accessory.OnBuyIAP, out accessory.ItemPrice);
			accessory.CenteredColor = Highlight;
			accessory.DefaultColor = Color.white;
			accessory.Garage = garage;

			ui = UI(pump);
			Back(pump, garage, garage.PumpAnim, "Pump");
			pump.PumpMods = new GameObject[3];
			for (int i = 0; i < 3; i++)
				pump.PumpMods[i] = Toggle(ui, "PumpMod" + (i + 1), 10, pump.OnPumpModSelected, i, null).gameObject;
			pump.BuySellBtn = Store(pump, ui, pump.OnBuySellButton, pump.OnBuyIAP, out pump.ItemPrice);
			pump.OwnedColor = Color.green;
			pump.DefaultColor = Color.white;
			pump.Pump = Obj("PumpLCD", ui).AddComponent<LCDPump>();
			l = Labels(pump.Pump.gameObject, "Name", "Effect", "Requires");
			pump.Pump.Property1 = l[0];
			pump.Pump.Property2 = l[1];
			pump.Pump.Property3 = l[2];
			pump.Garage = garage;

			ui = UI(depot);
			Back(depot, welcome, welcome.DepotAnim, "Depot");
			depot.DepConf = depConf;
			depot.DepotMods = new GameObject[depotMods.Length];
			for (int i = 0; i < depotMods.Length; i++)
				depot.DepotMods[i] = Toggle(ui, "Mod" + depotMods[i].ObjectName[0], 11, depot.OnDepotModSelected, depotMods[i].ID, null).gameObject;
			// With a null in-app callback, Button adds no click handler to the depot's BuyIAP
			// button.
			depot.BuySellBtn = Store(depot, ui, depot.OnBuySellButton, null, out depot.ItemPrice);
			depot.OwnedColor = Color.green;
			depot.DefaultColor = Color.white;
			depot.FurnaceInfo = Obj("FurnaceLCD", ui).AddComponent<LCDFurnace>();
			l = Labels(depot.FurnaceInfo.gameObject, "Name", "Effect", "Requires");
			depot.FurnaceInfo.Property1 = l[0];
			depot.FurnaceInfo.Property2 = l[1];
			depot.FurnaceInfo.Property3 = l[2];
			// The Burner button gets no click handler here.
			depot.BurnerBtn = Button(ui, "Burner", null);

			ui = UI(shop);
			Back(shop, welcome, welcome.ShopAnim, "Shop");
			shop.Funds = Label(ui, "Funds");
			shop.MenuItemPrefab = item;
			shop.Grid = Carousel(ui, "Product", out shop.CoC);
			shop.CenteredColor = Highlight;
			shop.DefaultColor = Color.white;
			// DefaultItem is the first of the four product IDs whose inactive objects are created
			// under Products below.
			shop.DefaultItem = "com.jallerel.fes.5k";
			shop.IAPDescription = Label(ui, "Description");
			shop.IAPPrice = Label(ui, "Price");
			shop.IAPParent = Obj("Products", ui).transform;
			foreach (string id in new[] { "com.jallerel.fes.5k", "com.jallerel.fes.12k", "com.jallerel.fes.30k", "com.jallerel.fes.100k" })
				Obj(id, shop.IAPParent.gameObject).SetActive(false);
			UIButton buy = Button(ui, "BuyIAP", shop.OnPurchase, "Buy");
			buy.gameObject.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { buy.GetComponentInChildren<UILabel>(true) };
			shop.BuyIAP = buy.gameObject;
			Button(ui, "Restore", shop.OnRestorePurchases);

			// Options: volumes, steering, quality, gearbox and traffic; saved when leaving.
			ui = UI(options);
			Back(options, welcome, welcome.OptionsAnim, "Options");
			options.NextSheet = adv;
			Button(ui, "Advanced", options.OnNextButton);
			options.mixer = new AudioMixer();
			options.Music = Slider(ui, "MusicVolume", options.OnMusicVolumeChanged);
			options.SoundFx = Slider(ui, "EffectsVolume", options.OnSoundFXVolumeChanged);
			// Options uses groups 1 and 3, and Controls uses 4 and 5. Both sheets build the same
			// sets of toggles, and the separate groups keep them from unselecting each other.
			options.PlayerInput = InputToggles(ui, 1, options.OnPlayerInputChanged);
			options.Quality = new[]
			{
				Toggle(ui, "QualityAuto", 2, options.OnGameQualityChanged, (int)Quality.eAuto, "Quality: auto"),
				Toggle(ui, "QualityHigh", 2, options.OnGameQualityChanged, (int)Quality.eHigh, "Quality: high"),
				Toggle(ui, "QualityLow", 2, options.OnGameQualityChanged, (int)Quality.eLow, "Quality: low")
			};
			options.Gearbox = GearboxToggles(ui, 3, options.OnGearboxChanged);
			// Group 0 puts the traffic toggle in no group, so it switches on and off by itself.
			options.Traffic = Toggle(ui, "NoTraffic", 0, options.OnTrafficChanged, 0, null);
			options.Development = Obj("Development", ui);
			Button(options.Development, "AddFires", options.AddFires);
			options.SelectedColor = Highlight;
			options.DeSelectedColor = Color.white;
			options.DepConf = depConf;
			GameObject language = Obj("LanguageSelection", ui);
			// The popup, its command handler and the language logic share one object, so
			// PopupInput's GetComponent finds the UIPopupList.
			language.AddComponent<UIPopupList>();
			language.AddComponent<PopupInput>();
			language.AddComponent<LanguageSelection>();

			ui = UI(adv);
			Back(adv, options, null, "Advanced options");
			adv.SteeringSensitivity = Slider(ui, "Sensitivity", adv.OnSensitivityChanged);
			adv.SensitivityLbl = Label(ui, "SensitivityValue");
			adv.DayNightBtn = Button(ui, "DayNight", adv.OnDayNightButton);
			adv.RainBtn = Button(ui, "Rain", adv.OnRainButton);
			adv.ShadowsBtn = Button(ui, "Shadows", adv.OnShadowButton);
			adv.MirrorsBtn = Button(ui, "Mirrors", adv.OnMirrorsButton);
			Button(ui, "Privacy", adv.OnPrivacyPolicyButton);
			Button(ui, "DeleteCloud", adv.OnDeleteCloudButton);
			adv.MainLight = mainLight;
			adv.ExitGame = exit;

			// Controls: shown before the first game, then on to loading.
			ui = UI(controls);
			Back(controls, welcome, null, "Controls");
			controls.PlayerInput = InputToggles(ui, 4, controls.OnPlayerInputChanged);
			controls.Gearbox = GearboxToggles(ui, 5, controls.OnGearboxChanged);
			controls.SteeringLbl = Label(ui, "Steering");
			controls.GearboxLbl = Label(ui, "GearboxType");
			controls.SelectedColor = Highlight;
			controls.DeSelectedColor = Color.white;
			controls.StartEngine = welcome.StartEngine;
			controls.Loadlevel = load;
			Button(ui, "Next", controls.OnNextButton);

			// The exit and loading sheets get only a title, the menu volume tween and the depot
			// configurator.
			Title(UI(exit), "Goodbye!");
			exit.MenuVolume = volume;
			exit.DepConf = depConf;
			Title(UI(load), "Loading");
			load.MenuVolume = volume;
			load.DepConf = depConf;
		}

		/// <summary>
		/// Builds the loading scene. It has its own tagged main camera and progress, hint and
		/// light, with no menu objects.
		/// </summary>
		public static void BuildLevelLoader()
		{
			Scenes.Persistent();
			Obj("MainCamera", null).AddComponent<Camera>().tag = "MainCamera";
			GameObject go = Obj("LevelLoader", null);
			LevelLoader loader = go.AddComponent<LevelLoader>();
			loader.ProgressLabel = Label(go, "Progress");
			loader.Hint = Label(go, "Hint");
			loader.LoadingLight = Obj("LoadingLight", go).AddComponent<Light>();
		}

		internal static GameObject Obj(string name, GameObject parent)
		{
			GameObject go = new GameObject(name);
			// Unity's null test skips both a null and a destroyed parent, leaving the object at
			// the scene root. With worldPositionStays false, the child keeps its zero local
			// position under the parent.
			if (parent)
				go.transform.SetParent(parent.transform, false);
			return go;
		}

		// A sheet whose shown part is its child "UI", with a localized title.
		static T Sheet<T>(GameObject sheets, string name) where T : MenuSheet
		{
			T sheet = Obj(name, sheets).AddComponent<T>();
			// Objs holds exactly one entry, which UI reads back as Objs[0]. A sheet must come from
			// Sheet before UI is called on it.
			sheet.Objs = new[] { Obj("UI", sheet.gameObject) };
			return sheet;
		}

		static GameObject UI(MenuSheet sheet)
		{
			return sheet.Objs[0];
		}

		static void Title(GameObject ui, string id)
		{
			// The title label starts empty; its Localization_CN ID is the given text, for example
			// "Garage".
			Label(ui, "Title").gameObject.AddComponent<Localization_CN>().ID = id;
		}

		// The way back: a Back button, and the camera path played in reverse.
		static void Back(MenuSheet sheet, MenuSheet prev, CameraPathAnimator anim, string title)
		{
			Title(UI(sheet), title);
			sheet.PrevSheet = prev;
			sheet.PrevAnim = anim;
			// ReversePrevAnim is set even when anim is null, as for Bonus, Accessory, Advanced
			// options and Controls.
			sheet.ReversePrevAnim = true;
			Button(UI(sheet), "Back", sheet.OnPrevButton);
		}

		// A camera move from home to (x, z), one second long.
		static CameraPathAnimator Path(string name, float x, float z)
		{
			GameObject go = Obj(name, _paths);
			CameraPathAnimator anim = go.AddComponent<CameraPathAnimator>();
			anim.animationObject = _camera;
			Vector3 to = CameraHome + new Vector3(x, 0f, z);
			// The speed is the path's length, which makes every move take one second. To (-10,
			// 10), the length and speed are √200 ≈ 14.14.
			anim.pathSpeed = Vector3.Distance(CameraHome, to);
			anim.points = new[] { Obj("Start", go).AddComponent<CameraPathPoint>(), Obj("End", go).AddComponent<CameraPathPoint>() };
			// The path points are placed in world space at home and home plus the offset.
			anim.points[0].transform.position = CameraHome;
			anim.points[1].transform.position = to;
			return anim;
		}

		internal static UILabel Label(GameObject parent, string name, string text = "")
		{
			UILabel label = Obj(name, parent).AddComponent<UILabel>();
			label.text = text;
			return label;
		}

		internal static UILabel[] Labels(GameObject parent, params string[] names)
		{
			// ConvertAll keeps the order of names, which the callers' index use depends on.
			return System.Array.ConvertAll(names, n => Label(parent, n));
		}

		internal static UISprite Sprite(GameObject parent, string name)
		{
			return Obj(name, parent).AddComponent<UISprite>();
		}

		static TMPro.TMP_Text Tmp(GameObject parent, string name)
		{
			return Obj(name, parent).AddComponent<TMPro.TMP_Text>();
		}

		internal static UIButton Button(GameObject parent, string name, EventDelegate.Callback onClick, string text = null)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<UISprite>();
			UIButton button = go.AddComponent<UIButton>();
			// A null callback leaves the button without a handler. This is used for Burner and the
			// depot's BuyIAP.
			if (onClick != null)
				button.onClick.Add(new EventDelegate(onClick));
			// A null text adds no label, while "" adds an empty one. Store and the ads buttons
			// rely on that child label being there for GetComponentInChildren.
			if (text != null)
				Label(go, "Label", text);
			return button;
		}

		// A button whose Tag carries a number for the handler.
		internal static UIButton TagButton(GameObject parent, string name, int value, EventDelegate.Callback onClick)
		{
			UIButton button = Button(parent, name, onClick);
			button.gameObject.AddComponent<Tag>().IntValue = value;
			return button;
		}

		// Toggles of one group are exclusive; the Tag holds the value and the (localized) text.
		static UIToggle Toggle(GameObject parent, string name, int group, EventDelegate.Callback onChange, int value, string text)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { go.AddComponent<UISprite>() };
			Tag tag = go.AddComponent<Tag>();
			tag.IntValue = value;
			tag.StringValue = text;
			// TagLocaliztion sits next to the Tag, whose StringValue holds the text. The pump and
			// depot toggles pass a null text.
			go.AddComponent<TagLocaliztion>();
			UIToggle toggle = go.AddComponent<UIToggle>();
			toggle.group = group;
			toggle.onChange.Add(new EventDelegate(onChange));
			return toggle;
		}

		static UIToggle[] InputToggles(GameObject parent, int group, EventDelegate.Callback onChange)
		{
			return new[]
			{
				Toggle(parent, "InputSlider", group, onChange, (int)InputMode.eAxis, "Steering: slider"),
				Toggle(parent, "InputButtons", group, onChange, (int)InputMode.eButtons, "Steering: arrow buttons"),
				Toggle(parent, "InputTilt", group, onChange, (int)InputMode.eTilt, "Steering: tilt"),
				Toggle(parent, "InputWheel", group, onChange, (int)InputMode.eWheel, "Steering: wheel")
			};
		}

		static UIToggle[] GearboxToggles(GameObject parent, int group, EventDelegate.Callback onChange)
		{
			return new[]
			{
				Toggle(parent, "GearboxAutomatic", group, onChange, (int)GearboxType.eAutomatic, "Gearbox: automatic"),
				Toggle(parent, "GearboxSemiAuto", group, onChange, (int)GearboxType.eSemiAuto, "Gearbox: semi-automatic"),
				Toggle(parent, "GearboxManual", group, onChange, (int)GearboxType.eManual, "Gearbox: manual")
			};
		}

		// A slider with a glowing thumb; `send <name> Set <value>` drags it.
		internal static UISlider Slider(GameObject parent, string name, EventDelegate.Callback onChange)
		{
			GameObject go = Obj(name, parent);
			UISlider slider = go.AddComponent<UISlider>();
			go.AddComponent<SliderInput>();
			Sprite(Obj("Thumb", go), "Glow");
			slider.onChange.Add(new EventDelegate(onChange));
			return slider;
		}

		// A scrolled list of items, centred one at a time; Prev/Next buttons stand in for the swipe.
		static UIGrid Carousel(GameObject parent, string what, out UICenterOnChild coc)
		{
			GameObject list = Obj("List", parent);
			list.AddComponent<UIPanel>();
			GameObject go = Obj("Grid", list);
			UIGrid grid = go.AddComponent<UIGrid>();
			UICenterOnChild centre = go.AddComponent<UICenterOnChild>();
			// The lambdas capture this carousel's grid and centring, so each Prev/Next pair moves
			// only its own list.
			Button(parent, "Prev" + what, () => Browse(grid, centre, -1));
			Button(parent, "Next" + what, () => Browse(grid, centre, 1));
			coc = centre;
			return grid;
		}

		static void Browse(UIGrid grid, UICenterOnChild coc, int step)
		{
			List<Transform> items = grid.GetChildList();
			// With nothing centred, the first item is chosen whatever the step. Otherwise the next
			// index is the centred item's position plus the step. A centred object not in the grid
			// gives -1 + step, so Next picks the first item.
			int i = coc.centeredObject ? items.IndexOf(coc.centeredObject.transform) + step : 0;
			// Moves past either end are ignored, with no wrapping. With 3 items centred at index
			// 2, Next gives 3 and nothing happens.
			if (i >= 0 && i < items.Count)
				coc.CenterOn(items[i]);
		}

		// The buying part of a store sheet: funds, price, buy/sell, the lock reason and the in-app purchase.
		static UIButton Store(SSMenuSheet sheet, GameObject ui, EventDelegate.Callback buySell, EventDelegate.Callback buyIAP, out UILabel price)
		{
			sheet.Funds = Label(ui, "Funds");
			price = Label(ui, "Price");
			UIButton button = Button(ui, "BuySell", buySell, "");
			// The button's text is empty; Localization_CN supplies "Buy" through its ID.
			button.GetComponentInChildren<UILabel>(true).gameObject.AddComponent<Localization_CN>().ID = "Buy";
			sheet.Locked = Obj("Locked", ui);
			sheet.Locked.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { Label(sheet.Locked, "Reason") };
			UIButton iap = Button(ui, "BuyIAP", buyIAP, "Buy in store");
			iap.gameObject.AddComponent<WidgetHelper>().Widgets = new UIWidget[] { iap.GetComponentInChildren<UILabel>(true) };
			sheet.BuyIAP = iap.gameObject;
			// The lock notice and the in-app button start hidden, after their widgets are set.
			sheet.Locked.SetActive(false);
			sheet.BuyIAP.SetActive(false);
			return button;
		}

		// Dialogs and overlays fade with a TweenAlpha that waits for Play.
		internal static TweenAlpha Fader(GameObject go, float from, float to)
		{
			go.AddComponent<UISprite>();
			TweenAlpha fade = go.AddComponent<TweenAlpha>();
			fade.from = from;
			fade.to = to;
			fade.duration = 0.3f;
			// Each fade lasts 0.3 seconds and stays disabled until something plays it.
			fade.enabled = false;
			return fade;
		}

		internal static T Dialog<T>(GameObject parent, string name) where T : MonoBehaviour
		{
			GameObject go = Obj(name, parent);
			Fader(go, 0f, 1f);
			// The dialog fades from clear to opaque. Because T is added after the object is
			// deactivated, Unity defers T's Awake until the dialog is first shown.
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		internal static MessageUI Message(GameObject parent)
		{
			MessageUI ui = Dialog<MessageUI>(parent, "MessageUI");
			ui.Title = Label(ui.gameObject, "Title");
			ui.Message = Label(ui.gameObject, "Message");
			// OkLabel is the child label that Button created for the "OK" text.
			ui.OkLabel = Button(ui.gameObject, "MessageOk", ui.OnOk, "OK").GetComponentInChildren<UILabel>(true);
			return ui;
		}

		static OfferUI Offer(GameObject parent)
		{
			OfferUI ui = Dialog<OfferUI>(parent, "OfferUI");
			ui.Description = Label(ui.gameObject, "Description");
			Button(ui.gameObject, "OfferOk", ui.OnOk, "Watch");
			Button(ui.gameObject, "OfferCancel", ui.OnCancel, "No thanks");
			return ui;
		}

		static RateUI Rate(GameObject parent)
		{
			RateUI ui = Dialog<RateUI>(parent, "RateUI");
			ui.Description = Label(ui.gameObject, "Description");
			Button(ui.gameObject, "RateOk", ui.OnOk, "Rate");
			Button(ui.gameObject, "RateCancel", ui.OnCancel, "Later");
			return ui;
		}

		internal static BuyFuelUI BuyFuel(GameObject parent)
		{
			BuyFuelUI ui = Dialog<BuyFuelUI>(parent, "BuyFuelUI");
			ui.Liters = Label(ui.gameObject, "Liters");
			ui.Price = Label(ui.gameObject, "Price");
			ui.Tank = Slider(ui.gameObject, "FuelAmount", ui.OnFuelAmountChanged);
			ui.PayAdsLbl = Button(ui.gameObject, "FuelAds", ui.SetAdsValues, "").GetComponentInChildren<UILabel>(true);
			Button(ui.gameObject, "FuelBuy", ui.OnBuyMoney, "Buy");
			Button(ui.gameObject, "FuelCancel", ui.OnBuyCancel, "Cancel");
			return ui;
		}

		static BuyWaterUI BuyWater(GameObject parent)
		{
			BuyWaterUI ui = Dialog<BuyWaterUI>(parent, "BuyWaterUI");
			ui.Liters = Label(ui.gameObject, "Liters");
			ui.Price = Label(ui.gameObject, "Price");
			ui.Effectiveness = Label(ui.gameObject, "Effectiveness");
			ui.Tank = Slider(ui.gameObject, "WaterAmount", ui.OnFuelAmountChanged);
			ui.PayAdsLbl = Button(ui.gameObject, "WaterAds", ui.SetAdsValues, "").GetComponentInChildren<UILabel>(true);
			Button(ui.gameObject, "WaterBuy", ui.OnBuyMoney, "Buy");
			Button(ui.gameObject, "WaterCancel", ui.OnBuyCancel, "Cancel");
			return ui;
		}

		static AddFundsUI AddFunds(GameObject parent)
		{
			AddFundsUI ui = Dialog<AddFundsUI>(parent, "AddFundsUI");
			string[] ids = { "com.jallerel.fes.12k", "com.jallerel.fes.30k", "com.jallerel.fes.100k" };
			// The three buttons are named and labelled by their product ID, and all call BuyFunds.
			ui.BuyFundsBtn = System.Array.ConvertAll(ids, id => Button(ui.gameObject, id, ui.BuyFunds, id).gameObject);
			ui.AdsLbl = Button(ui.gameObject, "FundsAds", ui.BuyAds, "").GetComponentInChildren<UILabel>(true);
			Button(ui.gameObject, "FundsCancel", ui.OnBuyCancel, "Cancel");
			return ui;
		}
	}

	// Stands in for dragging an NGUI slider: `send <slider> Set 0.8`.
	public class SliderInput : MonoBehaviour
	{
		public void Set(float value)
		{
			// UISlider derives from UIProgressBar, so this finds the slider on the same object and
			// sets its value, which runs its onChange.
			GetComponent<UIProgressBar>().value = value;
		}
	}

	// Stands in for the drop-down of an NGUI popup list: `click <popup>` prints its entries and the chosen one,
	// `send <popup> Set <entry>` chooses an entry.
	public class PopupInput : MonoBehaviour
	{
		void OnClick()
		{
			UIPopupList list = GetComponent<UIPopupList>();
			// NGUI's OnClick message triggers this, logging the entries and the current value
			// rather than opening the list.
			Debug.Log(name + ": " + string.Join(", ", list.items) + " (chosen: " + list.value + ")");
		}

		public void Set(string value)
		{
			UIPopupList list = GetComponent<UIPopupList>();
			// A value not among the entries is ignored, leaving the choice unchanged.
			if (list.items.Contains(value))
				list.value = value;
		}
	}
}
