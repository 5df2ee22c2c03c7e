/*
 * Crash effect that grows a ball around the driver's pelvis over one second and moves the ragdoll
 * limbs onto the ball's layer with gravity off. For a non-ghost driver, the pelvis is then
 * parented and locked inside the rolling ball. About one second before duration ends, it restores
 * the limbs and pelvis, re-enables prop collisions, and shrinks the ball before destroying it. A
 * ghost driver's ball stays kinematic and follows the pelvis every frame.
 */
using UnityEngine;
using System.Collections;

public class HamsterBall : CrashEffect {

	Rigidbody pelvisRB;
	Transform pelvisXForm;
	Rigidbody[] ragdollLimbs;
	[System.NonSerialized] public bool wasDriverGhost;
	[System.NonSerialized] public Rigidbody ballRB = null;
	int hamsterLayer;
	int driverLayer;
	float lastRBVelocity;

	new void Awake() {
		if (driver == null) {
			base.Awake();
		}

		hamsterLayer = gameObject.layer;
		driverLayer = driver.gameObject.layer;
		
		ballRB = GetComponentInChildren<Rigidbody>();
	}
	
	override public void TriggerEffect() {
		pelvisRB = driver.pelvis;
		pelvisXForm = pelvisRB.transform;
		wasDriverGhost = driver.bGhost;
		if (!wasDriverGhost) {
			ballRB.AddTorque(new Vector3(Random.value, Random.value, Random.value) * 50);
		}
		else {
			ballRB.isKinematic = true;
		}
		
		ragdollLimbs = driver.pelvis.GetComponentsInChildren<Rigidbody>();
		
		foreach (Rigidbody rb in ragdollLimbs) {
			rb.useGravity = false;
			rb.gameObject.layer = hamsterLayer;
		}
	
		ActivateUI();
		StartCoroutine(GrowBall());
	}
	

	IEnumerator GrowBall () {
		// Prop collisions stay off from here until RemoveBall turns them back on.
		GameManager.SetPropCollisionsEnabled(false);

		float t = 0;
		while (t < 1) {
			// There is no duration divisor here, so the ball always grows from 0 to full size in
			// one second.
			t += Time.deltaTime;
			transform.localScale = Vector3.one * t;
			transform.position = pelvisXForm.position;
			yield return null;
		}

		InitRBs();
	}
	
	void InitRBs () {
		transform.position = pelvisXForm.position;
		
		
		if (!wasDriverGhost) {//don't smash up ghost driver
			pelvisXForm.parent = transform;
			// The ball takes over the pelvis's velocity so the roll continues the crash motion.
			// The pelvis is then frozen and made kinematic so it rides inside the ball.
			ballRB.velocity = pelvisRB.velocity;
			pelvisRB.constraints = RigidbodyConstraints.FreezePosition;
			pelvisRB.isKinematic = true;
		}

		// Growth already took one second, so the ball is removed roughly duration seconds after
		// the trigger.
		Invoke("RemoveBall", duration-1);
	}
		
	// Triggered when the ball leaves a contact, caps any sudden speed gain.
	void OnCollisionExit (Collision col) {
		if (!wasDriverGhost) {
			if (ballRB.velocity.magnitude > 50) { // cap speed to max velocity at point just before the exit.
				ballRB.velocity = Vector3.ClampMagnitude(ballRB.velocity, lastRBVelocity);
			}
		}
	}

	void Update () {
		if (!wasDriverGhost) {
			// Speeds above 50 are clamped to the last speed recorded at or under 50;
			// lastRBVelocity only updates while the ball is within the cap.
			if (ballRB.velocity.magnitude > 50) {
				ballRB.velocity = Vector3.ClampMagnitude(ballRB.velocity, lastRBVelocity);
			}
			else {
				lastRBVelocity = ballRB.velocity.magnitude;
			}
		}
		else {
			ballRB.velocity = Vector3.zero;
			ballRB.transform.position = pelvisXForm.position;
			ballRB.transform.rotation = pelvisXForm.rotation;
		}
	}

	void RemoveBall () {
		pelvisXForm.parent = null;
		
		foreach(Rigidbody rb in ragdollLimbs) {
			rb.useGravity = true;
			rb.gameObject.layer = driverLayer;
		}

		if (!wasDriverGhost) {
			pelvisRB.constraints = RigidbodyConstraints.None;
			pelvisRB.isKinematic = false;
		}

		GameManager.SetPropCollisionsEnabled(true);
		StartCoroutine(Disappear());
	}
	
	IEnumerator Disappear () {
		float t = 0;
		while (t < 1) {
			transform.localScale = Vector3.one * (1-t);
			// Shrinking at five times frame time takes about 0.2 seconds.
			t += Time.deltaTime * 5;
			yield return null;
		}
		Destroy(gameObject);
	}
}
