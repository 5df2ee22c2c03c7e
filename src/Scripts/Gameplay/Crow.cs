/*
 * Pooled crow that, on each enable, resets to its start spot under its parent and aims at a random
 * point ahead and above. It flies straight for flightTime seconds and then hands itself back to
 * the spawner's pool. A static index cycles caw pitches across all crows.
 */
using UnityEngine;

public class Crow : MonoBehaviour {

	Transform xForm;
	public float flightSpeed = 3.0f;
	public float flightHeight = 5.0f;
	public float zOffset = 15;
	public float flightTime = 5.0f;
	Vector3 targetVector;
	Vector3 localStartPosition;
	float disableTime;
	Transform parent;
	AudioSource voice;
	float[] cawPitches = new float[] {0.7f,1.3f,1,1.3f};
	static int cawIndex = 0;
	
	void Awake () {
		xForm = transform;
		parent = xForm.parent;
		if (parent != null) {
			localStartPosition = xForm.localPosition;
		}
		voice = GetComponentInChildren<AudioSource>();
	}
	
	void OnEnable () {
		if (parent != null) {
			xForm.localPosition = localStartPosition;
		}
		
		
		
		targetVector.x = Random.Range(-10, 10);
		// Random.Range with int arguments excludes the upper bound, so x spans -10 to 9 and the
		// height offset spans -5 to 4.
		targetVector.y = xForm.position.y + flightHeight + Random.Range(-5, 5);
		targetVector.z = xForm.position.z + zOffset;
		xForm.rotation = Quaternion.LookRotation(targetVector - xForm.position);
		
		disableTime = Time.time + flightTime;

		voice.pitch = cawPitches[cawIndex];
		cawIndex ++;
		if (cawIndex == cawPitches.Length) {
			cawIndex = 0;
		}
	}
	
	
	// Update is called once per frame
	void Update () {
		if (Time.time > disableTime) {
			CrowSpawner.instance.ReleaseCrow(gameObject);
		}
		xForm.Translate(Vector3.forward * flightSpeed * Time.deltaTime);
	}
}
