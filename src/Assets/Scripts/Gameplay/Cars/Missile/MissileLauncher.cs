/*
 * Creates one missile parked at missileRef and drives the launcher's Enable and Disable animator
 * triggers from the global ability-changed and vehicle-cliffed events, subscribing only while
 * enabled. Turning Missiles on also shows the base object, which DisableBase hides again.
 */
using UnityEngine;

public class MissileLauncher : MonoBehaviour {

    public GameObject missilePrefab;
    public Transform missileRef;

    private GameObject baseObject;
    private Animator animator;

    void Awake() {
        Missile missile = Instantiate(missilePrefab, missileRef.position, missileRef.rotation).GetComponent<Missile>();
        missile.transform.parent = missileRef;
        // The missile goes back to this transform before every launch.
        missile.parentXForm = missileRef;

        baseObject = transform.Find("Launcher_Base").gameObject;
        baseObject.SetActive(false);

        animator = GetComponent<Animator>();
    }

    void OnEnable() {
        VehicleAbilityManager.onPickupStatusChanged += ToggleLauncher;
        Vehicle.onVehicleCliffed += DisableLauncher;
    }

    void OnDisable() {
        VehicleAbilityManager.onPickupStatusChanged -= ToggleLauncher;
        Vehicle.onVehicleCliffed -= DisableLauncher;
    }

    void ToggleLauncher(Vehicle.Ability type, bool isOn) {
        if(type != Vehicle.Ability.Missiles) {
            return;
        }

        if(isOn) {
            baseObject.SetActive(true);
            animator.SetTrigger("Enable");
        }
        else {
            animator.SetTrigger("Disable");
        }
    }

    void DisableLauncher() {
        animator.SetTrigger("Disable");
    }

    void DisableBase() {
        baseObject.SetActive(false);
    }
}
