/*
 * Runs the crash screen. End moves to the end screen, and the screenshot button, shown only when
 * ChannelManager reports IsSwitchOn, enters screenshot mode. Update also turns gamepad ACTION
 * presses and releases on a selected time-control button into slow or fast down/up calls on
 * TimeScaleController. While that button stays selected, the opposite direction is released each
 * frame, so at most one direction is held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;


public class CrashScreen : MonoBehaviour {
    Button endButton;
    Button screenshotButton;

    void Awake() {
        Transform xForm = transform;

        endButton = xForm.Find("EndButton").GetComponent<Button>();
        endButton.onClick.AddListener(OnEndClicked);

        screenshotButton = transform.Find("Screenshot").GetComponent<Button>();
        screenshotButton.onClick.AddListener(() => { GameManager.instance.ScreenshotMode(); AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); });
    }

    void OnEnable() {
        // OnEndClicked disables the buttons, so they are enabled again every time the screen is
        // shown.
        EnableInteraction(true);
        Gamepad.SetFirstButtonForNavigation(endButton);

        screenshotButton.gameObject.SetActive(ChannelManager.Instance.IsSwitchOn);
    }

    void EnableInteraction(bool enable) {
        endButton.interactable = enable;
        screenshotButton.interactable = enable;
    }

    void OnEndClicked () {
        // Disabling the buttons first stops a second click while the end screen opens.
        EnableInteraction(false);
        HUDManager.instance.GoToEndScreen();
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

    void Update() {
        // The gamepad screenshot input works only while a camera manager instance exists.
        if(Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT) && CameraManager.instance != null) {
            GameManager.instance.ScreenshotMode();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        }
            
        if (Gamepad.UsingGamepad() && EventSystem.current.currentSelectedGameObject != null) {
            var timeBtn = EventSystem.current.currentSelectedGameObject.GetComponent<TimeControlButton>();
            
            if (timeBtn != null) {
                if (Gamepad.GetButtonDown(Gamepad.Button.ACTION)) {
                    if (timeBtn.direction == TimeControlButton.Direction.Slow) {
                        TimeScaleController.instance.SlowButtonDown();
                    }
                    if (timeBtn.direction == TimeControlButton.Direction.Fast) {
                        TimeScaleController.instance.FastButtonDown();
                    }
                }

                if (Gamepad.GetButtonUp(Gamepad.Button.ACTION)) {
                    if (timeBtn.direction == TimeControlButton.Direction.Slow) {
                        TimeScaleController.instance.SlowButtonUp();
                    }
                    if (timeBtn.direction == TimeControlButton.Direction.Fast) {
                        TimeScaleController.instance.FastButtonUp();
                    }
                }
                
                // This forces whichever button we aren't currently on to release
                if (timeBtn.direction == TimeControlButton.Direction.Slow) {
                    TimeScaleController.instance.FastButtonUp();
                }
                if (timeBtn.direction == TimeControlButton.Direction.Fast) {
                    TimeScaleController.instance.SlowButtonUp();
                }
            } else {
                // Free up both buttons when switching to another button
                TimeScaleController.instance.SlowButtonUp();
                TimeScaleController.instance.FastButtonUp();
            }
        }
    }
}
