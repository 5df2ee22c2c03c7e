using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J22: packs offered in their period, bought through StoreManager -> ChannelManager.Pay -> IAB (unbound: unpaid),
// recorded purchases restored. J23: with no ad service the bonus-coins offer stays hidden and gives nothing.
public class StoreTests : GameTest
{
    // Purchases live in GameData's statics for the app's life: a test's purchases end with it.
    public override void Dispose()
    {
        foreach (string name in new[] { "vehiclesIAP", "costumesIAP" })
        {
            FieldInfo bits = typeof(GameData).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            bits.SetValue(null, new byte[((byte[])bits.GetValue(null)).Length]);
        }
        typeof(GameData).GetField("coinsFromIAP", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        typeof(GameData).GetField("piggybankOwned", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        base.Dispose();
    }

    // the start as Splash does it: save loaded, then the global managers
    static void StartGame()
    {
        GameData.Load();
        BrakesGlobal.Create();
        EngineLoop.Step();
    }

    static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // a preview object that draws what it holds; the real ones load the vehicle and costume prefabs
    class PreviewModel : ItemPreviewObject
    {
        public override void Skin(int index) { }
    }

    // the pack screen and its neighbours as the vehicle selection scene holds them
    static PackScreen BuildPackScreen(out AllPacksScreen allPacks)
    {
        var preview = new GameObject("ItemPreviewSystem");
        preview.SetActive(false);
        Add<Camera>(preview.transform, "Camera");
        Add<Transform>(preview.transform, "RenderPosition");
        var pool = Add<Transform>(preview.transform, "Pool");
        foreach (string model in new[] { "MaleCostume", "FemaleCostume", "Vehicle" })
            Add<PreviewModel>(pool, model).gameObject.AddComponent<MeshRenderer>();
        preview.AddComponent<ItemPreviewSystem>();
        preview.SetActive(true);

        var canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        var screen = Add<RectTransform>(canvas, "PackScreen");
        screen.gameObject.SetActive(false);
        Add<Button>(screen, "Back");
        Add<Text>(Add<Transform>(Add<Button>(screen, "Buy").transform, "BG"), "Text");
        Add<Text>(screen, "Savings");
        Add<Text>(Add<Transform>(screen, "Header"), "Text");
        var items = Add<ScrollRect>(screen, "Items");
        items.viewport = (RectTransform)items.transform;
        items.content = Add<GridLayoutGroup>(items.transform, "Content").GetComponent<RectTransform>();
        var item = Add<RectTransform>(items.content, "Item");
        Add<Button>(item, "Button");
        Add<Image>(item, "ItemRender");
        Add<Image>(item, "Icon");
        Add<Text>(item, "Name");
        Add<Transform>(Add<Transform>(item, "SpecialAbility"), "Icons");
        Add<Text>(Add<Transform>(item, "BonusCoins"), "Text");
        item.gameObject.AddComponent<PackScreenItem>().itemTypes = new Sprite[4];
        Add<Text>(Add<Transform>(screen, "TransactionStatus"), "Text");
        var packScreen = screen.gameObject.AddComponent<PackScreen>();
        allPacks = Add<AllPacksScreen>(canvas, "AllPacksScreen");
        return packScreen;
    }

    static string Purchases { get { return Path.Combine(Application.persistentDataPath, "purchases.json"); } }

    [Fact]
    public void BuyingAPackEndsUnpaidAndGrantsNothing()
    {
        StartGame();
        var packScreen = BuildPackScreen(out AllPacksScreen allPacks);
        Button back = packScreen.transform.Find("Back").GetComponent<Button>();
        Button buy = packScreen.transform.Find("Buy").GetComponent<Button>();
        GameObject status = packScreen.transform.Find("TransactionStatus").gameObject;
        int coins = GameData.GetTotalCoinCount();
        int car = VehicleInfoSet.instance.GetIndex("car.matador2");

        allPacks.GoToPack("pack.novice");
        Assert.True(packScreen.gameObject.activeSelf);
        Assert.True(buy.gameObject.activeSelf && buy.interactable);

        buy.onClick.Invoke();
        Assert.False(back.interactable || buy.interactable);
        EngineLoop.Step(2);

        Assert.True(status.activeSelf);
        Assert.Equal(Translation.Get("iap.purchasefailed"), status.GetComponentInChildren<Text>().text);
        Assert.True(back.interactable && buy.interactable);
        Assert.Equal(coins, GameData.GetTotalCoinCount());
        Assert.False(GameData.GetVehiclePurchased(car));
        Assert.False(File.Exists(Purchases));
        Assert.DoesNotContain("pack.novice", ChannelManager.Instance.ChannelData.PurchasedPack);
    }

    [Fact]
    public void StartRestoresTheRecordedPurchases()
    {
        File.WriteAllText(Purchases, "[\"pack.valentine\"]");
        GameData.Load();
        int coins = GameData.GetTotalCoinCount();

        BrakesGlobal.Create();

        VehicleInfo pig = VehicleInfoSet.instance.GetVehicle("car.pig");
        Assert.True(GameData.GetVehiclePurchased(pig.index));
        Assert.Equal(coins + pig.bonusCoins, GameData.GetTotalCoinCount());
        Assert.Contains("pack.valentine", PersistentDataHelper.ReadWithLocalFile<ChannelData>("ChannelPackRecord.json").PurchasedPack);
    }

    [Fact]
    public void StartOffersTheCodedPacksInsideTheirPeriod()
    {
        StartGame();

        List<string> offered = PurchasePacks.instance.Packages.ConvertAll(p => p.KEY);
        DateTime now = DateTime.Now;
        Assert.Contains("pack.novice", offered);
        Assert.Contains("pack.timelimit", offered);
        Assert.Equal(now >= new DateTime(now.Year, 12, 24) && now <= new DateTime(now.Year, 12, 26), offered.Contains("pack.xmas"));
        Assert.Equal(now >= new DateTime(now.Year, 2, 14) && now <= new DateTime(now.Year, 2, 16), offered.Contains("pack.valentine"));
    }

    [Theory]
    [InlineData(-3, -1, false)]
    [InlineData(-1, 1, true)]
    [InlineData(1, 3, false)]
    public void APackIsOfferedOnlyInsideItsPeriod(int fromDays, int tilDays, bool offered)
    {
        var pack = new PurchasePacks.Pack();
        pack.productID = "pack.test" + fromDays;
        pack.productIDs = new[] { "car.test" + fromDays };
        pack.title = "Test";
        pack.price = 6;
        pack.iapId = "test." + fromDays;
        pack.SetValidPeriod(DateTime.Now.AddDays(fromDays), DateTime.Now.AddDays(tilDays));

        PurchasePacks.AddPack(pack);
        PurchasePacks.LoadAllFromCache();

        var allPacks = new GameObject("AllPacksScreen").AddComponent<AllPacksScreen>();
        Assert.Equal(offered ? pack.productID : null, allPacks.GetPackID("car.test" + fromDays));
        Assert.Equal(offered, StoreManager.GetCachedProductInfo(pack.productID, DateTime.Now) != null);
    }

    [Fact]
    public void APurchaseNotSignedWithTheStoreKeyIsRefused()
    {
        StartGame();
        var states = new List<StoreManager.SKPaymentTransactionState>();
        StoreManager.TransactionUpdateHandler record = (product, state) => states.Add(state);
        var data = new Dictionary<string, object> {
            { "RESPONSE_CODE", 0 },
            { "INAPP_PURCHASE_DATA", "{\"productId\":\"car.matador2\",\"purchaseToken\":\"t\",\"purchaseState\":0}" },
            { "INAPP_DATA_SIGNATURE", Convert.ToBase64String(new byte[64]) } };
        string result = Json.Serialize(new Dictionary<string, object> { { "request", 0 }, { "result", -1 }, { "data", data } });

        StoreManager.TransactionUpdateEvent += record;
        try
        {
            // the activity result comes to the Global object, as the Android side sends it
            GameObject.Find("Global").SendMessage("OnActivityResult", result);
        }
        finally
        {
            StoreManager.TransactionUpdateEvent -= record;
        }

        Assert.Equal(new[] { StoreManager.SKPaymentTransactionState.Failed }, states);
        Assert.False(GameData.GetVehiclePurchased(VehicleInfoSet.instance.GetIndex("car.matador2")));
    }

    [Fact]
    public void WithNoAdServiceTheBonusCoinsOfferStaysHiddenAndGivesNothing()
    {
        GameData.Load();
        int coins = GameData.GetTotalCoinCount();
        var offer = new GameObject("BonusInterstitial", typeof(RectTransform), typeof(Button));
        offer.SetActive(false);
        var bonus = offer.AddComponent<BonusInterstitial>();
        bonus.textInfo = Add<Text>(offer.transform, "Text");
        offer.SetActive(true);

        EngineLoop.Step();
        Assert.False(offer.activeSelf);
        Assert.Equal("免费+" + RemoteSettingManager.BonusAdReward, bonus.textInfo.text);

        bonus.OnButtonClicked();
        EngineLoop.Step();
        Assert.False(offer.activeSelf);
        Assert.Equal(coins, GameData.GetTotalCoinCount());
        Assert.Equal(0, PlayerPrefs.GetInt("BonusAdAmount", 0));
    }

    [Fact]
    public void PurchaseDialogShowsTheWaysToPayAndAnswersWithTheChoice()
    {
        var root = new GameObject("PurchaseDialog", typeof(RectTransform));
        root.SetActive(false);
        var dialog = Add<RectTransform>(root.transform, "Dialog");
        Add<Text>(dialog, "Name");
        var options = Add<RectTransform>(dialog, "Options");
        Add<Button>(options, "Cancel");
        Button coins = Add<Button>(options, "Coins");
        Add<Text>(coins.transform, "Text");
        Button iap = Add<Button>(options, "IAP");
        Add<Text>(iap.transform, "Text");
        var purchase = root.AddComponent<PurchaseDialog>();
        int answer = -99;

        purchase.Show(true, false, 500, "ERROR", "Matador", result => answer = result);
        Assert.True(root.activeSelf && coins.gameObject.activeSelf);
        Assert.False(iap.gameObject.activeSelf);
        Assert.Equal("500", coins.GetComponentInChildren<Text>().text);
        Assert.Equal("Matador", dialog.Find("Name").GetComponent<Text>().text);

        coins.onClick.Invoke();
        Assert.Equal((int)PurchaseDialog.Result.PurchaseCoins, answer);
        Assert.False(root.activeSelf);
    }
}
