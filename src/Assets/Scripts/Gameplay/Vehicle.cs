/*
 * Controls a car or bike, whether it is the player, an NPC or a ghost. Awake looks up fixed child
 * paths under "Body" and caches the Rigidbody, effects, audio sources and wheels, and links each
 * wheel back to this vehicle. Each frame, Update turns the shared steering input into an angle, a
 * steer direction and a drive torque, and also plays the engine and road sounds. FixedUpdate then
 * applies steering torque, sideways after-touch forces, drag, down-force and, for bikes, lean
 * forces to the Rigidbody. The crashed, cliffed and flipped flags are one-way stops: once set,
 * both updates skip the handling code, and Crash, Cliffed and Explode run the outro effects.
 */
using UnityEngine;
using System;
using UnityEngine.Audio;

public class Vehicle : MonoBehaviour
{
    /// <summary>
    /// Members have explicit values, with None and Money below zero and the rest counting up from
    /// zero.
    /// </summary>
    public enum Ability
    {
        None = -2,
        Money = -1,
        Missiles = 0,
        Shield = 1,
        Armor = 2,
        LMG = 3,
        Hourglass = 4
    }

    public enum SteeringDirection
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    [NonSerialized]
    public SteeringDirection steerDirection;
    public bool testSteering = false;
    public VehicleInfo vehicleInfo;
    public Color paintColor = Color.white;
    public bool orientationXConstraint = true;
    public bool orientationYConstraint = true;
    public bool orientationZConstraint = true;
    public float maxYawRange = 15f;
    public float maxPitchRange = 15f;
    public float maxRollRange = 15f;
    [Header("Constraints")]
    public bool flipRoll = false;
    /// <summary>
    /// Squared copies of the pitch velocities, filled in Awake so EngineSound can compare against
    /// sqrMagnitude without a square root.
    /// </summary>
    float sqrPeakPitchVelocity;
    float sqrBasePitchVelocity;

    [Header("Sound Settings")]
    public float idleVolume = 0.25f;
    public float runningVolume = 0.25f;
    public AudioClip idleClip;
    public AudioClip runningClip;
    AudioSource roadNoiseSoundSource;
    public AudioSource engineSoundSource;
    public float engineMinPitch = 0.8f;
    public float engineMaxPitch = 1.2f;
    public float peakPitchVelocity = 24f;
    public float basePitchVelocity = 15f;
    public float enginePitchChangeRate = 1f;
    public bool resetPitchOnStart = true;

    [Header("Bikes")]
    public bool isBike;
    public float maxAngularVelocity = 1f;
    public float leanTorque = 200;
    public float airborneLeanTorque = 100;
    public float counterTorque = 3000;
    /// <summary>
    /// Lean flags are rebuilt by CheckLean on every call; the public leanedLeft/leanedRight are
    /// true only past maxRollRange on that side.
    /// </summary>
    bool leaning;
    bool leaningLeft;
    bool leaningRight;
    [NonSerialized]
    public bool leanedLeft;
    [NonSerialized]
    public bool leanedRight;
    public float autoSteerInputRange = 0.5f;
    [NonSerialized]
    public float currentLeanAngle;

    [Header("Physics & Handling")]
    public float maxSteeringAngle = 15f;
    public float steeringWheelMultiplier = 2;
    public float startVelocity = 25f;
    public float motorTorque = 100f;
    public float currentTorque = 100f;
    public float currentBreakTorque = 100f;
    public float pitchTorque = 1f;
    public float steerTorque = 1f;
    public float afterTouchForce = 1f;
    public float downForce = 1f;
    public float airborneDownForce = 1f;
    public float flipForce = 75000f;
    public float angularInertiaResistence = 5f;
    public float angularResistenceYawAngle = 15f;
    public const float crashVelocityLossMin = 8;
    public const float crashVelocityMin = 10f;
    /// <summary>
    /// Squared crash threshold, 10 * 10 = 100, compared with velocity.sqrMagnitude in CheckCrash.
    /// </summary>
    float sqrCrashVelocityMin;
    const float maxVelocityCutoff = 24.5f;
    /// <summary>
    /// Squared speed cutoff, 24.5 * 24.5 = 600.25; above it drive torque drops to zero and linear
    /// drag rises to 0.25.
    /// </summary>
    float sqrMaxVelocity;
    public float cliffedTimeDisable = 7;
    /// <summary>
    /// Attract-mode torque divisors; Awake doubles them for bikes, so with motorTorque 100 a car
    /// creeps at 12.5 and brakes at about 16.7, while a bike creeps at 6.25 and brakes at about
    /// 8.3.
    /// </summary>
    float attractPowerDivider = 8;
    float attractBrakeDivider = 6;

    [NonSerialized]
    public bool airborne;
    [NonSerialized]
    public bool crashed;
    [NonSerialized]
    public bool cliffed;
    [NonSerialized]
    public bool flipped;

