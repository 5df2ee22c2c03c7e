/*
 * Covers the store end to end: offering packs by date, buying through the pack screen, restoring
 * recorded purchases, refusing an unsigned activity result, the bonus-coins offer without an ad
 * service, and the purchase dialog. StartGame mirrors the game's own start, and BuildPackScreen
 * assembles by name the hierarchy that the screens look up. Purchases live in GameData statics and
 * in files under persistentDataPath, so the constructor and Dispose reset them through reflection
 * before and after each test. This keeps one test's purchases from leaking into the next.
 */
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
    // a start finds the save in this test's device folder
    public StoreTests()
    {
        // xUnit builds a new instance for each test, so this private static is cleared before
        // every test body runs.
        typeof(GameData).GetField("androidSavePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    // Purchases live in GameData's statics for the app's life: a test's purchases end with it.
    public override void Dispose()
    {
        foreach (string name in new[] { "vehiclesIAP", "costumesIAP" })
        {
            FieldInfo bits = typeof(GameData).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            // The array is swapped for a zeroed one of the same length, so every purchased flag
            // goes back to zero while keeping the size GameData was built with.
            bits.SetValue(null, new byte[((byte[])bits.GetValue(null)).Length]);
        }
        typeof(GameData).GetField("coinsFromIAP", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        typeof(GameData).GetField("piggybankOwned", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // and the theme, game manager and world builder a scene change leaves
        typeof(ThemeInfo).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GameManager.instance = null;
        WorldBuilder.instance = null;
        base.Dispose();
    }

    // the start as Splash does it: save loaded, then the global managers
    static void StartGame()
    {
        GameData.Load();
        BrakesGlobal.Create();
        // This advances the engine loop one step, so the newly created components run before the
        // test acts.
        EngineLoop.Step();
    }

    /// <summary>
    /// Makes a child with a RectTransform under parent, keeping local placement (worldPositionStays
    /// false). When T is already there it is returned instead of added, so Add&lt;Transform&gt; or
    /// Add&lt;RectTransform&gt; yields the RectTransform made with the object.
    /// </summary>
    static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // the pack screen and its neighbours as the scenes hold them beside their screen, and the item preview (the dolls
    // and the vehicle holder) it renders the items with
    internal static PackScreen BuildPackScreen(Transform canvas, out AllPacksScreen allPacks)
    {
        var preview = new GameObject("ItemPreviewSystem");
        // The preview is kept inactive while it is filled, so ItemPreviewSystem's Awake and
        // OnEnable wait for SetActive(true), when the camera, render position and pooled dolls
        // already exist.
        preview.SetActive(false);
        Add<Camera>(preview.transform, "Camera");
        Add<Transform>(preview.transform, "RenderPosition");
        var pool = Add<Transform>(preview.transform, "Pool");
        foreach (string doll in new[] { "MaleCostume", "FemaleCostume" })
        {
            var costume = Add<PlayerCostume>(pool, doll);
            costume.gameObject.AddComponent<CostumePreviewObject>();
            // Each doll gets a Body child with both a MeshRenderer and a MeshFilter to render
            // costumes on.
            Add<MeshRenderer>(costume.transform, "Body").gameObject.AddComponent<MeshFilter>();
        }
        Add<VehiclePreviewObject>(pool, "Vehicle");
        preview.AddComponent<ItemPreviewSystem>();
        preview.SetActive(true);

        var screen = Add<RectTransform>(canvas, "PackScreen");
        // The screen starts hidden; the tests expect it to be shown only once a pack is opened.
        screen.gameObject.SetActive(false);
        Add<Button>(screen, "Back");
        // The Buy/BG/Text nesting is the path the price label is later read from.
        Add<Text>(Add<Transform>(Add<Button>(screen, "Buy").transform, "BG"), "Text");
        Add<Text>(screen, "Savings");
        Add<Text>(Add<Transform>(screen, "Header"), "Text");
        var items = Add<ScrollRect>(screen, "Items");
        // The ScrollRect uses its own transform as viewport, and its content is the grid child the
        // items are placed in.
        items.viewport = (RectTransform)items.transform;
        items.content = Add<GridLayoutGroup>(items.transform, "Content").GetComponent<RectTransform>();
        // The single Item here is the template; opened packs show up as Item(Clone) copies under
        // Content, which is Unity's naming for instantiated objects.
        var item = Add<RectTransform>(items.content, "Item");
        Add<Button>(item, "Button");
        Add<Image>(item, "ItemRender");
        Add<Image>(item, "Icon");
        Add<Text>(item, "Name");
        Add<Transform>(Add<Transform>(item, "SpecialAbility"), "Icons");
        Add<Text>(Add<Transform>(item, "BonusCoins"), "Text");
        // Four empty sprite slots are given as item type icons.
        item.gameObject.AddComponent<PackScreenItem>().itemTypes = new Sprite[4];
        Add<Text>(Add<Transform>(screen, "TransactionStatus"), "Text");
        var packScreen = screen.gameObject.AddComponent<PackScreen>();
        // AllPacksScreen is a sibling on the canvas and stays active; it is handed back through
        // the out parameter.
        allPacks = Add<AllPacksScreen>(canvas, "AllPacksScreen");
        return packScreen;
    }

    /// <summary>
    /// The recorded-purchases file: one test writes it before loading, and another expects a failed
    /// purchase never to create it.
    /// </summary>
    static string Purchases { get { return Path.Combine(Application.persistentDataPath, "purchases.json"); } }

    [Fact]
    public void BuyingAPackEndsUnpaidAndGrantsNothing()
    {
        StartGame();
        UnlockTests.ProvideAssets();
        var packScreen = BuildPackScreen(new GameObject("Canvas", typeof(RectTransform)).transform, out AllPacksScreen allPacks);
        Button back = packScreen.transform.Find("Back").GetComponent<Button>();
        Button buy = packScreen.transform.Find("Buy").GetComponent<Button>();
        GameObject status = packScreen.transform.Find("TransactionStatus").gameObject;
        // Coins and the pack's car are captured before buying, to show afterwards that nothing was
        // granted.
        int coins = GameData.GetTotalCoinCount();
        int car = VehicleInfoSet.instance.GetIndex("car.matador2");

        allPacks.GoToPack("pack.novice");
        Assert.True(packScreen.gameObject.activeSelf);
        Assert.True(buy.gameObject.activeSelf && buy.interactable);

        buy.onClick.Invoke();
        // While a payment is pending, both Back and Buy are locked.
        Assert.False(back.interactable || buy.interactable);
        // Two steps let the unpaid result come back; the status then shows the translated failure
        // text and both buttons are usable again.
        EngineLoop.Step(2);

        Assert.True(status.activeSelf);
        Assert.Equal(Translation.Get("iap.purchasefailed"), status.GetComponentInChildren<Text>().text);
        Assert.True(back.interactable && buy.interactable);
        // Nothing is granted on failure: coins, the car, the purchases file and the channel's
        // purchased list are all unchanged.
        Assert.Equal(coins, GameData.GetTotalCoinCount());
        Assert.False(GameData.GetVehiclePurchased(car));
        Assert.False(File.Exists(Purchases));
        Assert.DoesNotContain("pack.novice", ChannelManager.Instance.ChannelData.PurchasedPack);
    }

    [Fact]
    public void AChannelPackTappedOpensOnTheVehicleScreen()
    {
        StartGame();
        // the main scene as a run leaves it: the game manager, and the start screen's channel pack list with its item
        // prefab (an asset: held inactive)
        var game = new GameObject("GameManager");
        // The game object is inactive, so GameManager and WorldBuilder never run Awake; they only
        // fill the static instances.
        game.SetActive(false);
        GameManager.instance = game.AddComponent<GameManager>();
        WorldBuilder.instance = game.AddComponent<WorldBuilder>();
        var prefabs = new GameObject("Prefabs");
        // Prefabs stays inactive, so the item template behaves like an asset and is never live
        // itself.
        prefabs.SetActive(false);
        var list = new GameObject("ChannelPackScreen", typeof(RectTransform));
        // The list is filled while inactive and activated only when every reference is set, so
        // ChannelPackScreen first runs with a complete layout.
        list.SetActive(false);
        var channel = list.AddComponent<ChannelPackScreen>();
        channel.ItemPrefab = Add<ChannelPackageItem>(prefabs.transform, "PackItem");
        channel.ItemPrefab.Button = channel.ItemPrefab.gameObject.AddComponent<Button>();
        channel.ItemPrefab.Text = Add<Text>(channel.ItemPrefab.transform, "Text");
        channel.ItemPrefab.Icon = Add<Image>(channel.ItemPrefab.transform, "Icon");
        channel.Icons = new Sprite[0];
        channel.root = Add<RectTransform>(list.transform, "Items");
        channel.popupImageRoot = Add<RectTransform>(list.transform, "PopUp").gameObject;
        channel.popUpImage = Add<Image>(channel.popupImageRoot.transform, "Image").gameObject.AddComponent<Button>();
        channel.countDownBg = Add<Image>(channel.popupImageRoot.transform, "CountDown");
        channel.day = Add<Text>(channel.countDownBg.transform, "Day");
        channel.hour = Add<Text>(channel.countDownBg.transform, "Hour");
        channel.minute = Add<Text>(channel.countDownBg.transform, "Minute");
        channel.second = Add<Text>(channel.countDownBg.transform, "Second");
        channel.nativeAdButton = Add<Button>(list.transform, "NativeAd");
        list.SetActive(true);

        // the novice pack tapped in the list: the vehicle scene is loaded and its pack screen opens on that pack
        string novice = PurchasePacks.instance.Packages.Find(p => p.KEY == "pack.novice").Text;
        foreach (ChannelPackageItem item in channel.root.GetComponentsInChildren<ChannelPackageItem>())
            if (item.Text.text == novice)
                item.Button.onClick.Invoke();
        EngineLoop.Step();
        // After one step the vehicle scene, build index 3, is active.
        Assert.Equal(3, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        UnlockTests.ProvideAssets();
        // The pack screen is built once the scene has loaded, as that scene would hold it; the
        // all-packs screen is discarded.
        var packScreen = BuildPackScreen(new GameObject("Canvas", typeof(RectTransform)).transform, out _);
        EngineLoop.Step();

        Assert.True(packScreen.gameObject.activeSelf);
        // The opened screen shows the novice pack's price and its car's name, and the test expects
        // the channel's current pack id to be cleared afterwards.
        Assert.Equal("¥6", packScreen.transform.Find("Buy/BG/Text").GetComponent<Text>().text);
        Assert.Equal("Matador GT", packScreen.transform.Find("Items/Content/Item(Clone)/Name").GetComponent<Text>().text);
        Assert.Null(ChannelManager.Instance.CurrentPackId);
    }

    [Fact]
    public void StartRestoresTheRecordedPurchases()
    {
        // The record lists two pack ids as a JSON array and is written before any load.
        File.WriteAllText(Purchases, "[\"pack.valentine\",\"pack.novice\"]");
        // The first load only fixes the coin baseline that both starts are compared against.
        GameData.Load();
        int coins = GameData.GetTotalCoinCount();
        VehicleInfo pig = VehicleInfoSet.instance.GetVehicle("car.pig");

        // two starts, the game saved in between (as GameManager does on quit): the items each time, the pack's coins once
        for (int start = 0; start < 2; start++)
        {
            GameData.Load();
            BrakesGlobal.Create();
            Assert.True(GameData.GetVehiclePurchased(pig.index));
            Assert.True(GameData.GetVehiclePurchased(VehicleInfoSet.instance.GetIndex("car.matador2")));
            // With a baseline of 1000 and a bonusCoins of 200, both starts expect 1500; the second
            // start, reading the save written by the first, must not add the coins again.
            Assert.Equal(coins + pig.bonusCoins + 300, GameData.GetTotalCoinCount());
            GameData.Save();
            EngineLoop.Quit();
        }
        // After both starts the channel record still holds the two packs, in the order they were
        // written.
        Assert.Equal(new[] { "pack.valentine", "pack.novice" }, PersistentDataHelper.ReadWithLocalFile<ChannelData>("ChannelPackRecord.json").PurchasedPack);
    }

    [Fact]
    public void StartOffersTheCodedPacksInsideTheirPeriod()
    {
        StartGame();

        List<string> offered = PurchasePacks.instance.Packages.ConvertAll(p => p.KEY);
        DateTime now = DateTime.Now;
        Assert.Contains("pack.novice", offered);
        Assert.Contains("pack.timelimit", offered);
        // The bounds are midnight of the current year's dates, so on Dec 26 at 10:00 now is past
        // the upper bound and the pack is expected to be absent; the valentine check is built the
        // same way.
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
        // Ids are suffixed with fromDays, so the three cases register distinct packs and vehicles.
        pack.productID = "pack.test" + fromDays;
        pack.productIDs = new[] { "car.test" + fromDays };
        pack.title = "Test";
        pack.price = 6;
        pack.iapId = "test." + fromDays;
        pack.SetValidPeriod(DateTime.Now.AddDays(fromDays), DateTime.Now.AddDays(tilDays));

        PurchasePacks.AddPack(pack);
        // The added pack is registered first and then loaded from the cache, as the offered packs
        // are.
        PurchasePacks.LoadAllFromCache();

        var allPacks = new GameObject("AllPacksScreen").AddComponent<AllPacksScreen>();
        // The pack is found for its vehicle, and has cached product info, only when its window
        // contains now.
        Assert.Equal(offered ? pack.productID : null, allPacks.GetPackID("car.test" + fromDays));
        Assert.Equal(offered, StoreManager.GetCachedProductInfo(pack.productID, DateTime.Now) != null);
    }

    [Fact]
    public void APurchaseNotSignedWithTheStoreKeyIsRefused()
    {
        StartGame();
        var states = new List<StoreManager.SKPaymentTransactionState>();
        // Every transaction state the store reports is collected in order.
        StoreManager.TransactionUpdateHandler record = (product, state) => states.Add(state);
        // The payload otherwise reports success (response code 0, purchase state 0), but its
        // signature is 64 zero bytes, base64-encoded.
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
            // Removing the handler in finally keeps the static event from holding it into later
            // tests, even if SendMessage throws.
            StoreManager.TransactionUpdateEvent -= record;
        }

        // Exactly one update arrives, and it is Failed; the car stays unpurchased.
        Assert.Equal(new[] { StoreManager.SKPaymentTransactionState.Failed }, states);
        Assert.False(GameData.GetVehiclePurchased(VehicleInfoSet.instance.GetIndex("car.matador2")));
    }

    [Fact]
    public void WithNoAdServiceTheBonusCoinsOfferStaysHiddenAndGivesNothing()
    {
        GameData.Load();
        int coins = GameData.GetTotalCoinCount();
        var offer = new GameObject("BonusInterstitial", typeof(RectTransform), typeof(Button));
        // The offer is built inactive, so BonusInterstitial starts only after its textInfo is set.
        offer.SetActive(false);
        var bonus = offer.AddComponent<BonusInterstitial>();
        bonus.textInfo = Add<Text>(offer.transform, "Text");
        offer.SetActive(true);

        EngineLoop.Step();
        // With no ad service the offer hides itself after one step, yet its label still carries
        // the reward from RemoteSettingManager.
        Assert.False(offer.activeSelf);
        Assert.Equal("免费+" + RemoteSettingManager.BonusAdReward, bonus.textInfo.text);

        // A click on the hidden offer still grants nothing: coins stay put and the stored bonus
        // amount stays 0. The default of 0 also matches when the key is absent.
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
        // the options in an order other than the answers' (Cancel, Coins, IAP): each answers by its name
        var options = Add<RectTransform>(dialog, "Options");
        Button coins = Add<Button>(options, "Coins");
        Add<Text>(coins.transform, "Text");
        Button iap = Add<Button>(options, "IAP");
        Add<Text>(iap.transform, "Text");
        Add<Button>(options, "Cancel");
        var purchase = root.AddComponent<PurchaseDialog>();
        // The -99 start value shows whether the callback ran at all.
        int answer = -99;

        // The first flag shows the Coins option and the second hides IAP, as the asserts check.
        // The cost fills the Coins label and the item name fills Name; the ERROR argument is not
        // checked.
        purchase.Show(true, false, 500, "ERROR", "Matador", result => answer = result);
        Assert.True(root.activeSelf && coins.gameObject.activeSelf);
        Assert.False(iap.gameObject.activeSelf);
        Assert.Equal("500", coins.GetComponentInChildren<Text>().text);
        Assert.Equal("Matador", dialog.Find("Name").GetComponent<Text>().text);

        coins.onClick.Invoke();
        // Coins answers with PurchaseCoins even though it is not first among the options, and the
        // dialog closes.
        Assert.Equal((int)PurchaseDialog.Result.PurchaseCoins, answer);
        Assert.False(root.activeSelf);
    }
}
