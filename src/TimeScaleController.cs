/*
 * Drives Time.timeScale in response to several events: pause, screenshot toggles, the slow and
 * fast buttons, vehicle crash or cliff, and hourglass pickups. It subscribes to these in OnEnable
 * and unsubscribes in OnDisable. SetTimescale starts a timed effect that InAndOutScale runs each
 * frame in three phases: a ramp down to minScale or slowTimeModeScale, a hold, and a ramp back to
 * 1. Held slow or fast buttons also move the scale toward minScale or maxScale, and with nothing
 * active Update snaps it back to 1. All timing uses unscaled delta time, so the controller keeps
 * advancing while game time is slowed.
 */
using UnityEngine;

public class TimeScaleController : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake, so the last controller to wake is the one exposed.
    /// </summary>
    public static TimeScaleController instance;
    [System.NonSerialized]
    public bool timescaling;
    [System.NonSerialized]
    public float fullDuration, timeCurrent;
    float lerp;
    /// <summary>
    /// starting, on and ending are the phases of InAndOutScale; all three false means the effect
    /// has not begun.
    /// </summary>
    bool starting, on, ending;

    bool paused, screenshotMode;
    public bool slowTimeMode;
    [System.NonSerialized]
    public bool slowDown;
    public bool speedUp;

    public float minScale = .25f;
    public float maxScale = 2f;
    public float manualDuration = .5f;
    public float slowTimeModeScale = .5f;
    float effectDuration = 1.5f;
    /// <summary>
    /// Both durations are overwritten by every SetTimescale call.
    /// </summary>
    float changeDuration = .25f;

    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        GameManager.onPaused += Pause;
        GameManager.onUnPaused += UnPause;
        GameManager.onScreenShotToggled += SetScreenShotState;
        TimeControlButton.onSlowButtonDown += SlowButtonDown;
        TimeControlButton.onSlowButtonUp += SlowButtonUp;
        TimeControlButton.onFastButtonDown += FastButtonDown;
        TimeControlButton.onFastButtonUp += FastButtonUp;
        Vehicle.onVehicleCliffed += CheckState;
        Vehicle.onVehicleCrashed += CheckState;
        VehicleAbilityManager.onPickupStatusChanged += HourglassToggle;
    }

    void OnDisable()
    {
        GameManager.onPaused -= Pause;
        GameManager.onUnPaused -= UnPause;
        GameManager.onScreenShotToggled -= SetScreenShotState;
        TimeControlButton.onSlowButtonDown -= SlowButtonDown;
        TimeControlButton.onSlowButtonUp -= SlowButtonUp;
        TimeControlButton.onFastButtonDown -= FastButtonDown;
        TimeControlButton.onFastButtonUp -= FastButtonUp;
        Vehicle.onVehicleCliffed -= CheckState;
        Vehicle.onVehicleCrashed -= CheckState;
        VehicleAbilityManager.onPickupStatusChanged -= HourglassToggle;
    }

    void CheckState()
    {
        // A crash or cliff leaves hourglass mode, so later ramps target minScale and UnPause no
        // longer restarts timescaling.
        slowTimeMode = false;
    }

    void SetScreenShotState()
    {
        // The local flag gates Update, while the choice to pause follows
        // GameManager.instance.screenshotMode.
        screenshotMode = !screenshotMode;

        if(GameManager.instance.screenshotMode )
        {
            Pause();  
        }

        else
        {
            UnPause();
        }
    }

    void HourglassToggle(Vehicle.Ability type, bool isOn)
    {
        if (type != Vehicle.Ability.Hourglass)
            return;

        // The hourglass starts only on pickup while not crashed, with one-second ramps fitted
        // inside the ability's duration.
        if (isOn && !GameManager.instance.playerVehicle.crashed)
        {
            slowTimeMode = true;
            SetTimescale(1, GameManager.instance.playerVehicle.abilityManager.GetAbilityDuration(Vehicle.Ability.Hourglass));
        }
    }

    public bool isPaused()
    {
        return paused;
    }

    public void Pause()
    {
        paused = true;
        // Update returns early while paused, so nothing overrides this zero.
        Time.timeScale = 0;
    }

    public void UnPause()
    {
        paused = false;
        // In hourglass mode, resuming continues InAndOutScale from its current phase; otherwise
        // the scale goes to 1 unless a timed effect is running.
        if (slowTimeMode)
        {
            timescaling = true;
        }
        else if (!timescaling)
        {
            Time.timeScale = 1;
        }
    }

    public void SlowButtonDown()
    {
        slowDown = true;
        // Outside hourglass mode, pressing slow cancels any timed effect so the manual ramp takes
        // over; in hourglass mode the effect keeps running.
        if (!slowTimeMode)
        {
            timescaling = false;
            on = false;
            ending = false;
            starting = false;
            timeCurrent = 0;
            lerp = 0;
        }
    }

    public void SlowButtonUp()
    {
        slowDown = false;
    }

    public void FastButtonDown()
    {
        speedUp = true;
        // Unlike slow, fast cancels the timed effect even in hourglass mode.
        timescaling = false;
        on = false;
        ending = false;
        starting = false;
        timeCurrent = 0f;
        lerp = 0f;
    }

    public void FastButtonUp()
    {
        speedUp = false;
    }

    void InAndOutScale()
    {
        if (ending)
        {
            // The phase ends when timeCurrent reaches fullDuration, not when lerp reaches 1;
            // Mathf.Lerp clamps, so the scale holds at 1 meanwhile.
            if (timeCurrent < fullDuration)
            {
                lerp += Time.unscaledDeltaTime / changeDuration;
                if (slowTimeMode)
                {
                    Time.timeScale = Mathf.Lerp(slowTimeModeScale, 1f, lerp);
                }
                else
                {
                    Time.timeScale = Mathf.Lerp(minScale, 1f, lerp);
                }
            }
            else
            {
                ending = false;
                lerp = 0f;
                Time.timeScale = 1f;
                timescaling = false;
                slowTimeMode = false;
            }
        }
        else if (!starting && !on)
        {
            // The first frame of an effect only clears the clock and enters starting, without
            // changing the scale.
            timeCurrent = 0f;
            lerp = 0f;
            starting = true;
        }
        else if (starting && !on)
        {
            // Ramps down for changeDuration seconds; Mathf.Lerp clamps, so any lerp overshoot
            // holds the target scale.
            if (timeCurrent < changeDuration)
            {
                lerp += Time.unscaledDeltaTime / changeDuration;
                if (slowTimeMode)
                {
                    Time.timeScale = Mathf.Lerp(1f, slowTimeModeScale, lerp);
                }
                else
                {
                    Time.timeScale = Mathf.Lerp(1f, minScale, lerp);
                }
            }
            else
            {
                starting = false;
                on = true;
                lerp = 0f;
            }
        }
        else if (on && !ending)
        {
            if (slowTimeMode)
            {
                Time.timeScale = slowTimeModeScale;
            }
            else
            {
                Time.timeScale = minScale;
            }
            // The hold ends at changeDuration + effectDuration after the start; with the defaults
            // that is 0.25 + 1.5 = 1.75 s, then ending runs until fullDuration.
            if (timeCurrent >= changeDuration + effectDuration)
            {
                on = false;
                ending = true;
            }
        }

        // The clock advances after every phase, including the frame that enters starting.
        timeCurrent += Time.unscaledDeltaTime;
    }

    public void SetTimescale(float _changeDuration, float _totalDuration)
    {
        changeDuration = _changeDuration;
        effectDuration = _totalDuration;
        if (!slowTimeMode)
        {
            // For a normal effect, fullDuration adds both ramps: SetTimescale(0.25, 1.5) gives 1.5
            // + 0.5 = 2 s.
            fullDuration = effectDuration + changeDuration * 2;
        }
        else
        {
            // In hourglass mode the total is fixed and the ramps fit inside it: SetTimescale(1, 6)
            // gives a 4 s hold, and the hold ends at 1 + 4 = 5 s with fullDuration 6.
            effectDuration = _totalDuration - changeDuration * 2;
            fullDuration = _totalDuration;
        }

        timeCurrent = 0;
        lerp = 0;
        starting = false;
        on = false;
        ending = false;
        // Clearing the phase flags makes the next Update begin the effect from its first phase.
        timescaling = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (screenshotMode)
        {
            // In screenshot mode, time stays at 0 unless slow is held, which ramps the scale up
            // from 0 toward minScale; timed effects and the fast button are ignored here.
            if (slowDown)
            {
                if (Time.timeScale < minScale)
                {
                    Time.timeScale += Time.unscaledDeltaTime / manualDuration;
                }
                timeCurrent += Time.unscaledDeltaTime;
            }
            else
            {
                Time.timeScale = 0;
            }
            return;
        }
        
        if (paused)
            return;

        // The manual ramps below run after InAndOutScale and adjust whatever scale it set this
        // frame.
        if (timescaling && !screenshotMode)
        {
            InAndOutScale();
        }
        if (slowDown)
        {
            if (Time.timeScale > minScale)
            {
                // The scale changes by 1 per manualDuration seconds; with 0.5, going from 1 to
                // 0.25 takes about 0.75 / 2 = 0.375 s.
                Time.timeScale -= Time.unscaledDeltaTime / manualDuration;
            }
        }
        else if(speedUp)
        {
            if(Time.timeScale < maxScale)
            {
                Time.timeScale += Time.unscaledDeltaTime / manualDuration;
            }
        }
        else if (!timescaling && Time.timeScale != 1)
        {
            // With no button held and no effect running, any leftover scale snaps back to 1.
            Time.timeScale = 1;
        }
    }

    public void TimeScale()
    {
        // Restarts InAndOutScale without resetting its phase flags or durations.
        timescaling = true;
    }
}
