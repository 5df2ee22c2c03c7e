/*
 * Crash effect that mounts a jetpack on the driver's main body, adjusted by the costume's jetpack
 * offset and tilt. For duration seconds it thrusts that body along the pack's up direction,
 * blended with lift, centring and forward terms. Thrust follows thrustCurve, speed is capped at
 * maxSpeed, and time only advances while the screenshot screen is hidden. At the end, particles,
 * flares and sound are stopped.
 */
using UnityEngine;
using System.Collections;

public class RocketPack : CrashEffect {

	public float rocketForce;
	Transform rocketPack;
	Rigidbody backRB;
	AudioSource sound;
	public AnimationCurve thrustCurve;

	[Range(0f,1f)] public float ascendInfluence;
	[Range(0f,1f)] public float centerOnTrackInfluence;
	[Range(0f,1f)] public float progressForwardInfluence;
	public float maxSpeed = 40f;

	public float maxHeight = 7f;
	public float trailLength = 1.5f;
	
	
	new void Awake() {
		if (driver == null) {
			base.Awake();
		}
		rocketPack = transform;
		backRB = driver.mainBody;
		sound = GetComponent<AudioSource>();
	}

	override public void TriggerEffect() {
		rocketPack.parent = backRB.transform;
		rocketPack.position = backRB.transform.position;
		rocketPack.rotation = backRB.transform.rotation;

		CostumeItemInfo curCostume = driver.costume;
		Transform jetpackXForm = rocketPack.Find("JetpackRoot/Jetpack");

		jetpackXForm.Translate(0, curCostume.jetpackYOffset, 0);
		jetpackXForm.Rotate(curCostume.jetpackXRotation, 0, 0);
		
		StartCoroutine(ActivatePack());

		ActivateUI();
	}
	
	IEnumerator ActivatePack () {
		GameObject screenshotRoot = GameObject.Find("Canvas").transform.Find("ScreenshotScreen").gameObject;

		float t = 0;

		while (t < 1) {
			if (!screenshotRoot.activeSelf) {//have to do this and not pause the game because pausing the game will kill rocket trails.
				t += Time.deltaTime / duration;
				if (!bGhost) {//don't smash up ghost driver
					RaycastHit hit;
					if (!Physics.Raycast (rocketPack.position, -Vector3.up, out hit))
						hit.point = rocketPack.position - Vector3.up * maxHeight; // no ground below: as high as it goes
					// Lift fades with height: the Lerp gives +1 at the ground and -0.5 at
					// maxHeight. For example, 3.5 units up with maxHeight 7 gives 0.25 times
					// ascendInfluence. The x term steers the body back toward x = 0.
					Vector3 jetDirection = rocketPack.transform.up + Vector3.up * ascendInfluence * Mathf.Lerp(1f, -0.5f, Vector3.Distance(rocketPack.position, hit.point)/maxHeight) + new Vector3(-rocketPack.position.x, 0, 0).normalized * centerOnTrackInfluence + Vector3.forward * progressForwardInfluence;
					backRB.AddForce(jetDirection.normalized * rocketForce * thrustCurve.Evaluate(t), ForceMode.Acceleration);
					
					if (backRB.velocity.magnitude > maxSpeed) {
						backRB.velocity = Vector3.ClampMagnitude(backRB.velocity, maxSpeed);
					}
					
				}
			}
			yield return null;
		}
		// Stopping the emitters ends new emission, while existing trail particles stay in place.
		ParticleSystem[] emitters = GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < emitters.Length; i ++) {
			emitters[i].Stop();
		}
		
		LensFlare[] flares = GetComponentsInChildren<LensFlare>();
		for (int i = 0; i < flares.Length; i ++) {
			flares[i].enabled = false;
		}

		sound.Stop();
	}
}
