/*
 * Plays an intro cutscene when GameManager raises onStartCutScene: StartCutScene raises
 * onCutSceneStarted, hides the frontend camera and starts the ShotSequence coroutine. That
 * coroutine walks the shots array in order. For each shot it activates the shot's set and
 * publishes its camera through activeCameraXForm and onCameraChanged. Then, each frame, it
 * advances currentShotTime and fires that shot's timed sounds, effects, vehicle move, music start
 * and facial expression. After the last shot, or when the player skips in Update, CutsceneOver
 * hides the final set, raises onCutSceneEnded and records in PlayerPrefs that the cutscene may be
 * skipped next time. Setting test runs the sequence as a preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cutscene : MonoBehaviour
{
    public static event Action onCutSceneStarted;
    public static event Action onCutSceneEnded;
    public static event Action onCameraChanged;
    public static Cutscene instance;
    public CutsceneShot[] shots;
    public GameObject frontendCamera;
    public bool test;
    bool testing;

    public AudioClip engineSound;
    public AudioSource engineSource;
    [NonSerialized]
    public AudioSource music;

    Animator driverAnimator;
    Transform driverPosition;

    public static Transform activeCameraXForm;

    float timeIntroStarted;
    bool checkForSkip = false;
    float currentShotTime;

    Vehicle playerVehicle;

    void OnEnable()
    {
        // The static instance points at whichever Cutscene was enabled most recently.
        instance = this;
        GameManager.onStartCutScene += StartCutScene;
        // When this block is skipped, engineSound, engineSource and driverPosition keep their
        // inspector values, which ShotSequence later reads for engine setup and driver attachment.
        if (GameManager.instance != null) //can be null when in car select testing
        {
            engineSound = GameManager.instance.playerVehicle.runningClip;
            engineSource = GameManager.instance.playerVehicle.engineSoundSource;
            driverPosition = GameManager.instance.playerVehicle.transform.Find("Body/DriverPosition");
        }

    }

    // Use this for initialization
    void Start()
    {

    }

    void OnDisable()
    {
        GameManager.onStartCutScene -= StartCutScene;
    }


    void StartCutScene()
    {
        Fader.instance.FadeIn(0.25f, true);
        if (onCutSceneStarted != null)
        {
            onCutSceneStarted();
        }
        frontendCamera.SetActive(false);
        // driverAnimator and playerVehicle are set here and are read later by ShotSequence and its
        // helpers.
        driverAnimator = GameManager.instance.playerVehicle.myDriver.GetComponent<Animator>();
        driverAnimator.enabled = true;
        playerVehicle = GameManager.instance.playerVehicle;
        StartCoroutine(ShotSequence());
        timeIntroStarted = Time.time;
        // Enabling checkForSkip lets Update start watching for skip input.
        checkForSkip = true;

    }

    void EvaluateSounds(CutsceneShot shot)
    {
        for(int e=0; e<shot.sounds.Length; e++)
        {
            // Each entry fires on the first frame its timeToPlay has been reached; the played flag
            // stops it repeating on later frames.
            if(currentShotTime >= shot.sounds[e].timeToPlay && !shot.sounds[e].played)
            {
                if (shot.sounds[e].attachToPlayer)
                {
                    // attachToPlayer replaces the entry's location with the driver's head, so the
                    // sound plays there.
                    shot.sounds[e].location = playerVehicle.myDriver.driversHead.transform;
                }
                AudioManager.instance.PlaySoundEffect(shot.sounds[e].sound, shot.sounds[e].spatial, shot.sounds[e].attach, shot.sounds[e].location != null ? shot.sounds[e].location : null );
                shot.sounds[e].played = true;
            }
        }
    }
    void EvaluateEffects(CutsceneShot shot)
    {
        for (int e = 0; e < shot.effects.Length; e++)
        {
            if(currentShotTime >= shot.effects[e].timeToPlay && !shot.effects[e].played)
            {
                // The effect spawns at xForm's position and takes its rotation only when
                // alignWithXForm is set.
                FXManager.instance.CreateFX(shot.effects[e].effect, shot.effects[e].xForm.position, shot.effects[e].alignWithXForm ? shot.effects[e].xForm.rotation : Quaternion.identity);
                shot.effects[e].played = true;
            }
        }
    }

    IEnumerator ShotSequence()
    {

        //Start Music
        if (music != null)
            music.time = 0;

        for (int s = 0; s < shots.Length; s++)
        {
            //Hide Prev Shot
            if (s != 0)
            {
                // Only one shot set is active at a time; the final one is hidden in CutsceneOver.
                shots[s - 1].set.SetActive(false);
            }

            //Setup Engine Sound
            if (shots[s].engineSource != null)
            {
                // The shot's own engine source copies the player's running clip, pitch and volume
                // and loops, so the engine sounds the same as the vehicle.
                shots[s].engineSource.clip = engineSound;
                shots[s].engineSource.pitch = engineSource.pitch;
                shots[s].engineSource.volume = GameManager.instance.playerVehicle.runningVolume;
                shots[s].engineSource.loop = true;
            }

            //Driver Animation
            if (shots[s].driverAnimatorState != string.Empty)
            {
                // With useDriverAnimator the state name is played on layer 0 from its start;
                // otherwise the same string is sent as a trigger to the set's own Animator.
                if (shots[s].useDriverAnimator)
                    driverAnimator.Play(shots[s].driverAnimatorState, 0, 0f);
                else
                    shots[s].set.GetComponent<Animator>().SetTrigger(shots[s].driverAnimatorState);
            }

            //Attach to driver
            if (shots[s].attachedToDriverPosition)
            {
                // Parenting with zero local position and rotation makes the set ride along at the
                // vehicle body's driver position.
                shots[s].set.transform.parent = driverPosition;
                shots[s].set.transform.localPosition = Vector3.zero;
                shots[s].set.transform.localEulerAngles = Vector3.zero;
            }

            if (shots[s].attachedToDriverHead)
            {
                // Only position is zeroed here, so the set keeps its own local rotation relative
                // to the head.
                shots[s].set.transform.parent = GameManager.instance.playerVehicle.myDriver.driversHead.transform;
                shots[s].set.transform.localPosition = Vector3.zero;
            }

            //Start new shot w/ animations
            shots[s].set.SetActive(true);
            // The camera transform is published before onCameraChanged so listeners read the new
            // shot's camera.
            activeCameraXForm = shots[s].cameraXForm;

            if(onCameraChanged != null)
            {
                onCameraChanged();
            } 

            currentShotTime = 0f;
            // Time is added before the checks, so an event at time 0 fires on the first frame; a
            // 2-second shot at 60 fps lasts about 120 frames.
            while (currentShotTime < shots[s].duration)
            {
                currentShotTime += Time.deltaTime;

                //Check through each array for a sound & effect that should be triggered at the current time
                //if there are none nothing shoul dhappen
                if (shots[s].sounds.Length > 0)
                {
                    EvaluateSounds(shots[s]);
                }


                if (shots[s].effects.Length > 0)
                {
                    EvaluateEffects(shots[s]);
                }


                // vehicleMoved limits this to once: the vehicle is placed at the marker, leaves
                // attract mode and is launched forward at its startVelocity.
                if (shots[s].moveVehicle && !shots[s].vehicleMoved && currentShotTime >= shots[s].startMoveTime)
                {
                    playerVehicle.MoveVehicle(shots[s].moveVehicleXForm.position, shots[s].moveVehicleXForm.rotation);
                    playerVehicle.attractMode = false;
                    playerVehicle.rBody.velocity = playerVehicle.transform.forward * playerVehicle.startVelocity;
                    shots[s].vehicleMoved = true;
                }
                if (shots[s].startMusic && !shots[s].musicPlayed && currentShotTime >= shots[s].startMusicTime)
                {
                    if (music != null)
                    {
                        // Passing music.time lets the main music continue from where the
                        // cutscene's music source is, before that source is switched off.
                        AudioManager.instance.StartMusic(music.time);
                        music.gameObject.SetActive(false);
                    }
                    else
                        AudioManager.instance.StartMusic(0f);
                    shots[s].musicPlayed = true;
                }
                // Unlike the other timed steps this has no played flag, so ChangeExpression is
                // called every frame from expressionTime until the shot ends.
                if (shots[s].setExpression && currentShotTime >= shots[s].expressionTime)
                {
                    GameManager.instance.playerVehicle.myDriver.ChangeExpression(shots[s].expression);
                }

                // Waits one frame between time steps.
                yield return 0;
            }


        }

        // Reached only when every shot has run its full duration; a skip stops this coroutine
        // first.
        CutsceneOver();
    }

    void CutsceneOver()
    {
        checkForSkip = false;
        // In testing the ending event is suppressed, so game code does not react to a preview.
        if (onCutSceneEnded != null && !testing)
        {
            onCutSceneEnded();
        }
        // Writing this key after any finish or skip is what makes later playthroughs skippable,
        // since Update checks only that the key exists.
        PlayerPrefs.SetInt("CutsceneSkippable", 1);

        if (testing)
        {

            shots[shots.Length - 1].set.SetActive(false);
            frontendCamera.SetActive(true);
        }
        else
        {
            shots[shots.Length - 1].set.SetActive(false);
            // For bikes the driver animator is left enabled.
            if (!GameManager.instance.playerVehicle.isBike)
            {
                driverAnimator.enabled = false;
            }
            if (GameManager.instance != null)
            {
                GameManager.instance.playerVehicle.myDriver.ChangeExpression(Driver.FaceExpression.Shock);
            }
        }
    }

    void Update()
    {
        if (checkForSkip)
        {
            if (Input.GetMouseButtonDown(0) || Input.touches.Length > 0 || Gamepad.GetButtonDown(Gamepad.Button.ACTION))
            {
                // The time check rejects input on the very frame the intro started, when the
                // difference is still 0.
                if (PlayerPrefs.HasKey("CutsceneSkippable") && Time.time - timeIntroStarted > 0)
                {
                    // Stopping the coroutines halts ShotSequence mid-shot, so every set is hidden
                    // here rather than just the last, and music restarts from 0 instead of from a
                    // handed-off position.
                    StopAllCoroutines();
                    for (int s = 0; s < shots.Length; s++)
                    {
                        shots[s].set.SetActive(false);
                    }
                    CutsceneOver();
                    AudioManager.instance.StartMusic(0f);
                }
            }
        }
        if (test)
        {
            testing = true;
            // test is cleared so the preview starts once, while testing stays set and changes how
            // CutsceneOver ends it.
            test = false;
            frontendCamera.SetActive(false);
            StartCoroutine(ShotSequence());
        }
    }

}
