/*
 * A popup that wires its Confirm and Dismiss buttons by child path and counts down a timeout set
 * through SetTimeout. When the timer runs out it dismisses itself with the Timeout result. Until
 * then it updates an optional fill image and seconds text. A timeout of zero or less never starts
 * a countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimedPopupDialog : PopupDialog
{
    public Image timerImage;
    public Text timerText;

    float timer;
    float timerMax;

    internal void SetTimeout(float timeout)
    {
        timer = timerMax = timeout;
    }

    /// <summary>
    /// The 'new' keyword hides the base method, so base.Awake must be called here explicitly.
    /// </summary>
    new void Awake()
    {
        base.Awake();
        Transform xForm = transform;
        Button button = xForm.Find("Dialog/Options/Confirm").GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            DismissWithResult(MessageResult.Confirm);
        });

        button = xForm.Find("Dialog/Options/Dismiss").GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            DismissWithResult(MessageResult.Dismiss);
        });
    }

    new void Update()
    {
        base.Update();
        if (timer > 0)
        {
            // Unscaled time keeps the countdown running while the game's time scale is zero.
            timer -= Time.unscaledDeltaTime;
            if (timer <= 0)
            {
                // autoDismiss
                DismissWithResult(MessageResult.Timeout);
            }
            else
            {
                if (timerImage != null)
                    timerImage.fillAmount = timer / timerMax;
                if (timerText != null)
                    timerText.text = ((int)(timer + 1)).ToString();
            }
        }
    }

}
