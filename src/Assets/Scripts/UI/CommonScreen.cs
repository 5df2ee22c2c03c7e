/*
 * Runs the in-game HUD: the travelled and thrown distance labels, the coin counter with its glow,
 * the crash-effect icon, timer and message, and the final-score animation. Awake looks up every
 * child by a fixed path name, and OnEnable and OnDisable add and remove the same set of static
 * event handlers. Those events show and hide groups of the UI. Update steps the crash-effect
 * animations through three flags and rewrites the distance labels only when their value has
 * changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Actually everything on the GAME scene.
public class CommonScreen : MonoBehaviour
{
    public static CommonScreen instance;

    [NonSerialized]
    public Text driverDistanceLabel;
    [NonSerialized]
    public Text distanceLabel;
    Text coinsLabel;

    Animator myAnimator;

    public GameObject endScreenfade;

    GameObject coinGlow;

    int coinCount;
    GameObject distanceObject;
    [NonSerialized]
    public GameObject coinsObject;

    bool thrownDistanceShown;
    bool animShown;

    // Crash Effects
    Transform crashEffectUI;
    RectTransform crashEffectRect;
    Image crashEffectTimer;
    Image crashEffectIcon;
    public Sprite[] crashEffectSprites;
    Vector2 CERectPos;
    float timerDuration;
    Text crashEffectMessage;
    Animator crashEffectMessageAnim;
    Text feedbackText;
    Animator feedbackTextAnimator;
    Animator coinPulseAnimator;

    bool activatedIcon;
    bool movingIcon;
    bool activatedTimer;

    /// <summary>
    /// NaN never equals any value, so the first comparison in Update always counts as a change and
    /// the label is written at once.
    /// </summary>
    float distance = float.NaN;
    float thrownDistance = float.NaN;
    /// <summary>
    /// The icon fades in from alpha 0 at 3 per second, which takes about a third of a second.
    /// Nothing shown resets the alpha afterwards.
    /// </summary>
    Color iconFade = new Color(1, 1, 1, 0);

    void Awake()
    {
        instance = this;

        myAnimator = GetComponent<Animator>();

        endScreenfade = transform.parent.Find("EndScreenFade").gameObject;
        driverDistanceLabel = transform.Find("DriverDistance").GetComponent<Text>();
        distanceLabel = transform.Find("Distance").GetComponent<Text>();
        coinsLabel = transform.Find("CoinRoot/Coin/Text").GetComponent<Text>();
        coinGlow = transform.Find("CoinRoot/CoinGlow").gameObject;
        // This must come after coinsLabel and coinGlow are found, because UpdateCoinDisplay writes
        // to both.
        UpdateCoinDisplay();
        distanceObject = distanceLabel.gameObject;
        coinsObject = transform.Find("CoinRoot").gameObject;
        coinPulseAnimator = coinsObject.GetComponent<Animator>();

        crashEffectUI = transform.Find("CrashEffectUI");
        crashEffectRect = crashEffectUI.GetComponent<RectTransform>();
        crashEffectTimer = crashEffectUI.Find("TimerUI/Timer").GetComponent<Image>();
        crashEffectIcon = crashEffectUI.Find("EffectIcon").GetComponent<Image>();
        crashEffectIcon.gameObject.SetActive(false);

        crashEffectMessageAnim = transform.Find("CrashEffectName").GetComponent<Animator>();
        crashEffectMessage = transform.Find("CrashEffectName/Text").GetComponent<Text>();

        feedbackTextAnimator = transform.Find("Feedback").gameObject.GetComponent<Animator>();
        feedbackText = feedbackTextAnimator.GetComponentInChildren<Text>();
    }

    void OnEnable()
    {
        GameManager.onGameStarted += OnGameStarted;
        // Both a crash and going off a cliff switch the display from travelled distance to thrown
        // distance.
        Vehicle.onVehicleCrashed += ShowThrownDistance;
        Vehicle.onVehicleCliffed += ShowThrownDistance;
        PrizeScreen.onCoinsChanged += UpdateCoinDisplay;
        GameOverScreen.onDisplayed += AnimateFinalScore;
        GameOverScreen.onDisplayed += DisableDistanceLabel;
        Cutscene.onCutSceneStarted += HideUI;
        Cutscene.onCutSceneEnded += ShowUI;
        VehicleTrialScreen.onTrialOpened += HideUI;
        VehicleTrialScreen.onTrialClosed += ShowUI;
        PrizeScreen.onPrizeScreenOpened += HideUI;
        PrizeScreen.onPrizeScreenClosed += ShowUI;
    }

    /// <summary>
    /// The events are static, so without this removal they would keep calling handlers on a
    /// disabled or destroyed screen.
    /// </summary>
    void OnDisable()
    {
        GameManager.onGameStarted -= OnGameStarted;
        Vehicle.onVehicleCrashed -= ShowThrownDistance;
        Vehicle.onVehicleCliffed -= ShowThrownDistance;
        PrizeScreen.onCoinsChanged -= UpdateCoinDisplay;
        GameOverScreen.onDisplayed -= AnimateFinalScore;
        GameOverScreen.onDisplayed -= DisableDistanceLabel;
        Cutscene.onCutSceneStarted -= HideUI;
        Cutscene.onCutSceneEnded -= ShowUI;
        VehicleTrialScreen.onTrialOpened -= HideUI;
        VehicleTrialScreen.onTrialClosed -= ShowUI;
        PrizeScreen.onPrizeScreenOpened -= HideUI;
        PrizeScreen.onPrizeScreenClosed -= ShowUI;
    }
    public void ToggleDistances(bool on)
    {
        distanceLabel.gameObject.SetActive(on);
        driverDistanceLabel.gameObject.SetActive(on);
    }
    public void DisableDistanceLabel()
    {
        distanceLabel.gameObject.SetActive(false);
    }

    public void EnableDistanceLabel()
    {
        distanceLabel.gameObject.SetActive(true);
    }

    public void ToggleCoin(bool on)
    {
        coinsObject.SetActive(on);
        coinGlow.SetActive(on);
    }

    void ShowThrownDistance()
    {
        // The thrown-distance label is only shown while challenging or recording a replay.
        // Otherwise Update keeps showing the travelled distance.
        if (!BrakesReplayManager.ChallengingReplay() && !BrakesReplayManager.RecordingReplay()) return;

        thrownDistanceShown = true;
        driverDistanceLabel.gameObject.SetActive(true);
    }

    // Update coin display, but just add in new coins to the number we already have.
    public void IncrementCoins(int amount)
    {
        // Adds to the local count without reading GameData. The glow appears once the count
        // reaches 100, and the Pulse trigger plays on every increment.
        coinCount += amount;
        coinsLabel.text = coinCount.ToString();
        coinGlow.SetActive(coinCount >= 100);
        coinPulseAnimator.SetTrigger("Pulse");
    }

    // Update coin display just grabbing whatever the current amount is in GameData.
    public void UpdateCoinDisplay()
    {
        // When GameData is not loaded, the previous count and glow state are left as they are.
        if (!GameData.IsLoaded()) return;

        coinCount = GameData.GetTotalCoinCount();
        coinGlow.SetActive(coinCount >= 100);
        coinsLabel.text = coinCount.ToString();
    }

    void AnimateFinalScore()
    {
        endScreenfade.SetActive(true);

        // animShown is never cleared here, so the final-score animation plays once for the life of
        // this component. The end-screen fade is still turned on each time.
        if (!animShown)
        {
            ShowUI();
            myAnimator.enabled = true;
            myAnimator.SetTrigger("ShowFinalScore");
            animShown = true;
        }
    }

    public void AnimationComplete()
    {
        // If this run set a new record, the record is shown. Otherwise this run's distance is
        // shown. F0 rounds, so 123.6 is displayed as 124.
        if (GameData.GetTravelledDistanceMax() > GameManager.instance.bestDistanceAtStart)
        {
            distanceLabel.text = GameData.GetTravelledDistanceMax().ToString("F0");
        }
        else
        {
            distanceLabel.text = GameData.travelledDistance.ToString("F0");
        }
    }

    void OnGameStarted()
    {
        CrashEffect.Effect selectedEffect = GameManager.instance.playerVehicle.myDriver.crashEffect;

        if (selectedEffect != CrashEffect.Effect.None)
        {
            EnableCrashEffectIcon(selectedEffect);
        }
    }

    public void EnableCrashEffectIcon(CrashEffect.Effect effect)
    {
        CrashEffect effectData = CrashEffect.GetEffectData(effect);

        crashEffectIcon.sprite = effectData.icon;
        crashEffectIcon.gameObject.SetActive(true);

        GameScreen.instance.DisplayPickupText(Translation.Get(effectData.pickupMessage));
        crashEffectMessage.text = Translation.Get(effectData.pickupMessage);

        activatedIcon = true;

    }

    public void ShowCrashEffectTimer()
    {
        crashEffectUI.GetComponent<OscillatingMover>().enabled = true;
        crashEffectUI.Find("TimerUI").gameObject.SetActive(true);
        // The current position is captured so that Update moves the icon from wherever it is now.
        CERectPos = crashEffectRect.anchoredPosition;
        movingIcon = true;
    }

    public void ActivateCrashEffectTimer(float duration)
    {
        crashEffectMessage.gameObject.SetActive(true);
        crashEffectMessageAnim.SetTrigger("Reset");
        timerDuration = duration;
        activatedTimer = true;
    }

    void Update()
    {
        if (activatedIcon)
        {
            iconFade.a += Time.deltaTime * 3;
            crashEffectIcon.color = iconFade;
            if (iconFade.a >= 1)
            {
                activatedIcon = false;
            }
        }

        if (movingIcon)
        {
            // The icon slides down at 256 units per second until y drops below -130. Starting from
            // 0, that takes about half a second.
            CERectPos.y -= Time.deltaTime * 256;
            crashEffectRect.anchoredPosition = CERectPos;
            if (CERectPos.y < -130)
            {
                movingIcon = false;
            }
        }

        if (activatedTimer)
        {
            // The fill drops by one full unit per timerDuration seconds. A full timer with a
            // duration of 5 empties in 5 s, and then the whole crash-effect UI is hidden.
            crashEffectTimer.fillAmount -= Time.deltaTime / timerDuration;
            if (crashEffectTimer.fillAmount <= 0)
            {
                activatedTimer = false;
                crashEffectUI.gameObject.SetActive(false);
            }

        }

        var screen = HUDManager.instance.GetCurrentScreen();
        // The labels are refreshed only on the Game and Crashed screens. On other screens they
        // keep their last text.
        if (screen == HUDManager.Screen.Game || screen == HUDManager.Screen.Crashed)
        {
            if (!thrownDistanceShown)
            {
                float dToDisplay = GameData.travelledDistance;
                if (distance != dToDisplay)
                {
                    distance = dToDisplay;
                    distanceLabel.text = distance.ToString("F0");
                }
            }
            else
            {
                float tDToDisplay = GameData.thrownDistance;
                if (thrownDistance != tDToDisplay)
                {
                    thrownDistance = tDToDisplay;

                    // Positive values get a plus sign, and F0 rounds, so 12.4 shows as "+12" and
                    // 0.3 shows as "+0". Zero and negative values are shown with no prefix.
                    if (thrownDistance > 0)
                        driverDistanceLabel.text = "+" + thrownDistance.ToString("F0");
                    else
                        driverDistanceLabel.text = thrownDistance.ToString("F0");
                }
            }
        }
    }

    public void DisplayFeedbackText(string text)
    {
        feedbackText.text = text;
        feedbackTextAnimator.gameObject.SetActive(true);
        // Triggering Reset replays the feedback animation even if it is already showing.
        feedbackTextAnimator.SetTrigger("Reset");
    }

    public void CloseEffectUI()
    {
        crashEffectMessage.gameObject.SetActive(false);
        crashEffectUI.gameObject.SetActive(false);
        crashEffectMessageAnim.enabled = false;
    }

    public void HideUI()
    {
        // HideUI also turns off the end-screen fade, but ShowUI does not turn it back on. ShowUI
        // restores the coin glow only through UpdateCoinDisplay.
        endScreenfade.SetActive(false);
        distanceObject.SetActive(false);
        coinsObject.SetActive(false);
        coinGlow.SetActive(false);
    }

    public void ShowUI()
    {
        distanceObject.SetActive(true);
        coinsObject.SetActive(true);
        UpdateCoinDisplay();
    }
}