    /// <summary>
    /// Absolute Time.time at which a cliffed vehicle explodes, set by Cliffed.
    /// </summary>
    private float timeToDisable;
    [NonSerialized]
    public float steeringAngle;
    [NonSerialized]
    public Rigidbody rBody;
    [NonSerialized]
    public Vector3 lastContactPoint;
    [NonSerialized]
    public Vector3 lastvelocity;
    [NonSerialized]
    public Transform driverSeat;
    [NonSerialized]
    public Transform leftHandIKTarget;
    [NonSerialized]
    public Transform rightHandIKTarget;
    [NonSerialized]
    public Transform camTarget;
    [NonSerialized]
    public Transform cockpitCamPosition;

    GameObject exhaustFX;
    GameObject engineSmokeFX;
    ParticleSystem crashFX;
    GameObject explosionSmokeFX;
    GameObject explosion;
    GameObject explosionLight;
    PropEjector propEjectFX;
    GameObject windscreen;
    public GameObject windscreenCollider;

    float initAngularDrag;
    Transform steeringWheelRoot;
    Transform rBodyXform;
    [NonSerialized]
    public Wheel[] wheels; 	        // An array storing all the wheel game objects
    MeshRenderer[] meshes;
    Animator[] animators;
    Rotator[] rotators;

    [NonSerialized]
    public Driver myDriver;
    [NonSerialized]
    public float inputvalue;
    [NonSerialized]
    public float lastInputvalue;

    Vector3 start_rBodyLocalPosition;

    /// <summary>
    /// Static events are shared by every Vehicle instance; subscribers get no reference to which
    /// vehicle raised them.
    /// </summary>
    public static event Action onVehicleCrashed;
    public static event Action onVehicleCliffed;
    public static event Action onVehicleCrashNotifyGhostRecording;

    public Vector3 flipTorquesPerAxis;
    public bool attractMode = true;

    /// <summary>
    /// Rigidbody's own centre of mass before Awake overrides it with the COM child's position;
    /// Crash puts it back.
    /// </summary>
    Vector3 initCom;
    [NonSerialized]
    public Transform comXForm;

    /// <summary>
    /// Runs once per instance, before OnEnable. Every transform.Find path except the glass mesh and
    /// glass collider is dereferenced without a check, so each must exist in the prefab.
    /// </summary>
    void Awake()
    {
        // Resets a static flag shared by all vehicles, so a roll state left over from an earlier
        // vehicle does not carry into this one.
        FlipCarTrigger.inRoll = false;
        if (isBike)
        {
            attractPowerDivider = 16;
            attractBrakeDivider = 12;
        }

        abilityManager = GetComponent<VehicleAbilityManager>();
        sqrMaxVelocity = maxVelocityCutoff * maxVelocityCutoff;
        sqrCrashVelocityMin = crashVelocityMin * crashVelocityMin;
        sqrPeakPitchVelocity = peakPitchVelocity * peakPitchVelocity;
        sqrBasePitchVelocity = basePitchVelocity * basePitchVelocity;

        if (isBike)
        {
            // The FAP point is used only by bikes, as the point where FAPBikeLean applies its
            // sideways forces.
            fap = transform.Find("Body/FAP").localPosition;
        }
        comXForm = transform.Find("Body/COM");
        // Stored in local space, because the COM is set on rBody, which is a child of this object.
        com = comXForm.localPosition;
        rBody = GetComponentInChildren<Rigidbody>();
        initCom = rBody.centerOfMass;
        rBody.centerOfMass = com;
        if (isBike)
        {
            // Limits how fast a bike can spin; Update raises this to 7 while a roll is in
            // progress, and Crash sets it to 7.
            rBody.maxAngularVelocity = maxAngularVelocity;
        }
        start_rBodyLocalPosition = rBody.transform.localPosition;
        rBodyXform = rBody.transform;
        exhaustFX = transform.Find("Body/FX/ExhaustFX").gameObject;
        engineSmokeFX = transform.Find("Body/FX/EngineSmokeFX").gameObject;
        crashFX = transform.Find("Body/FX/CrashFX").GetComponent<ParticleSystem>();
        crashFX.GetComponent<ParticleSystemRenderer>().material = (Material)Resources.Load("Materials/CarPaint");
        crashFX.GetComponent<ParticleSystemRenderer>().material.SetColor("_Color", paintColor);
        propEjectFX = GetComponentInChildren<PropEjector>();
        explosion = transform.Find("Body/FX/Explosion").gameObject;
        explosionSmokeFX = transform.Find("Body/FX/ExplosionSmokeFX").gameObject;
        explosionLight = transform.Find("Body/FX/ExplosionLight").gameObject;
        engineSoundSource = transform.Find("Body/Sound/EngineSoundSource").GetComponent<AudioSource>();
        roadNoiseSoundSource = transform.Find("Body/Sound/RoadNoiseSoundSource").GetComponent<AudioSource>();

        // Adds the time-scale pitch helper to the road-noise object only if it is missing, so
        // re-running setup never stacks duplicates.
        if (!roadNoiseSoundSource.gameObject.GetComponent<TimeScalePitch>())
        {
            roadNoiseSoundSource.gameObject.AddComponent<TimeScalePitch>();
        }

        // The windscreen mesh and collider are optional; both stay null when the prefab has no
        // glass, and ShowWindScreen checks for that.
        Transform windscreenTR = transform.Find("Body/Mesh/Glass");
        if (windscreenTR)
        {
            windscreen = windscreenTR.gameObject;
        }

        Transform windscreenColTR = transform.Find("Body/Collision/COL_Glass");
        if (windscreenColTR)
        {
            windscreenCollider = windscreenColTR.gameObject;
        }

        initAngularDrag = rBody.angularDrag;
        wheels = GetComponentsInChildren<Wheel>();
        meshes = GetComponentsInChildren<MeshRenderer>();
        // Each wheel gets the Rigidbody and this vehicle, so the wheels can push on the body and
        // read handling values such as currentTorque.
        foreach (var wheel in wheels)
        {
            wheel.parentRigidbody = rBody;
            wheel.myVehicle = this;
        }
        steeringWheelRoot = transform.Find("Body/DriverPosition/SteeringWheelRoot").transform;
        animators = GetComponentsInChildren<Animator>();
        rotators = GetComponentsInChildren<Rotator>();
    }

