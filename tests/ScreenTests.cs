/*
 * Builds small scene hierarchies by hand, using the child names the UI code looks up, and drives
 * them frame by frame with EngineLoop.Step. A scripted Input holds held keys, pressed keys, axes
 * and joystick names. Child, Dialog, Stub and At create the objects. MainScene assembles the
 * managers, fader and HUD shared by the game-over, revive and pause tests, and
 * GameOverScreenObjects fills in the game-over screen before its component is added. Dispose
 * clears input and the static flags some tests set, so they don't reach the next test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Popups, the notification area, the gamepad (J25, J29) and the game-over, pause and revive flow (J5-J7).
public class ScreenTests : GameTest
{
    public override void Dispose()
    {
        // These Input collections and flags are static and would otherwise stay set for the
        // following test.
        Input.KeysHeld.Clear();
        Input.KeysDown.Clear();
        Input.Axes.Clear();
        Input.JoystickNames = new string[0];
        Gamepad.bListenForDraranorSecretCode = false;
        GameManager.reviving = StartScreen.quickRestart = false;
        base.Dispose();
    }

    static GameObject Child(Transform parent, string name, params Type[] components)
    {
        // Creates the object with its components and hangs it under parent.
        var go = new GameObject(name, components);
        go.transform.SetParent(parent);
        return go;
    }

    // A popup as the prefabs lay it out: Dialog/Header, Dialog/Content (text, image field), Dialog/Options/<buttons>.
    static GameObject Dialog<T>(Transform parent, string name, params string[] options) where T : PopupDialog
    {
        var root = new GameObject(name);
        // The root stays inactive while T and the children are added. Unity runs Awake only on
        // activation, so T wakes with the whole layout in place.
        root.SetActive(false);
        if (parent != null) root.transform.SetParent(parent);
        root.AddComponent<T>();
        var dialog = Child(root.transform, "Dialog").transform;
        Child(Child(dialog, "Header").transform, "Text", typeof(Text));
        var content = Child(dialog, "Content").transform;
        Child(content, "Text", typeof(Text));
        var imageField = Child(content, "ImageField").transform;
        Child(imageField, "Image", typeof(Image));
        Child(imageField, "SDF", typeof(Image));
        var optionRoot = Child(dialog, "Options").transform;
        foreach (string option in options)
            Child(Child(optionRoot, option, typeof(Button)).transform, "Text", typeof(Text));
        return root;
    }

    static Button Option(GameObject dialog, string name)
    {
        // Looks the button up by the same path the layout above creates.
        return dialog.transform.Find("Dialog/Options/" + name).GetComponent<Button>();
    }

    // ---- popups

    [Fact]
    public void TimedPopupTimesOut()
    {
        var root = Dialog<TimedPopupDialog>(null, "ReviveDialog", "Confirm", "Dismiss");
        var dialog = new TimedDynamicDialog(root.transform);
        var results = new List<int>();

        // A 1f timeout: still open after 50 steps, closed after 70, with Timeout delivered exactly
        // once.
        dialog.Show("Revive", "Carry on?", null, false, results.Add, 1f, "Yes", "No");
        EngineLoop.Step(50);
        Assert.True(dialog.active);
        Assert.Empty(results);
        EngineLoop.Step(20);

        Assert.False(dialog.active);
        Assert.Equal(new[] { MessageResult.Timeout }, results);
    }

    [Theory]
    [InlineData("Confirm", MessageResult.Confirm)]
    [InlineData("Dismiss", MessageResult.Dismiss)]
    public void TimedPopupOptionGivesItsResultOnce(string option, int expected)
    {
        var root = Dialog<TimedPopupDialog>(null, "ReviveDialog", "Confirm", "Dismiss");
        var dialog = new TimedDynamicDialog(root.transform);
        var results = new List<int>();
        dialog.Show("Revive", "Carry on?", null, false, results.Add, 10f, "Yes", "No");

        Option(root, option).onClick.Invoke();
        // 700 steps run well past the 10f timeout (70 covered 1f above). A second, Timeout result
        // would appear if the click had not stopped the timer.
        EngineLoop.Step(700);

        Assert.False(dialog.active);
        Assert.Equal(new[] { expected }, results);
    }

    [Fact]
    public void MessagePopupRunsTheChosenButtonAndAbortsOnBack()
    {
        var root = Dialog<PopupDialog>(null, "NotificationDialog", "A", "B");
        var dialog = new DynamicDialog(root.transform);
        var log = new List<string>();
        var popup = new DraranorMessages.Popup();
        // Parse supplies header, body and two button labels. The actions are attached afterwards,
        // one per button in order.
        popup.Parse("{\"head\":\"News\",\"body\":\"Hello\",\"buttons\":[{\"label\":\"Yes\"},{\"label\":\"No\"}]}");
        popup.buttonActions = new Action[] { () => log.Add("yes"), () => log.Add("no") };
        popup.onAbort = () => log.Add("abort");
        popup.onClose = () => log.Add("close");

        // Expected log: button B runs "no" then onClose. Back on the second showing runs onAbort
        // then onClose. The final Dismiss adds nothing because the dialog is already closed.
        dialog.Show(popup);
        Option(root, "B").onClick.Invoke();
        dialog.Show(popup);
        // Escape is in KeysDown for one step only, like a single-frame key press.
        Input.KeysDown.Add(KeyCode.Escape);
        EngineLoop.Step();
        Input.KeysDown.Clear();
        dialog.Dismiss();

        Assert.False(dialog.active);
        Assert.Equal(new[] { "no", "close", "abort", "close" }, log);
    }

    [Fact]
    public void AFadeInWithoutSoundLeavesTheVolumeOn()
    {
        new GameObject("Global", typeof(Global));
        var fader = new GameObject("Fader", typeof(Image), typeof(Fader)).GetComponent<Fader>();
        AudioListener.volume = 1f;
        bool done = false;
        // The second argument false asks for a fade without sound; the volume must stay at 1.
        fader.FadeIn(0.2f, false, () => done = true);
        StepUntil(() => done);
        Assert.True(done);
        Assert.Equal(1f, AudioListener.volume);
    }

    // ---- J25: notifications

    static NotificationStub Stub(Transform parent, string name)
    {
        // A stub as NotificationStub expects it: a Root button holding an image, an SDF image, two
        // texts and a Close button.
        var go = Child(parent, name, typeof(Animator), typeof(RectTransform));
        var root = Child(go.transform, "Root", typeof(Button)).transform;
        Child(root, "Image", typeof(Image));
        Child(root, "SDFImage", typeof(SdfImage));
        Child(root, "Text", typeof(Text));
        Child(root, "TapText", typeof(Text));
        Child(root, "Close", typeof(Button));
        return go.AddComponent<NotificationStub>();
    }

    [Fact]
    public void CodedNotificationIsListedTappedAndAnotherClosed()
    {
        // The null check covers GetNotifications returning nothing at all.
        foreach (var left in DraranorMessages.GetNotifications() ?? new DraranorMessages.Notification[0])
            DraranorMessages.RemoveNotification(left.id); // a fresh player has none
        var canvas = new GameObject("Canvas");
        var hud = Child(canvas.transform, "HUD");
        Child(hud.transform, "StartScreen");
        hud.AddComponent<HUDManager>();
        var popupRoot = Dialog<PopupDialog>(canvas.transform, "DynamicDialog", "Okay", "Cancel");
        var area = Child(canvas.transform, "NotificationArea", typeof(Animator));
        // The area stays inactive until both stubs and NotificationArea exist, and until
        // BrakesGlobal.Create has run.
        area.SetActive(false);
        var stubRoot = Child(area.transform, "Root").transform;
        NotificationStub first = Stub(stubRoot, "Stub0"), second = Stub(stubRoot, "Stub1");
        area.AddComponent<NotificationArea>();
        new GameObject("EventSystem", typeof(EventSystem));

        BrakesGlobal.Create();
        area.SetActive(true);
        EngineLoop.Step();

        Assert.True(first.gameObject.activeSelf);
        Assert.Equal("PLAY_SKATER", first.notification.id);
        // The coded notification shows no close button; tapping it opens the popup, and Okay opens
        // its store link.
        Assert.False(first.transform.Find("Root/Close").gameObject.activeSelf);
        first.transform.Find("Root").GetComponent<Button>().onClick.Invoke();
        Assert.True(popupRoot.activeSelf);
        Option(popupRoot, "Okay").onClick.Invoke();
        Assert.Contains("https://play.google.com/store/apps/details?id=com.spungegames.failyskater", Application.OpenedUrls);

        var note = new DraranorMessages.Notification { id = "NEWS", title = "News" };
        // Adding a notification fills the free second stub at once, without a frame step.
        DraranorMessages.AddNotification(note);
        Assert.Same(note, second.notification);
        // Close clears that stub and removes the notification from the stored list, while the
        // first stub keeps its own.
        second.transform.Find("Root/Close").GetComponent<Button>().onClick.Invoke();

        Assert.Null(second.notification);
        Assert.DoesNotContain(DraranorMessages.GetNotifications(), n => n.id == "NEWS");
        Assert.Equal("PLAY_SKATER", first.notification.id);
    }

    // ---- J29: gamepad

    static Button NavButton(string name, float y)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        // Navigation goes by position, so the y value decides which button counts as above the
        // other.
        go.transform.position = new Vector3(0f, y, 0f);
        return go.GetComponent<Button>();
    }

    [Fact]
    public void GamepadMovesTheSelectionAndSubmits()
    {
        new GameObject("EventSystem", typeof(EventSystem), typeof(DraranorStandaloneInputModule));
        new GameObject("Global", typeof(Global));
        Gamepad.Create();
        Button top = NavButton("Top", 100f), bottom = NavButton("Bottom", 0f);
        int pressed = 0;
        bottom.onClick.AddListener(() => pressed++);
        Gamepad.SetFirstButtonForNavigation(top);
        // A known pad name makes Gamepad read the joystick axes.
        Input.JoystickNames = new[] { "NVIDIA Corporation NVIDIA Controller v01" };

        Input.Axes["Y axis"] = 1f; // this pad reports the stick pushed down as positive
        // Three steps are enough for the held stick to move the selection from Top down to Bottom.
        EngineLoop.Step(3);
        Assert.Same(bottom.gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(0, pressed);

        Input.Axes["Y axis"] = 0f;
        // Button 0 is held, and counted as pressed for one step only, then released; the click
        // must fire once and the selection must stay put.
        Input.KeysHeld.Add(KeyCode.JoystickButton0);
        Input.KeysDown.Add(KeyCode.JoystickButton0);
        EngineLoop.Step();
        Input.KeysDown.Clear();
        EngineLoop.Step();

        Assert.Equal(1, pressed);
        Assert.Same(bottom.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void TheInputModuleWithNoPadKeysSetMovesOnItsAxes()
    {
        var events = new GameObject("EventSystem", typeof(EventSystem));
        events.SetActive(false);
        events.AddComponent<DraranorStandaloneInputModule>().navigationPad = new KeyCode[0]; // as the editor saves an unset list
        // Activating after the empty list is set means the module starts with that list.
        events.SetActive(true);
        Button top = NavButton("Top", 100f), bottom = NavButton("Bottom", 0f);
        top.Select();

        // With no pad keys, the module falls back to its Vertical axis; -1 moves down from Top to
        // Bottom.
        Input.Axes["Vertical"] = -1f;
        EngineLoop.Step();

        Assert.Same(bottom.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void ButtonsOfARowAtTheSamePlaceAreLinkedInTheirOrder()
    {
        // Left and Middle share one position and Right sits at x 100, so only the array order can
        // separate Left from Middle.
        Button left = NavButton("Left", 0f), middle = NavButton("Middle", 0f), right = NavButton("Right", 0f);
        right.transform.position = new Vector3(100f, 0f, 0f);

        Gamepad.LinkButtonsHorizontally(new[] { left, middle, right });

        Assert.Same(middle, left.navigation.selectOnRight);
        Assert.Same(left, middle.navigation.selectOnLeft);
        Assert.Same(right, middle.navigation.selectOnRight);
    }

    [Fact]
    public void KonamiCodeOnTheGamepadFiresOnceAfterASlip()
    {
        new GameObject("EventSystem", typeof(EventSystem), typeof(DraranorStandaloneInputModule));
        new GameObject("Global", typeof(Global));
        Gamepad.Create();
        // Dispose turns this listening flag off again.
        Gamepad.bListenForDraranorSecretCode = true;
        Input.JoystickNames = new[] { "NVIDIA Corporation NVIDIA Controller v01" };
        int fired = 0;
        Action onCode = () => fired++;
        Gamepad.OnDraranorSecretCodeCode += onCode;
        // a scroll view selected by a click, as DraranorScrollRect selects itself: not a button
        var scroll = new GameObject("Scroll", typeof(RectTransform), typeof(DraranorScrollRect));
        ExecuteEvents.Execute(scroll, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        // A non-button holds the selection; the code must still read the moves.
        Assert.Same(scroll, EventSystem.current.currentSelectedGameObject);
        try
        {
            // up, left (a slip), then up up down down left right left right
            foreach (char move in "UL" + "UUDDLRLR")
            {
                // On this pad, up is a negative Y. Each move is held for one step and released for
                // the next, so each counts as a separate input.
                Input.Axes["X axis"] = move == 'L' ? -1f : move == 'R' ? 1f : 0f;
                Input.Axes["Y axis"] = move == 'U' ? -1f : move == 'D' ? 1f : 0f;
                EngineLoop.Step();
                Input.Axes["X axis"] = Input.Axes["Y axis"] = 0f;
                EngineLoop.Step();
            }
        }
        finally { Gamepad.OnDraranorSecretCodeCode -= onCode; }

        // The opening "U L" breaks off the sequence; the full run after it must fire exactly once.
        Assert.Equal(1, fired);
    }

    // ---- J5-J7: game over, revive, pause

    // The object at a path under root (made as needed), with the given components.
    static GameObject At(Transform root, string path, params Type[] components)
    {
        // Missing path parts are created and existing ones reused, and components are added only
        // if absent, so calls on shared paths build one tree.
        Transform t = root;
        foreach (string part in path.Split('/'))
            t = t.Find(part) ?? Child(t, part).transform;
        foreach (Type type in components)
            if (t.GetComponent(type) == null) t.gameObject.AddComponent(type);
        return t.gameObject;
    }

    static void StepUntil(Func<bool> done)
    {
        // Gives up after 60 steps; the caller asserts afterwards.
        for (int i = 0; i < 60 && !done(); i++) EngineLoop.Step();
    }

    static Button Tap(Transform root, string path)
    {
        // Invokes onClick directly, without going through the event system.
        var button = root.Find(path).GetComponent<Button>();
        button.onClick.Invoke();
        return button;
    }

    // What the main scene holds for a run's end: the global managers, the game manager with the player's vehicle,
    // the fader, and the HUD with the screens a test names (inactive until the HUD goes to them).
    static HUDManager MainScene(params string[] screenNames)
    {
        new GameObject("EventSystem", typeof(EventSystem));
        BrakesGlobal.Create();
        GameManager.LoadSaveGame();
        var managerObject = new GameObject("GameManager");
        // The manager, vehicle and world builder stay inactive, so their Awake and Update never
        // run. The static instances are set by hand.
        managerObject.SetActive(false);
        GameManager.instance = managerObject.AddComponent<GameManager>();
        var vehicleObject = new GameObject("Vehicle");
        vehicleObject.SetActive(false);
        GameManager.instance.playerVehicle = vehicleObject.AddComponent<Vehicle>();
        var worldObject = new GameObject("WorldBuilder");
        worldObject.SetActive(false);
        WorldBuilder.instance = worldObject.AddComponent<WorldBuilder>();
        new GameObject("TimeScaleController", typeof(TimeScaleController));

        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        At(canvas, "Fader", typeof(Image), typeof(Fader));
        var blinger = Child(canvas, "Blinger").AddComponent<CoinBlinger>();
        blinger.blingCoin = new GameObject("BlingCoin", typeof(BlingCoin));
        // The inactive coin is only a template to copy; linear curves give the coin a simple path.
        blinger.blingCoin.SetActive(false);
        blinger.motionCurveA = blinger.motionCurveB = AnimationCurve.Linear(0, 0, 1, 1);
        var hud = Child(canvas, "HUD");
        // The HUD stays inactive until its screens and dialog exist. StartScreen and GameScreen
        // start active; the screens a test names start inactive.
        hud.SetActive(false);
        foreach (string name in new[] { "StartScreen", "GameScreen" })
            Child(hud.transform, name);
        foreach (string name in screenNames)
            Child(hud.transform, name).SetActive(false);
        Dialog<PopupDialog>(hud.transform, "DynamicDialog", "Okay", "Cancel");
        var manager = hud.AddComponent<HUDManager>();
        hud.SetActive(true);
        // One step lets HUDManager start before the run's Game screen is selected.
        EngineLoop.Step();
        manager.GoToScreen(HUDManager.Screen.Game);
        return manager;
    }

    internal static Transform GameOverScreenObjects(HUDManager hud)
    {
        // Needs MainScene to have been given "GameOverScreen", since the screen is looked up, not
        // created.
        Transform screen = hud.transform.Find("GameOverScreen");
        foreach (string path in new[] { "Settings", "Compass", "Home", "Replay", "Leaderboard", "BottomRowButtons/Vehicle",
            "BottomRowButtons/Costume", "BottomRowButtons/GhostChallenge", "BottomRowButtons/Restart", "BottomRowButtons/Share" })
            At(screen, path, typeof(Button));
        foreach (string path in new[] { "Distances/Last", "Distances/Best", "Present/Text" })
            At(screen, path, typeof(Text));
        At(screen, "Distances/BestDistanceReward");
        At(screen, "Fader");
        screen.gameObject.AddComponent<CanvasGroup>();
        Dialog<TimedPopupDialog>(screen, "ReviveDialog", "Confirm", "Dismiss");
        Dialog<TimedPopupDialog>(screen, "CoinReviveDialog", "Confirm", "Dismiss");
        Dialog<PopupDialog>(screen, "MissionCompletePopup", "Okay");
        Dialog<PopupDialog>(screen, "ShareMenu", "ReplayKit", "ToLeaderboards", "ShareReplay");
        Dialog<PopupDialog>(screen, "ShareFeedback", "Okay");
        var banners = Child(screen, "Banners");
        for (int i = 0; i < 3; i++) Child(banners.transform, "Slot" + i);
        // Each banner lives under Banners/Banners/<id> and has an OnAppear text and an OnConsume
        // text, beside the three empty slots.
        foreach (string id in new[] { "PrizeBanner", "SkaterPromo", "TumblerPromo", "RiderPromo", "BrakesPromo", "RaceGhost", "WatchReplay" })
        {
            At(banners.transform, "Banners/" + id, typeof(Button));
            At(banners.transform, "Banners/" + id + "/OnAppear/Text", typeof(Text));
            At(banners.transform, "Banners/" + id + "/OnConsume/Text", typeof(Text));
        }
        banners.AddComponent<BannerSystem>();
        screen.gameObject.AddComponent<Animator>();
        // GameOverScreen is added last, with everything it finds already present. The screen
        // object is still inactive, so the component wakes when the HUD goes to it.
        screen.gameObject.AddComponent<GameOverScreen>();
        return screen;
    }

    [Fact]
    public void GameOverFoldsTheRunIntoTheSaveEndsTheRoundAndPicksBanners()
    {
        HUDManager hud = MainScene("CrashScreen", "GameOverScreen");
        Transform screen = GameOverScreenObjects(hud);
        DraranorCompass.StartRound();
        float totalBefore = GameData.GetTravelledDistanceTotal();
        // Adds the difference to 90; a total of 30 gets 60 more.
        GameData.AddPresentCoins(90 - GameData.GetTotalCoinCount()); // close to a prize, not there
        GameData.travelledDistance = 250f;
        string missionsSave = Application.persistentDataPath + "/user-missions.dat";
        // Deleting the missions file lets the Exists check below show that game over wrote it.
        System.IO.File.Delete(missionsSave);

        hud.GoToScreen(HUDManager.Screen.GameOver);
        EngineLoop.Step(30);
        // The first round completes the first mission: its popups come first, one after another.
        GameObject missionPopup = screen.Find("MissionCompletePopup").gameObject;
        Assert.True(missionPopup.activeSelf);
        // Taps through at most five mission popups, stepping after each one so the next can
        // appear.
        for (int i = 0; i < 5 && missionPopup.activeSelf; i++)
        {
            Tap(screen, "MissionCompletePopup/Dialog/Options/Okay");
            EngineLoop.Step(30);
        }

        Assert.Equal("250", screen.Find("Distances/Last").GetComponent<Text>().text);
        // The run's 250 is added to the total and the session distance is reset to 0.
        Assert.Equal(totalBefore + 250f, GameData.GetTravelledDistanceTotal());
        Assert.True(GameData.GetTravelledDistanceMax() >= 250f);
        Assert.Equal(0f, GameData.travelledDistance);
        Assert.True(System.IO.File.Exists(missionsSave));
        // The prize banner is placed in the first slot because the coins are close to a prize.
        Assert.Equal("Slot0", screen.Find("Banners/Slot0/PrizeBanner").parent.name);
        Assert.False(screen.Find("ReviveDialog").gameObject.activeSelf);
        Assert.False(screen.Find("CoinReviveDialog").gameObject.activeSelf);
    }

    [Theory]
    [InlineData(150, true)]
    [InlineData(99, false)]
    public void CoinReviveIsOfferedForAHundredCoinsAndTakesThem(int coins, bool offered)
    {
        HUDManager hud = MainScene("CrashScreen", "GameOverScreen");
        Transform screen = GameOverScreenObjects(hud);
        // Sets the total to exactly coins: 150 is enough for the offer and 99 is not.
        GameData.AddPresentCoins(coins - GameData.GetTotalCoinCount());
        GameData.travelledDistance = 300f;
        BrakesReplayManager.ViewThisReplayNext(new BrakesReplay()); // the recording the replay manager holds after a run
        int loadedScene = -1;
        // Records the build index of the next scene loaded; confirming the revive loads scene 2.
        SceneManager.sceneLoaded += (scene, mode) => loadedScene = scene.buildIndex;

        DraranorCompass.StartRound();

        hud.GoToScreen(HUDManager.Screen.GameOver);
        EngineLoop.Step(30);
        Assert.Equal(offered, screen.Find("CoinReviveDialog").gameObject.activeSelf);
        if (!offered) return;
        // while the player decides, the run is not summed up: no mission popup under the dialog
        Assert.False(screen.Find("MissionCompletePopup").gameObject.activeSelf);
        Tap(screen, "CoinReviveDialog/Dialog/Options/Confirm");
        StepUntil(() => loadedScene >= 0);

        // Confirming costs 100 coins: 150 becomes 50.
        Assert.Equal(coins - 100, GameData.GetTotalCoinCount());
        Assert.True(GameManager.reviving);
        Assert.Equal(300f, GameData.travelledDistance); // the revived run goes on from the distance reached
        Assert.Equal(2, loadedScene);
    }

    [Fact]
    public void PauseStopsTimeOffersOptionsAndRestarts()
    {
        HUDManager hud = MainScene("PauseScreen");
        Transform pause = hud.transform.Find("PauseScreen");
        foreach (string path in new[] { "Resume", "Restart", "Camera", "Sound", "Button_Coin", "Button_Debug", "Button_God" })
            At(pause, path, typeof(Button));
        At(pause, "Sound/Image", typeof(Image));
        At(pause, "Camera/Image", typeof(Image));
        var screen = pause.gameObject.AddComponent<PauseScreen>();
        // Makes fresh 2x2 sprites, so each swap can be checked by reference.
        Func<Sprite> sprite = () => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
        screen.soundOn = sprite();
        screen.soundOff = sprite();
        screen.cameraPerspectiveBrakes = new[] { sprite(), sprite() };
        // the follow camera, with the cockpit camera it can switch to
        var cameraObject = new GameObject("CameraManager");
        cameraObject.SetActive(false);
        Child(cameraObject.transform, "Camera", typeof(Camera));
        var cameras = cameraObject.AddComponent<CameraManager>();
        cameras.cockpitCam = Child(cameraObject.transform, "CockpitCamera", typeof(Camera));
        var driverObject = new GameObject("Driver");
        driverObject.SetActive(false);
        var driver = driverObject.AddComponent<Driver>();
        driver.driversHead = Child(driverObject.transform, "Head", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        cameras.myVehicle = GameManager.instance.playerVehicle;
        cameras.myVehicle.myDriver = driver;
        cameraObject.SetActive(true);
        // Disabled after activation, so CameraManager has woken but its per-frame update doesn't
        // run.
        cameras.enabled = false;
        int loadedScene = -1;
        SceneManager.sceneLoaded += (scene, mode) => loadedScene = scene.buildIndex;

        GameManager.instance.Pause();
        float gameTime = Time.time;
        EngineLoop.Step(10);
        Assert.Equal(HUDManager.Screen.Pause, hud.GetCurrentScreen());
        Assert.Equal(0f, Time.timeScale);
        // With timeScale at 0, Time.time doesn't advance over the ten steps.
        Assert.Equal(gameTime, Time.time);

        Tap(pause, "Sound");
        // The first tap turns sound off: the button shows soundOff and AudioManager reports sound
        // disabled.
        Assert.Same(screen.soundOff, pause.Find("Sound/Image").GetComponent<Image>().sprite);
        Assert.False(AudioManager.instance.IsSoundEnabled());
        Tap(pause, "Camera");
        Assert.Same(screen.cameraPerspectiveBrakes[0], pause.Find("Camera/Image").GetComponent<Image>().sprite);
        // The camera tap shows the first perspective sprite and saves CockpitView as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("CockpitView"));

        Tap(pause, "Resume");
        EngineLoop.Step();
        Assert.Equal(HUDManager.Screen.Game, hud.GetCurrentScreen());
        Assert.Equal(1f, Time.timeScale);

        GameManager.instance.Pause();
        Tap(pause, "Restart");
        StepUntil(() => loadedScene >= 0);
        Assert.Equal(2, loadedScene);
        Assert.Equal(1f, Time.timeScale);
        // Restart reloads scene 2 and puts timeScale back to 1 even though it was pressed while
        // paused.
        Assert.True(StartScreen.quickRestart);  // the reloaded start screen starts the run at once
    }
}
