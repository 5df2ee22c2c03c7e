/*
 * Switches its GameObject on or off, as isActive says, when one chosen Cutscene event fires; None
 * subscribes to nothing.
 */
using UnityEngine;

public class SetStateOnCutsceneEvent : MonoBehaviour
{
    public enum CutsceneEvent {
        None,
        Started,
        CameraChanged,
        Ended
    }

    public CutsceneEvent theEvent;

    public bool isActive;

    /// <summary>
    /// The subscription lasts from Awake to OnDestroy rather than following enable and disable, so
    /// the handler stays live while the object is inactive and an event can switch it back on.
    /// </summary>
    void Awake() {
        switch (theEvent) {
            case CutsceneEvent.Started:
                Cutscene.onCutSceneStarted += SetState;
                break;
            case CutsceneEvent.CameraChanged:
                Cutscene.onCameraChanged += SetState;
                break;
            case CutsceneEvent.Ended:
                Cutscene.onCutSceneEnded += SetState;
                break;
        }
    }

    /// <summary>
    /// theEvent must hold the same value it had in Awake, or the handler added there is never
    /// removed.
    /// </summary>
    void OnDestroy() {
        switch (theEvent) {
            case CutsceneEvent.Started:
                Cutscene.onCutSceneStarted -= SetState;
                break;
            case CutsceneEvent.CameraChanged:
                Cutscene.onCameraChanged -= SetState;
                break;
            case CutsceneEvent.Ended:
                Cutscene.onCutSceneEnded -= SetState;
                break;
        }
    }

    void SetState() {
        gameObject.SetActive(isActive);
    }
}