    /// <summary>
    /// Stops the exhaust, animators, rotators and engine audio object while leaving physics and
    /// meshes untouched.
    /// </summary>
    public void DisableEffects()
    {
        exhaustFX.SetActive(false);
        foreach (var a in animators)
        {
            a.enabled = false;
        }
        foreach (var r in rotators)
        {
            r.enabled = false;
        }
        engineSoundSource.gameObject.SetActive(false);
    }

    int driverIndex = -1;

    public int GetDriverIndex()
    {
        return driverIndex;
    }

    /// <summary>
    /// Out-of-range indices become -1, meaning no driver, and repeating the current index does
    /// nothing. Otherwise the old driver object is deactivated, and the new one is instantiated
    /// once per index under DriverPosition with its hands aimed at the steering-wheel anchors. On
    /// later calls the cached object is only reactivated.
    /// </summary>
    public void SetDriverIndex(int index)
    {
        if ((index < 0) || (index >= DriverInfoSet.instance.data.Length))
            index = -1;
        if (index == driverIndex)
            return;

        // Only driverIndex >= 0 reaches driverList here, and driverIndex becomes non-negative only
        // after the list has been created below.
        if (driverIndex >= 0)
        {
            driverList[driverIndex].SetActive(false);
            myDriver = null;
        }
        driverIndex = index;
        if (driverIndex < 0)
            return;

        // The cache is sized to the driver data length on first use, so every valid index has a
        // slot.
        if (driverList == null)
            driverList = new GameObject[DriverInfoSet.instance.data.Length];

        if (driverList[driverIndex] == null)
        {
            Transform driverPosition = transform.Find("Body/DriverPosition");
            DriverInfo driverInfo = DriverInfoSet.instance.data[driverIndex];
            GameObject driverObject = Instantiate(driverInfo.prefab, driverPosition.position, driverPosition.rotation);
            myDriver = driverObject.GetComponent<Driver>();
            myDriver.myVehicle = this;
            myDriver.transform.parent = driverPosition;
            if (isBike)
            {
                // Bike drivers are snapped exactly onto the seat anchor; car drivers keep the
                // world pose they were instantiated with.
                myDriver.transform.localPosition = Vector3.zero;
                myDriver.transform.localEulerAngles = Vector3.zero;
            }
            myDriver.leftArmIK.target = steeringWheelRoot.Find("LeftHandAnchor");
            myDriver.rightArmIK.target = steeringWheelRoot.Find("RightHandAnchor");
            driverList[driverIndex] = driverObject;
        }
        else
        {
            myDriver = driverList[driverIndex].GetComponent<Driver>();
            driverList[driverIndex].SetActive(true);
        }
    }

