/*
 * Tests the replay feature end to end against a scene built in code. The constructor resets the
 * game's static state and registers prefab templates, and BuildGameScene assembles the managers,
 * the player's vehicle and the HUD. RecordRun then drives 50 fixed 0.05 s frames to produce a
 * replay. The J14 tests save, load, tamper with, watch and race that replay. The J15 and
 * DraranorHttp tests start a local ReplayServer, whose address is provided as a resource, and
 * exercise upload, deep links and raw HTTP requests. Every wait goes through StepUntil, which
 * advances the engine loop under a 20 s wall-clock limit.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J14: a run recorded into a replay (zstd body, HMAC footer), saved to bytes, loaded back, played back and raced
// as a ghost. J15: a replay shared through the replay server stand-in and accepted again through a deep link.
public class ReplayTests : GameTest
{
    /// <summary>
    /// Inactive holder for every template; Node children built under it stay inactive until
    /// Instantiate copies them.
    /// </summary>
    readonly Transform prefabs;
    /// <summary>
    /// The driver prefab found in slot 0, kept so Dispose can put it back after the constructor
    /// swaps in a built one.
    /// </summary>
    readonly GameObject driverPrefab;
    /// <summary>
    /// Null unless a test calls StartServer; Dispose only disposes it when set.
    /// </summary>
    ReplayServer server;

    public ReplayTests()
    {
        // the start as Splash makes it (the save, the global managers), the EventSystem every UI scene holds
        GameData.Load();
        BrakesGlobal.Create();
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(DraranorStandaloneInputModule));
        // Statics outlive a test, so distance, game flags and steering are zeroed here so one
        // test's run cannot leak into the next.
        GameData.travelledDistance = 0f;
        GameManager.gameStarted = false;
        GameManager.introMode = false;
        InputManager.steeringInputValue = 0f;

        // prefabs are assets: templates under an inactive holder, alive only once instantiated
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        // Saves the original before the overwrite on the next line; Dispose restores it.
        driverPrefab = DriverInfoSet.instance.data[0].prefab;
        DriverInfoSet.instance.data[0].prefab = DriverPrefab();
        CostumeItemInfo costume = CostumeInfoSet.instance.GetCostume(GameData.GetCostume(0));
        // Registers a costume node under the path built from the equipped costume's driver first
        // name and fbx name.
        Resources.Provide(Global.ResourceRoot + "/Costumes/" + DriverInfoSet.instance.data[costume.driver].driverFirstName + "/" + costume.fbxName, Node(prefabs, "Costume"));
        Resources.Provide(Global.ResourceRoot + "/Ghosts/GhostBlue_M", Node(prefabs, "GhostDoll"));
    }

    /// <summary>
    /// Runs in reverse of the setup: the server first, then the driver prefab slot, then the base
    /// teardown.
    /// </summary>
    public override void Dispose()
    {
        if (server != null)
            server.Dispose();
        DriverInfoSet.instance.data[0].prefab = driverPrefab;
        base.Dispose();
    }

    // ---------------------------------------------- the scene

    static GameObject Node(Transform root, string path, params Type[] components)
    {
        // Walks the slash-separated path from root, reusing each existing child and creating only
        // missing ones, so calls that share a prefix grow one tree. For example,
        // "CoinRoot/Coin/Text" creates CoinRoot, and a later call with plain "CoinRoot" finds it
        // and only adds its Animator. Components go onto the last node only, and on every call, so
        // repeating a path with components adds them again.
        Transform t = root;
        foreach (string part in path.Split('/'))
        {
            Transform child = t.Find(part);
            if (child == null)
            {
                child = new GameObject(part).transform;
                child.SetParent(t, false);
            }
            t = child;
        }
        foreach (Type c in components)
            t.gameObject.AddComponent(c);
        return t.gameObject;
    }

    GameObject VehiclePrefab(string name)
    {
        // Builds the vehicle hierarchy under the inactive holder; the Vehicle component goes on
        // last, once the Body, FX, Sound, DriverPosition and Collision children exist.
        Transform car = Node(prefabs, name).transform;
        Node(car, "Body", typeof(Rigidbody));
        Node(car, "Body/COM").transform.localPosition = new Vector3(0f, 0.4f, 0.2f);
        foreach (string fx in new[] { "ExhaustFX", "EngineSmokeFX", "Explosion", "ExplosionSmokeFX", "ExplosionLight", "ShieldFX" })
            Node(car, "Body/FX/" + fx);
        Node(car, "Body/FX/CrashFX", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        Node(car, "Body/Sound/EngineSoundSource", typeof(AudioSource));
        Node(car, "Body/Sound/RoadNoiseSoundSource", typeof(AudioSource));
        Node(car, "Body/DriverPosition/SteeringWheelRoot");
        Node(car, "Body/Collision", typeof(BoxCollider));
        car.gameObject.AddComponent<Vehicle>();
        return car.gameObject;
    }

    GameObject DriverPrefab()
    {
        // Builds a ragdoll with Rigidbody and collider on pelvis and spine, a head with renderer
        // and face nodes, and mirrored arm and leg chains per side.
        Transform doll = Node(prefabs, "Driver", typeof(Animator)).transform;
        Node(doll, "Pelvis", typeof(Rigidbody), typeof(BoxCollider));
        Node(doll, "Pelvis/MiddleSpine", typeof(Rigidbody), typeof(BoxCollider));
        Node(doll, "Pelvis/MiddleSpine/HeadShadow", typeof(MeshFilter));
        GameObject head = Node(doll, "Pelvis/MiddleSpine/Head", typeof(MeshFilter), typeof(MeshRenderer));
        foreach (string part in new[] { "DizzyStarsPos", "Face_Happy", "Face_Shock", "Face_Wince", "Face_Relief" })
            Node(head.transform, part);
        foreach (string side in new[] { "Left", "Right" })
        {
            Node(doll, "Pelvis/MiddleSpine/UpperArm" + side, typeof(ArmIK));
            Node(doll, "Pelvis/MiddleSpine/UpperArm" + side + "/LowerArm" + side + "/Hand" + side);
            Node(doll, "Pelvis/UpperLeg" + side, typeof(MeshFilter));
            Node(doll, "Pelvis/UpperLeg" + side + "/LowerLeg" + side, typeof(MeshFilter));
            Node(doll, "Pelvis/UpperLeg" + side + "/LowerLeg" + side + "/Foot" + side, typeof(MeshFilter));
        }
        Driver driver = doll.gameObject.AddComponent<Driver>();
        // The head's MeshRenderer is wired by hand, and the doll is tied to driver slot 0, the
        // slot this prefab replaces.
        driver.driversHead = head.GetComponent<MeshRenderer>();
        driver.myInfo = DriverInfoSet.instance.data[0];
        return doll.gameObject;
    }

    // The game scene as the replay manager finds it: the game manager with its start position and the player's
    // vehicle (driver seated by SetDriverIndex), the world builder over the rules.
    Vehicle BuildGameScene()
    {
        GameObject managers = new GameObject("GameManager");
        // Fields are set while the object is inactive; the static instance is assigned directly
        // rather than left to the component.
        managers.SetActive(false);
        GameManager.instance = managers.AddComponent<GameManager>();
        GameManager.instance.spawnPos = new Vector3(0f, 0f, -10f);
        GameManager.instance.startPos = new Vector3(0f, 0f, 0f);
        // The ghost car template is registered by path; the player's car is instantiated from a
        // second template of its own.
        Resources.Provide(Global.ResourceRoot + "/Ghosts/GhostCar", VehiclePrefab("GhostCar"));

        Vehicle player = UnityEngine.Object.Instantiate(VehiclePrefab("Car"), GameManager.instance.startPos, Quaternion.identity).GetComponent<Vehicle>();
        player.SetDriverIndex(GameData.GetDriver());
        GameManager.instance.playerVehicle = player;

        new GameObject("WorldBuilder").AddComponent<WorldBuilder>();

        // the HUD: its screens and the common overlay that shows the replay's feedback texts
        Transform hud = new GameObject("HUD").transform;
        // The HUD stays inactive until every screen and label exists, so HUDManager and
        // CommonScreen wake with their full hierarchy when it is activated at the end.
        hud.gameObject.SetActive(false);
        foreach (string screen in new[] { "StartScreen", "GameScreen", "CrashScreen", "GameOverScreen" })
            Node(hud, screen).SetActive(false);
        Node(hud, "EndScreenFade");
        Transform common = Node(hud, "CommonScreen", typeof(Animator)).transform;
        foreach (string label in new[] { "DriverDistance", "Distance", "CoinRoot/Coin/Text", "CrashEffectName/Text", "Feedback/Text" })
            Node(common, label, typeof(Text));
        Node(common, "CoinRoot/CoinGlow");
        Node(common, "CoinRoot", typeof(Animator));
        Node(common, "CrashEffectName", typeof(Animator));
        Node(common, "Feedback", typeof(Animator));
        Node(common, "CrashEffectUI", typeof(RectTransform));
        Node(common, "CrashEffectUI/TimerUI/Timer", typeof(Image));
        Node(common, "CrashEffectUI/EffectIcon", typeof(Image));
        common.gameObject.AddComponent<CommonScreen>();
        hud.gameObject.AddComponent<HUDManager>();
        hud.gameObject.SetActive(true);
        return player;
    }

    // A run: 2.5 s of the body driving down the road, turning and rolling, with the steering swinging.
    static Vector3 BodyAt(float t) { return new Vector3(Mathf.Sin(t) * 3f, 0.5f - 0.2f * t, 12f * t); }
    static Quaternion TurnAt(float t) { return Quaternion.Euler(5f * t, 30f * Mathf.Sin(t), -8f * t); }
    static float SteeringAt(float t) { return Mathf.Clamp(1.5f * Mathf.Sin(2f * t), -1f, 1f); }  // full right from 0.37 s to 1.2 s

    /// <summary>
    /// Starts a run, then per frame writes the body's state, steering and distance for time t, runs
    /// the optional hook, and steps. Frame i sets t = i × 0.05, so the run covers 0.05 s to 2.5 s
    /// and ends at travelledDistance 12 × 2.5 = 30. The replay returned is whatever
    /// BrakesReplayManager holds after NotifyOnGameEnd.
    /// </summary>
    BrakesReplay RecordRun(Vehicle player, Action<int> atFrame = null)
    {
        BrakesReplayManager.StartRun();
        BrakesReplayManager.NotifyOnGameStart();
        for (int i = 1; i <= 50; i++)
        {
            float t = i * 0.05f;  // the time of the frame about to run, when the replay records
            player.rBody.position = BodyAt(t);
            player.rBody.rotation = TurnAt(t);
            player.rBody.velocity = new Vector3((float)Math.Cos(t) * 3f, -0.2f, 12f);
            player.rBody.angularVelocity = new Vector3(0.1f, 0.5f * (float)Math.Cos(t), -0.14f);
            InputManager.steeringInputValue = SteeringAt(t);
            GameData.travelledDistance = 12f * t;
            // The hook runs after the frame's state is set and before the step, so an event
            // injected at frame i lands at time i × 0.05 (frame 20 is 1.0 s).
            if (atFrame != null)
                atFrame(i);
            EngineLoop.Step(0.05f);
        }
        BrakesReplayManager.NotifyOnGameEnd();
        return BrakesReplayManager.currentReplay;
    }

    /// <summary>
    /// Each pass advances the engine by dt and sleeps 2 ms so background work such as HTTP requests
    /// can progress. It fails with "timed out" after 20 s of wall-clock time.
    /// </summary>
    static void StepUntil(Func<bool> done, float dt = 0.02f)
    {
        DateTime limit = DateTime.UtcNow.AddSeconds(20);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < limit, "timed out");
            EngineLoop.Step(dt);
            Thread.Sleep(2);
        }
    }

    // ---------------------------------------------- J14

    [Fact]
    public void RecordedRunSavesLoadsAndPlaysBack()
    {
        Vehicle player = BuildGameScene();
        // Captured right after the scene's WorldBuilder exists, to check that the replay carries
        // this seed.
        int seed = WorldBuilder.rngSeed;
        BrakesReplay recorded = RecordRun(player);

        byte[] bytes = recorded.SaveDataToMemory();
        Assert.NotNull(bytes);
        // The saved bytes must open with this fixed 32-bit value, read in machine byte order.
        Assert.Equal(0xF017FAFFu, BitConverter.ToUInt32(bytes, 0));
        BrakesReplay loaded = new BrakesReplay();
        Assert.True(loaded.LoadDataFromMemory(bytes));
        Assert.Equal(recorded.distance, loaded.distance);
        // The last recorded distance is 30; the range allows the replay to store a slightly
        // earlier value.
        Assert.InRange(loaded.distance, 28f, 30f);
        Assert.Equal(GameData.GetVehicle(), loaded.vehicleID);
        Assert.Equal(GameData.GetDriver(), loaded.driverID);
        Assert.Equal(GameData.GetCostume(GameData.GetDriver()), loaded.costumeID);
        Assert.Equal(ThemeInfo.currentIndex, loaded.themeID);
        Assert.Equal(seed, loaded.worldBuilderInfo.seed);
        Assert.Equal(recorded.frameCount, loaded.frameCount);
        // Fewer frames than the 50 stepped are expected; the test only bounds the count.
        Assert.InRange(loaded.frameCount, 15, 26);

        // watching it: the next world is built from the recorded seed, the body and the steering follow the recording
        BrakesReplayManager.ViewThisReplayNext(loaded);
        // A fresh WorldBuilder, built after ViewThisReplayNext, must pick up the recorded seed
        // rather than a new one.
        new GameObject("WorldBuilder").AddComponent<WorldBuilder>();
        Assert.Equal(seed, WorldBuilder.rngSeed);
        BrakesReplayManager.StartRun();
        Assert.True(BrakesReplayManager.PlayingReplay());
        BrakesReplayManager.NotifyOnGameStart();
        float start = Time.time;
        // One 0.5 s step, then 0.05 s steps until 0.8 s have passed, so the check lands near t =
        // 0.8, where the steering is clamped at 1.
        EngineLoop.Step(0.5f);
        StepUntil(() => Time.time - start >= 0.8f, 0.05f);
        float at = Time.time - start;
        Vector3 com = player.rBody.worldCenterOfMass;
        // The recording sets the rigidbody's position, so the expected centre of mass is that
        // position plus the local centre of mass turned by the recorded rotation. Tolerances are
        // 0.35 units, 2 degrees and 0.12 of steering.
        Assert.True(Vector3.Distance(BodyAt(at) + TurnAt(at) * player.rBody.centerOfMass, com) < 0.35f, "body at " + com + ", recorded " + BodyAt(at));
        Assert.True(Quaternion.Angle(TurnAt(at), player.rBody.rotation) < 2f, "rotation off by " + Quaternion.Angle(TurnAt(at), player.rBody.rotation));
        Assert.InRange(player.inputvalue, SteeringAt(at) - 0.12f, SteeringAt(at) + 0.12f);
        Assert.True(player.bGhost);
    }

    // The car scrapes a bank sloping down to its right: the sparks are shown, recorded as they were and shown again
    // in the replay. Before the run there is no replay to record them in.
    [Fact]
    public void ImpactSparksAreRecordedAndShownAgainInTheReplay()
    {
        Vehicle player = BuildGameScene();
        GameObject fx = Node(prefabs, "FX", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        var fxManager = new GameObject("FXManager");
        // FXManager is configured while inactive so that, once activated, it sees one pooled copy
        // of the same template for every effect type.
        fxManager.SetActive(false);
        FXManager m = fxManager.AddComponent<FXManager>();
        m.numSmallDustImpact = m.numCoinCollect = m.numFoliage = m.numTreeTrunk = m.numFence = m.numGrass = 1;
        m.numSparks = m.numWaterSplash = m.numExplosion = m.numPrizeBurst = m.numArmorBurst = m.numSnowballBurst = 1;
        m.smallDustImpactEffect = m.coinCollectEffect = m.foliageEffect = m.treeTrunkEffect = m.fenceEffect = m.grassEffect = fx;
        m.sparkEffect = m.waterSplashEffect = m.explosionEffect = m.prizeBurstEffect = m.armorBurstEffect = m.snowballBurstEffect = fx;
        fxManager.SetActive(true);
        ImpactEffect impact = player.rBody.gameObject.AddComponent<ImpactEffect>();
        impact.fxType = FXManager.FXType.Spark;
        // The bank is put on the Ground layer; the contact normal (0.6, 0.8, 0) is unit length and
        // tilts about 36.9° from up.
        var bank = new GameObject("Bank", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Ground") };
        var contact = new ContactPoint { point = new Vector3(1f, 0f, 12f), normal = new Vector3(0.6f, 0.8f, 0f) };
        var hit = new Collision { collider = bank.GetComponent<Collider>(), relativeVelocity = Vector3.down * 5f, contacts = new[] { contact } };
        // The spark instance is taken from the pool by the enum value minus one.
        Transform sparks = GameObject.Find("FX_Pool").transform.GetChild((int)FXManager.FXType.Spark - 1);

        EngineLoop.Step();
        // A hit before any run must not add a log entry and must still move the sparks to the
        // contact point.
        int logged = UnityEngine.Debug.Logged.Count;
        impact.SendMessage("OnCollisionEnter", hit);
        Assert.Equal(logged, UnityEngine.Debug.Logged.Count);
        Assert.True(sparks.position == contact.point);
        // The same hit is injected at frame 20, which is 1.0 s into the run.
        BrakesReplay recorded = RecordRun(player, i => { if (i == 20) impact.SendMessage("OnCollisionEnter", hit); });

        BrakesReplay loaded = new BrakesReplay();
        Assert.True(loaded.LoadDataFromMemory(recorded.SaveDataToMemory()));
        // The sparks are reset so that only the replay can put them back on the contact point.
        sparks.position = Vector3.zero;
        sparks.rotation = Quaternion.identity;
        BrakesReplayManager.ViewThisReplayNext(loaded);
        BrakesReplayManager.StartRun();
        BrakesReplayManager.NotifyOnGameStart();
        float start = Time.time;
        // Playing to 1.5 s passes the 1.0 s spark event recorded at frame 20.
        StepUntil(() => Time.time - start >= 1.5f, 0.05f);
        Assert.True(sparks.position == contact.point);
        // Sparks are expected to point along the contact normal, which is up rotated onto (0.6,
        // 0.8, 0).
        Quaternion scraped = Quaternion.FromToRotation(Vector3.up, contact.normal);
        Assert.True(Quaternion.Angle(scraped, sparks.rotation) < 0.5f, "sparks turned " + sparks.rotation.eulerAngles + ", recorded " + scraped.eulerAngles);
    }

    /// <summary>
    /// Each case spoils the replay in one way, and the test expects the load to fail with the
    /// listed error, or with Error.None for a byte flipped after signing.
    /// </summary>
    [Theory]
    [InlineData("changed", BaseReplay.Error.None)]
    [InlineData("major", BaseReplay.Error.WrongVersion)]
    [InlineData("minor", BaseReplay.Error.NewerVersion)]
    [InlineData("rules", BaseReplay.Error.RulesHashError)]
    public void ChangedOrForeignReplaysAreRefused(string change, BaseReplay.Error error)
    {
        BrakesReplay recorded = RecordRun(BuildGameScene());
        if (change == "rules")
            recorded.worldBuilderInfo.rulesHash = "0123456789abcdef0123456789abcdef";
        byte[] bytes = recorded.SaveDataToMemory();
        if (change == "changed")
            bytes[12] ^= 0x40;  // the distance, after signing
        if (change == "major")
            bytes[4]++;
        if (change == "minor")
            bytes[6]++;

        BrakesReplay loaded = new BrakesReplay();
        Assert.False(loaded.LoadDataFromMemory(bytes));
        Assert.Equal(error, loaded.GetError());
    }

    [Fact]
    public void GhostRaceSetsUpTheGhostAheadOfThePlayer()
    {
        Vehicle player = BuildGameScene();
        BrakesReplay ghost = new BrakesReplay();
        Assert.True(ghost.LoadDataFromMemory(RecordRun(player).SaveDataToMemory()));

        // Marks the loaded replay as the next challenge; StartRun then spawns a separate ghost
        // vehicle for it.
        ghost.ChallengeNext();
        BrakesReplayManager.StartRun();
        Assert.True(BrakesReplayManager.ChallengingReplay());
        Vehicle ghostCar = ghost.ghostVehicle;
        Assert.NotSame(player, ghostCar);
        Assert.True(ghostCar.bGhost);
        Assert.True(ghostCar.myDriver.bGhost);
        // The ghost is kinematic and its collision child is disabled, so the replay drives it and
        // the player cannot hit it.
        Assert.True(ghostCar.rBody.isKinematic);
        Assert.False(ghostCar.transform.Find("Body/Collision").gameObject.activeSelf);
        Assert.False(player.bGhost);

        // the race starts: the ghost half a second ahead, driving as recorded
        BrakesReplayManager.NotifyOnGameStart();
        float start = Time.time;
        // The ghost's start time is set 0.5 s before the race start, checked to three decimals.
        Assert.Equal(start - 0.5f, ghost.timestampAtStart, 3);
        StepUntil(() => Time.time - start >= 0.8f, 0.05f);
        // The half-second lead means that at 0.8 s into the race the ghost should be at the
        // recorded pose for 1.3 s.
        float at = Time.time - start + 0.5f;
        Vector3 com = ghostCar.rBody.worldCenterOfMass;
        Assert.True(Vector3.Distance(BodyAt(at) + TurnAt(at) * ghostCar.rBody.centerOfMass, com) < 0.35f, "ghost at " + com + ", recorded " + BodyAt(at));
    }

    // ---------------------------------------------- J15

    void StartServer()
    {
        // Binding port 0 makes the OS pick a free port; it is read and released so the server can
        // use it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new ReplayServer("http://127.0.0.1:" + port + "/replays/");
        // The prefix is published as the ReplayServer resource text, one line, which is where the
        // game reads the server address.
        Resources.Provide(Global.ResourceRoot + "/ReplayServer", new TextAsset(server.Prefix + "\n"));
    }

    // an upload as the share makes it: the bytes, then the confirmation that answers with the link
    string Upload(byte[] bytes)
    {
        using (HttpClient http = new HttpClient())
        {
            // The upload reply body is sent back verbatim as the confirm body, and the confirm
            // reply's JSON "url" property is the share link.
            string upload = http.PostAsync(server.Prefix + "upload", new ByteArrayContent(bytes)).Result.Content.ReadAsStringAsync().Result;
            string confirm = http.PostAsync(server.Prefix + "confirm", new StringContent(upload)).Result.Content.ReadAsStringAsync().Result;
            return JsonDocument.Parse(confirm).RootElement.GetProperty("url").GetString();
        }
    }

    static GameObject Popup(Transform parent, string name, params string[] options)
    {
        // Builds Dialog/Text and one button per option under Dialog/Options, adds PopupDialog, and
        // leaves the popup inactive.
        GameObject popup = Node(parent, name);
        Node(popup.transform, "Dialog/Text", typeof(Text));
        for (int i = 0; i < options.Length; i++)
            Node(popup.transform, "Dialog/Options/" + options[i], typeof(Button));
        popup.AddComponent<PopupDialog>();
        popup.SetActive(false);
        return popup;
    }

    static Transform DynamicDialogPopup(Transform parent)
    {
        // The nodes the dynamic dialog uses are a header text, a content text, two images and a
        // single Ok button with a label.
        GameObject popup = Node(parent, "DynamicDialog");
        Node(popup.transform, "Dialog/Header/Text", typeof(Text));
        Node(popup.transform, "Dialog/Content/Text", typeof(Text));
        Node(popup.transform, "Dialog/Content/ImageField/Image", typeof(Image));
        Node(popup.transform, "Dialog/Content/ImageField/SDF", typeof(Image));
        Node(popup.transform, "Dialog/Options/Ok", typeof(Button));
        Node(popup.transform, "Dialog/Options/Ok/Text", typeof(Text));
        popup.AddComponent<PopupDialog>();
        popup.SetActive(false);
        return popup.transform;
    }

    [Fact]
    public void ShareUploadsTheRunAndSharesTheServersLink()
    {
        StartServer();
        RecordRun(BuildGameScene());

        // the run over: the game-over screen (as the HUD holds it) offers the share; its "yes" uploads the run and
        // opens the share sheet on the link (the device prints the intent)
        Transform hud = HUDManager.instance.transform;
        DynamicDialogPopup(hud);
        // The game-over screen's objects come from ScreenTests, and GoToScreen shows that screen
        // before the share button is pressed.
        Transform screen = ScreenTests.GameOverScreenObjects(HUDManager.instance);
        HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);
        EngineLoop.Step(30);
        // Console output is captured because the share sheet shows up only as a printed
        // "startActivity" line; the finally block restores the console even if the wait times out.
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            screen.Find("BottomRowButtons/Share").GetComponent<Button>().onClick.Invoke();
            // Pressing Ok on the dynamic dialog, the share's "yes", starts the upload.
            hud.Find("DynamicDialog/Dialog/Options/Ok").GetComponent<Button>().onClick.Invoke();
            StepUntil(() => printed.ToString().Contains("startActivity"));
        }
        finally
        {
            Console.SetOut(console);
        }

        // Exactly one upload reached the server, the printed intent carries a replay link, and the
        // dialog has closed.
        Assert.Equal(1, server.Count);
        Assert.Matches("android.intent.extra.TEXT=Check out my score in Faily Brakes! failybrakes://replay/r[0-9]+ ", printed.ToString());
        Assert.False(hud.Find("DynamicDialog").gameObject.activeSelf);
    }

    // The start screen's challenge overlay as the scene holds it, the item preview it renders with, the fader.
    ChallengeScreen BuildChallengeScreen()
    {
        Transform canvas = new GameObject("Canvas").transform;
        DynamicDialogPopup(canvas);
        GameObject screenObject = Node(canvas, "ChallengeScreen", typeof(CanvasGroup));
        screenObject.SetActive(false);
        // The root popup offers Decline, Watch and Challenge; image and text slots for vehicle,
        // costume, distance and theme are added below its dialog.
        Transform root = Popup(screenObject.transform, "Root", "Decline", "Watch", "Challenge").transform;
        foreach (string item in new[] { "Equipped/Vehicle", "Equipped/Costume", "Info/Theme" })
            Node(root, "Dialog/" + item + "/Image", typeof(Image));
        foreach (string item in new[] { "Equipped/Vehicle", "Equipped/Costume", "Info/Distance", "Info/Theme" })
            Node(root, "Dialog/" + item + "/Text", typeof(Text));
        Popup(screenObject.transform, "Feedback");
        ChallengeScreen screen = screenObject.AddComponent<ChallengeScreen>();

        GameObject preview = new GameObject("ItemPreview");
        // The preview system is built inactive with its camera, render position and a pool holding
        // male and female costume dolls and a vehicle; its assets are provided before it is
        // activated.
        preview.SetActive(false);
        Node(preview.transform, "Camera", typeof(Camera));
        Node(preview.transform, "RenderPosition");
        foreach (string doll in new[] { "MaleCostume", "FemaleCostume" })
        {
            Node(preview.transform, "Pool/" + doll + "/Body", typeof(MeshFilter), typeof(MeshRenderer));
            Node(preview.transform, "Pool/" + doll, typeof(PlayerCostume), typeof(CostumePreviewObject));
        }
        Node(preview.transform, "Pool/Vehicle", typeof(VehiclePreviewObject));
        UnlockTests.ProvideAssets();
        preview.AddComponent<ItemPreviewSystem>();
        preview.SetActive(true);
        new GameObject("Fader").AddComponent<Image>().gameObject.AddComponent<Fader>();

        // Registers the start screen's deep-link handlers without building a StartScreen;
        // GetUninitializedObject creates the instance without running any constructor.
        MethodInfo register = typeof(StartScreen).GetMethod("RegisterDeeplinkHandlers", BindingFlags.NonPublic | BindingFlags.Instance);
        register.Invoke(RuntimeHelpers.GetUninitializedObject(typeof(StartScreen)), null);
        // Activated last, so ChallengeScreen and its popups wake with the whole canvas in place.
        screenObject.SetActive(true);
        return screen;
    }

    static void OpenDeepLink(string link)
    {
        // The link is placed as the device intent's data, a VIEW intent is raised, and pending
        // deep links are handled at once instead of waiting for a frame.
        AndroidDevice.IntentData = link;
        Global.instance.OnNewIntent("android.intent.action.VIEW");
        DeepLinks.DoPendingDeeplinks();
    }

    [Fact]
    public void DeepLinkShowsTheChallengeThenDownloadsAndRacesIt()
    {
        StartServer();
        byte[] bytes = RecordRun(BuildGameScene()).SaveDataToMemory();
        // Read after RecordRun, while the manager still holds the recorded replay.
        float distance = BrakesReplayManager.currentReplay.distance;
        string link = Upload(bytes);

        ChallengeScreen screen = BuildChallengeScreen();
        OpenDeepLink(link);
        Transform root = screen.transform.Find("Root");
        StepUntil(() => root.gameObject.activeSelf);
        // Distance is shown rounded to a whole number of at least two digits with an "m" suffix,
        // so 29.4 becomes "29m".
        Assert.Equal(string.Format("{0:00}m", distance), root.Find("Dialog/Info/Distance/Text").GetComponent<Text>().text);
        Assert.Equal(VehicleInfoSet.instance.GetVehicle(GameData.GetVehicle()).getVehicleName(), root.Find("Dialog/Equipped/Vehicle/Text").GetComponent<Text>().text);
        Assert.False(screen.transform.Find("Feedback").gameObject.activeSelf);

        root.Find("Dialog/Options/Challenge").GetComponent<Button>().onClick.Invoke();
        // Challenge must download the whole replay, not only its header, before the ghost is set
        // for the next run.
        StepUntil(() => BrakesReplayManager.bChallengeNext);
        BrakesReplay ghost = BrakesReplayManager.ghostReplay;
        Assert.True(ghost.WasDownloaded && !ghost.IsHeaderOnly);
        Assert.Equal(distance, ghost.distance);
    }

    [Fact]
    public void DeepLinkToAnUnknownReplayEndsInTheErrorMessage()
    {
        StartServer();
        ChallengeScreen screen = BuildChallengeScreen();
        OpenDeepLink("failybrakes://replay/unknown");

        // The error dialog lives on the canvas beside the challenge screen, not inside it.
        Transform dialog = screen.transform.parent.Find("DynamicDialog");
        StepUntil(() => dialog.gameObject.activeSelf);
        Assert.Equal(Translation.Get("onlinereplays.Unknown"), dialog.Find("Dialog/Content/Text").GetComponent<Text>().text);
        // The screen stays interactable while the error shows; Ok then closes both the dialog and
        // the challenge screen.
        Assert.True(screen.GetComponent<CanvasGroup>().interactable);
        dialog.Find("Dialog/Options/Ok").GetComponent<Button>().onClick.Invoke();
        Assert.False(screen.active);
    }

    // ---------------------------------------------- DraranorHttp

    [Theory]
    [InlineData("text")]
    [InlineData("binary")]
    [InlineData("timeout")]
    public void HttpRequestEndsInItsCallback(string reply)
    {
        StartServer();
        // This listener accepts connections but never answers, which lets the timeout case run
        // without a reply.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            string uri = server.Prefix;
            if (reply == "binary")
            {
                // 4 leading bytes plus 40 zeros gives a 44-byte body. The link's id, after the
                // scheme prefix, addresses its data at <prefix><id>/data.
                string link = Upload(new byte[] { 0xFF, 0xFA, 0x17, 0xF0 }.Concat(new byte[40]).ToArray());
                uri = server.Prefix + link.Substring("failybrakes://replay/".Length) + "/data";
            }
            if (reply == "timeout")
                uri = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";

            DraranorHttp answered = null;
            // No body and no content type; the response only arrives through onResponse, which the
            // test polls via StepUntil.
            DraranorHttp request = DraranorHttp.Request("GET", uri, (byte[])null, (string)null);
            if (reply == "timeout")
                request.timeout = 1;
            request.onResponse = http => answered = http;
            StepUntil(() => answered != null);

            Assert.Same(request, answered);
            if (reply == "text")
            {
                Assert.Null(answered.errorMessage);
                // A GET on the bare prefix answers with JSON that names the upload address.
                Assert.Contains("\"upload\":\"" + server.Prefix + "upload\"", answered.text);
            }
            if (reply == "binary")
            {
                // Binary replies leave text null and deliver the 44 uploaded bytes unchanged.
                Assert.Null(answered.text);
                Assert.Equal(44, answered.bytes.Length);
                Assert.Equal(0xF017FAFFu, BitConverter.ToUInt32(answered.bytes, 0));
            }
            if (reply == "timeout")
            {
                // Against the silent port the request gives up after the timeout of 1 and reports
                // the web status RequestCanceled along with an error message.
                Assert.NotNull(answered.errorMessage);
                Assert.Equal(WebExceptionStatus.RequestCanceled, answered.webException);
            }
        }
        finally
        {
            silent.Stop();
        }
    }
}
