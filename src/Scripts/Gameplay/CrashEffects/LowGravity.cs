/*
 * Crash effect that attaches itself to the driver's main body. For duration seconds it pushes
 * every ragdoll limb up by liftForce scaled by liftCurve, plus a constant forward force. Angular
 * drag is raised to 5 during the effect and reset to 0 afterwards. A ghost driver gets the timer
 * and sound but no forces.
 */
using UnityEngine;
using System.Collections;

public class LowGravity : CrashEffect {
	
	
	public AnimationCurve liftCurve;
	Rigidbody[] ragdollLimbs;
	public float liftForce;
	public float forwardForce;
	AudioSource source;
	
	new void Awake() {
		if (driver == null) {
			base.Awake();
		}
		source = GetComponent<AudioSource>();
		ragdollLimbs = driver.pelvis.GetComponentsInChildren<Rigidbody>();
	}

	
	override public void TriggerEffect() {
		ActivateUI();
		StartCoroutine(ApplyForce());
		transform.parent = driver.mainBody.transform;
		transform.localPosition = Vector3.zero;
	}
	
	IEnumerator ApplyForce () {
		if (!bGhost) {
			foreach(Rigidbody rb in ragdollLimbs) {
				rb.angularDrag = 5;
			}
		}

		float startTime = Time.time;
		float effectTimer = 0;
		while (Time.time - startTime < duration) {
			effectTimer += Time.deltaTime/duration;
			if (!bGhost) {
				foreach(Rigidbody rb in ragdollLimbs) {
					rb.AddForce(Vector3.up * liftCurve.Evaluate(effectTimer) * liftForce + Vector3.forward * forwardForce, ForceMode.Acceleration);
				}
			}
			yield return null;
		}
		source.Stop();

		if (!bGhost) {
			foreach(Rigidbody rb in ragdollLimbs) {
				rb.angularDrag = 0;
			}
		}
	}
}
