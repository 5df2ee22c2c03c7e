/*
 * Tests a full run on a hand-built main scene without simulating physics: tests set positions and
 * velocities, fake touches, keys and joystick axes, and send trigger messages directly, then
 * advance the engine loop frame by frame. Node is the one builder every helper uses. It finds or
 * creates objects by slash path. Prefab keeps source objects under a holder that lasts across
 * scene loads, and SceneObject fills fields before an object first wakes. BuildMainScene composes
 * the world, HUD, vehicle, driver, intro and camera, and registers each prefab under the resource
 * path the game loads it from. StartRun adds the start button's calls on top. Static input, seed
 * hooks and event handlers are reset in the constructor, in Dispose or in finally blocks, so one
 * test's state does not reach the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// J2-J4, J8, J12: a run, from the start button to the end screen, on the main scene as its scene file holds it.
// Physics is not simulated: the tests set velocities and positions and call the trigger/collision messages.
public class RunTests : GameTest
{
    // Prefabs live under an inactive holder that outlives scene loads, as assets do: they are cloned but never wake.
    GameObject assets;

    /// <summary>
    /// Section names that count as driveable road: only these get a tree spawner in BuildWorld, and
    /// the world builder test checks membership against this list. Any other terminal name from the
    /// rules gets a bare section.
    /// </summary>
    static readonly string[] RoadSections = { "Straight", "CurveLeft", "CurveRight", "Hill" };

    /// <summary>
    /// xUnit makes a new instance for every test, so this runs before each one. Input lists are
    /// emptied and the static seed is reset before saved game data is loaded, because BuildVehicle
    /// and BuildDriver read the chosen vehicle, driver and costume from that data.
    /// </summary>
    public RunTests()
    {
        Input.Touches.Clear();
        Input.KeysHeld.Clear();
        WorldBuilder.rngSeed = -1;
        GameData.Load();
    }

    /// <summary>
    /// Axes and joystick names are cleared only here, not in the constructor, so tests that set
    /// them (steering, the gamepad code) leave nothing behind. The base teardown runs last, after
    /// the input reset.
    /// </summary>
    public override void Dispose()
    {
        Input.Touches.Clear();
        Input.KeysHeld.Clear();
        Input.Axes.Clear();
        Input.JoystickNames = new string[0];
        base.Dispose();
    }

    // ---- building the scene ----

    static GameObject Node(Transform parent, string path, params Type[] components)
    {
        // Walks the path one segment at a time. It reuses a child of that name if one exists and
        // creates it otherwise, so two calls with the same path return the same object. With a
        // null parent nothing is searched, so the first segment always becomes a new root.
        Transform t = parent;
        foreach (string name in path.Split('/'))
        {
            Transform next = t != null ? t.Find(name) : null;
            if (next == null)
            {
                next = new GameObject(name).transform;
                // worldPositionStays is false, so local positions set later stay relative to the
                // parent. A null parent makes the node a root.
                next.SetParent(t, false);
            }
            t = next;
        }
        // Components go only on the last node, on every call. For example, Node(body,
        // "Props/Crate", typeof(Rigidbody)) puts the Rigidbody on Crate, not on Props. Calling
        // again with a component type adds a second copy.
        foreach (Type c in components) t.gameObject.AddComponent(c);
        return t.gameObject;
    }

    GameObject Prefab(string name, params Type[] components)
    {
        // The holder is made lazily on the first prefab after BuildMainScene clears the field. The
        // inactive state keeps prefab components from waking, and DontDestroyOnLoad keeps them
        // through the scene reload in the revive test.
        if (assets == null)
        {
            assets = new GameObject("Assets");
            assets.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(assets);
        }
        return Node(assets.transform, name, components);
    }

    // A scene object whose fields are set before it wakes, as the scene file sets them.
    static T SceneObject<T>(string name, Action<T> setup) where T : Component
    {
        var go = new GameObject(name);
        // Adding a component to an active object runs its Awake at once. Keeping the object off
        // until setup has filled the fields means the component first sees its configured values
        // when it is turned on.
        go.SetActive(false);
        T c = go.AddComponent<T>();
        setup(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// A WorldSection prefab with StartPoint at its origin and EndPoint offset by the length along
    /// z and the bend along x. For example, Section("CurveLeft", 16, -3) ends at (-3, 0, 16).
    /// </summary>
    GameObject Section(string name, float length, float bend = 0f)
    {
        GameObject s = Prefab(name, typeof(WorldSection));
        Node(s.transform, "StartPoint");
        Node(s.transform, "EndPoint").transform.localPosition = new Vector3(bend, 0f, length);
        return s;
    }

    // The road: a prefab for every section the grammar names, props for the prop grammar, and the scene's start section.
    WorldBuilder BuildWorld(bool respawnPoints = false)
    {
        // Every terminal symbol of the section grammar gets a prefab, so any name the world
        // builder produces can be loaded from Sections/<name>.
        foreach (string name in GenerationRules.FromResource(Global.ResourceRoot + "/rules").GetTerminalSymbolsSet())
        {
            // Only CurveLeft is shorter and bends sideways. This gives the end-to-end placement
            // check in the world builder test one section whose end is not straight ahead of its
            // start.
            GameObject s = Section(name, name == "CurveLeft" ? 16f : 20f, name == "CurveLeft" ? -3f : 0f);
            if (Array.IndexOf(RoadSections, name) >= 0)
            {
                // The spawner's axiom is the prop grammar's Tree rule with random scale. The world
                // builder test later expects its first child to be named after one of the theme's
                // tree productions, with x scale between 1 and 2.
                RandomProp trees = Node(s.transform, "Meshes/Trees", typeof(RandomProp)).GetComponent<RandomProp>();
                trees.axiom = "Tree";
                trees.randomScale = true;
            }
            // A respawn point sits 10 m into each Straight, but only when asked for. The main
            // scene asks for it, so the revive tests have points to pass.
            if (respawnPoints && name == "Straight")
                Node(s.transform, "Respawn", typeof(RespawnPoint)).transform.localPosition = new Vector3(0f, 0f, 10f);
            Resources.Provide(Global.ResourceRoot + "/Sections/" + name, s);
        }
        foreach (string prop in GenerationRules.FromResource(Global.ResourceRoot + "/prop_rules").GetTerminalSymbolsSet())
        {
            // Prop symbols can carry leading marker characters that are not part of the prefab
            // name. For example, a symbol "^X" registers Props/X. The world builder test strips
            // '*' and '^' in the same way when it lists tree names.
            string name = prop.TrimStart('|', '*', '-', '^', '+', '~');
            Resources.Provide(Global.ResourceRoot + "/Props/" + name, Prefab(name));
        }

        // The start section is a live root in the scene, not a prefab. It is 20 m long from the
        // origin, and the world builder test expects it to come first on the road.
        GameObject start = Node(null, "StartSection");
        Node(start.transform, "StartPoint");
        Node(start.transform, "EndPoint").transform.localPosition = new Vector3(0f, 0f, 20f);
        start.AddComponent<WorldSection>();

        // The bake config has no groups, so run tests bake nothing. The section bake test later
        // replaces this array and re-enables the config.
        return SceneObject<WorldBuilder>("WorldBuilder", w =>
        {
            w.bakeConfig = ScriptableObject.CreateInstance<VertexBakeConfig>();
            w.bakeConfig.bakeGroups = new VertexBakeConfig.BakeGroup[0];
            w.bakeLight = new GameObject("Sun").AddComponent<Light>();
        });
    }

    // The main scene: the global object (made by the splash), the world, the HUD, the effects and the game manager
    // with its prefabs; the chosen vehicle and driver are prefabs the data names.
    GameManager BuildMainScene()
    {
        // Clearing the holder makes Prefab start a new one for this scene. Otherwise Node would
        // find the previous scene's prefabs by name and add a second set of components to them
        // when a test builds the scene again.
        assets = null;
        BrakesGlobal.Create();
        // The theme must be set before ThemeInfo.current is used for the wheel effects just below.
        ThemeInfo.SetTheme(0);

        GameObject fx = Prefab("FX", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        // One particle prefab fills every effect slot, here and in the FX manager, with pool sizes
        // of 1.
        ThemeInfo.current.wheelGroundFX = ThemeInfo.current.wheelWaterFX = fx;
        SceneObject<FXManager>("FXManager", m =>
        {
            m.numSmallDustImpact = m.numCoinCollect = m.numFoliage = m.numTreeTrunk = m.numFence = m.numGrass = 1;
            m.numSparks = m.numWaterSplash = m.numExplosion = m.numPrizeBurst = m.numArmorBurst = m.numSnowballBurst = 1;
            m.smallDustImpactEffect = m.coinCollectEffect = m.foliageEffect = m.treeTrunkEffect = m.fenceEffect = m.grassEffect = fx;
            m.sparkEffect = m.waterSplashEffect = m.explosionEffect = m.prizeBurstEffect = m.armorBurstEffect = m.snowballBurstEffect = fx;
        });
        new GameObject("TimeScaleController", typeof(TimeScaleController));

        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(DraranorStandaloneInputModule));
        Node(null, "Canvas/Fader", typeof(UnityEngine.UI.Image), typeof(Fader));
        GameObject hud = Node(null, "Canvas/HUD");
        // Each screen is created inactive under the HUD. HUDManager is added only after all of
        // them exist, because adding a component to the active HUD wakes it immediately.
        foreach (string screen in new[] { "VehicleTrialScreen", "PresentCollectScreen", "GiftCollectScreen", "StartScreen", "GameScreen", "PauseScreen", "CrashScreen", "GameOverScreen", "PrizeScreen", "SettingsScreen", "CreditsScreen", "DraranorScreen", "ScreenshotScreen", "PlayGamesScreen", "ReviveStartScreen", "Missions" })
            Node(hud.transform, screen).SetActive(false);
        // Of these screens, only ReviveStartScreen and GameScreen are given behaviour. The revive
        // test expects the HUD to sit on ReviveStart until the revive finishes.
        hud.transform.Find("ReviveStartScreen").gameObject.AddComponent<ReviveStartScreen>();
        hud.AddComponent<HUDManager>();
        BuildGameScreen(hud.transform.Find("GameScreen"));
        // The common screen goes on the HUD's parent, the Canvas. The crash-effect test finds its
        // nodes by the path Canvas/Common/....
        BuildCommonScreen(hud.transform.parent);

        WorldBuilder world = BuildWorld(true);
        Node(null, "WorldRoot");
        // StartPosition at z 10 and height 0.5 is where the start test expects the vehicle. The
        // respawn-order test drives from the same point.
        Node(null, "CarSpawnPoint").transform.position = new Vector3(0f, 0f, 5f);
        Node(null, "StartPosition").transform.position = new Vector3(0f, 0.5f, 10f);
        Node(null, "CameraSpawnPosition").transform.position = new Vector3(0f, 5f, -5f);

        // These register the vehicle, driver, costume and intro prefabs under their resource paths
        // before GameManager is created and wakes.
        BuildVehicle();
        BuildDriver();
        BuildIntro();
        // Makes one empty prefab per crash-effect value under the costume effects path.
        foreach (CrashEffect.Effect effect in Enum.GetValues(typeof(CrashEffect.Effect)))
            Resources.Provide("Common/Costumes/CostumeEffects/" + effect, Prefab("Effect" + effect));
        // the low-gravity effect as its prefab holds it (the editor gives unset strings and curves empty values)
        LowGravity lowGravity = Prefab("EffectLowGravity", typeof(AudioSource), typeof(LowGravity)).GetComponent<LowGravity>();
        // A 3-second effect. The crash-effect test expects its HUD timer to be partly run down,
        // between 0.01 and 0.99, five frames after the crash.
        lowGravity.duration = 3f;
        lowGravity.pickupMessage = "";
        lowGravity.liftCurve = new AnimationCurve();

        GameManager game = SceneObject<GameManager>("GameManager", g =>
        {
            g.worldBuilder = world.gameObject;
            g.armorEffectsPrefab = Prefab("ArmorEffects", typeof(ArmorEffectsController));
            g.missileLauncherPrefab = Prefab("MissileLauncher");
            g.LMGPrefab = Prefab("LMG");
            Node(g.LMGPrefab.transform, "LMG_Base");
            g.LMGPrefab.AddComponent<LightMachineGuns>();
            // The camera prefab is built here so GameManager already holds it when it wakes.
            g.cameraManagerPrefab = BuildCamera();
        });
        // the intro cutscene the start button plays: one shot, then the run starts
        SceneObject<Cutscene>("Cutscene", c =>
        {
            c.frontendCamera = Node(null, "FrontendCamera", typeof(Camera));
            // A single 0.1-second shot with music and no sounds or particle effects. After it
            // ends, StartRun expects the run to be under way.
            c.shots = new[] { new CutsceneShot { duration = 0.1f, startMusic = true, set = Node(c.transform, "Shot0"), sounds = new CutsceneShotSoundFX[0], effects = new CutsceneShotParticleFX[0] } };
        });
        return game;
    }

    void BuildCommonScreen(Transform canvas)
    {
        Node(canvas, "EndScreenFade");
        GameObject common = Node(canvas, "Common", typeof(Animator));
        Transform c = common.transform;
        // CommonScreen is added last, to the active Canvas, so every node it looks up already
        // exists when it wakes. The crash-effect test reads EffectIcon and TimerUI/Timer from
        // here.
        Node(c, "DriverDistance", typeof(UnityEngine.UI.Text));
        Node(c, "Distance", typeof(UnityEngine.UI.Text));
        Node(c, "CoinRoot", typeof(Animator));
        Node(c, "CoinRoot/Coin/Text", typeof(UnityEngine.UI.Text));
        Node(c, "CoinRoot/CoinGlow");
        Node(c, "CrashEffectUI", typeof(RectTransform), typeof(OscillatingMover));
        Node(c, "CrashEffectUI/TimerUI/Timer", typeof(UnityEngine.UI.Image));
        Node(c, "CrashEffectUI/EffectIcon", typeof(UnityEngine.UI.Image));
        Node(c, "CrashEffectName", typeof(Animator));
        Node(c, "CrashEffectName/Text", typeof(UnityEngine.UI.Text));
        Node(c, "Feedback", typeof(Animator));
        Node(c, "Feedback/Text", typeof(UnityEngine.UI.Text));
        common.AddComponent<CommonScreen>();
    }

    // The in-run HUD as GameScreen finds it: the ability slots, the armor row, the pickup name and the buttons.
    static void BuildGameScreen(Transform s)
    {
        // GameScreen stays inactive (the HUD builder turned it off), so its component does not
        // wake until the HUD shows the screen.
        Type image = typeof(UnityEngine.UI.Image), button = typeof(UnityEngine.UI.Button);
        Node(s, "Root/ArmorDisplay", typeof(RectTransform));
        foreach (string a in new[] { "Missile", "Shield", "Armor", "LMG", "Hourglass" })
            Node(s, "Root/" + a + "/Icon", image, button).transform.parent.gameObject.AddComponent<OscillatingMover>();
        // Image children for every slot, plus three numbered children under ArmorDisplay.
        foreach (string part in new[] { "Missile/Image", "Shield/Image", "Armor/Image", "LMG/Image", "Hourglass/Image", "Camera/Image", "ArmorDisplay/0", "ArmorDisplay/1", "ArmorDisplay/2" })
            Node(s, "Root/" + part, image);
        foreach (string part in new[] { "Root/Camera", "Root/Screenshot", "Pause" }) Node(s, part, image, button);
        foreach (string part in new[] { "ItemSlot_01", "ItemSlot_02", "ItemSlot_03", "PowerupHint" }) Node(s, "Root/" + part);
        Node(s, "Root/PickupName/Text", typeof(UnityEngine.UI.Text)).transform.parent.gameObject.AddComponent<Animator>();
        // Both sprite entries stay null; only the array length of two is provided.
        s.gameObject.AddComponent<GameScreen>().cameraPerspectiveBrakes = new Sprite[2];
    }

    void BuildVehicle()
    {
        // Every path the game or the tests look up hangs under Body, which carries the Rigidbody.
        // The tests reach Body/Props/Crate, Body/Collision/COL_Body and Body/Mesh/Body.
        GameObject v = Prefab("Vehicle");
        Transform body = Node(v.transform, "Body", typeof(Rigidbody)).transform;
        foreach (string path in new[] { "COM", "Mesh/Body", "Weapons/Launcher_Ref", "Weapons/LMG_Ref", "FX/ExhaustFX", "FX/EngineSmokeFX",
            "FX/Explosion", "FX/ExplosionSmokeFX", "FX/ExplosionLight", "CamTarget", "CockpitCameraPosition" })
            Node(body, path);
        Node(body, "DriverPosition/SteeringWheelRoot").transform.localPosition = new Vector3(0f, 0.5f, 0.5f);
        Node(body, "DriverPosition/SteeringWheelRoot/LeftHandAnchor").transform.localPosition = new Vector3(-0.2f, 0f, 0f);
        Node(body, "DriverPosition/SteeringWheelRoot/RightHandAnchor").transform.localPosition = new Vector3(0.2f, 0f, 0f);
        Node(body, "FX/CrashFX", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        Node(body, "Sound/EngineSoundSource", typeof(AudioSource));
        Node(body, "Sound/RoadNoiseSoundSource", typeof(AudioSource));
        // The crate starts kinematic under Props. The crash test expects it to be unparented and
        // non-kinematic once the vehicle crashes.
        Node(body, "Props/Crate", typeof(Rigidbody)).GetComponent<Rigidbody>().isKinematic = true;
        body.Find("Props").gameObject.AddComponent<PropEjector>();
        // The crash trigger that tests send OnTriggerEnter to. COL_Body below is on the Vehicle
        // layer, the same layer the crash-effect pickup collects from.
        Node(body, "Collision/Crash", typeof(BoxCollider), typeof(CrashTrigger));
        Node(body, "Collision/COL_Body", typeof(BoxCollider)).layer = LayerMask.NameToLayer("Vehicle");
        foreach (string wheel in new[] { "WheelFL", "WheelFR", "WheelRL", "WheelRR" })
        {
            Transform w = Node(body, "Wheels/" + wheel).transform;
            Node(w, "Mesh", typeof(MeshFilter), typeof(MeshRenderer));
            Node(w, "GroundFX");
            Node(w, "WaterFX");
            w.gameObject.AddComponent<WheelCollider>();
            // Only the two front wheels steer. The steering test takes the first one to check its
            // collider's steer angle.
            w.gameObject.AddComponent<Wheel>().steeringWheel = wheel.StartsWith("WheelF");
        }
        v.AddComponent<Vehicle>();
        v.AddComponent<VehicleAbilityManager>();
        // The prefab is registered under the path of whichever vehicle the saved data has chosen,
        // so loading that vehicle finds it.
        VehicleInfo info = VehicleInfoSet.instance.data[GameData.GetVehicle()];
        Resources.Provide(info.GetPrefabPath(), v);
    }

    // The driver: a ragdoll whose arms reach for the wheel, and the costume meshes put on it.
    void BuildDriver()
    {
        GameObject d = Prefab("Driver", typeof(Animator));
        Transform t = d.transform;
        Node(t, "Pelvis", typeof(Rigidbody));
        Node(t, "Pelvis/MiddleSpine", typeof(Rigidbody));
        Node(t, "Pelvis/MiddleSpine/HeadShadow", typeof(MeshFilter));
        GameObject head = Node(t, "Pelvis/MiddleSpine/Head", typeof(MeshFilter), typeof(MeshRenderer));
        foreach (string child in new[] { "DizzyStarsPos", "Face_Happy", "Face_Shock", "Face_Wince", "Face_Relief" })
            Node(head.transform, child);
        foreach (string side in new[] { "Left", "Right" })
        {
            // The lower arm and hand hang 0.3 m below each other, and ArmIK is then added to the
            // upper arm Node finds again. For example, the left shoulder sits at (-0.2, 0.4, 0),
            // with 0.6 m of arm below it, for the steering test's hand-on-wheel check.
            Node(t, "Pelvis/MiddleSpine/UpperArm" + side + "/LowerArm" + side).transform.localPosition = new Vector3(0f, -0.3f, 0f);
            Node(t, "Pelvis/MiddleSpine/UpperArm" + side + "/LowerArm" + side + "/Hand" + side).transform.localPosition = new Vector3(0f, -0.3f, 0f);
            Node(t, "Pelvis/MiddleSpine/UpperArm" + side, typeof(ArmIK)).transform.localPosition = new Vector3(side == "Left" ? -0.2f : 0.2f, 0.4f, 0f);
            foreach (string leg in new[] { "UpperLeg" + side, "UpperLeg" + side + "/LowerLeg" + side, "UpperLeg" + side + "/LowerLeg" + side + "/Foot" + side })
                Node(t, "Pelvis/" + leg, typeof(MeshFilter), typeof(MeshRenderer));
        }
        DriverInfo info = DriverInfoSet.instance.data[GameData.GetDriver()];
        Driver driver = d.AddComponent<Driver>();
        driver.myInfo = info;
        driver.driversHead = head.GetComponent<MeshRenderer>();
        driver.dizzyStars = Prefab("DizzyStars", typeof(AudioSource), typeof(DizzyStars));
        // The driver prefab goes directly onto the chosen driver's info rather than being
        // registered under a resource path.
        info.prefab = d;

        GameObject costume = Prefab("Costume");
        for (int i = 0; i < 7; i++) Node(costume.transform, "Part" + i, typeof(MeshFilter), typeof(MeshRenderer));
        int costumeId = GameData.GetCostume(info.index);
        CostumeItemInfo item = CostumeInfoSet.instance.GetCostume(costumeId);
        VehicleInfo vehicle = VehicleInfoSet.instance.data[GameData.GetVehicle()];
        string costumes = Global.ResourceRoot + "/Costumes/";
        // The path follows the costume choice. Costume 0 on a vehicle with a locked driver uses
        // driver 0's name and the vehicle's locked prefab. Any other case uses the costume item's
        // driver name and mesh name. The costume prefab is registered under whichever path
        // applies.
        Resources.Provide(costumeId == 0 && vehicle.HasLockedDriver()
            ? costumes + DriverInfoSet.instance.data[0].driverFirstName + "/" + vehicle.lockedDriverPrefab
            : costumes + DriverInfoSet.instance.data[item.driver].driverFirstName + "/" + item.fbxName, costume);
    }

    void BuildIntro()
    {
        // A 10 m intro road section. The intro's BackgroundMountains section has both points at
        // its origin, so it has zero length.
        GameObject road = Section("IntroRoadSection", 10f);
        Resources.Provide(Global.ResourceRoot + "/IntroRoadSection", road);
        GameObject intro = Prefab("Intro");
        Node(intro.transform, "BackgroundMountains/StartPoint");
        Node(intro.transform, "BackgroundMountains/EndPoint");
        intro.transform.Find("BackgroundMountains").gameObject.AddComponent<WorldSection>();
        intro.AddComponent<IntroController>().roadLength = 20;
        Resources.Provide(Global.ResourceRoot + "/Intro", intro);
    }

    GameObject BuildCamera()
    {
        GameObject cam = Prefab("CameraManager");
        Node(cam.transform, "MainCamera", typeof(Camera), typeof(CameraNoise));
        GameObject crash = Node(cam.transform, "CrashCam", typeof(Camera), typeof(CrashCam));
        GameObject cockpit = Node(cam.transform, "CockpitCam", typeof(Camera), typeof(Lookat), typeof(DynamicFOV));
        // The cockpit camera starts off. The slow-motion test expects it to be active on the next
        // run once the cockpit view has been chosen.
        cockpit.SetActive(false);
        CameraManager manager = cam.AddComponent<CameraManager>();
        manager.crashCam = crash;
        crash.GetComponent<CrashCam>().myManager = manager;
        manager.cockpitCam = cockpit;
        // One CameraSettings entry per CameraState value, so a lookup for any state has an entry.
        manager.stateSettings = Enum.GetValues(typeof(CameraManager.CameraState)).Cast<CameraManager.CameraState>()
            .Select(state => new CameraSettings { state = state }).ToArray();
        return cam;
    }

    // The start button: the game screen, then the intro (its cutscene ends by starting the run).
    GameManager StartRun()
    {
        GameManager game = BuildMainScene();
        // One frame first, so the scene's objects have started before the HUD switches screens and
        // the intro is asked for.
        EngineLoop.Step();
        HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
        game.StartGameIntro();
        // Ten frames are enough in these tests for the single 0.1-second shot to end and the run
        // to begin, as the start test asserts.
        EngineLoop.Step(10);
        return game;
    }

    // ---- J2: start a run ----

    [Fact]
    public void StartingARunPlacesTheVehicleGivesItSpeedAndBuildsTheWorld()
    {
        // The handler is removed in a finally block so that a failing StartRun does not leave it
        // on the static event for later tests.
        int started = 0;
        Action onStarted = () => started++;
        GameManager.onGameStarted += onStarted;
        // a menu the intro hides while it plays and shows again when it ends
        var menu = new GameObject("Menu");
        // The menu stays off while both components are added, so each has its event and state set
        // before it wakes. One reacts to the cutscene starting, the other sets the menu active
        // when the cutscene ends.
        menu.SetActive(false);
        menu.AddComponent<SetStateOnCutsceneEvent>().theEvent = SetStateOnCutsceneEvent.CutsceneEvent.Started;
        var show = menu.AddComponent<SetStateOnCutsceneEvent>();
        show.theEvent = SetStateOnCutsceneEvent.CutsceneEvent.Ended;
        show.isActive = true;
        menu.SetActive(true);
        GameManager game;
        try { game = StartRun(); }
        finally { GameManager.onGameStarted -= onStarted; }
        Assert.True(menu.activeSelf);

        Vehicle vehicle = game.playerVehicle;
        Assert.Equal(1, started);
        Assert.True(GameManager.gameStarted);
        // Expects the vehicle exactly at the start position, with a velocity within 0.5 of
        // startVelocity along the game manager's forward axis.
        Assert.Equal(game.startPos, vehicle.transform.position);
        Assert.True(Vector3.Distance(game.transform.forward * vehicle.startVelocity, vehicle.rBody.velocity) < 0.5f);
        Assert.NotNull(game.worldBuilder.GetComponent<WorldBuilder>().GetFirstSection());
        // The armor effects prefab is expected to be placed under the vehicle's body mesh.
        Assert.NotNull(vehicle.transform.Find("Body/Mesh/Body").GetComponentInChildren<ArmorEffectsController>());
        Assert.False(vehicle.crashed);
    }

    [Fact]
    public void ATapSkipsASeenIntroAndTheRunStartsOnce()
    {
        // Marks the intro as skippable before the scene is built.
        PlayerPrefs.SetInt("CutsceneSkippable", 1); // the intro was seen on an earlier run
        int started = 0;
        Action onStarted = () => started++;
        GameManager.onGameStarted += onStarted;
        try
        {
            GameManager game = BuildMainScene();
            EngineLoop.Step();
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            game.StartGameIntro();
            EngineLoop.Step();
            // A touch one frame into the intro skips it. With the cutscene ending as well, the run
            // must still start only once.
            Input.Touches.Add(new Touch { position = new Vector2(Screen.width * 0.25f, 100f) });
            EngineLoop.Step(10);
        }
        finally { GameManager.onGameStarted -= onStarted; }
        Assert.Equal(1, started);
    }

    // ---- J3: steer ----

    [Fact]
    public void TouchHalvesAndKeysSteerTheVehicleWithinItsRange()
    {
        Vehicle vehicle = StartRun().playerVehicle;
        Wheel front = vehicle.wheels.First(w => w.steeringWheel);

        // A touch on the left quarter of the screen steers left. Input ramps up, so after one
        // frame it is only partway, between -0.5 and -0.05, and reaches -1 after 20 more frames.
        Input.Touches.Add(new Touch { position = new Vector2(Screen.width * 0.25f, 100f) });
        EngineLoop.Step();
        Assert.InRange(InputManager.steeringInputValue, -0.5f, -0.05f);
        EngineLoop.Step(20);
        Assert.Equal(-1f, InputManager.steeringInputValue);
        Assert.Equal(-vehicle.maxSteeringAngle, vehicle.steeringAngle);
        Assert.Equal(-vehicle.maxSteeringAngle, front.GetComponent<WheelCollider>().steerAngle);
        // the driver's hands stay on the turned wheel
        Transform shoulder = vehicle.myDriver.leftArmIK.transform;
        Transform hand = shoulder.Find("LowerArmLeft/HandLeft");
        // The direction from shoulder to hand must lie within 1 degree of the direction to the IK
        // target on the turned wheel.
        Assert.True(Vector3.Angle(hand.position - shoulder.position, vehicle.myDriver.leftArmIK.target.position - shoulder.position) < 1f);

        // The same touch moves to the right quarter, and full right lock is expected after 20
        // frames.
        Input.Touches[0] = new Touch { position = new Vector2(Screen.width * 0.75f, 100f) };
        EngineLoop.Step(20);
        Assert.Equal(1f, InputManager.steeringInputValue);
        Assert.Equal(vehicle.maxSteeringAngle, vehicle.steeringAngle);

        // a TV remote's arrow keys, then a gamepad's stick (squared)
        Input.Touches.Clear();
        // The joystick name decides which input source is read. With these names, keys and axes
        // drive steering instead of touch.
        Input.JoystickNames = new[] { "Android TV Remote" };
        Input.KeysHeld.Add(KeyCode.LeftArrow);
        EngineLoop.Step(2);
        Assert.Equal(-1f, InputManager.steeringInputValue);

        Input.KeysHeld.Clear();
        Input.JoystickNames = new[] { "NVIDIA Corporation NVIDIA Controller v01" };
        // The stick value is squared: 0.6 gives 0.36, checked to three decimals.
        Input.Axes["X axis"] = 0.6f;
        EngineLoop.Step(2);
        Assert.Equal(0.36f, InputManager.steeringInputValue, 3);

        // With no input left, steering and the steering angle both return to exactly 0 within two
        // frames.
        Input.Axes.Clear();
        EngineLoop.Step(2);
        Assert.Equal(0f, InputManager.steeringInputValue);
        Assert.Equal(0f, vehicle.steeringAngle);
    }

    [Fact]
    public void ABikeRiderLeansAllTheWayIntoEachTurn()
    {
        Vehicle bike = StartRun().playerVehicle;
        // The bike flag is set after the run has started. Sixty frames per side then let the
        // rider's animator value settle at -1 for left and 1 for right, to two decimals.
        bike.isBike = true;
        Animator rider = bike.myDriver.GetComponent<Animator>();
        foreach (float side in new[] { 0.25f, 0.75f })
        {
            Input.Touches.Clear();
            Input.Touches.Add(new Touch { position = new Vector2(Screen.width * side, 100f) });
            EngineLoop.Step(60);
            Assert.Equal(side < 0.5f ? -1f : 1f, rider.GetFloat("RiderPosition"), 2);
        }
    }

    // ---- J4: crash and end the run ----

    [Theory]
    [InlineData("stall")]
    [InlineData("ground")]
    [InlineData("flip")]
    public void EachCrashEndsTheRunOnceThrowsTheDriverAndLeadsToTheEndScreen(string cause)
    {
        Vehicle vehicle = StartRun().playerVehicle;
        Driver driver = vehicle.myDriver;
        Rigidbody crate = vehicle.transform.Find("Body/Props/Crate").GetComponent<Rigidbody>();
        int crashes = 0;
        Action onCrash = () => crashes++;
        Vehicle.onVehicleCrashed += onCrash;
        try
        {
            // Each cause is applied twice. The second application, after the crash, must not raise
            // the crash event again, so the count stays 1.
            for (int i = 0; i < 2; i++)
            {
                if (cause == "stall")
                    vehicle.rBody.velocity = Vector3.forward * (Vehicle.crashVelocityMin - 1f);
                else if (cause == "ground")
                    vehicle.GetComponentInChildren<CrashTrigger>().SendMessage("OnTriggerEnter", Ground());
                else
                {
                    vehicle.airborne = false;
                    vehicle.flipRoll = true;
                    // A yaw 30 degrees beyond the allowed range while on the ground with a flip
                    // roll.
                    vehicle.rBody.transform.eulerAngles = new Vector3(0f, vehicle.maxYawRange + 30f, 0f);
                }
                EngineLoop.Step();
            }
        }
        finally { Vehicle.onVehicleCrashed -= onCrash; }

        Assert.True(vehicle.crashed);
        Assert.Equal(1, crashes);
        // Only the flip cause marks the vehicle as flipped.
        Assert.Equal(cause == "flip", vehicle.flipped);
        Assert.Equal(HUDManager.Screen.Crashed, HUDManager.instance.GetCurrentScreen());
        Assert.Null(driver.transform.parent);
        Assert.Null(crate.transform.parent);
        Assert.False(crate.isKinematic);
        // Expects the crash sound playing at the body's position on a fully 3D source among the
        // global object's audio sources.
        Assert.Contains(Global.instance.GetComponentsInChildren<AudioSource>(), a => a.isPlaying && a.clip.name == "Crash"
            && a.transform.position == vehicle.rBody.transform.position && a.spatialBlend == 1f);
        EngineLoop.Step(10);
        Assert.True(Time.timeScale < 1f);

        // the driver comes to rest: dizzy stars, then the end screen
        foreach (Rigidbody limb in driver.limbs) limb.velocity = Vector3.zero;
        EngineLoop.Step();
        Assert.True(driver.starsCreated);
        // Waits at most 600 frames for the crash screen to give way. Either end screen is
        // accepted.
        for (int i = 0; i < 600 && HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.Crashed; i++) EngineLoop.Step();
        Assert.Contains(HUDManager.instance.GetCurrentScreen(), new[] { HUDManager.Screen.GameOver, HUDManager.Screen.PresentCollect });
    }

    /// <summary>
    /// A bare box collider on the Ground layer. It is never positioned, because tests only pass it
    /// to trigger messages.
    /// </summary>
    Collider Ground()
    {
        GameObject ground = new GameObject("Ground", typeof(BoxCollider));
        ground.layer = LayerMask.NameToLayer("Ground");
        return ground.GetComponent<Collider>();
    }

    [Theory]
    [InlineData(Vehicle.Ability.Shield)]
    [InlineData(Vehicle.Ability.Armor)]
    public void ShieldAndArmorTakeAGroundHitInsteadOfTheVehicle(Vehicle.Ability ability)
    {
        Vehicle vehicle = StartRun().playerVehicle;
        // Shield is expected to survive the hit and stay active. Armor absorbs one hit and then
        // goes inactive, so a second hit crashes the vehicle.
        vehicle.abilityManager.ActivateAbility(ability);
        CrashTrigger trigger = vehicle.GetComponentInChildren<CrashTrigger>();

        trigger.SendMessage("OnTriggerEnter", Ground());
        Assert.False(vehicle.crashed);
        Assert.Equal(ability == Vehicle.Ability.Shield, vehicle.abilityManager.IsAbilityActive(ability));

        if (ability == Vehicle.Ability.Armor)
        {
            trigger.SendMessage("OnTriggerEnter", Ground());
            Assert.True(vehicle.crashed);
        }
    }

    // ---- J7's restart: a revived run ----

    [Fact]
    public void ARevivedRunStartsAtTheRespawnPointAndRaisesGameStartedOnceTheReviveScreenIsDone()
    {
        // The splash's global object hooks the replay manager's world seed; the test then fixes a seed whose first
        // sections hold a Straight, so the road has a respawn point.
        BrakesGlobal.Create();
        // The saved hook is restored in the finally block. The replacement sets the static seed
        // instead of returning it, which is how the world builder receives its seed.
        Action hook = WorldBuilder.GetRNGSeed;
        WorldBuilder.GetRNGSeed = () => WorldBuilder.rngSeed = 1234;
        int started = 0;
        Action onStarted = () => started++;
        try
        {
            GameManager game = StartRun();
            // The nearest respawn point along the road is the first one the car reaches.
            RespawnPoint respawn = UnityEngine.Object.FindObjectsOfType<RespawnPoint>().OrderBy(r => r.transform.position.z).First();
            // A 10-degree yaw, so the check after the revive shows that rotation is carried over
            // and not just position.
            respawn.transform.rotation = Quaternion.Euler(0f, 10f, 0f);
            Vector3 respawnPosition = respawn.transform.position;
            // the car passes it and one placed later just before it in the same frame: the farther one counts
            Node(null, "Respawn", typeof(RespawnPoint)).transform.position = respawnPosition - 6f * Vector3.forward;
            game.playerVehicle.transform.position = respawnPosition + Vector3.forward;
            EngineLoop.Step();

            // the game-over screen's revive: a quick restart of the main scene, reviving
            GameManager.reviving = true;
            StartScreen.quickRestart = true;
            GameManager.onGameStarted += onStarted;
            // Restart is expected to tear this scene down. The loop waits up to 60 frames for the
            // manager to compare equal to null, which happens once it is destroyed.
            game.Restart(false, true);
            for (int i = 0; i < 60 && game != null; i++) EngineLoop.Step();
            // The scene is rebuilt by hand instead of with StartRun, so the revive screen and the
            // start count can be checked before any frames run.
            game = BuildMainScene();
            EngineLoop.Step();
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            game.StartGameIntro();

            Assert.Equal(respawnPosition, game.playerVehicle.transform.position);
            Assert.True(Quaternion.Angle(respawn.transform.rotation, game.playerVehicle.rBody.transform.rotation) < 0.01f);
            Assert.Equal(HUDManager.Screen.ReviveStart, HUDManager.instance.GetCurrentScreen());
            // The run has not started yet while the revive screen is up. After 120 frames it has
            // started exactly once, the game screen is back and reviving is cleared.
            Assert.Equal(0, started);
            EngineLoop.Step(120);
            Assert.Equal(1, started);
            Assert.Equal(HUDManager.Screen.Game, HUDManager.instance.GetCurrentScreen());
            Assert.False(GameManager.reviving);
        }
        finally
        {
            WorldBuilder.GetRNGSeed = hook;
            GameManager.onGameStarted -= onStarted;
            GameManager.reviving = StartScreen.quickRestart = false;
        }
    }

    [Fact]
    public void AllAlongTheRoadTheRespawnPointIsTheLastOnePassed()
    {
        BrakesGlobal.Create();
        Action hook = WorldBuilder.GetRNGSeed;
        WorldBuilder.GetRNGSeed = () => WorldBuilder.rngSeed = 1234;
        try
        {
            // driving on, the sections behind are placed again ahead, their points with them
            Vehicle car = StartRun().playerVehicle;
            // Moves the car in 5 m steps from the start position to 795 m, about 158 frames,
            // resetting its forward speed each time so the run continues.
            for (float z = 10f; z < 800f; z += 5f)
            {
                car.transform.position = new Vector3(0f, 0.5f, z);
                car.rBody.velocity = Vector3.forward * 30f;
                EngineLoop.Step();
                // Lists every respawn point at or behind the car. The last recorded position must
                // be the farthest of these, including points on sections the builder has placed
                // again ahead.
                float[] passed = UnityEngine.Object.FindObjectsOfType<RespawnPoint>().Select(r => r.transform.position.z).Where(p => p <= car.rBody.transform.position.z).ToArray();
                if (passed.Length > 0)
                    Assert.Equal(passed.Max(), RespawnPoint.GetLastPosition().z);
            }
        }
        finally { WorldBuilder.GetRNGSeed = hook; }
    }

    // ---- J9: a crash-effect pickup, applied when the driver is thrown ----

    [Fact]
    public void APickedUpCrashEffectIsAppliedWhenTheDriverIsEjected()
    {
        Vehicle vehicle = StartRun().playerVehicle;
        // the road's pickup pool; the crash-effect pickup shows each effect under its Base
        GameObject coin = Prefab("CoinPickup"), prefab = Prefab("CrashEffectPickup");
        foreach (CrashEffect.Effect e in Enum.GetValues(typeof(CrashEffect.Effect))) Node(prefab.transform, "Base/" + e);
        CrashEffectPickup pickup = prefab.AddComponent<CrashEffectPickup>();
        // A one-bit layer mask, so only colliders on the Vehicle layer, such as COL_Body, collect
        // the pickup.
        pickup.collectLayers = 1 << LayerMask.NameToLayer("Vehicle");
        pickup.effectPulse = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        Resources.Provide(Global.ResourceRoot + "/CoinPickup_China", coin);
        // Fields are set before the pool wakes. The objects are in the order coin, then
        // crash-effect pickup, and SpawnPickup below picks by the pickup type's integer value.
        SceneObject<PickupPool>("PickupPool", p => { p.gameObject.AddComponent<ObjectPool>(); p.gameObject.AddComponent<PickupManager>(); p.objects = new[] { coin, prefab }; });
        // one spawns at the car showing low gravity (the replay's seed hook picks it), and the car drives through it
        var seedHook = CrashEffectPickup.onHandleGetSeedForCrashEffectPickup;
        CrashEffectPickup.onHandleGetSeedForCrashEffectPickup = (ref int seed, int range) => seed = (int)CrashEffect.Effect.LowGravity - 1;
        PickupPool.instance.SpawnPickup(vehicle.rBody.transform, (int)PickupManager.PickupType.CrashEffectPickup);
        EngineLoop.Step();
        CrashEffectPickup.onHandleGetSeedForCrashEffectPickup = seedHook;
        // FindObjectOfType skips inactive objects, so this returns the spawned clone, not the
        // prefab under the inactive holder.
        pickup = UnityEngine.Object.FindObjectOfType<CrashEffectPickup>();
        pickup.SendMessage("OnTriggerEnter", vehicle.transform.Find("Body/Collision/COL_Body").GetComponent<Collider>());
        CrashEffect effect = CrashEffect.GetEffectData(CrashEffect.Effect.LowGravity);
        Assert.Equal(CrashEffect.Effect.LowGravity, vehicle.myDriver.crashEffect);
        Assert.True(GameObject.Find("Canvas/Common/CrashEffectUI/EffectIcon").activeSelf);
        // Collecting only assigns the effect and shows its HUD icon. The effect object itself
        // stays off until the crash throws the driver.
        Assert.False(effect.gameObject.activeSelf);
        // the crash throws the driver: the effect comes on his body and lifts his limbs, its timer runs on the HUD
        vehicle.GetComponentInChildren<CrashTrigger>().SendMessage("OnTriggerEnter", Ground());
        EngineLoop.Step(5);
        Assert.True(effect.gameObject.activeInHierarchy);
        Assert.Same(vehicle.myDriver.mainBody.transform, effect.transform.parent);
        // The effect is expected to set angular drag to 5 on every rigidbody under the pelvis.
        Assert.All(vehicle.myDriver.pelvis.GetComponentsInChildren<Rigidbody>(), limb => Assert.Equal(5f, limb.angularDrag));
        Assert.InRange(GameObject.Find("Canvas/Common/CrashEffectUI/TimerUI/Timer").GetComponent<UnityEngine.UI.Image>().fillAmount, 0.01f, 0.99f);
    }

    // ---- J12: slow motion and cameras ----

    [Fact]
    public void KonamiCodeOnTheGamepadGivesTheDriverABigHead()
    {
        Driver driver = StartRun().playerVehicle.myDriver;
        // The listening flag is reset in the finally block. The gamepad name makes the axes the
        // input.
        Gamepad.bListenForDraranorSecretCode = true;
        Input.JoystickNames = new[] { "NVIDIA Corporation NVIDIA Controller v01" };
        try
        {
            // Each move holds the stick for one frame and centres it for the next, so every move
            // is read as a separate press. Here a negative Y axis means up.
            foreach (char move in "UUDDLRLR")
            {
                Input.Axes["X axis"] = move == 'L' ? -1f : move == 'R' ? 1f : 0f;
                Input.Axes["Y axis"] = move == 'U' ? -1f : move == 'D' ? 1f : 0f;
                EngineLoop.Step();
                Input.Axes["X axis"] = Input.Axes["Y axis"] = 0f;
                EngineLoop.Step();
            }
        }
        finally { Gamepad.bListenForDraranorSecretCode = false; }

        Assert.True(driver.bBigHead);
        // Expects the head's scale to be exactly 2 on each axis.
        Assert.True(driver.driversHead.transform.localScale == new Vector3(2f, 2f, 2f));
    }

    [Fact]
    public void AGhostLeavingTheCrashCamZoneLeavesItOnWhileTheCarIsInside()
    {
        GameManager game = StartRun();
        CrashCamZone zone = SceneObject<CrashCamZone>("CrashCamZone", z => Node(z.transform, "CamXForm"));
        Collider car = game.playerVehicle.transform.Find("Body/Collision/COL_Body").GetComponent<Collider>();
        // The ghost is cloned from the same vehicle prefab, so it has its own COL_Body.
        Vehicle ghost = game.CreateGhost(Resources.Load<GameObject>(game.playerVehicle.vehicleInfo.GetPrefabPath())).GetComponent<Vehicle>();
        ghost.bGhost = true;
        Collider ghostBody = ghost.transform.Find("Body/Collision/COL_Body").GetComponent<Collider>();

        zone.SendMessage("OnTriggerEnter", car);
        zone.SendMessage("OnTriggerEnter", ghostBody);
        // The ghost leaving must not clear the zone flag while the car is still inside. Only the
        // car leaving clears it.
        zone.SendMessage("OnTriggerExit", ghostBody);
        Assert.True(CrashCamZone.inCrashCamZone);
        zone.SendMessage("OnTriggerExit", car);
        Assert.False(CrashCamZone.inCrashCamZone);
    }

    [Fact]
    public void SlowMotionChangesTimeScaleAndBackAndTheCameraViewIsRemembered()
    {
        StartRun();
        // Holding the slow button for 60 frames brings the time scale down to between 0.1 and the
        // controller's minimum. One frame after release it is back to exactly 1.
        TimeScaleController.instance.SlowButtonDown();
        EngineLoop.Step(60);
        Assert.InRange(Time.timeScale, 0.1f, TimeScaleController.instance.minScale);
        TimeScaleController.instance.SlowButtonUp();
        EngineLoop.Step();
        Assert.Equal(1f, Time.timeScale);

        Assert.False(CameraManager.instance.cockpit);
        // The run starts out of the cockpit view. ToggleView reports true and makes the cockpit
        // camera the active one.
        Assert.True(CameraManager.instance.ToggleView());
        Assert.Same(CameraManager.instance.cockpitCam.transform, CameraManager.instance.activeCameraTransform);

        // the next run starts in the cockpit
        EngineLoop.Reset();
        StartRun();
        Assert.True(CameraManager.instance.cockpit);
        Assert.True(CameraManager.instance.cockpitCam.activeSelf);
    }

    // ---- J8: the world builder ----

    List<WorldSection> Road(WorldBuilder world)
    {
        var road = new List<WorldSection>();
        // Collects the active sections in the order the world builder visits them, which the world
        // builder test treats as road order.
        world.ForEachActiveSection(road.Add);
        return road;
    }

    List<string> BuildRoad(int seed, out List<WorldSection> road, out WorldBuilder world)
    {
        Action hook = WorldBuilder.GetRNGSeed;
        // The hook sets the fixed seed and is restored in a finally block, even if building
        // throws.
        WorldBuilder.GetRNGSeed = () => WorldBuilder.rngSeed = seed;
        try
        {
            ThemeInfo.SetTheme(0);
            world = BuildWorld();
            // One frame lets the new world builder start before it is told which transform to
            // follow.
            EngineLoop.Step();
            // A fresh Driver object at the origin is the transform the builder follows. The world
            // builder test later finds it by name to move it.
            world.StartBuild(new GameObject("Driver").transform);
        }
        finally { WorldBuilder.GetRNGSeed = hook; }
        road = Road(world);
        return road.Select(s => s.name).ToList();
    }

    [Fact]
    public void WorldBuilderLaysTheGrammarsSectionsEndToEndAndRecyclesThemBehind()
    {
        List<string> names = BuildRoad(1234, out List<WorldSection> road, out WorldBuilder world);

        // the grammar's order: the start section, then road sections (the jump comes after 4-8 of them)
        Assert.Equal("StartSection", names[0]);
        Assert.All(names.Skip(1).Take(4), n => Assert.Contains(n, RoadSections));
        // Each section must start within 1 mm of where the one before it ends. The section's name
        // is the failure message.
        for (int i = 1; i < road.Count; i++)
            Assert.True(Vector3.Distance(road[i].GetStartPoint().position, road[i - 1].GetEndPoint().position) < 1e-3f, names[i]);
        Assert.True(world.GetLastSection().GetEndPoint().position.z >= world.minDistanceFromEnd);
        // Distinct instance ids show that each active section is its own clone.
        Assert.Equal(road.Count, road.Select(s => s.GetInstanceID()).Distinct().Count());   // each clone its own id
        // every road section got a tree of the theme's kind from the prop grammar
        GenerationRules props = WorldBuilder.GetPropRules();
        ProductionRule tree;
        props.TryGetRule("Tree", out tree);
        // Works out the expected tree names. The Tree rule's first production under the theme's
        // logic state gives the tree kind, and that kind's rule lists the tree symbols, with
        // markers stripped as when props are registered.
        string kind = tree.GetProduction(0f, props.GetLogicState(ThemeInfo.current.stateFlags))[0].symbol;
        props.TryGetRule(kind, out tree);
        string[] trees = tree.productions.Select(p => p[0].symbol.TrimStart('*', '^')).ToArray();
        foreach (WorldSection s in road.Where(s => RoadSections.Contains(s.name)))
        {
            Transform spawner = s.transform.Find("Meshes/Trees");
            Assert.Contains(spawner.GetChild(0).name, trees);
            // Random scale must apply to the spawned tree, not to its spawner: the spawner stays
            // at unit scale and the tree's x scale is between 1 and 2.
            Assert.True(spawner.localScale == Vector3.one);   // the tree is scaled, not what spawns it
            Assert.InRange(spawner.GetChild(0).localScale.x, 1f, 2f);
        }

        // driving on: a new section ahead, and the first one left behind goes back to the pool
        Transform driver = GameObject.Find("Driver").transform;
        // Places the driver 1 m beyond the start section's end plus the builder's start distance.
        // For example, with the start section ending at z 20, the driver goes to 21 +
        // minDistanceFromStart.
        driver.position = new Vector3(0f, 0f, road[0].GetEndPoint().position.z + world.minDistanceFromStart + 1f);
        EngineLoop.Step();
        // The start section is disabled and moved under Section_Pool. Road[1] becomes the first
        // section, and the count stays the same because a new section was placed ahead.
        Assert.Same(road[1], world.GetFirstSection());
        Assert.False(road[0].gameObject.activeSelf);
        Assert.Equal("Section_Pool", road[0].transform.parent.name);
        Assert.Equal(road.Count, Road(world).Count);
        // driving on to 750 m: sections of every kind are recycled behind, and the live ones keep their props
        for (float z = driver.position.z; z < 750f; z += 10f)
        {
            driver.position = new Vector3(0f, 0f, z);
            EngineLoop.Step();
        }
        // Reused sections must get props again: every live road section still has at least one
        // tree.
        foreach (WorldSection s in Road(world).Where(s => RoadSections.Contains(s.name)))
            Assert.True(s.transform.Find("Meshes/Trees").childCount > 0, s.name + "@" + s.GetStartPoint().position.z);

        // the same seed lays the same road
        EngineLoop.Reset();
        Assert.Equal(names, BuildRoad(1234, out _, out _));
    }

    // A section whose few meshes of a bake group lie far apart is baked in pieces along it, none of them empty.
    [Fact]
    public void SectionBakesFarApartMeshesInPieces()
    {
        ThemeInfo.SetTheme(0);
        WorldBuilder world = BuildWorld();
        // A single material serves as both the bake source and the target, so both rocks fall into
        // this one group.
        var material = new Material(Shader.Find("Standard"));
        world.bakeConfig.bakeGroups = new[]
        {
            new VertexBakeConfig.BakeGroup
            {
                sources = new[] { new VertexBakeConfig.BakeSource { material = material } },
                target = new VertexBakeConfig.BakeTarget { material = material, outputColors = true },
            },
        };
        // The config was enabled with no groups, so OnEnable is sent again for it to pick up the
        // group set here.
        EngineLoop.CallMessage(world.bakeConfig, "OnEnable", null);

        var section = new GameObject("LongSection");
        // Built inactive, so WorldSection wakes only on activation, with the points and meshes
        // already in place.
        section.SetActive(false);
        Node(section.transform, "StartPoint");
        // A 600 m section with one single-triangle rock at z 0 and another at z 500.
        Node(section.transform, "EndPoint").transform.localPosition = new Vector3(0f, 0f, 600f);
        foreach (float z in new[] { 0f, 500f })
        {
            GameObject rock = Node(section.transform, "Meshes/Rock" + z, typeof(MeshFilter), typeof(MeshRenderer));
            rock.transform.localPosition = new Vector3(0f, 0f, z);
            var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward } };
            mesh.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0);
            rock.GetComponent<MeshFilter>().sharedMesh = mesh;
            rock.GetComponent<MeshRenderer>().sharedMaterial = material;
        }
        section.AddComponent<WorldSection>();
        section.SetActive(true);

        // Expects Bake_1 to hold exactly one rock's three vertices, not both rocks' six, and no
        // Bake_2 to exist.
        Assert.Equal(3, section.transform.Find("Bake_1").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Null(section.transform.Find("Bake_2"));
    }
}
