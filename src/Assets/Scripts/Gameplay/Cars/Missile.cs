/*
 * Runs a reusable missile that sits parented to a launcher reference, launches after a delay,
 * flies under extra gravity and explodes on contact, on timeout or with no ground beneath it, then
 * relaunches. OnEnable during a game calls DelayLaunch, which snaps the missile to parentXForm and
 * waits launchDelay before calling Launch. Launch goes ahead only while the player's Missiles
 * ability is active and the vehicle is not cliffed; otherwise DisableMissile parks and hides the
 * missile. Explode pushes and damages everything in a sphere, then Relaunch waits and calls Launch
 * again, so the cycle continues until Launch declines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Missile : MonoBehaviour {
	public float extraGravityForce = 10.0f;
	public LayerMask explosionMask;
	public float startVelocity = 30.0f;
	public float effectOffset = 1.0f;
    /// <summary>
    /// Seconds waited before each launch and each relaunch.
    /// </summary>
    private float launchDelay = 0.5f;
    /// <summary>
    /// Seconds of flight before Update forces an explosion.
    /// </summary>
    private float lifeTime = 3.0f;

    /// <summary>
    /// These are static, so every missile shares them; Explode multiplies the force by 15.
    /// </summary>
    public static float explosionForce = 100.0f;
    public static float explosionRadius = 10.0f;

    [NonSerialized]
	public Transform parentXForm;

    private float endLife = 0;
    private Rigidbody rBody;
    private Transform xForm;

    private int destructibleTriggerLayer;
    private int destructibleSmallLayer;
    private int trafficLayer;
    private int defaultLayer;

    private GameObject exhaust;
    /// <summary>
    /// Together these gate FixedUpdate, Update and OnTriggerEnter: only a launched, unexploded
    /// missile falls, steers or collides.
    /// </summary>
    private bool exploded = false;
    private bool launched = false;

    private Renderer myMesh;
    private TrailRenderer myTrail;
    private Collider myCollider;
    private float trailStartTime;

    // Settings and State
	void Awake() {
        rBody = GetComponent<Rigidbody>();
        xForm = transform;
        myMesh = GetComponent<MeshRenderer>();
        myTrail = GetComponentInChildren<TrailRenderer>();
        myCollider = GetComponent<Collider>();
        // Keeps the designed trail time; the trail is set to 0 while the missile is parked and
        // restored in Launch.
        trailStartTime = myTrail.time;
        exhaust = xForm.Find("Exhaust").gameObject;

        trafficLayer = LayerMask.NameToLayer("Vehicle_Traffic");
        destructibleTriggerLayer = LayerMask.NameToLayer("DestructibleTrigger");
        destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
        defaultLayer = LayerMask.NameToLayer("Default");
    }

    void OnEnable() {
        if(GameManager.gameStarted) {
            DelayLaunch();
        }
    }

    void OnDisable() {

    }

    private void DelayLaunch() {
        xForm.parent = parentXForm;
        xForm.position = parentXForm.position;
        xForm.rotation = parentXForm.rotation;
        myMesh.enabled = true;
        myTrail.time = 0;
        StartCoroutine(CollectedLaunch());
    }

    private IEnumerator CollectedLaunch() {
        yield return new WaitForSeconds(launchDelay);
        Launch();
    }

    //---//

    void Launch() {
        // Declining here ends the relaunch cycle, because DisableMissile starts no coroutine.
        if(!GameManager.instance.playerVehicle.abilityManager.IsAbilityActive(Vehicle.Ability.Missiles) || GameManager.instance.playerVehicle.cliffed) {
            DisableMissile();
            return;
        }
        launched = true;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.MissileLaunch);

        // The body becomes dynamic only now; while parked it is kinematic.
        rBody.interpolation = RigidbodyInterpolation.Interpolate;
        rBody.isKinematic = false;

        myMesh.enabled = true;
        myTrail.time = trailStartTime;

        // Update compares Time.time with this to end the flight.
        endLife = Time.time + lifeTime;
        exhaust.SetActive(true);
         
        Animator rootAnim = parentXForm.GetComponentInParent<Animator>();
        if(rootAnim!=null) {
            rootAnim.SetTrigger("Fire");
        }

        // Unparents the missile and resets its scale to 1, then copies the launcher's pose again,
        // because the missile is now in world space.
        xForm.parent = null;
        xForm.localScale = Vector3.one;
        xForm.position = parentXForm.position;
        xForm.rotation = parentXForm.rotation;
        rBody.velocity = xForm.forward * startVelocity;
        exploded = false;       
    }

    // Missile control loop and exploding
    void FixedUpdate() {
        if(!GameManager.gameStarted) {
            return;
        }

        if(launched && !exploded) {
            // Adds extra downward force on top of normal gravity.
            rBody.AddForce(Vector3.down * extraGravityForce, ForceMode.Force);
            AboveGroundCheck();
        }
    }

    void Update() {
        if(!GameManager.gameStarted) {
            return;
        }

        if(launched && !exploded) {
            // Turns the nose toward the velocity; at 60 fps the factor 30 × deltaTime is 0.5, so
            // half of the remaining angle is covered each frame.
            rBody.MoveRotation(Quaternion.Slerp(xForm.rotation, Quaternion.LookRotation(rBody.velocity), 30.0f * Time.deltaTime));
            if(Time.time > endLife) {
                Explode();
            }
        }
    }

    void OnTriggerEnter(Collider other) {
        if(!GameManager.gameStarted || exploded || !launched) {
            return;
        }

        // Trigger colliders on the Default layer are passed through; anything else the missile
        // touches explodes it.
        if(other.gameObject.layer == defaultLayer && other.isTrigger) {
            return;
        }

        Explode();
    }

    //---//

    void Explode() {
        // The flags are set first, so the physics and collision handlers stop acting on this
        // missile.
        launched = false;
        exploded = true;

        myMesh.enabled = false;
        exhaust.SetActive(false);

        rBody.isKinematic = true;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.DistantExplosion);

        // Find center of explosion
        Vector3 explosionPos = (xForm.position - xForm.forward);
        // The default centre is one unit behind the missile; a 6-unit ray from five units back
        // reaches one unit ahead, and a hit moves the centre to effectOffset before the hit
        // surface.
        Vector3 newStartPos = xForm.position - xForm.forward * 5;
        RaycastHit hit;
        if(Physics.Raycast(newStartPos, xForm.forward, out hit, 6)) {
            explosionPos = hit.point - xForm.forward * effectOffset;
        }

        // FX
        FXManager.instance.CreateFX(FXManager.FXType.Explosion, explosionPos, Quaternion.identity);
        FXManager.instance.CreateFX(FXManager.FXType.Spark, explosionPos, Quaternion.identity);

        // Get Colliders
        Collider[] cols = Physics.OverlapSphere(explosionPos, explosionRadius, explosionMask, QueryTriggerInteraction.Collide);
        // Triggers are included. One collider can get several responses: a Rigidbody push at 15 ×
        // explosionForce (1500 with 100) over triple the radius with upward modifier 10, a push on
        // a parent Vehicle, destruction of a DestructibleProp under its parent, and a traffic
        // explosion.
        foreach(Collider col in cols) {
            Rigidbody prop = col.gameObject.GetComponent<Rigidbody>();
            if(prop != null) {
                prop.AddExplosionForce(explosionForce * 15, explosionPos, explosionRadius * 3, 10.0f);
            }

            Vehicle vehicle = col.gameObject.GetComponentInParent<Vehicle>();
            if(vehicle != null) {
                vehicle.rBody.AddExplosionForce(explosionForce * 15, explosionPos, explosionRadius, 3.0f);
            }

            if(col.gameObject.layer == destructibleTriggerLayer || col.gameObject.layer == destructibleSmallLayer) {
                DestructibleProp destructible = col.gameObject.transform.parent.GetComponentInChildren<DestructibleProp>();
                if(destructible != null) {
                    destructible.Destruct(myCollider, true);
                }
            }

            if(col.gameObject.layer == trafficLayer) {
                ExplosionTrigger explosion = col.GetComponent<ExplosionTrigger>();
                if(explosion) {
                    explosion.Explode();
                }
            }

        }
        // The missile relaunches after each explosion, as long as Launch's conditions hold.
        StartCoroutine(Relaunch());
    }

    private IEnumerator Relaunch() {
        yield return new WaitForSeconds(launchDelay);
        // The trail time is zeroed and one frame passes before Launch restores it and moves the
        // missile back to the launcher.
        myTrail.time = 0;
        yield return null;
        Launch();
    }


    void AboveGroundCheck() {
        // Any collider within 250 units straight down keeps the missile flying; with none there,
        // it explodes.
        if(!Physics.Raycast(xForm.position, Vector3.down, 250)) {
            Explode();
        }
    }


    /// <summary>
    /// Parks the missile on the launcher, hidden and kinematic, without scheduling another launch.
    /// </summary>
    void DisableMissile() {
        xForm.parent = parentXForm;
        xForm.position = parentXForm.position;
        xForm.rotation = parentXForm.rotation;
        myMesh.enabled = false;
        exhaust.SetActive(false);
        rBody.isKinematic = true;
    }

}
