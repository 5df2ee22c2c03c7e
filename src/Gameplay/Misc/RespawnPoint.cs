/*
 * Tracks the farthest respawn point the player vehicle has passed along the z axis, shared through
 * a static transform.
 */
using UnityEngine;

public class RespawnPoint : MonoBehaviour {

    private bool wasPast = false;
    private static Transform lastTransform;

    public static Vector3 GetLastPosition() {
        return lastTransform.position;
    }

    public static Quaternion GetLastRotation() {
        return lastTransform.rotation;
    }

    public static void ResetRespawn() {
        lastTransform = null;
    }

    // a section placed again ahead brings its point back unpassed
    void OnEnable() {
        wasPast = false;
    }

	void Update () {
        // After ResetRespawn, every point can be passed again.
        if (lastTransform == null) {
            wasPast = false;
        }
	    if (!wasPast) {
	        float vz = GameManager.instance.playerVehicle.rBody.transform.position.z;
	        float tz = transform.position.z;
	        bool isPast = vz >= tz;
	
	        if (!wasPast && isPast) {
	            // A point replaces the stored one only if it lies farther along z; example: stored
	            // z 100, passing z 80 does not replace it.
	            if (lastTransform == null || tz > lastTransform.position.z) {
	                lastTransform = transform;
	                wasPast = true;
	            }
	        }
	    }   
	}
}
