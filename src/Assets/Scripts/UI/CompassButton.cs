using UnityEngine;
using UnityEngine.UI;

public class CompassButton : MonoBehaviour
{
    GameObject counterObject;
    Text counterText;
    float timeTillCounterCheck = 0.0f;

    void Awake()
    {
        counterObject = transform.Find("Counter").gameObject;
        counterText = counterObject.GetComponentInChildren<Text>();
    }

    void Start()
    {
        // Subscribed in Start and removed in OnDestroy, not OnEnable and OnDisable. The handler
        // deactivates this object, so unsubscribing on disable would stop it from ever being shown
        // again.
        DraranorCompass.onShowHideCompassUI += ShowHideCompassButton;
    }

    void OnDestroy()
    {
        DraranorCompass.onShowHideCompassUI -= ShowHideCompassButton;
    }

    // Show/Hide button on enable based on service - resolves issue of using the button to select replay for share.
    void OnEnable()
    {
        ShowHideCompassButton(DraranorCompass.isServiceAvailable());
    }

    // Triggered by related event to simply disable/enable the button based on managers feedback
    void ShowHideCompassButton(bool value)
    {
        gameObject.SetActive(value);
    }


}
