using UnityEngine;
using System;
using System.IO;

public class BrakesGlobal : Global {

	public static void Create() {

		if (Global.instance != null) {
			return;
		}

		GameObject globalGO = new GameObject ("Global");
		globalGO.AddComponent<BrakesGlobal> ();
	}

	protected override void Awake() {

		base.Awake ();

		GameObject globalGO = Global.instance.gameObject;

		GameCenter_GPGSManager.Create ();

		Gamepad.Create ();

		InputManager.instance = globalGO.AddComponent<InputManager> ();

		DraranorCompassWrapper.Setup ();

		BrakesReplayManager.Create ();

		LoadCodedPacks ();
		PurchasePacks.LoadAllFromCache ();

		StoreManager.Create ();

		XPromo.xPromotionURLDefault     = string.Empty;
		XPromo.xPromoGameDefault        = "FAILY RIDER";
		XPromo.xPromoStudioDefault      = "Draranor Games";
		XPromo.xPromoButtonNameDefault  = "XPromotionButtonBrakes";
		XPromo.xPromoAnalyticsStrDefault    = "FailyBikes";
        XPromo.xPromoCustomMessageDefault = "Check out our other game\nFAILY RIDER!";
		CodedNotifications ();

        BrakesThemeInfo.SetupCallbacks ();
	}

	protected override void MuteGame(string str) {
		GameManager.MuteGame ();
	}

	protected override void UnmuteGame(string str) {
		GameManager.UnmuteGame ();
	}

	public static void LoadCodedPacks() {
		PurchasePacks.Pack novice = new PurchasePacks.Pack();
        novice.productID = "pack.novice";
        novice.productIDs = new string[] {"car.matador2", "gold,300"};
        novice.title = "新手礼包";
        novice.price = 6;
        novice.iapId = Application.identifier + ".rookie." + novice.price;
		PurchasePacks.AddPack (novice);

		PurchasePacks.Pack christmas = new PurchasePacks.Pack();
        christmas.productID = "pack.xmas";
        christmas.productIDs = new string[] {"anita.santa1", "phil.santa1", "car.hornet3", "gold,100"};
        christmas.title = "圣诞礼包";
		christmas.SetValidPeriod (new DateTime(DateTime.Today.Year, 12, 24), new DateTime(DateTime.Today.Year, 12, 26));
        christmas.price = 12;
        christmas.iapId = Application.identifier + ".christmas." + christmas.price;
		PurchasePacks.AddPack (christmas);

        PurchasePacks.Pack weiyaji = new PurchasePacks.Pack();
        weiyaji.productID = "pack.weiyaji";
        weiyaji.productIDs = new string[] { "anita.snow1", "phil.snowman1" };
        weiyaji.title = "尾牙祭礼包";
        weiyaji.SetValidPeriod(new DateTime(DateTime.Today.Year, 1, 19), new DateTime(DateTime.Today.Year, 1, 21));
        weiyaji.price = 6;
        weiyaji.iapId = Application.identifier + ".year." + weiyaji.price;
        PurchasePacks.AddPack(weiyaji);

        PurchasePacks.Pack cnnewyear = new PurchasePacks.Pack();
		cnnewyear.productID = "pack.cnnewyear";
		cnnewyear.productIDs = new string[] {"anita.dragon1", "phil.dragon1", "car.specialchina3"};
        cnnewyear.title = "除夕礼包";
        cnnewyear.price = 28;
		cnnewyear.SetValidPeriod (new DateTime(DateTime.Today.Year, 2, 4), new DateTime(DateTime.Today.Year, 2, 10));
        cnnewyear.iapId = Application.identifier + ".eve." + cnnewyear.price;
		PurchasePacks.AddPack (cnnewyear);

		PurchasePacks.Pack valentineday = new PurchasePacks.Pack();
        valentineday.productID = "pack.valentine";
		valentineday.productIDs = new string[] {"car.pig"};
        valentineday.title = "情人节礼包";
		valentineday.SetValidPeriod (new DateTime(DateTime.Today.Year, 2, 14), new DateTime(DateTime.Today.Year, 2, 16));
        valentineday.price = 12;
        valentineday.iapId = Application.identifier + ".valentine." + valentineday.price;
		PurchasePacks.AddPack (valentineday);

        PurchasePacks.Pack darkknightday = new PurchasePacks.Pack();
        darkknightday.productID = "pack.timelimit";
        darkknightday.productIDs = new string[] { "id.matador4", "phil.warrior1" };
        darkknightday.title = "幸运礼包";
        darkknightday.price = 16;
        darkknightday.iapId = Application.identifier + ".lucky." + darkknightday.price;
        PurchasePacks.AddPack(darkknightday);
    }

    public static void CodedNotifications() {

		// Play Faily
		{
			string gamename = "Faily Skater";
			string analyticsTag = "PlayFailySkater";

			DraranorMessages.Notification n = new DraranorMessages.Notification ();
			n.id = "PLAY_SKATER";
			n.title = Translation.Format ("gameoverscreen.get", gamename);
			n.sub = "t9n:notification.expand";
			n.icon.url = "res:Common/NotificationIcons/failyskater_xpromo";
			n.icon.color = Color.white;
			n.persist = true;
			n.onTap = delegate() {
				DynamicDialog dialog = new DynamicDialog(HUDManager.instance.transform.root.Find("DynamicDialog"));
				string url = string.Empty;
				#if UNITY_ANDROID
                url = "https://play.google.com/store/apps/details?id=com.spungegames.failyskater";
				#elif UNITY_IOS
				Global.instance.RemoveAds (false);
				return;
				#endif
				dialog.Show (null, Translation.Format ("common.tryourothergame", gamename), delegate(int result) {
					Analytics.NotificationOffer(analyticsTag, result == 0);
					if (result == 0) {
						Application.OpenURL(url);
					}
				},
				Translation.Get("popup.okay"),
				Translation.Get("common.buyoutads.cancel"));
			};

			DraranorMessages.AddNotification (n);
		}
	}

	public override string[] GetAdditionalCommonTranslationFiles() {
		return new string[] { "Online" };
	}
}
