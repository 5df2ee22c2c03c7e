/*
 * Drives the vehicle, costume, prize, gift, trial and start screens as a player would, and checks
 * what GameData records. The screens are built from path specs under an inactive canvas. The
 * constructor resets GameData's save state, loads it, creates the game's global object and
 * registers every vehicle and costume prefab with Resources. Each scene helper builds the screen's
 * children, activates the canvas so their Awake runs, and steps the engine loop. Buttons are
 * pressed through the EventSystem only when they are active and interactable. Dispose clears the
 * static game manager, world builder and current theme.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// J18-J21, J26: vehicles, costumes, prizes, gifts, trials and themes chosen and unlocked on their screens, over the
// data sets in Resources/Brakes (VehicleSet, CostumeSet, DriverSet, ThemeSet).
public class UnlockTests : GameTest
{
    /// <summary>
    /// Parent of every built screen; it stays inactive until a scene helper has added all the
    /// parts, so components wake with their children already present.
    /// </summary>
    readonly Transform canvas;
    /// <summary>
    /// Inactive holder of the prefabs handed to Resources; the game-scene helpers reuse it for
    /// extra assets.
    /// </summary>
    readonly Transform assets;

    public UnlockTests()
    {
        // Clearing the cached save path makes GameData work it out again inside this test's device
        // folder before Load reads it.
        typeof(GameData).GetField("androidSavePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GameData.ResetSessionStats();
        StartScreen.quickRestart = false;   // as a fresh start has it: the game-over and challenge screens' restarts set it
        // Loads from the empty device folder, which gives the starting save that each test builds
        // on.
        GameData.Load();
        BrakesGlobal.Create();
        canvas = new GameObject("Canvas").transform;
        canvas.gameObject.SetActive(false);
        // The event system lets Click deliver pointer events; it wakes together with the canvas.
        Build(canvas, "EventSystem:EventSystem,DraranorStandaloneInputModule");
        assets = ProvideAssets();
    }

    // Prefabs the screens load by path: held inactive, as assets are, and handed to Resources.
    internal static Transform ProvideAssets()
    {
        Transform assets = new GameObject("Assets").transform;
        assets.gameObject.SetActive(false);
        foreach (VehicleInfo v in VehicleInfoSet.instance.data)
            Resources.Provide(v.GetPrefabPath(), Build(assets, VehicleParts(v.prefabName)).Find(v.prefabName).gameObject);
        foreach (CostumeItemInfo c in CostumeInfoSet.instance.data)
            Resources.Provide(Global.ResourceRoot + "/Costumes/" + DriverInfoSet.instance.data[c.driver].driverFirstName + "/" + c.fbxName,
                Build(assets, c.fbxName + "/Body:MeshFilter,MeshRenderer").Find(c.fbxName).gameObject);
        return assets;
    }

    /// <summary>
    /// Looked up once. Dispose and the theme test null this field so that ThemeInfo.current is
    /// worked out again.
    /// </summary>
    static readonly FieldInfo currentTheme = typeof(ThemeInfo).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static);

    // The game's static state these tests set, back as a fresh start has it.
    public override void Dispose()
    {
        GameManager.instance = null;
        WorldBuilder.instance = null;
        currentTheme.SetValue(null, null);
        base.Dispose();
    }

    // Builds objects under root from "path/to/object:Component,Component" specs, as a scene holds them.
    static Transform Build(Transform root, params string[] specs)
    {
        foreach (string spec in specs)
        {
            // Text before the colon is a slash-separated path, and text after it is a
            // comma-separated list of component type names. A spec without a colon only creates
            // the path.
            string[] parts = spec.Split(':');
            Transform t = root;
            foreach (string name in parts[0].Split('/'))
            {
                // Existing children are reused, so several specs can share a branch without
                // duplicating its objects.
                Transform child = t.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(t, false);
                }
                t = child;
            }
            if (parts.Length > 1)
                foreach (string type in parts[1].Split(','))
                {
                    // Types are matched by simple name across every loaded assembly, and the first
                    // Component type with that name is added.
                    Component c = t.gameObject.AddComponent(AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .First(x => x.Name == type && typeof(Component).IsAssignableFrom(x)));
                    // Each renderer gets its own new material on the Standard shader.
                    if (c is MeshRenderer r) r.sharedMaterial = new Material(Shader.Find("Standard"));
                }
        }
        return root;
    }

    static void Click(Transform root, string path)
    {
        Button button = root.Find(path).GetComponent<Button>();
        // A player could not press an inactive or non-interactable button, so the test fails with
        // the path named.
        Assert.True(button.IsActive() && button.IsInteractable(), path + " can be pressed");
        // The click goes through ExecuteEvents to the button's pointer-click handler, so its
        // onClick listeners run as they would for a tap.
        ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    static string Label(Transform root, string path) { return root.Find(path).GetComponent<Text>().text; }

    // What the vehicle and costume scenes hold beside their screen: the fader, the purchase dialog, the pack screens.
    void StoreParts()
    {
        // The purchase dialog gets both a coins option and an IAP option; ChoosePurchaseWithCoins
        // presses the coins one.
        Build(canvas, "Fader:Image,Fader", "AllPacksScreen:AllPacksScreen", "PackScreen:PackScreen", "PurchaseDialog:PurchaseDialog",
            "PurchaseDialog/Dialog/Name:Text", "PurchaseDialog/Dialog/Options/Cancel:Button", "PurchaseDialog/Dialog/Options/Coins:Button",
            "PurchaseDialog/Dialog/Options/Coins/Text:Text", "PurchaseDialog/Dialog/Options/IAP:Button", "PurchaseDialog/Dialog/Options/IAP/Text:Text");
        // The pack screen and the purchase dialog start hidden, for the screens to open when
        // needed.
        canvas.Find("PackScreen").gameObject.SetActive(false);
        canvas.Find("PurchaseDialog").gameObject.SetActive(false);
    }

    void ChoosePurchaseWithCoins()
    {
        Click(canvas, "PurchaseDialog/Dialog/Options/Coins");
    }

    Transform VehicleScene()
    {
        StoreParts();
        Build(canvas, "Preview:VehicleForcedCostumePreview", "Preview/DollMale:Animator,PlayerCostume", "Preview/DollFemale:Animator,PlayerCostume",
            "CarSelection:CarSelection");
        Transform ui = Build(canvas, "Vehicles:VehicleScreen").Find("Vehicles");
        Build(ui, "ThemeNote/BG/Text:Text", "ThemeNote/BG/Icon:Image", "SelectionHighlight:CopyTransform", "SpecialWindow:SpecialWindow",
            "SpecialWindow/Coins/Text:Text", "SpecialWindow/Missiles", "SpecialWindow/Armor", "SpecialWindow/Shield",
            "CarName:Text", "CarNameBG:Image", "Back:Button", "Next:Button", "Previous:Button",
            "StandardButton:Button,SelectionCategoryContainer", "PremiumButton:Button,SelectionCategoryContainer",
            "SpecialButton:Button,SelectionCategoryContainer", "MycarsButton:Button,SelectionCategoryContainer",
            "Use:Button", "Buy:Button", "Buy/Text:Text", "Order:Text", "TrialNote", "TrialBanner/Button:Button",
            "TransactionStatus/Text:Text", "AvailabilityNote", "PackWindow/Button:Button", "PackWindow/Text:Text", "PurchaseNote");
        // The screen's link to the costume preview is set by hand before the canvas wakes the
        // screen.
        ui.GetComponent<VehicleScreen>().forcedCostumeManager = canvas.Find("Preview").GetComponent<VehicleForcedCostumePreview>();
        canvas.gameObject.SetActive(true);
        // Thirty steps let the screen finish opening before the test reads its labels.
        EngineLoop.Step(30);
        return ui;
    }

    [Fact]
    public void VehicleScreenUsesAndBuysVehiclesWithCoins()
    {
        // With vehicles 0 and 1 owned and 1000 coins, the screen's owned list has two entries.
        GameData.SetVehicleUnlocked(1);
        GameData.AddMissionCoins(1000);
        Transform ui = VehicleScene();

        // Opens on the vehicle in use, among the owned ones, and shows it.
        Assert.Equal("Matador", Label(ui, "CarName"));
        // The vehicle in use is shown as the first of the two owned ones.
        Assert.Equal("1/2", Label(ui, "Order"));
        Assert.Equal("Matador1(Clone)", canvas.Find("CarSelection").GetChild(0).name);

        // A standard car for 800 coins: spent, unlocked, shown among the owned ones.
        Click(ui, "StandardButton");
        Assert.Equal("Hornet", Label(ui, "CarName"));
        Click(ui, "Buy");
        ChoosePurchaseWithCoins();
        // Two hundred steps let the purchase complete; 1000 - 800 leaves 200 coins.
        EngineLoop.Step(200);
        Assert.Equal(200, GameData.GetTotalCoinCount());
        Assert.True(GameData.GetVehicleAvailable(2));
        // Three vehicles are owned now, and the bought one is shown third.
        Assert.Equal("3/3", Label(ui, "Order"));
        Assert.True(ui.Find("Use").gameObject.activeSelf);

        // A premium car for 1500 with 200 left: refused, nothing spent.
        Click(ui, "PremiumButton");
        Assert.Equal("Hornet Turbo", Label(ui, "CarName"));
        Click(ui, "Buy");
        ChoosePurchaseWithCoins();
        EngineLoop.Step(200);
        // 1500 is more than the 200 left, so the coin count stays the same and the Buy button is
        // still offered.
        Assert.Equal(200, GameData.GetTotalCoinCount());
        Assert.False(GameData.GetVehicleAvailable(3));
        Assert.True(ui.Find("Buy").gameObject.activeSelf);

        // A special one: its ability's panel shown, the other abilities' hidden.
        Click(ui, "SpecialButton");
        // One step lets the special window update for the newly shown vehicle.
        EngineLoop.Step();
        Assert.Equal("Dragon Wagon", Label(ui, "CarName"));
        Assert.True(ui.Find("SpecialWindow").gameObject.activeSelf);
        Func<string, bool> panel = ability => ui.Find("SpecialWindow/" + ability).gameObject.activeSelf;
        Assert.True(panel("Missiles"));
        Assert.False(panel("Armor") || panel("Shield"));

        // Use an owned one: chosen and saved.
        Click(ui, "MycarsButton");
        Click(ui, "Previous");
        Assert.Equal("Matador GT", Label(ui, "CarName"));
        EngineLoop.Step();
        // The preview swaps in the chosen vehicle's prefab one step after the selection.
        Assert.Equal("Matador2(Clone)", canvas.Find("CarSelection").GetChild(0).name);
        Click(ui, "Use");
        Assert.Equal(1, GameData.GetVehicle());
        // Reloading from the device folder proves that the choice and the coin total were saved,
        // not only held in memory.
        GameData.Load();
        Assert.Equal(1, GameData.GetVehicle());
        Assert.Equal(200, GameData.GetTotalCoinCount());
    }

    Transform CostumeScene()
    {
        StoreParts();
        // Each doll gets a body mesh, and the preview objects for the crash effects and the trail
        // are added beside them.
        Build(canvas, "DollMale:Animator", "DollMale/Body:MeshFilter,MeshRenderer", "DollFemale:Animator", "DollFemale/Body:MeshFilter,MeshRenderer",
            "CrashEffectsPreview/HamsterBall", "CrashEffectsPreview/LowGravity", "CrashEffectsPreview/RocketPack", "CrashEffectsPreview/BombBoost",
            "ObjectTrailPreview/Christmas");
        canvas.Find("DollMale").GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Phil" };
        canvas.Find("DollFemale").GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Anita" };
        Transform ui = Build(canvas, "Costumes:CostumeScreen").Find("Costumes");
        Build(ui, "CostumeName:Text", "CostumeName/Order:Text", "Gradient:Image", "Back:Button", "Use:Button",
            "ToMale:Button,SelectionCategoryContainer", "ToFemale:Button,SelectionCategoryContainer", "ToOwned:Button,SelectionCategoryContainer",
            "SelectionHighlight:CopyTransform", "BodyNext:Button", "BodyPrevious:Button", "Buy:Button", "Buy/Text:Text",
            "TransactionStatus/Text:Text", "SpecialWindow:CostumeSpecialEffectsWindow", "SpecialWindow/HamsterBall", "SpecialWindow/LowGravity",
            "SpecialWindow/RocketPack", "SpecialWindow/BombBoost", "SpecialWindow/CoinTab/Coins:Text", "Coins/Text:Text", "AvailabilityNote",
            "PackWindow/Button:Button", "PackWindow/Text:Text", "PurchaseNote");
        canvas.gameObject.SetActive(true);
        EngineLoop.Step(30);
        return ui;
    }

    [Fact]
    public void CostumeScreenBuysAndUsesCostumesWithCoins()
    {
        GameData.AddMissionCoins(500);
        Transform ui = CostumeScene();
        // Only the default costume is owned at first, so the owned list has one entry.
        Assert.Equal("1/1", Label(ui, "CostumeName/Order"));

        // Phil's costumes not owned yet, in the order list's order: the santa suit first, 400 coins.
        Click(ui, "ToMale");
        // Driver 0's costumes are 0, 2, 4, 6 and 8; with only 0 owned, four are for sale.
        Assert.Equal("1/4", Label(ui, "CostumeName/Order"));
        Click(ui, "Buy");
        ChoosePurchaseWithCoins();
        EngineLoop.Step(200);
        // 500 - 400 leaves 100 coins.
        Assert.Equal(100, GameData.GetTotalCoinCount());
        Assert.True(GameData.GetCostumeAvailable(2));
        // Costumes 0 and 2 are owned now: two entries, with the new one shown second.
        Assert.Equal("2/2", Label(ui, "CostumeName/Order"));

        Click(ui, "Use");
        // The costume chosen for driver 0 is now 2, and driver 0 stays selected.
        Assert.Equal(2, GameData.GetCostume(0));
        Assert.Equal(0, GameData.GetDriver());
        GameData.Load();
        Assert.Equal(2, GameData.GetCostume(0));
        Assert.Equal(100, GameData.GetTotalCoinCount());
    }

    [Fact]
    public void CostumeScreenOpensWithEveryCostumeOfADriverOwned()
    {
        // Unlocks all five costumes that driverSet[0] lists for driver 0.
        foreach (int c in CostumeInfoSet.instance.driverSet[0])
            GameData.SetCostumeUnlocked(c);
        Transform ui = CostumeScene();

        Assert.Equal("1/5", Label(ui, "CostumeName/Order"));    // the owned costumes, Phil's five
        // With none of driver 0's costumes left to buy, the button that leads to them is hidden.
        Assert.False(ui.Find("ToMale").gameObject.activeSelf);
        Click(ui, "ToFemale");
        // Driver 1 has four costumes: 1, 3, 5 and 7 in driverSet[1].
        Assert.Equal("1/4", Label(ui, "CostumeName/Order"));
    }

    // A vehicle prefab as Vehicle.Awake finds it.
    static string[] VehicleParts(string name)
    {
        // Each spec is one child that Vehicle.Awake looks up, from the root's Rigidbody and
        // vehicle components down to the body's effects, sound sources, driver position and mesh.
        return new[] { name + ":Rigidbody,Vehicle,VehicleAbilityManager", name + "/Body/COM", name + "/Body/FX/ExhaustFX", name + "/Body/FX/EngineSmokeFX",
            name + "/Body/FX/CrashFX:ParticleSystem,ParticleSystemRenderer", name + "/Body/FX/Explosion", name + "/Body/FX/ExplosionSmokeFX",
            name + "/Body/FX/ExplosionLight", name + "/Body/Sound/EngineSoundSource:AudioSource", name + "/Body/Sound/RoadNoiseSoundSource:AudioSource",
            name + "/Body/DriverPosition/SteeringWheelRoot", name + "/Body/Mesh/Body:MeshFilter,MeshRenderer" };
    }

    // The game scene around the HUD's screens: the HUD and its common screen, the fader, and the game manager and world
    // builder as a finished run leaves them (their Awake builds a run, which these screens do not need).
    Transform GameScene(params string[] screens)
    {
        Build(canvas, "Fader:Image,Fader", "HUD:HUDManager", "HUD/StartScreen", "HUD/GameOverScreen", "HUD/EndScreenFade",
            "HUD/Common:Animator,CommonScreen", "HUD/Common/DriverDistance:Text", "HUD/Common/Distance:Text", "HUD/Common/CoinRoot:Animator",
            "HUD/Common/CoinRoot/Coin/Text:Text", "HUD/Common/CoinRoot/CoinGlow", "HUD/Common/CrashEffectUI/TimerUI/Timer:Image",
            "HUD/Common/CrashEffectUI/EffectIcon:Image", "HUD/Common/CrashEffectName:Animator", "HUD/Common/CrashEffectName/Text:Text",
            "HUD/Common/Feedback:Animator", "HUD/Common/Feedback/Text:Text");
        Transform hud = canvas.Find("HUD");
        // Each named screen, plus the start and game-over screens that every HUD here has, is
        // added under the HUD and hidden; the name before any colon is used to find it.
        foreach (string screen in screens.Concat(new[] { "StartScreen", "GameOverScreen" }))
            Build(hud, screen).Find(screen.Split(':')[0]).gameObject.SetActive(false);
        // The UI vehicle prefab holds a crate that starts hidden.
        Build(assets, "UIVehicle/VehicleRoot/CarCrate").Find("UIVehicle/VehicleRoot/CarCrate").gameObject.SetActive(false);
        var game = new GameObject("GameManager");
        // The object is inactive, so the GameManager and WorldBuilder added below never run the
        // Awake that would build a run.
        game.SetActive(false);
        GameManager.instance = game.AddComponent<GameManager>();
        GameManager.instance.UIVehiclePrefab = assets.Find("UIVehicle").gameObject;
        // The player's vehicle is a live clone of one of the vehicle prefabs registered by
        // ProvideAssets.
        GameManager.instance.playerVehicle = UnityEngine.Object.Instantiate(assets.Find("Matador1").gameObject).GetComponent<Vehicle>();
        WorldBuilder.instance = game.AddComponent<WorldBuilder>();
        return hud;
    }

    [Fact]
    public void PrizeScreenUnlocksAnOfferedCostumeForAHundredCoins()
    {
        Build(assets, "UIPrizeSystem:PrizeScreenCameraController", "UIPrizeSystem/FX", "UIPrizeSystem/Audio", "UIPrizeSystem/CamRoot/Camera:Camera",
            "CostumeCrate/Floor:MeshFilter", "CostumeCrate/Roof:MeshFilter", "DollMale:Animator", "DollMale/Body:MeshFilter", "DollFemale:Animator",
            "DollFemale/Body:MeshFilter");
        // Three crate slots, numbered 01 to 03, each with light and camera positions, a rotating
        // root, a crate and a touch collider.
        for (int i = 1; i <= 3; i++)
            Build(assets, "UIPrizeSystem/LS_Pos_0" + i, "UIPrizeSystem/PT_Pos_0" + i, "UIPrizeSystem/Prize_0" + i + "_xForm",
                "UIPrizeSystem/PrizeRoot_0" + i + ":Rotator", "UIPrizeSystem/PrizeRoot_0" + i + "/CarCrate:Animator",
                "UIPrizeSystem/PrizeRoot_0" + i + "/CarCrate/Floor:MeshFilter", "UIPrizeSystem/PrizeRoot_0" + i + "/CarCrate/CraneAnchor/Roof:MeshFilter",
                "UIPrizeSystem/PrizeRoot_0" + i + "/TouchCollider:BoxCollider");
        // Registered under the paths from which the prize screen loads them.
        Resources.Provide(Global.ResourceRoot + "/UIPrizeSystem", assets.Find("UIPrizeSystem").gameObject);
        Resources.Provide(Global.ResourceRoot + "/Costumes/CostumeCrate", assets.Find("CostumeCrate").gameObject);
        Resources.Provide("Common/Costumes/DollMale", assets.Find("DollMale").gameObject);
        Resources.Provide("Common/Costumes/DollFemale", assets.Find("DollFemale").gameObject);
        Transform hud = GameScene("PrizeScreen:PrizeScreen");
        Build(hud.Find("PrizeScreen"), "Back:Button", "Use:Button", "Coin/Text:Text", "BG/Text_Pick:Text", "BG/Text_CarName:Text", "Text_YouWon",
            "PickPrizeTypeBanner/RewardCar/Button:Button", "PickPrizeTypeBanner/RewardCostume/Button:Button");
        // 150 coins pay for one 100-coin prize but not for a second.
        GameData.AddMissionCoins(150);
        canvas.gameObject.SetActive(true);
        EngineLoop.Step();

        // The costume prize: three eligible costumes in the crates, the picked one unlocked for 100 coins.
        HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
        Click(hud, "PrizeScreen/PickPrizeTypeBanner/RewardCostume/Button");
        PrizeScreenCameraController crates = PrizeScreenCameraController.instance;
        int[] offered = crates.prizeInfo.Select(p => p.index).ToArray();
        Assert.Equal(3, offered.Distinct().Count());
        Assert.All(offered, c => Assert.Contains(CostumeInfoSet.instance.data[c], GameData.GetEligiblePrizeCostumes()));
        crates.selectedPrizeIndex = 1;          // the crate touched: what the crate's collider reports
        // The static selection callback is invoked directly, after the selected index has been
        // set.
        PrizeScreenCameraController.onPrizeSelected();
        Assert.True(GameData.GetCostumeUnlocked(offered[1]));
        // 150 - 100 leaves 50.
        Assert.Equal(50, GameData.GetTotalCoinCount());
        Assert.DoesNotContain(CostumeInfoSet.instance.data[offered[1]], GameData.GetEligiblePrizeCostumes());

        // With 50 coins left there is no prize: the screen hands back to the game-over screen at once.
        Click(hud, "PrizeScreen/Back");
        HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
        // With only 50 coins the prize cannot be paid, so the screen has already switched to the
        // game-over screen when GoToScreen returns.
        Assert.Equal(HUDManager.Screen.GameOver, HUDManager.instance.GetCurrentScreen());
        // Still only one costume besides the default is unlocked: the refused visit gave nothing.
        Assert.Equal(1, Enumerable.Range(0, CostumeInfoSet.instance.data.Length).Count(c => c != 0 && GameData.GetCostumeUnlocked(c)));

        // Two eligible costumes left: each of the three crates still holds one of them, and the pick is unlocked.
        foreach (CostumeItemInfo c in GameData.GetEligiblePrizeCostumes().Skip(2))
            GameData.SetCostumeUnlocked(c.index);
        CostumeItemInfo[] left = GameData.GetEligiblePrizeCostumes();
        // 50 + 100 gives 150 for one more prize.
        GameData.AddMissionCoins(100);
        HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
        Click(hud, "PrizeScreen/PickPrizeTypeBanner/RewardCostume/Button");
        crates = PrizeScreenCameraController.instance;
        offered = crates.prizeInfo.Select(p => p.index).ToArray();
        Assert.All(offered, c => Assert.Contains(CostumeInfoSet.instance.data[c], left));
        crates.selectedPrizeIndex = 2;
        PrizeScreenCameraController.onPrizeSelected();
        Assert.True(GameData.GetCostumeUnlocked(offered[2]));
        // 150 - 100 leaves 50 again.
        Assert.Equal(50, GameData.GetTotalCoinCount());
    }

    [Fact]
    public void GiftScreenUnlocksASeasonalGift()
    {
        foreach (int premium in new[] { 3, 4, 5 })
            GameData.SetVehicleUnlocked(premium);   // every premium vehicle owned: the gift is a costume
        Build(assets, "GiftUI:Animator,AE_SendMessage", "GiftUI/Camera:Camera", "GiftUI/Audio:AudioSource", "GiftUI/FX/SpawnPointVehicles:Rotator",
            "GiftUI/FX/SpawnPointCostumes:Rotator", "DollMale:Animator", "DollMale/Body:MeshFilter", "DollFemale:Animator", "DollFemale/Body:MeshFilter");
        Resources.Provide("Common/Costumes/DollMale", assets.Find("DollMale").gameObject);
        Resources.Provide("Common/Costumes/DollFemale", assets.Find("DollFemale").gameObject);
        Transform hud = GameScene("GiftCollectScreen:GiftScreen");
        Build(hud.Find("GiftCollectScreen"), "ResultBanner/Text:Text", "Accept:Button", "Back:Button", "OpenGift:Button", "GreetingsBanner", "Text_YouWon");
        GiftScreen gift = hud.Find("GiftCollectScreen").GetComponent<GiftScreen>();
        gift.giftUIObj = assets.Find("GiftUI").gameObject;
        // A straight-line curve from 0 to 1 for the gift screen's zoom.
        gift.zoomCurve = AnimationCurve.Linear(0, 0, 1, 1);
        canvas.gameObject.SetActive(true);
        EngineLoop.Step();
        // No present has been collected yet, so one is due.
        Assert.True(GameData.EligibleForPresentForSeason());

        HUDManager.instance.GoToScreen(HUDManager.Screen.GiftCollect);
        Click(hud, "GiftCollectScreen/OpenGift");
        // The opening clip's event, relayed to the gift screen.
        UnityEngine.Object.FindObjectOfType<AE_SendMessage>().gameObject.SendMessage("Send", "OpenGift");
        // Sixty steps let the opening finish and the result banner fill in.
        EngineLoop.Step(60);

        // Counting from 1 skips the default costume; exactly one other costume must be unlocked,
        // the gift.
        int[] won = Enumerable.Range(1, CostumeInfoSet.instance.data.Length - 1).Where(GameData.GetCostumeUnlocked).ToArray();
        Assert.Single(won);
        Assert.Equal(CrashEffect.Effect.None, CostumeInfoSet.instance.data[won[0]].specialAbility);
        Assert.NotEmpty(CostumeInfoSet.instance.data[won[0]].label);
        Assert.Equal(CostumeInfoSet.instance.data[won[0]].label.ToUpper(), Label(hud, "GiftCollectScreen/ResultBanner/Text"));
        Assert.False(GameData.EligibleForPresentForSeason());
        // After reloading, the collected count and the costume are still there, so both were
        // written to the save.
        GameData.Load();
        Assert.Equal(1, GameData.GetPresentsForSeasonCollected());
        Assert.True(GameData.GetCostumeUnlocked(won[0]));

        // Opened again with every costume owned: nothing is left to give, and the screen hands on at once (to the
        // game-over screen, as today's present is collected).
        GameData.SetPresentCollected();
        Click(hud, "GiftCollectScreen/Back");
        EngineLoop.Step(30);
        foreach (CostumeItemInfo c in CostumeInfoSet.instance.data)
            GameData.SetCostumeUnlocked(c.index);
        HUDManager.instance.GoToScreen(HUDManager.Screen.GiftCollect);
        EngineLoop.Step(60);
        Assert.NotEqual(HUDManager.Screen.GiftCollect, HUDManager.instance.GetCurrentScreen());
    }

    [Fact]
    public void TrialOfferRunsOutAndComesBackWhenDeclined()
    {
        // The trial screen needs an Animator beside its own component.
        Transform hud = GameScene("VehicleTrialScreen:VehicleTrialScreen,Animator");
        Build(hud.Find("VehicleTrialScreen"), "Accept:Button", "Decline:Button", "Header/Text:Text", "Footer/Text:Text");
        canvas.gameObject.SetActive(true);
        EngineLoop.Step();

        // Offered after five runs (the game-over screen folds each run in): a vehicle not owned and not special.
        for (int run = 0; run < 5; run++)
        {
            Assert.False(GameData.IsTrialAvailable());
            // Each of the five calls stands for one finished run, and availability is checked
            // before each.
            GameData.ApplySessionStats();
        }
        // SetupTrialOffer chooses the vehicle that the screen then shows; it has to succeed once a
        // trial is due.
        Assert.True(GameData.IsTrialAvailable() && VehicleTrialScreen.SetupTrialOffer());
        HUDManager.instance.GoToScreen(HUDManager.Screen.VehicleTrial);
        // The footer shows the offered vehicle's name in capitals, which picks out exactly one
        // entry in the vehicle data.
        VehicleInfo offered = VehicleInfoSet.instance.data.Single(v => v.getVehicleName().ToUpper() == Label(hud, "VehicleTrialScreen/Footer/Text"));
        Assert.False(offered.special || GameData.GetVehicleAvailable(offered.index));
        Transform shown = GameManager.instance.currentUIVehicleRoot.transform.Find("VehicleRoot");
        Assert.NotNull(shown.Find(offered.prefabName + "(Clone)"));
        // The crate is hidden while the offered vehicle's model is shown.
        Assert.False(shown.Find("CarCrate").gameObject.activeSelf);

        // With no ad service the trial's video cannot be watched: accepting starts nothing. Declined, it comes back after five runs.
        Click(hud, "VehicleTrialScreen/Accept");
        Assert.False(GameData.IsTrial());
        Click(hud, "VehicleTrialScreen/Decline");
        for (int run = 0; run < 5; run++)
        {
            Assert.False(GameData.IsTrialAvailable());
            GameData.ApplySessionStats();
        }
        Assert.True(GameData.IsTrialAvailable());

        // The trial the video grants: the vehicle is driven for three runs, then the vehicle in use again.
        GameData.ActivateTrial(offered.index);
        // For three runs the current vehicle is the trial one; after the third run the default
        // vehicle 0 is back.
        for (int run = 0; run < 3; run++)
        {
            Assert.Equal(offered.index, GameData.GetVehicle());
            GameData.ApplySessionStats();
        }
        Assert.Equal(0, GameData.GetVehicle());
        Assert.True(GameData.IsTrialComplete());
        // The trial's vehicle is still recorded after the trial has ended.
        Assert.Equal(offered.index, GameData.GetTrialVehicle());
    }

    // The start screen as StartScreen.Awake finds it (splash, main menu, theme menu of six themes and "random"), beside
    // the pack screens.
    Transform StartScene()
    {
        Transform hud = GameScene();
        // The pack screen from StoreTests is built beside the start screen, where the pack link
        // test looks for it.
        StoreTests.BuildPackScreen(hud, out _);
        Transform start = hud.Find("StartScreen");
        Build(start, "Splash/TapIcon/ControllerButton:Button", "Splash/Present/Text:Text", "Main/NotificationArea", "Main/AutoRecordButton",
            "Main/ThemeName:Animator", "Main/ThemeName/Text:Text", "Main/ThemeButton:Button", "Main/ThemeButton/Icon:SdfImage",
            "Main/NotificationDialog:PopupDialog", "Main/NotificationDialog/Dialog/Header", "Main/NotificationDialog/Dialog/Content/Text",
            "Main/NotificationDialog/Dialog/Content/ImageField/Image", "Main/NotificationDialog/Dialog/Content/ImageField/SDF",
            "Main/NotificationDialog/Dialog/Options");
        foreach (string part in new[] { "Settings", "Vehicle", "Start", "Costume", "Compass" })
            Build(start, "Main/" + part + "Button:Button");
        foreach (string ad in new[] { "Shield", "Missile", "LMG" })
            Build(start, "Main/BannerSlot/Root/" + ad + "AdBanner:Button");
        // Seven theme slots, the six themes and "random", each with an image and a button.
        for (int i = 0; i < 7; i++)
            Build(start, "Main/ThemeMenu/" + i + ":Image", "Main/ThemeMenu/" + i + "/Button:Button,SdfImage");
        // The theme menu starts closed; the theme button opens it.
        start.Find("Main/ThemeMenu").gameObject.SetActive(false);
        // StartScreen is added to the finished hierarchy last, and it wakes when the canvas is
        // activated.
        start.gameObject.AddComponent<StartScreen>();
        canvas.gameObject.SetActive(true);
        EngineLoop.Step();
        return start;
    }

    [Fact]
    public void ChosenThemeIsSavedAndTheNextRunUsesIt()
    {
        Transform start = StartScene();

        // The menu's fifth theme: preference saved, theme set, the game restarted into it.
        start.Find("Main/ThemeButton").GetComponent<Button>().onClick.Invoke();
        // Slot 4 is the fifth theme, and its index is what is saved as the preference.
        start.Find("Main/ThemeMenu/4/Button").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(4, PlayerPrefs.GetInt("ThemeIndex"));
        // The restart gets up to 60 steps to make the scene with build index 2 active.
        for (int frame = 0; frame < 60 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex != 2; frame++)
            EngineLoop.Step();
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Same(ThemeInfoSet.instance.data[4], ThemeInfo.current);

        // Launched again, the game starts on the saved theme; "random" (-1) draws one of the menu's six for a new level.
        currentTheme.SetValue(null, null);
        // With the cached theme cleared, current is read again from the saved preference.
        Assert.Same(ThemeInfoSet.instance.data[4], ThemeInfo.current);
        ThemeInfo.SetThemePreference(-1);
        BrakesThemeInfo.SetupCallbacks();
        GameManager.ConfigureNextScene(true);
        // The drawn index must be one of the themes, 0 to MAX_THEMES - 1, never the -1 preference
        // itself.
        Assert.InRange(ThemeInfo.currentIndex, 0, BrakesThemeInfo.MAX_THEMES - 1);
    }

    [Fact]
    public void SplashCountsTheHoursToTheNextPresent()
    {
        // A present collected four hours ago (to the half minute): the next one is two whole hours away.
        GameData.SetPresentCollected();
        // The save held in memory is GameData's private static current, and its award time is set
        // through reflection.
        FieldInfo current = typeof(GameData).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);
        typeof(GameData).GetField("presentLastAwardedTime", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(current.GetValue(null), DateTime.UtcNow.AddHours(-4).AddSeconds(30));
        Transform start = StartScene();
        // The half minute keeps the remaining time just above two whole hours, so the test's own
        // running time cannot push the label below 2h 0m.
        Assert.Equal("Next present in 2h 0m", Label(start, "Splash/Present/Text"));
    }

    [Fact]
    public void PackLinkOpensThePackOnTheStartScreen()
    {
        Transform start = StartScene();

        // The app brought back with failybrakes://pack/pack.novice: the start screen makes way for the pack's screen.
        AndroidDevice.IntentData = "failybrakes://pack/pack.novice";
        // The intent's data is read when the app is told of the new view intent.
        Global.instance.OnNewIntent("android.intent.action.VIEW");
        // Two steps let the start screen hand over to the pack screen.
        EngineLoop.Step(2);
        Transform pack = start.parent.Find("PackScreen");
        Assert.True(pack.gameObject.activeSelf);
        Assert.False(start.gameObject.activeSelf);
        Assert.Equal("¥6", Label(pack, "Buy/BG/Text"));
        Assert.Equal("Matador GT", Label(pack, "Items/Content/Item(Clone)/Name"));
    }

    [Fact]
    public void DataSetsGiveTheUnlockRulesSomethingToDecide()
    {
        VehicleInfoSet vehicles = VehicleInfoSet.instance;
        Assert.Equal(new[] { 0, 2, 1 }, vehicles.standardSet);   // in the order list's order
        Assert.Equal(new[] { 3, 4, 5 }, vehicles.premiumSet);
        Assert.Equal(new[] { 6, 7 }, vehicles.specialSet);
        Assert.Equal(new[] { 0, 1, 4 }, vehicles.GetGroup("matador"));
        // Coin costs of vehicles 2, 3, 6 and 7; 800 and 1500 are the prices that the vehicle
        // screen test pays and is refused.
        Assert.Equal(new[] { 800, 1500, 3000, 2500 }, new[] { 2, 3, 6, 7 }.Select(i => vehicles.data[i].GetCoinsCost()));
        Assert.False(vehicles.GetVehicle("car.pig").GetCanPurchaseWithCoins());
        // Only vehicles 1 to 4 are prize cars: vehicles 0, 5, 6 and 7 are left out.
        Assert.Equal(new[] { 1, 2, 3, 4 }, GameData.GetEligiblePrizeCars().Select(v => v.index));

        CostumeInfoSet costumes = CostumeInfoSet.instance;
        Assert.Equal(new[] { 0, 2, 4, 6, 8 }, costumes.driverSet[0]);
        Assert.Equal(new[] { 1, 3, 5, 7 }, costumes.driverSet[1]);
        Assert.Equal(new[] { 100, 400, 250 }, new[] { 4, 6, 8 }.Select(i => costumes.data[i].GetCoinsCost()));
        // Neither the defaults, the ones with a crash effect nor the ones kept out of the pool are prizes.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, GameData.GetEligiblePrizeCostumes().Select(c => c.index));
        // Unlocking costume 2 and vehicle 3 takes each of them out of its prize pool.
        GameData.SetCostumeUnlocked(2);
        GameData.SetVehicleUnlocked(3);
        Assert.DoesNotContain(2, GameData.GetEligiblePrizeCostumes().Select(c => c.index));
        Assert.DoesNotContain(3, GameData.GetEligiblePrizeCars().Select(v => v.index));
    }
}