    void OnEnable()
    {
        // OnEnable runs before Start, so in steering-test mode myDriver is already set when Start
        // picks the running clip.
        if (testSteering)
            SetDriverIndex(0);
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Applies the layer only to objects holding the MeshRenderers gathered in Awake; other
    /// children keep their layers.
    /// </summary>
    public void ChangeMeshLayer(int layer)
    {
        for (int i = 0; i < meshes.Length; i++)
        {
            meshes[i].gameObject.layer = layer;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Routes both sources through the pool's mixer group only when a pool instance exists;
        // otherwise their output is left as it is.
        if (AudioSourcePool.instance != null)
        {
            engineSoundSource.outputAudioMixerGroup = AudioSourcePool.instance.mixerGroup;
            roadNoiseSoundSource.outputAudioMixerGroup = AudioSourcePool.instance.mixerGroup;
        }

        // A vehicle with a driver starts on the running clip, and one without starts on the idle
        // clip at pitch 1.
        if (myDriver != null)
        {
            // Set player sound
            engineSoundSource.clip = runningClip;
            if (resetPitchOnStart)
            {
                engineSoundSource.pitch = 1;
            }
            engineSoundSource.volume = runningVolume;
            engineSoundSource.Play();
        }
        else
        {
            //Set idle sound
            engineSoundSource.clip = idleClip;
            engineSoundSource.pitch = 1;
            engineSoundSource.volume = idleVolume;
            engineSoundSource.Play();
        }
    }

    /// <summary>
    /// Moves the root, puts the Rigidbody child back at its original local offset, and sets its
    /// world rotation. Velocity is not changed here.
    /// </summary>
    public void MoveVehicle(Vector3 newPosition, Quaternion rot)
    {
        transform.position = newPosition;
        rBodyXform.localPosition = start_rBodyLocalPosition;
        rBodyXform.rotation = rot;
    }

    public void ShowWindScreen(bool state)
    {
        if (windscreen != null)
        {
            windscreen.SetActive(state);
        }
    }

    /// <summary>
    /// Keeps an intro-mode vehicle hovering around the spawn z. Faster than 1.5 it brakes; slower,
    /// it creeps toward the spawn point, forward when behind it and backward when ahead. At exactly
    /// the spawn z the torques are left unchanged.
    /// </summary>
    void AttractModeControl()
    {
        if (rBody.transform.position.z < GameManager.instance.spawnPos.z)
        {
            if (rBody.velocity.magnitude > 1.5)
            {
                currentBreakTorque = motorTorque / attractBrakeDivider;
                currentTorque = 0;
            }
            else
            {
                currentBreakTorque = 0;
                currentTorque = motorTorque / attractPowerDivider;
            }
        }
        else if (rBody.transform.position.z > GameManager.instance.spawnPos.z)
        {
            if (rBody.velocity.magnitude > 1.5)
            {
                currentBreakTorque = motorTorque / attractBrakeDivider;
                currentTorque = 0;
            }
            else
            {
                currentBreakTorque = 0;
                currentTorque = -(motorTorque / attractPowerDivider);
            }
        }
    }

    /// <summary>
    /// Reports airborne only when no wheel collider touches the ground; with an empty wheel array
    /// the result is true.
    /// </summary>
    bool Airborne()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i].GetComponent<WheelCollider>().isGrounded == true)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Unity reports Euler angles in 0..360, so values above 180 stand for negative tilts. With
    /// maxPitchRange 15, an x of 300 snaps to 345 and an x of 30 snaps to 15, and each snap also
    /// zeroes the angular velocity.
    /// </summary>
    void ClampRotation()
    {

        // Lock in rotations:
        if (orientationXConstraint)
        {
            if (rBody.transform.eulerAngles.x > 180 && rBody.transform.eulerAngles.x < 360 - maxPitchRange)
            {
                rBody.transform.eulerAngles = new Vector3(360 - maxPitchRange, rBody.transform.eulerAngles.y, rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
            else if (rBody.transform.eulerAngles.x < 180 && rBody.transform.eulerAngles.x > maxPitchRange)
            {
                rBody.transform.eulerAngles = new Vector3(maxPitchRange, rBody.transform.eulerAngles.y, rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
        }

        // Lock in rotations:
        if (orientationYConstraint)
        {
            if (rBody.transform.eulerAngles.y > 180 && rBody.transform.eulerAngles.y < 360 - maxYawRange)
            {
                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, 360 - maxYawRange, rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
            else if (rBody.transform.eulerAngles.y < 180 && rBody.transform.eulerAngles.y > maxYawRange)
            {
                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, maxYawRange, rBody.transform.eulerAngles.z);
                rBody.angularVelocity = Vector3.zero;
            }
        }

        // Lock in rotations:
        if (orientationZConstraint)
        {
            if (rBody.transform.eulerAngles.z > 180 && rBody.transform.eulerAngles.z < 360 - maxRollRange)
            {
                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, rBody.transform.eulerAngles.y, 360 - maxRollRange);
                rBody.angularVelocity = Vector3.zero;
                // Also records which side the roll limit was hit on, matching the flag meanings in
                // CheckLean.
                leanedLeft = false;
                leanedRight = true;
            }
            else if (rBody.transform.eulerAngles.z < 180 && rBody.transform.eulerAngles.z > maxRollRange)
            {
                leanedLeft = true;
                leanedRight = false;
                rBody.transform.eulerAngles = new Vector3(rBody.transform.eulerAngles.x, rBody.transform.eulerAngles.y, maxRollRange);
                rBody.angularVelocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Runs once per vehicle; the crashed flag blocks repeat calls. The player branch adds slow
    /// motion, events, the outro, flip counting, sparks, prop ejection and stopping the animators.
    /// The NPC branch only ejects the driver and plays the crash sound and effects.
    /// </summary>
    public void Crash(Vector3 pos, Quaternion rot, bool speedCrash = false, bool flipCrash = false)
    {

        if (!crashed)
        {
            // Loosens the spin limit and restores the original centre of mass so the wreck tumbles
            // freely.
            rBody.maxAngularVelocity = 7;
            rBody.centerOfMass = initCom;

            if (GameManager.instance.playerVehicle == this)
            {
                // Slow motion is skipped when the vehicle went off a cliff, in screenshot mode, or
                // while a replay plays.
                if (!cliffed && !GameManager.instance.screenshotMode && !BrakesReplayManager.PlayingReplay())
                {
                    TimeScaleController.instance.SetTimescale(0.25f, 1.5f);
                }
                crashed = true;
                onVehicleCrashed?.Invoke();
                // Ghost vehicles raise the crash event but do not notify ghost recording or count
                // flips.
                if (!bGhost)
                    onVehicleCrashNotifyGhostRecording?.Invoke();
                AudioManager.instance.PlayOutro(true);
                if (flipCrash)
                {
                    myDriver.Eject(false);
                    if (!bGhost)
                        GameData.carFlips++;
                }
                else
                {
                    myDriver.Eject(true);
                }

                // Stop player sound
                engineSoundSource.Stop();
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Crash, true, false, rBody.transform);

                // For speed crashes the position is local, so the Vector3.zero passed by
                // CheckCrash and CheckFlipOver puts the effect at the vehicle's own origin.
                if (speedCrash == true)
                {
                    crashFX.transform.localPosition = pos;
                    crashFX.transform.localRotation = rot;
                }
                else
                {
                    crashFX.transform.position = pos;
                    crashFX.transform.rotation = rot;
                }
                FXManager.instance.CreateFX(FXManager.FXType.Spark, crashFX.transform.position, crashFX.transform.rotation);
                exhaustFX.SetActive(false);
                engineSmokeFX.SetActive(true);
                
                crashFX.Play();
                if (propEjectFX)
                {
                    propEjectFX.Eject(lastvelocity);
                }
                foreach (var a in animators)
                {
                    a.enabled = false;
                }
                foreach (var r in rotators)
                {
                    r.enabled = false;
                }
            }
            else
            {
                // Crash & explosion FX play on all npcs after impact
                crashed = true;
                myDriver.Eject(false);
                // Stop player sound
                engineSoundSource.Stop();
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.Crash, true, false, rBody.transform);

                crashFX.transform.position = pos;
                crashFX.transform.rotation = rot;
                FXManager.instance.CreateFX(FXManager.FXType.Spark, crashFX.transform.position, crashFX.transform.rotation);
                exhaustFX.SetActive(false);
                engineSmokeFX.SetActive(true);
                
                crashFX.Play();
            }
        }
    }

    /// <summary>
    /// A live player vehicle counts as crashed once the game has started and its speed falls below
    /// crashVelocityMin. For example, 9 m/s gives sqrMagnitude 81, which is under 100. Vehicles
    /// already crashed, in test steering, without a driver, or ghosts are skipped.
    /// </summary>
    public void CheckCrash()
    {
        if (crashed == true || testSteering)
        {
            return;
        }

        if (myDriver == null)
        {
            return;
        }

        if (!GameManager.gameStarted)
        {
            return;
        }

        if (bGhost)
        {
            return;
        }

        if ((rBody.velocity.sqrMagnitude < sqrCrashVelocityMin))
        {
            Crash(Vector3.zero, Quaternion.identity, true);
            return;
        }
    }

    /// <summary>
    /// Maps speed squared linearly onto pitch between base and peak velocity. With the defaults, 15
    /// m/s gives 0.8, 24 m/s gives 1.2, and 20 m/s gives 0.8 + (400 - 225) * 0.4 / 351 ≈ 1.0. The
    /// clamp holds slower or faster speeds at the ends of the range.
    /// </summary>
    void EngineSound()
    {
        float pitchValue = 1;
        if (airborne)
        {
            //Set engine min value
            pitchValue = engineMinPitch;
        }
        else
        {
            // Set engine accellerating sound
            pitchValue = engineMinPitch + (rBody.velocity.sqrMagnitude - sqrBasePitchVelocity) * (engineMaxPitch - engineMinPitch) / (sqrPeakPitchVelocity - sqrBasePitchVelocity);
        }
        pitchValue = Mathf.Clamp(pitchValue, engineMinPitch, engineMaxPitch);
        // A zero time scale would stall the Lerp because deltaTime is zero, so pitch is set to 0
        // directly.
        if (Time.timeScale == 0)
        {
            engineSoundSource.pitch = 0;
        }
        else
        {
            // The target is scaled by timeScale so the engine deepens in slow motion, and pitch
            // moves toward it at enginePitchChangeRate per second.
            engineSoundSource.pitch = Mathf.Lerp(engineSoundSource.pitch, pitchValue * Time.timeScale, enginePitchChangeRate * Time.deltaTime);
        }

    }

    /// <summary>
    /// Sets the flag even for ghosts, but only non-ghost vehicles start the outro, the explosion
    /// timer and the event. A repeat call does nothing.
    /// </summary>
    public void Cliffed()
    {
        if (cliffed == true)
        {
            return;
        }
        cliffed = true;

        if (bGhost)
            return;

        AudioManager.instance.PlayOutro(false);

        timeToDisable = Time.time + cliffedTimeDisable;

        onVehicleCliffed?.Invoke();
    }

    /// <summary>
    /// Reads yaw beyond maxYawRange as an overturn when flipRoll is on. It then kicks the body with
    /// a roll impulse toward that side, lowers drag and records a flip crash. FixedUpdate stops
    /// calling this once flipped is set.
    /// </summary>
    void CheckFlipOver()
    {
        if (flipRoll && !airborne && !crashed)
        {
            // Check for overturned flip
            if (rBody.transform.eulerAngles.y > 180 && rBody.transform.eulerAngles.y < 360 - maxYawRange)
            {
                rBody.AddRelativeTorque(-Vector3.forward * flipForce, ForceMode.Impulse);
                rBody.drag = 0.1f;
                rBody.angularDrag = 0.05f;
                Crash(Vector3.zero, Quaternion.identity, true, true);
                flipped = true;
            }
            else if (rBody.transform.eulerAngles.y < 180 && rBody.transform.eulerAngles.y > maxYawRange)
            {
                rBody.AddRelativeTorque(Vector3.forward * flipForce, ForceMode.Impulse);
                rBody.drag = 0.1f;
                rBody.angularDrag = 0.05f;
                Crash(Vector3.zero, Quaternion.identity, true, true);
                flipped = true;
            }
        }
    }

    /// <summary>
    /// Switches to the running engine loop, starts road noise, and releases any Rigidbody
    /// constraints on bikes.
    /// </summary>
    public void GameStarted()
    {
        engineSoundSource.clip = runningClip;
        engineSoundSource.volume = runningVolume;
        engineSoundSource.Play();
        roadNoiseSoundSource.Play();
        if (isBike)
        {
            rBody.constraints = RigidbodyConstraints.None;
        }
    }

    /// <summary>
    /// The driver is ejected here only if Crash has not already done so. Making the body kinematic
    /// freezes it, and that also stops Update from calling this again.
    /// </summary>
    void Explode()
    {
        if (!crashed)
        {
            myDriver.Eject(true);
        }
        rBody.isKinematic = true;
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.DistantExplosion, false, false, null);
        roadNoiseSoundSource.Stop();
        engineSoundSource.Stop();
        exhaustFX.SetActive(false);
        explosion.SetActive(true);
        explosionSmokeFX.SetActive(true);
        engineSmokeFX.SetActive(false);
        explosionLight.SetActive(true);
        foreach (var mesh in meshes)
        {
            mesh.enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {

        // Ghosts keep whatever inputvalue they already have; every other vehicle reads the shared
        // steering input.
        if (!bGhost)
            inputvalue = InputManager.steeringInputValue;
        // Taken before the bike code below can zero or replace inputvalue, so it holds the raw
        // input.
        lastInputvalue = inputvalue;
        steeringAngle = maxSteeringAngle * inputvalue;

        if (inputvalue < 0)
        {
            // For negative input the result equals maxSteeringAngle * inputvalue, so the sign
            // follows the input.
            steeringAngle = -(-maxSteeringAngle * inputvalue);
        }

        steerDirection = SteeringDirection.None;

        // Steeering Check
        if (steeringAngle < 0)
        {
            steerDirection = SteeringDirection.Left;
        }
        else if (steeringAngle > 0)
        {
            steerDirection = SteeringDirection.Right;
        }

        if (inputvalue != 0)
        {
            leaning = true;
        }
        else
        {
            leaning = false;
        }

        // Bikes only turn once they have leaned past maxRollRange toward the steer side; until
        // then, input on the ground is cancelled. With no input, the lean itself steers.
        if (isBike && !GameManager.introMode)
        {
            CheckLean();
            // Uses the airborne value from the previous frame, since airborne is refreshed further
            // down.
            if ((steerDirection == SteeringDirection.Right && leanedRight == false) || (steerDirection == SteeringDirection.Left && leanedLeft == false))
            {
                if (!airborne)
                {
                    inputvalue = 0;
                    steeringAngle = 0;
                }
            }
            else if (steerDirection == SteeringDirection.None && FlipCarTrigger.inRoll == false && !airborne)
            {
                // Remaps lean into a steering input. A lean of -20 degrees with range 0.5 gives
                // -0.5 + 50 * 1 / 140 ≈ -0.14, and upright gives 0.
                inputvalue = GetNormalisedRangeValue(-autoSteerInputRange, autoSteerInputRange, currentLeanAngle, -70, 70);
                steeringAngle = maxSteeringAngle * inputvalue;
                if (inputvalue < 0)
                {
                    steeringAngle = -(-maxSteeringAngle * inputvalue);
                }
            }
        }

        // Steering Wheel Anim [NOT BIKES]
        if (!isBike)
        {
            // The wheel turns opposite to the steering angle, amplified by
            // steeringWheelMultiplier.
            steeringWheelRoot.localEulerAngles = new Vector3(steeringWheelRoot.localEulerAngles.x, 0, -(steeringAngle * steeringWheelMultiplier));
        }

        // Driverless or test vehicles just hold 1000 brake torque and skip the rest.
        if (myDriver == null || testSteering)
        {
            currentBreakTorque = 1000;
            return;
        }

        if (GameManager.introMode && attractMode)
        {
            AttractModeControl();
            return;
        }

        // The isKinematic test makes the explosion fire once, since Explode sets it.
        if (cliffed == true && Time.time > timeToDisable && !rBody.isKinematic)
        {
            Explode();
        }

        // Road Noise
        if (crashed == true)
        {
            roadNoiseSoundSource.Stop();
        }
        else if (airborne == false)
        {
            roadNoiseSoundSource.volume = 0.35f;
        }
        else if (airborne == true)
        {
            roadNoiseSoundSource.volume = 0;
        }

        // Everything below, including the airborne refresh and engine sound, stops after a cliff
        // or crash.
        if (cliffed == true || crashed == true)
        {
            return;
        }
        CheckCrash();

        // Airborne Check
        airborne = Airborne();

        // Update Engine Sound
        EngineSound();

        // Handling setting
        if (rBody.velocity.sqrMagnitude < sqrMaxVelocity && !airborne)
        {
            // Drive torque is only applied on the ground below the speed cutoff; the wheels read
            // currentTorque.
            currentTorque = motorTorque;
        }
        else
        {
            currentTorque = 0;
        }
        if (isBike)
        {
            // A roll in progress raises the bike's spin limit to 7 so the roll can complete.
            rBody.maxAngularVelocity = FlipCarTrigger.inRoll ? 7 : maxAngularVelocity;
        }
    }

    /// <summary>
    /// Keeps a third of the angular velocity whenever the steer direction differs from the last
    /// physics step. For example, a yaw rate of 2 becomes 0.66, which damps snap reversals.
    /// </summary>
    public void CheckDirectionChange()
    {
        if (lastSteeringDirection != steerDirection)
        {
            rBody.angularVelocity = rBody.angularVelocity * 0.33f;
        }
    }

    /// <summary>
    /// Turns roll into flags and a signed lean angle. A z of 20 gives a currentLeanAngle of -20
    /// with leaningLeft set, and leanedLeft as well once z is past maxRollRange. A z of 340 gives
    /// +20 on the right side.
    /// </summary>
    void CheckLean()
    {
        float zRot = rBody.transform.eulerAngles.z;
        leanedLeft = false;
        leanedRight = false;

        leaningRight = false;
        leaningLeft = false;

        if (zRot > 180)
        {
            leaningRight = true;
            if (zRot < 360 - maxRollRange)
            {
                leanedRight = true;
            }
        }
        if (zRot < 180)
        {
            leaningLeft = true;
            if (zRot > maxRollRange)
            {
                leanedLeft = true;
            }
        }

        if (zRot > 180)
        {
            currentLeanAngle = 360 - zRot;
        }
        else
        {
            currentLeanAngle = 0 - zRot;
        }
    }

    /// <summary>
    /// Pushes sideways at the FAP point to roll the bike. While the bike is short of full lean
    /// toward the steer side it pushes into the lean with leanTorque, or airborneLeanTorque in the
    /// air. Past it, counterTorque pushes back. With no steering it pushes back only when the roll
    /// exceeds maxRollRange.
    /// </summary>
    void FAPBikeLean()
    {
        if (crashed)
        {
            return;
        }

        float zRot = rBody.transform.eulerAngles.z;

        float temp_leanTorque = leanTorque;
        if (airborne)
        {
            temp_leanTorque = airborneLeanTorque;
        }

        CheckLean();

        // === LEANING ===
        if (steerDirection == SteeringDirection.Left)
        {
            if (leanedLeft == false)
            {
                rBody.AddForceAtPosition(-rBodyXform.right * temp_leanTorque, rBodyXform.TransformPoint(fap));
            }
            else
            {
                rBody.AddForceAtPosition(rBodyXform.right * counterTorque, rBodyXform.TransformPoint(fap));
            }
        }
        if (steerDirection == SteeringDirection.Right)
        {
            if (leanedRight == false)
            {
                rBody.AddForceAtPosition(rBodyXform.right * temp_leanTorque, rBodyXform.TransformPoint(fap));
            }
            else
            {
                rBody.AddForceAtPosition(-rBodyXform.right * counterTorque, rBodyXform.TransformPoint(fap));
            }
        }
        if (steerDirection == SteeringDirection.None)
        {
            bool leanedState = false;
            temp_leanTorque = counterTorque;
            if (zRot > maxRollRange && zRot < 180 || zRot > 180 && zRot < 360 - maxRollRange)
            {
                leanedState = true;
            }

            if (leanedState == false)
            {
                return;
            }
            if (zRot > 180 && zRot < 360 - maxRollRange)
            {
                rBody.AddForceAtPosition(-rBodyXform.right * temp_leanTorque, rBodyXform.TransformPoint(fap));
            }
            else if (zRot > maxRollRange)
            {
                rBody.AddForceAtPosition(rBodyXform.right * temp_leanTorque, rBodyXform.TransformPoint(fap));
            }
        }
    }

    /// <summary>
    /// Steer direction from the previous physics step, used by CheckDirectionChange and updated at
    /// the end of FixedUpdate.
    /// </summary>
    SteeringDirection lastSteeringDirection;

    Vector3 com;
    Vector3 fap;

    [NonSerialized]
    public bool bGhost;

    /// <summary>
    /// The flip check runs before the crashed/cliffed exit so a freshly flipped vehicle still gets
    /// its impulse. Ghosts, vehicles with no driver and frames before the game starts get no
    /// physics handling at all.
    /// </summary>
    void FixedUpdate()
    {
        if (!GameManager.gameStarted || myDriver == null)
        {
            return;
        }

        if (bGhost)
        {
            return;
        }

        if (flipped == false)
        {
            CheckFlipOver();
        }
        if (cliffed == true || crashed == true || flipped == true)
        {
            return;
        }

        // Direction Change Limit
        if (airborne == false)
        {
            CheckDirectionChange();
        }

        if (TimeScaleController.instance.slowTimeMode)
        {
            // Slow motion doubles yaw torque and multiplies the after-touch push by six so
            // steering stays responsive.
            rBody.AddRelativeTorque(Vector3.up * (steerTorque * 2) * inputvalue);
            if (!airborne)
            {
                // -Vector3.left is world right, so this push grows with steeringAngle and takes
                // its sign.
                rBody.AddForce(-Vector3.left * (afterTouchForce * 6) * steeringAngle);
            }
        }
        // Add Steering
        else
        {
            if (isBike)
            {
                if (airborne && !InputManager.instance.inFlip)
                {
                    rBody.AddRelativeTorque(Vector3.up * steerTorque * inputvalue);
                }
                // Bikes get ground after-touch only when leaned past range toward the steer side,
                // matching the input gating in Update.
                if ((leanedLeft == true && steerDirection == SteeringDirection.Left) || (leanedRight == true && steerDirection == SteeringDirection.Right))
                {
                    rBody.AddForce(-Vector3.left * afterTouchForce * steeringAngle);
                }
            }
            else
            {
                rBody.AddRelativeTorque(Vector3.up * steerTorque * inputvalue);
            }
        }
        //Add an extra drag when vehicle is going faster than the max velocity cutoff
        if (rBody.velocity.sqrMagnitude > sqrMaxVelocity)
        {
            rBody.drag = 0.25f;
        }
        else
        {
            rBody.drag = 0;
        }

        // In the air, angular drag rises and pitch torque nudges the nose by band: harder (×3)
        // when x is above 180, normal below 45, and reversed and weakened (divided by
        // crashVelocityMin) between 45 and 90.
        if (airborne == true && !flipped)
        {
            rBody.angularDrag = 2f;

            rBody.AddForce(-rBodyXform.up * airborneDownForce);

            if (TimeScaleController.instance.slowTimeMode)
            {
                rBody.AddForce(-Vector3.left * (afterTouchForce * 6) * steeringAngle);
            }
            else
            {
                rBody.AddForce(-Vector3.left * afterTouchForce * steeringAngle);
            }
            if (rBodyXform.localEulerAngles.x > 180 && rBodyXform.localEulerAngles.x < 360)
            {
                rBody.AddRelativeTorque(Vector3.left * (pitchTorque * 3));
            }
            else if (rBodyXform.localEulerAngles.x >= 0 && rBodyXform.localEulerAngles.x < 45)
            {
                rBody.AddRelativeTorque(Vector3.left * pitchTorque);
            }
            else if (rBodyXform.localEulerAngles.x >= 45 && rBodyXform.localEulerAngles.x < 90)
            {
                rBody.AddRelativeTorque(Vector3.left * -(pitchTorque / crashVelocityMin));
            }
        }
        else
        {
            // Add Down Force
            rBody.AddForce(-rBodyXform.up * downForce);


            // On the ground, steering restores the original angular drag; without steering, a yaw
            // beyond angularResistenceYawAngle raises it to resist further rotation. Inside that
            // angle the previous drag is kept.
            if (steeringAngle != 0)
            {
                rBody.angularDrag = initAngularDrag;
            }
            else
            {
                if (rBody.transform.eulerAngles.y > 180 && rBody.transform.eulerAngles.y < 360 - angularResistenceYawAngle)
                {
                    rBody.angularDrag = angularInertiaResistence;
                }
                else if (rBody.transform.eulerAngles.y < 180 && rBody.transform.eulerAngles.y > angularResistenceYawAngle)
                {
                    rBody.angularDrag = angularInertiaResistence;
                }
            }
        }
        lastSteeringDirection = steerDirection;
        lastvelocity = rBody.velocity;

        if (isBike)
        {
            FAPBikeLean();
        }
    }

    // brakes abilities:
    [NonSerialized]
    public VehicleAbilityManager abilityManager;
    /// <summary>
    /// Ghosts in a challenge replay never survive; otherwise an active Shield or Armor lets a hit
    /// be survived.
    /// </summary>
    public bool CouldSurviveHit()
    {
        if (bGhost && BrakesReplayManager.ChallengingReplay())
            return false;
        return abilityManager.IsAbilityActive(Ability.Shield) || abilityManager.IsAbilityActive(Ability.Armor);
    }
    /// <summary>
    /// Shield absorbs the hit and stays active, while Armor absorbs it and is used up. With neither
    /// active, this method changes nothing.
    /// </summary>
    public void TakeHit()
    {
        if (crashed)
            return;

        if (abilityManager.IsAbilityActive(Ability.Shield))
        {
            return;
        }
        if (abilityManager.IsAbilityActive(Ability.Armor))
        {
            abilityManager.DeactivateAbility(Ability.Armor);
        }
    }

    #region Helpers
    /// <summary>
    /// Linear remap with no clamping, so inputs outside the range give outputs outside it. For
    /// example, (-0.5, 0.5, 35, -70, 70) gives 0.25. minRange and maxRange must differ.
    /// </summary>
    public float GetNormalisedRangeValue(float minOutputValue, float maxOutputValue, float inputValue, float minRange, float maxRange)
    {
        return minOutputValue + (inputValue - minRange) * (maxOutputValue - minOutputValue) / (maxRange - minRange);
    }
    #endregion

    /// <summary>
    /// Cache of instantiated driver objects indexed by driver index, created on first use in
    /// SetDriverIndex.
    /// </summary>
    GameObject[] driverList;
}
