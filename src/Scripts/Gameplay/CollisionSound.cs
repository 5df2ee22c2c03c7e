/*
 * Plays a random-pitched impact sound whose volume scales with collision speed, and spawns an
 * impact effect at the first contact when that speed exceeds impactFXMag.
 */
using UnityEngine;

public class CollisionSound : MonoBehaviour {

	AudioSource source;
    public FXManager.FXType fx;
	public float lowPitchRange = 0.5F;
	public float highPitchRange = 1.0F;
	public float velToVol = 0.2F;
	public float impactFXMag = 1;

	void Awake() {
		source = GetComponent<AudioSource>();
	}

	void OnCollisionEnter (Collision coll) {
		
		if (coll.relativeVelocity.magnitude > impactFXMag){
            FXManager.instance.CreateFX(fx, coll.contacts[0].point, Quaternion.identity);
		}


		source.pitch = Random.Range(lowPitchRange,highPitchRange);

		// Example: a relative speed of 3 with velToVol 0.2 gives a volume of 0.6.
		float vol = coll.relativeVelocity.magnitude * velToVol;
		source.volume = vol;
		source.Play();
	}
}
