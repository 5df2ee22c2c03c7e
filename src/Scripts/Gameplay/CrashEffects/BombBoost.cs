/*
 * Crash effect that waits until the driver comes to rest, then drops a spinning bomb above them
 * and burns its fuse for duration seconds while the timer UI runs. It then explodes, launching a
 * non-ghost driver forward and up and destroying props within radius. It subscribes to
 * Driver.OnBecameRested on enable and unsubscribes after exploding or on disable. The firing flag
 * keeps a second rest event from restarting the sequence.
 */
using UnityEngine;
using System.Collections;

public class BombBoost : CrashEffect {

	public float force;
	public float radius;
	public LayerMask forceMask;
	GameObject fuseFX;
	private Transform bomb;
	bool firing = false;
	AudioSource sound;
	int destructableLayer;
	int destructableSmallLayer;
	ParticleSystem debris;
	public AnimationCurve bombBurst;


	new void Awake() {
		// This Awake hides the base one, so the base is called explicitly to fetch the player's
		// driver and ghost flag.
		if (driver == null) {
			base.Awake();
		}
		bomb = transform.Find("Bomb");
		fuseFX = transform.Find("Bomb/Fuse/FX").gameObject;
		debris = bomb.Find("Debris").GetComponent<ParticleSystem>();

		destructableLayer = LayerMask.NameToLayer("Destructible");
		destructableSmallLayer = LayerMask.NameToLayer("DestructibleSmall");

		sound = transform.Find("Bomb/Sound").GetComponent<AudioSource>();
	}

	void OnEnable () {
		Driver.OnBecameRested += ActivateBomb;
	}

	override public void TriggerEffect() {
		
	}

	void ActivateBomb () {
		if (firing) {
			return;//already firing
		}
		bomb = transform.Find("Bomb");
		// Places the bomb 4 units above and 1.5 units behind the driver's main body along world z.
		bomb.transform.position = driver.mainBody.position - Vector3.forward * 1.5f + Vector3.up * 4;

		bomb.gameObject.SetActive(true);
		
		bomb.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.value, Random.value, Random.value) * 500, ForceMode.Impulse);
		
		firing = true;
		StartCoroutine(BurnFuse());
	}
	
	IEnumerator BurnFuse () {
		fuseFX.SetActive(true);
		sound.Play();

		ActivateUI();
		
		
		Transform fuseXForm = bomb.Find("Fuse");
		float t = 0;
		while (t < 1) {
			// Dividing by duration makes t reach 1 after duration seconds, sliding the fuse down
			// from 0.3 to 0.15 over the burn.
			t += Time.deltaTime / duration;
			fuseXForm.localPosition = Vector3.Lerp( new Vector3(0, 0.3f, 0), new Vector3(0, 0.15f, 0), t);
			yield return null;
		}
		
		// Moves the fuse sound out from under the bomb so it isn't switched off when Explode
		// deactivates the bomb.
		sound.transform.parent = transform;
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerScream, true, true, GameManager.instance.playerVehicle.myDriver.driversHead.transform);
		Explode();
	}
	
	
	
	void Explode () {
		FXManager.instance.CreateFX(FXManager.FXType.Explosion, bomb.position, Quaternion.identity);
		FXManager.instance.CreateFX(FXManager.FXType.Spark, bomb.position, Quaternion.identity);

		if (!bGhost) {//don't smash up ghost driver
			GameManager.instance.playerVehicle.myDriver.SetPhysicsState(false, new Vector3(0, 0.3f, 1) * force, true, true);
		}

		Collider[] overlapColliders = Physics.OverlapSphere(bomb.position, radius, forceMask, QueryTriggerInteraction.Collide);
		for (int i = 0; i < overlapColliders.Length; i ++) {
			if (overlapColliders[i].gameObject.layer == destructableLayer || overlapColliders[i].gameObject.layer == destructableSmallLayer) {
				// The prop is found from the collider's parent, so a prop's collider must sit
				// under an object whose children include the DestructibleProp.
				DestructibleProp prop = overlapColliders[i].gameObject.transform.parent.GetComponentInChildren<DestructibleProp>();
				if (prop != null) {
					prop.Destruct(bomb.GetComponent<Collider>(), true);
				}
			}
		}
		
		// Unparented so the debris keeps playing after the bomb is hidden.
		debris.transform.parent = null;
		debris.transform.forward = Vector3.forward + Vector3.up*0.6f;
		debris.Play();
		
		bomb.gameObject.SetActive(false);
		Driver.OnBecameRested -= ActivateBomb;
	} 
	
	void OnDisable () {
		Driver.OnBecameRested -= ActivateBomb;
	}
}
