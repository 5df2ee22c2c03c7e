/*
 * Builds and runs one play session of the game scene, and is the shared hub that other scripts
 * read static flags and events from. On Awake it either loads save data and jumps to scene 0, or
 * applies the current theme's lighting and fog, picks spawn points (fresh from named scene
 * objects, or from the last respawn point when reviving), and spawns the chosen vehicle with its
 * driver, armor effects, missile launcher, light machine guns and, on fresh runs, the intro.
 * StartGameIntro then starts the run and either calls StartGame at once or raises onStartCutScene,
 * whose end calls StartGame back through Cutscene.onCutSceneEnded. StartGame spawns the camera,
 * places the vehicle, flips the session flags and raises onGameStarted, which a revive defers to
 * ReviveStartScreen. GoToScene tears the session down and loads the next scene after an optional
 * fade, while counted prop-collision disabling, muting and orientation tracking live in static
 * state that persists across scene loads.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Assigned only in the loaded branch of Awake; CreateGhost reads its spawnPos.
    /// </summary>
    public static GameManager instance;

    /// <summary>
    /// When true, Awake takes spawn data from RespawnPoint and creates no intro, GoToScene keeps
    /// session stats, and StartGame routes to the revive screen; StartGame clears it as its last
    /// step.
    /// </summary>
    public static bool reviving;
    /// <summary>
    /// Guards LoadSaveGame so GameData.Load runs once per process; ConfigureNextScene also reads it
    /// to detect a first run.
    /// </summary>
    private static bool gameLoaded = false;
    public static bool gameStarted = false;
    public static bool gameOver = false;
    public static bool introMode = false;
    public static bool muted = false;

    /// <summary>
    /// Raised by StartGame on non-revive starts and by OnReviveCompleted after a revive.
    /// </summary>
    public static event Action onGameStarted;
    public static event Action onPaused;
    public static event Action onUnPaused;
    public static event Action onScreenShotToggled;
    public static event Action onOrientationChanged;
    public static event Action onStartCutScene;

    private static bool delayInterstitial = false;
    public static int gamesUntilAd = 0;
    /// <summary>
    /// Accumulates UTC time measured from lastAdTime at each application pause; lastAdTime is reset
    /// on both pause and resume, so time spent in the background is not added.
    /// </summary>
    private static TimeSpan timeSinceAd = TimeSpan.Zero;
    private static DateTime lastAdTime = DateTime.UtcNow;

    [NonSerialized]
    public Transform worldRoot;

    public GameObject worldBuilder;

    public float steeringSensitivity = 3f;

    [NonSerialized]
    public Vehicle playerVehicle;

    public GameObject armorEffectsPrefab;
    public GameObject missileLauncherPrefab;
    public GameObject LMGPrefab;

    public GameObject cameraManagerPrefab;

    public GameObject UIVehiclePrefab;
    private GameObject currentUICar;
    public GameObject currentUIVehicleRoot;

    private IntroController intro;

    [NonSerialized]
    public ScreenOrientation orientation;

    [NonSerialized]
    public bool vrMode;

    [NonSerialized]
    public bool paused;

    [NonSerialized]
    public bool screenshotMode;

    /// <summary>
    /// Frame rate saved by MuteGame and restored by UnmuteGame.
    /// </summary>
    private static int unmutedFrameRate;

    private Vector3 cameraSpawnPos;
    private Quaternion cameraSpawnRot;
    public Vector3 spawnPos;
    public Vector3 startPos;
    public Quaternion startRot;
    /// <summary>
    /// Number of outstanding requests to disable prop collisions; vehicle and hamster-ball layers
    /// ignore the destructible layer while it is above zero. Example: two disables give 2, one
    /// enable gives 1 and collisions stay off, the second enable gives 0 and turns them back on.
    /// </summary>
    private static int collisionDisableCount = 0;

    private Vector2 screenResolution;
    /// <summary>
    /// Lets UnmuteGame leave time paused if it was already paused when muting started.
    /// </summary>
    private static bool bPausedBeforeMute = false;

    [NonSerialized]
    public float bestDistanceAtStart;

    private static int vehicleLayer;
    private static int hamsterLayer;
    private static int destructibleLayer;

    /// <summary>
    /// Build indices used by GoToScene and its wrappers; Awake loads index 0 when save data is not
    /// loaded yet.
    /// </summary>
    private const int MAIN_SCENE = 1;
    private const int BRIDGE_SCENE = 2;
    private const int VEHICLE_SCENE = 3;
    private const int COSTUME_SCENE = 4;

    public static void DelayInterstitialAd()
    {
        delayInterstitial = true;
    }

    /// <summary>
    /// A brand new save starts gamesUntilAd at 3; later calls do nothing once gameLoaded is set.
    /// </summary>
    public static void LoadSaveGame()
    {
        if (!gameLoaded)
        {
            GameData.Load();

            if (GameData.IsNewSaveGame())
            {
                gamesUntilAd = 3;
            }

            gameLoaded = true;
        }
    }

    void Awake() {
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        hamsterLayer = LayerMask.NameToLayer("HamsterBall");
        destructibleLayer = LayerMask.NameToLayer("Destructible");
        // The count is static and survives scene loads, so it and the vehicle/destructible
        // collision flag are put back to their enabled state for each new scene.
        collisionDisableCount = 0;

        Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, false);

        // Without loaded save data nothing else is set up here: the save is loaded and scene 0 is
        // loaded, and instance is left unassigned.
        if (!GameData.IsLoaded())
        {
            LoadSaveGame();
            SceneManager.LoadScene(0);
        }
        else
        {
            gameStarted = false;
            gameOver = false;
            introMode = true;
            instance = this;
            // This value is what MuteGame saves and UnmuteGame restores.
            Application.targetFrameRate = 60;
            QualitySettings.shadowDistance = 20;

            SkyboxRenderer.ApplySkybox();

            ThemeInfo theme = ThemeInfo.current;
            RenderSettings.fogColor = theme.fogColor;
            RenderSettings.fogStartDistance = theme.fogStart;
            RenderSettings.fogEndDistance = theme.fogEnd;
            theme.ApplyAmbientLightSettings();

            if (theme.overrideLighting)
            {
                // MainLight must be a sibling of this object under the same parent.
                var mainLight = transform.parent.Find("MainLight");

                mainLight.localEulerAngles = theme.lightRotation;
                var lightComponent = mainLight.GetComponent<Light>();
                lightComponent.color = theme.lightColor;
                lightComponent.intensity = theme.lightIntensity;
            }

            Shader.SetGlobalColor("globalColor", Color.white);

            worldRoot = GameObject.Find("WorldRoot").transform;
            // Fresh run: spawn, start and camera positions come straight from named objects in the
            // scene.
            if (!reviving)
            {
                // Get transforms
                Transform carSpawnPos = GameObject.Find("CarSpawnPoint").transform;
                Transform startPosition = GameObject.Find("StartPosition").transform;
                Transform cameraPosition = GameObject.Find("CameraSpawnPosition").transform;

                // Set our spawn points
                spawnPos = carSpawnPos.position;
                startPos = startPosition.position;
                startRot = startPosition.rotation;
                cameraSpawnPos = cameraPosition.position;
                cameraSpawnRot = cameraPosition.rotation;
            }
            else
            {
                // Revive: both spawn and start points become the last respawn position. The camera
                // offset is the local position of CameraSpawnPosition added without rotating it by
                // startRot, e.g. start (100,0,50) plus local (0,3,-6) gives (100,3,44); only the
                // rotation is combined with startRot.
                spawnPos = startPos = RespawnPoint.GetLastPosition();
                startRot = RespawnPoint.GetLastRotation();
                Transform cameraPosition = GameObject.Find("CameraSpawnPosition").transform;
                cameraSpawnPos = startPos + cameraPosition.localPosition;
                cameraSpawnRot = startRot * cameraPosition.localRotation;
            }

            // A pending replay dictates the vehicle; an id outside the info table falls back to
            // vehicle 0, and the driver id below is checked the same way.
            int vehicleID = BrakesReplayManager.bReplayNext ? BrakesReplayManager.currentReplay.vehicleID : GameData.GetVehicle();
            // Validate
            if (vehicleID < 0 || vehicleID >= VehicleInfoSet.instance.data.Length)
            {
                vehicleID = 0;
            }

            GameObject vehicleObj = Resources.Load<GameObject>(VehicleInfoSet.instance.data[vehicleID].GetPrefabPath());

            // Spawned one unit ahead of spawnPos on world Z; StartGame later moves it to spawnPos
            // and then on to the start pose.
            GameObject vehicle = Instantiate(vehicleObj, spawnPos + new Vector3(0, 0, 1), Quaternion.identity);
            playerVehicle = vehicle.GetComponent<Vehicle>();
            playerVehicle.vehicleInfo = VehicleInfoSet.instance.data[vehicleID];

            int driverID = BrakesReplayManager.bReplayNext ? BrakesReplayManager.currentReplay.driverID : GameData.GetDriver();

            if ( driverID < 0 || driverID >= DriverInfoSet.instance.data.Length ) {
                driverID = 0;
            }
            playerVehicle.SetDriverIndex( driverID );

            playerVehicle.rBody.isKinematic = false;

            // ARMOR EFFECTS
            Transform armorMount = playerVehicle.transform.Find("Body/Mesh/Body");
            GameObject armorEffects = Instantiate(armorEffectsPrefab, armorMount.position, armorMount.rotation);
            armorEffects.GetComponent<ArmorEffectsController>().SetScale(armorMount);

            // MISSILE LAUNCHER
            Transform launchMount = playerVehicle.transform.Find("Body/Weapons/Launcher_Ref");
            GameObject launcher = Instantiate(missileLauncherPrefab, launchMount.position, launchMount.rotation);
            launcher.transform.parent = launchMount;

            // LMG
            Transform lmgMount = playerVehicle.transform.Find("Body/Weapons/LMG_Ref");
            GameObject lmg = Instantiate(LMGPrefab, lmgMount.transform.position, lmgMount.transform.rotation);
            // GetComponentsInChildren includes lmgMount itself, so it is skipped and a gun is
            // attached to every other descendant transform as a barrel mount.
            var barrelMounts = lmgMount.GetComponentsInChildren<Transform>();
            foreach (Transform barrelMount in barrelMounts)
            {
                if (barrelMount != lmgMount)
                {
                    lmg.GetComponent<LightMachineGuns>().AttachGunToMount(barrelMount);
                }
            }

            lmg.transform.parent = lmgMount.transform;


            // The intro exists only on fresh runs; StartGame hides it when present.
            if (!reviving)
            {
                GameObject introObj = Resources.Load<GameObject>(Global.ResourceRoot + "/Intro");
                intro = Instantiate(introObj, spawnPos, Quaternion.identity).GetComponent<IntroController>();
                intro.transform.parent = worldRoot;
                intro.vehicle = playerVehicle;
            }

            screenResolution = new Vector2(Screen.width, Screen.height);

            // Forced so onOrientationChanged fires once at startup even though screenResolution
            // was just filled in.
            CheckOrientation(true);

            // Snapshot of the best distance before this run can raise it.
            bestDistanceAtStart = GameData.GetTravelledDistanceMax();

            CrashEffect.LoadInstances();
        }
    }

    void OnEnable()
    {
        // StartGame also runs when a cutscene ends, which is how the cutscene path raised by
        // StartGameIntro continues.
        Cutscene.onCutSceneEnded += StartGame;
        ReviveStartScreen.onCompleted += OnReviveCompleted;
    }

    void OnDisable()
    {
        Cutscene.onCutSceneEnded -= StartGame;
        ReviveStartScreen.onCompleted -= OnReviveCompleted;
    }

    void Start() {
        Time.timeScale = 1f;
    }

    void OnApplicationQuit()
    {
        GameData.Save();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // Background time is not counted: the interval up to this pause is added, and on
            // resume the clock restarts from now.
            var now = DateTime.UtcNow;
            timeSinceAd += now.Subtract(lastAdTime);

            lastAdTime = now;
        }
        else
        {
            lastAdTime = DateTime.UtcNow;
        }

        // Disable actions (like pausing) while replay manager checking.
        if (ReplayManager.IsStarting())
        {
            return;
        }

        // Pause toggles the paused flag, and it is only called when going to the background while
        // the HUD shows the game screen.
        if ( pauseStatus && HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.Game ) {
            Pause();
        }
    }

    public static bool GetPropCollisionsEnabled()
    {
        return collisionDisableCount == 0;
    }

    /// <summary>
    /// Layer collisions change only on the transitions between 0 and 1, so nested disable/enable
    /// pairs from several callers keep collisions off until the last enable.
    /// </summary>
    public static void SetPropCollisionsEnabled(bool enable)
    {
        if (enable)
        {
            collisionDisableCount--;
            
            if (collisionDisableCount == 0)
            {
                Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, false);
                Physics.IgnoreLayerCollision(hamsterLayer, destructibleLayer, false);
            }
        }
        else
        {
            collisionDisableCount++;

            if (collisionDisableCount == 1)
            {
                Physics.IgnoreLayerCollision(vehicleLayer, destructibleLayer, true);
                Physics.IgnoreLayerCollision(hamsterLayer, destructibleLayer, true);
            }
        }
    }

    /// <summary>
    /// Builds a display copy of a vehicle: every mesh object is moved to the UI layer and the body
    /// is made kinematic so physics does not move it. Each call creates a new root, and only the
    /// latest one is tracked for HideUIVehicle.
    /// </summary>
    public void CreatUIVehicle(int carIndex, bool showCrate) {
        currentUIVehicleRoot = Instantiate(UIVehiclePrefab, transform.position, transform.rotation);
        var uiVehicleMount = currentUIVehicleRoot.transform.Find("VehicleRoot");

        GameObject vehicleObj = Resources.Load<GameObject>(VehicleInfoSet.instance.data[carIndex].GetPrefabPath());
        currentUICar = Instantiate(vehicleObj, uiVehicleMount.position, uiVehicleMount.rotation);
        currentUICar.transform.parent = uiVehicleMount;

        var meshes = currentUICar.GetComponentsInChildren<MeshRenderer>();
        int newLayer = LayerMask.NameToLayer("UI");
        for ( int i = 0; i < meshes.Length; i++ ) {
            meshes[i].gameObject.layer = newLayer;
        }

        currentUICar.GetComponent<Vehicle>().rBody.isKinematic = true;

        if (showCrate) {
            uiVehicleMount.Find("CarCrate").gameObject.SetActive(true);
        }
    }

    public void HideUIVehicle() {
        if ( currentUIVehicleRoot ) {
            currentUIVehicleRoot.SetActive(false);
        }
    }



    /// <summary>
    /// Starts the run and the world build around the driver's main body before deciding how the
    /// game begins.
    /// </summary>
    public void StartGameIntro() {
        var mainBody = playerVehicle.myDriver.mainBody.transform;

        BrakesReplayManager.StartRun();

        playerVehicle.abilityManager.SetupAbilities();
        worldBuilder.GetComponent<WorldBuilder>().StartBuild(mainBody);

        // Skips the cutscene on quick restart or when nothing listens to onStartCutScene;
        // otherwise StartGame runs later from Cutscene.onCutSceneEnded.
        if (StartScreen.quickRestart || GameManager.onStartCutScene == null)
        {
            AudioManager.instance.StartMusic(0.0f);
            StartGame();
        }
        else
        {
            onStartCutScene();
        }
    }

    public void StartGame() {
        Transform camTarget = playerVehicle.transform.Find("Body/CamTarget");
        playerVehicle.camTarget = camTarget;
        Transform cockpitPos = playerVehicle.transform.Find("Body/CockpitCameraPosition");
        // A fresh camera manager is created for each start and aimed at the vehicle's CamTarget,
        // with the cockpit position available for its cockpit view.
        GameObject cameraManagerObj = Instantiate(cameraManagerPrefab, cameraSpawnPos, cameraSpawnRot);

        CameraManager cameraManager = cameraManagerObj.GetComponent<CameraManager>();

        cameraManager.myVehicle = playerVehicle;
        cameraManager.target = camTarget;
        cameraManager.cockpitPosition = cockpitPos;

        cameraManager.transform.position = cameraSpawnPos;
        cameraManager.transform.rotation = cameraSpawnRot;

        if (intro != null) {
            intro.gameObject.SetActive(false);
        }

        playerVehicle.GameStarted();
        // The vehicle is first snapped to spawnPos and then moved to the start pose, and given an
        // initial velocity of startVelocity along this object's forward direction.
        playerVehicle.transform.position = spawnPos;
        playerVehicle.MoveVehicle(startPos, startRot);
        playerVehicle.rBody.velocity = (transform.forward * playerVehicle.startVelocity);

        introMode = false;
        gameStarted = true;
        RespawnPoint.ResetRespawn();

        // On revive the revive screen takes over, and onGameStarted waits for OnReviveCompleted
        // instead of firing below.
        if (reviving)
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.ReviveStart);
        }

        if (PlayerPrefs.GetInt("RecordReplay", 0) != 0)
        {
            ReplayManager.StartRecording(false);
        }

        if ( !reviving && onGameStarted != null) {
            onGameStarted();
        }

        if (!reviving && !BrakesReplayManager.PlayingReplay())
        {
            DraranorCompass.StartRound();
        }

        // Cleared last so every check above still sees the revive state.
        reviving = false;
    }

    void OnReviveCompleted()
    {
        if (onGameStarted != null)
        {
            onGameStarted();
        }
    }

    /// <summary>
    /// Maps four specific vehicle ids to a fixed theme index; -1 means the vehicle forces no theme.
    /// </summary>
    public static int GetThemeOverrideForVehicle(int vehicleID)
    {
        switch (vehicleID)
        {
            case 90:
                return 6;

            case 110:
                return 0;

            case 116:
                return 8;

            case 95:
                return 7;
        }

        return -1;
    }

    /// <summary>
    /// Theme precedence: a replay ghost's theme wins outright, then a change in the vehicle's
    /// forced theme, then, for a new level without a saved preference, the first-run or random
    /// theme.
    /// </summary>
    public static void ConfigureNextScene(bool asNewLevel)
    {
        // Use the replay theme?
        if (BrakesReplayManager.GetThemeForGhost() >= 0)
        {
            ThemeInfo.SetTheme(BrakesReplayManager.GetThemeForGhost());
            return;
        }

        var themeOverride = GetThemeOverrideForVehicle(GameData.GetVehicle());

        // Override for specific vehicles
        if (themeOverride != ThemeInfo.themeOverride)
        {
            ThemeInfo.themeOverride = themeOverride;

            if (themeOverride >= 0)
            {
                ThemeInfo.SetTheme(themeOverride);
            }
            else
            {
                // Reset to last played manually
                if (ThemeInfo.GetThemePreference() != -1)
                {
                    ThemeInfo.SetTheme(ThemeInfo.GetThemePreference());
                }
                else
                {
                    ThemeInfo.SetRandomTheme();
                }
            }
        }

        // Didn't set (because vehicle not overridden), or force a set on new level
        if (asNewLevel && ThemeInfo.GetThemePreference() == -1)
        {
            // Set first theme on first run
            if (!gameLoaded && GameData.IsNewSaveGame())
            {
                ThemeInfo.SetTheme(0);
            }
            else
            {
                ThemeInfo.SetRandomTheme();
            }
        }
    }

    public void GoToScene(int scene, bool noAd = false, bool changeTheme = true, bool noFade = false)
    {
        // Session stats survive into a revive so that run continues.
        if (!reviving)
        {
            GameData.ResetSessionStats();
        }

        paused = false;
        gameStarted = false;

        Time.timeScale = 1.0f;

        BrakesReplayManager.NotifyOnGameEnd();
        ReplayManager.Discard();

        // Runs after the fade completes, or at once when fading is skipped or no Fader exists.
        System.Action load = () =>
        {
            ConfigureNextScene(changeTheme);

            int nextTheme = ThemeInfo.currentIndex;

            WorldBuilder.instance.CleanUpScene();

            // On devices with 512 MB or less, theme assets are unloaded before the load; with more
            // memory the next theme's skybox is loaded ahead of the scene.
            if (SystemInfo.systemMemorySize <= 512)
            {
                SkyboxRenderer.Unload(nextTheme);
                WorldBuilder.ThemeTearDown();
                WorldBuilder.UnloadSectionMeshes(ThemeInfo.currentIndex);
            }
            else
            {
                SkyboxRenderer.LoadFromResources(nextTheme);
            }

            SceneManager.LoadScene(scene);
        };

        if (!noFade && Fader.instance != null)
        {
            Fader.instance.FadeOut(0.15f, true, load);
        }
        else
        {
            load();
        }
    }


    public void Restart(bool noAd = false, bool changeTheme = true, bool noFade = false) {
        GoToScene(BRIDGE_SCENE, noAd, changeTheme, noFade);
    }

    public void LoadVehicleSelectionScene(bool changeTheme = true, bool noFade = false)
    {
        GoToScene(VEHICLE_SCENE, true, changeTheme, noFade);
    }

    public void LoadCostumeSelectionScene(bool changeTheme = true)
    {
        GoToScene(COSTUME_SCENE, true, changeTheme);
    }

    /// <summary>
    /// Toggles; exactly one of onPaused or onUnPaused fires per call according to the new state.
    /// </summary>
    public void Pause() {
        paused = !paused;
        if ( paused && onPaused != null ) {
            onPaused();
        }
        if ( !paused && onUnPaused != null ) {
            onUnPaused();
        }
    }

    public void ScreenshotMode() {
        screenshotMode = !screenshotMode;
        if (onScreenShotToggled != null) {
            onScreenShotToggled();
        }
    }


    /// <summary>
    /// Idempotent: a second call returns early so the saved frame rate and pause state are not
    /// overwritten with the muted values.
    /// </summary>
    public static void MuteGame() {
        if ( muted ) {
            return;
        }

        muted = true;

        unmutedFrameRate = Application.targetFrameRate;

        bPausedBeforeMute = TimeScaleController.instance.isPaused();
        TimeScaleController.instance.Pause();

        // Throttled to 10 frames per second with all audio silenced while muted.
        Application.targetFrameRate = 10;
        AudioListener.volume = 0.0f;
    }

    public static void UnmuteGame()
    {
        if (!muted)
        {
            return;
        }

        muted = false;

        // Time resumes only if the game was not already paused before muting.
        if (!bPausedBeforeMute)
        {
            TimeScaleController.instance.UnPause();
        }

        Application.targetFrameRate = unmutedFrameRate;
        // Volume is restored only when sound is enabled in settings.
        if ( AudioManager.instance.IsSoundEnabled() ) {
            AudioListener.volume = 1.0f;
        }
    }


    /// <summary>
    /// Runs every frame from Update. Example: a 1080x1920 screen rotated to 1920x1080 changes the
    /// resolution, becomes Landscape and raises onOrientationChanged.
    /// </summary>
    void CheckOrientation(bool forceUpdate) {
        if (forceUpdate || screenResolution.x != Screen.width || screenResolution.y != Screen.height) {
            ScreenOrientation oldOrientation = orientation;

            Vector2 previousResolution = new Vector2(screenResolution.x, screenResolution.y);

            screenResolution = new Vector2(Screen.width, Screen.height);

            // Any resolution change counts as forced, so whenever this block is entered the event
            // fires, not only when the orientation flips.
            if ( previousResolution != screenResolution) {
                forceUpdate = true;
            }
            orientation = screenResolution.x > screenResolution.y ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
            if ( forceUpdate || orientation != oldOrientation ) {
                if ( onOrientationChanged != null ) {
                    onOrientationChanged();
                }
            }
        }
    }

    void Update() {
        CheckOrientation(false);
    }

    /// <summary>
    /// Spawns the prefab at the current instance's spawnPos.
    /// </summary>
    public GameObject CreateGhost(UnityEngine.Object prefab) {
        return (GameObject)Instantiate(prefab, instance.spawnPos, Quaternion.identity);
    }
}
