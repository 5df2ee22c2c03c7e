/*
 * Fires a hitscan shot from the barrel's fire point and shows a muzzle flash, a tracer line and an
 * ejected casing, then fades those effects. Enable must run before Fire, because its first call
 * finds the parent LightMachineGuns manager, the shared LineRenderer and the casing eject
 * direction. Fire raycasts against the manager's mask, damages destructible props or detonates
 * traffic, spawns impact effects and sets the tracer end point. It then has InitFX reset the fade
 * timer and EjectCasing launch a pooled casing. Update advances the timer each frame, and ScaleFX
 * shrinks the flash and pulls the tracer start toward the end point until the manager's effect
 * duration has passed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MachineGun : MonoBehaviour {

    private LightMachineGuns manager;
    private Transform firePoint;
    private AudioSource audioSource;
    private Animator animator;
    private Rigidbody carBody;
    private LineRenderer bulletTrail;
    private int destructibleTriggerLayer;
    private int destructibleSmallLayer;
    private int trafficLayer;
    private int waterLayer;
    /// <summary>
    /// Animator trigger hashes, filled in Awake so the triggers are not looked up by string on
    /// every call.
    /// </summary>
    private int enableHash = 0;
    private int fireHash = 0;
    private int disableHash = 0;
    /// <summary>
    /// Seconds since the last shot; Update keeps fading effects only while this is below the
    /// manager's fireEffectsDuration.
    /// </summary>
    private float effectFadeTimer = 0;
    private Vector3 flashScale;
    /// <summary>
    /// Start of the tracer during the fade; ScaleFX moves it toward bulletEndPoint each frame.
    /// </summary>
    private Vector3 firePointCurrent;
    private Vector3 bulletEndPoint;
    /// <summary>
    /// Force applied to each casing, computed once in Enable from this gun's position relative to
    /// the manager.
    /// </summary>
    private Vector3 ejectDirection;

    private void Awake() {
        firePoint = transform.Find("Barrel/Fire_Point");
        audioSource = GetComponentInChildren<AudioSource>();
        animator = GetComponent<Animator>();
        trafficLayer = LayerMask.NameToLayer("Vehicle_Traffic");
        destructibleTriggerLayer = LayerMask.NameToLayer("DestructibleTrigger");
        destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
        waterLayer = LayerMask.NameToLayer("Water");
        enableHash = Animator.StringToHash("Enable");
        fireHash = Animator.StringToHash("Fire");
        disableHash = Animator.StringToHash("Disable");
    }

    public void Enable() {
        if(manager == null) {
            manager = GetComponentInParent<LightMachineGuns>();
            // Points the AE_DisableObject component at the manager's base object.
            GetComponent<AE_DisableObject>().theObject = manager.baseObject;
            bulletTrail = GetComponentInParent<LineRenderer>();
            // Local position doubled plus one unit up, with z then cleared; a gun at local (0.5,
            // 0.2, 1) gives (1, 1.4, 2), which becomes (1, 1.4, 0).
            ejectDirection = manager.transform.InverseTransformPoint(transform.position) * 2 + Vector3.up;
            ejectDirection.z = 0;
        }
        animator.SetTrigger(enableHash);
    }

    public void Fire() {
        RaycastHit hit;
        // The ray is limited to manager.fireRange and manager.bulletTravelMask; on a miss the
        // tracer runs out to full range.
        if(Physics.Raycast(firePoint.position, firePoint.forward, out hit, manager.fireRange, manager.bulletTravelMask)) {
            int layer = hit.collider.gameObject.layer;
            // Destructibles are shot in the bullet's normalized direction with a value of 2;
            // traffic instead explodes through its ExplosionTrigger if it has one.
            if(layer == destructibleTriggerLayer || layer == destructibleSmallLayer) {
                DestructibleProp destructible = hit.collider.gameObject.GetComponent<DestructibleProp>();
                if(destructible != null) {
                    destructible.Shot((hit.point - firePoint.position).normalized, 2);
                }
            }
            else if(layer == trafficLayer) {
                ExplosionTrigger explosion = hit.collider.GetComponent<ExplosionTrigger>();
                if(explosion) {
                    explosion.Explode();
                }
            }
            // This is a separate if, not an else-if: after the damage branch, every hit gets
            // either a water splash (effect plus the WaterZone under the hit collider) or dust and
            // spark effects.
            if(layer == waterLayer) {
                FXManager.instance.CreateFX(FXManager.FXType.WaterSplash, hit.point, Quaternion.identity);
                hit.collider.GetComponentInChildren<WaterZone>().CreateSplash(hit.point);
            }
            else {
                // The dust is placed one unit back along the barrel from the hit point.
                FXManager.instance.CreateFX(FXManager.FXType.SmallDustImpact, hit.point - firePoint.forward, Quaternion.LookRotation(-firePoint.up, -firePoint.forward));
                FXManager.instance.CreateFX(FXManager.FXType.Spark, hit.point, Quaternion.LookRotation(-firePoint.forward));
            }
            bulletEndPoint = hit.point;
        }
        else {
            bulletEndPoint = firePoint.position + firePoint.forward * manager.fireRange;
        }
        // The tracer spans the fire point to the end point; during the fade ScaleFX moves only
        // index 0.
        bulletTrail.SetPosition(0, firePoint.position);
        bulletTrail.SetPosition(1, bulletEndPoint);
        bulletTrail.enabled = true;

        animator.SetTrigger(fireHash);
        InitFX();
        EjectCasing();
    }



    private void InitFX() {
        // The flash is a random 3 to 5 on each axis and stretched 1.5 times along z, so 4 gives
        // (4, 4, 6); a random roll about z varies each flash.
        flashScale = Vector3.one * UnityEngine.Random.Range(3f, 5f);
        flashScale.z *= 1.5f;
        firePoint.localScale = flashScale;
        firePoint.Rotate(0, 0, UnityEngine.Random.value * 360);
        firePoint.gameObject.SetActive(true);
        // Rewinding restarts a clip that is already playing; Play is called only when it has
        // stopped.
        audioSource.time = 0;
        if(!audioSource.isPlaying) {
            audioSource.Play();
        }
        // Records the tracer start and zeroes the timer, so Update begins fading this shot.
        firePointCurrent = firePoint.position;
        effectFadeTimer = 0;
    }

    private void EjectCasing() {
        // The casing comes from the manager's pool, and its TimedDisableOnEnable is given that
        // same pool.
        GameObject casing = manager.casingPool.GetObject();
        casing.SetActive(true);
        casing.transform.position = transform.position + transform.up * 0.2f;
        casing.transform.rotation = transform.rotation;
        casing.GetComponent<TimedDisableOnEnable>().pool = manager.casingPool;
        
        Rigidbody rbody = casing.GetComponent<Rigidbody>();
        // Half the car's velocity is added to the eject force, and the torque spins the casing
        // about the world x axis.
        rbody.AddForce(ejectDirection + GetComponentInParent<Rigidbody>().velocity / 2);
        rbody.AddTorque(5000, 0, 0);
    }

    private void Update() {
        // Multiplying by the reciprocal turns elapsed time into a 0..1 fraction; with a 0.1 s
        // duration, 0.05 s elapsed gives 0.5.
        if(effectFadeTimer < manager.fireEffectsDuration) {
            effectFadeTimer += Time.deltaTime;
            ScaleFX(effectFadeTimer * (1 / manager.fireEffectsDuration));
        }
    }

    private void ScaleFX(float effectFadeCurrent) {
        // At a fraction of 1 or more, the flash and tracer are hidden and nothing is scaled.
        if(effectFadeCurrent >= 1) {
            firePoint.gameObject.SetActive(false);
            bulletTrail.enabled = false;
            return;
        }
        bulletTrail.SetPosition(0, firePointCurrent);
        // The lerp starts from the current point, not the original one, so each frame closes the
        // given fraction of the remaining gap.
        firePointCurrent = Vector3.Lerp(firePointCurrent, bulletEndPoint, effectFadeCurrent);
        firePoint.localScale = Vector3.Lerp(flashScale, Vector3.zero, effectFadeCurrent);
    }

    public void Disable() {
        // Hides the flash and tracer at once instead of waiting for the fade.
        animator.SetTrigger(disableHash);
        firePoint.gameObject.SetActive(false);
        bulletTrail.enabled = false;
    }
}
