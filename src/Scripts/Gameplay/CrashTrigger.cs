/*
 * When this trigger touches the Ground layer, CouldSurviveHit decides whether the parent vehicle
 * absorbs the hit or crashes at the trigger's position and rotation.
 */
using UnityEngine;

public class CrashTrigger : MonoBehaviour {
	Vehicle myVehicle;
	int groundLayer;

	void Awake () {
		groundLayer = LayerMask.NameToLayer("Ground");
		myVehicle = GetComponentInParent<Vehicle>();
	}

	void OnTriggerEnter (Collider other) {
		if (other.gameObject.layer == groundLayer) {
            if (myVehicle.CouldSurviveHit())
            {
                myVehicle.TakeHit();
            }
            else
            {
                myVehicle.Crash(transform.position, transform.rotation, false, false);
			}
		}
	}
}
