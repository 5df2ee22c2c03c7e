/*
 * Switches between named child screens: each Screen value indexes a child that Awake finds by
 * name, and GoToScreen deactivates the current one, activates the requested one and records the
 * previous value. Vehicle crash events and GameManager pause and screenshot events drive the
 * transitions. ShowDelayedGameOverScreen waits three seconds and then moves from Crashed to the
 * end screen.
 */
using System.Collections;
using UnityEngine;

public class HUDManager : MonoBehaviour
{

    public static HUDManager instance;

    /// <summary>
    /// Values from VehicleTrial upward index screenNames and screens, so both orders must match;
    /// None (-1) stands for no screen object.
    /// </summary>
    public enum Screen{
        None = -1,
        VehicleTrial, PresentCollect, GiftCollect, Start, Game, Pause, Crashed, GameOver, Prize, Settings, Credits, Draranor, Screenshot, PlayGames,ReviveStart,Missions
    }

    Screen currentScreen = Screen.None;
    Screen lastScreen = Screen.None;
    static string[] screenNames = new string[]{ "VehicleTrialScreen", "PresentCollectScreen", "GiftCollectScreen", "StartScreen", "GameScreen", "PauseScreen", "CrashScreen", "GameOverScreen", "PrizeScreen", "SettingsScreen", "CreditsScreen", "DraranorScreen", "ScreenshotScreen", "PlayGamesScreen","ReviveStartScreen" , "Missions" };
    GameObject[] screens;
    const float endScreenDelay = 3f;
    bool fadingToEndScreen;

    public Screen GetCurrentScreen(){
        return currentScreen;
    }

    public Screen GetLastScreen(){
        return lastScreen;
    }

    void Awake(){
        instance = this;
        screens = new GameObject[screenNames.Length];
        for(int i = 0; i < screenNames.Length; ++i){
            var temp = transform.Find(screenNames[i]);
            // A missing child leaves a null entry, and GoToScreen would throw on that screen.
            if(temp){
                screens[i] = temp.gameObject;
            }
        }
    }

    void Start(){
        GoToScreen(Screen.Start);
    }

    void OnEnable(){
        Vehicle.onVehicleCrashed += ShowCrashedScreen;
        Vehicle.onVehicleCliffed += ShowCrashedScreen;
        GameManager.onPaused += Paused;
        GameManager.onUnPaused += Paused;
        GameManager.onScreenShotToggled += Screenshot;

    }

    void OnDisable(){
        Vehicle.onVehicleCrashed -= ShowCrashedScreen;
        Vehicle.onVehicleCliffed -= ShowCrashedScreen;
        GameManager.onPaused -= Paused;
        GameManager.onUnPaused -= Paused;
        GameManager.onScreenShotToggled -= Screenshot;
    }

    void ShowCrashedScreen(){
        // Only a crash during normal play outside screenshot mode switches to Crashed.
        if(!GameManager.instance.screenshotMode && currentScreen == Screen.Game){
            GoToScreen(Screen.Crashed);
        }
    }

    public void ShowDelayedGameOverScreen(){
        StartCoroutine(DelayEndScreen());
    }

    IEnumerator DelayEndScreen(){
        yield return new WaitForSeconds(endScreenDelay);
        // Screenshot mode is left first, and the end screen appears only if the HUD is still on
        // Crashed after the wait.
        if(GameManager.instance.screenshotMode){
            GameManager.instance.ScreenshotMode();
        }
        if(HUDManager.instance.GetCurrentScreen() == Screen.Crashed){
            GoToEndScreen();
        }
    }

    public void GoToEndScreen(){
        // fadingToEndScreen blocks repeat calls while the fade to PresentCollect runs.
        if(fadingToEndScreen){
            return;
        }
        CommonScreen.instance.CloseEffectUI();

        // When the next present is due (time left at or below zero), fade to PresentCollect;
        // otherwise show GameOver and an interstitial, unless a revive ad is queued.
        if(GameData.TimeToNextPresent() <= System.TimeSpan.Zero)
        {
            fadingToEndScreen = true;
            Fader.instance.FadeOut(0.2f, false, delegate{
                fadingToEndScreen = false;
                HUDManager.instance.GoToScreen(Screen.PresentCollect);
            });
        }
        else
        {
            GoToScreen(Screen.GameOver);
            if (RemoteSettingManager.Instance.isShowInterstitial && !GameOverScreen.reviveAdQueued)
                ChannelManager.Instance.ShowInterstitial();
        }
    }

    void Paused(){
        // Both the pause and unpause events land here, so the current paused flag picks the
        // screen.
        GoToScreen(GameManager.instance.paused ? Screen.Pause : Screen.Game);
    }

    void Screenshot(){
        // On leaving screenshot mode, go back to Game, or to Crashed when the vehicle has crashed
        // or a replay is playing.
        if(!GameManager.instance.playerVehicle.crashed && !BrakesReplayManager.PlayingReplay()){
            GoToScreen(GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Game);
        } else {
            GoToScreen(GameManager.instance.screenshotMode ? Screen.Screenshot : Screen.Crashed);
        }
    }
    
    public void GoToScreen(Screen screenId){
        // The early return keeps lastScreen from being overwritten by a repeat request.
        if(screenId == currentScreen){
            return;
        }
        if(currentScreen != Screen.None){
            screens[(int)currentScreen].SetActive(false);
        }
        lastScreen = currentScreen;
        currentScreen = screenId;
        if(screenId != Screen.None){
            screens[(int)screenId].SetActive(true);
        }
    }

}
