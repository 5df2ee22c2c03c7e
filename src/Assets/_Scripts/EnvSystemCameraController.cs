/*
 * Keeps this object attached to whichever camera is currently active, so it follows that camera's
 * position and rotation exactly. Static camera-change events from the game, cutscene and
 * screenshot systems each reparent it and zero its local pose.
 */
using UnityEngine;

public class EnvSystemCameraController : MonoBehaviour {
    Transform xForm;

    void Awake()
    {
        xForm = transform;

        // These are static events, so the handlers are removed again in OnDestroy to stop calls
        // reaching a destroyed object.
        Cutscene.onCameraChanged += UpdateCutsceneCameraParent;
        GameManager.onGameStarted += UpdateGameCameraParent;
        GameManager.onScreenShotToggled += UpdateScreenshotCameraParent;
        CameraManager.onCameraChanged += UpdateGameCameraParent;
    }

    void OnDestroy()
    {
        Cutscene.onCameraChanged -= UpdateCutsceneCameraParent;
        GameManager.onGameStarted -= UpdateGameCameraParent;
        GameManager.onScreenShotToggled -= UpdateScreenshotCameraParent;
        CameraManager.onCameraChanged -= UpdateGameCameraParent;
    }

    void UpdateGameCameraParent()
    {
        xForm.parent = CameraManager.instance.activeCameraTransform;
        xForm.localPosition = Vector3.zero;
        xForm.localEulerAngles = Vector3.zero;
    }

    void UpdateCutsceneCameraParent()
    {
        xForm.parent = Cutscene.activeCameraXForm;
        xForm.localPosition = Vector3.zero;
        xForm.localEulerAngles = Vector3.zero;
    }

    void UpdateScreenshotCameraParent()
    {
        // When screenshot mode is switched off, the object goes back to the gameplay camera.
        if (GameManager.instance.screenshotMode)
        {
            xForm.parent = ScreenShotCameraController.camXForm;
            xForm.localPosition = Vector3.zero;
            xForm.localEulerAngles = Vector3.zero;
        }
        else
            UpdateGameCameraParent();
    }
}
