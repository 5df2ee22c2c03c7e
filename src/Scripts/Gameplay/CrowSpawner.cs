/*
 * Singleton that hands out pooled crows. SpawnCrow only spawns once a random delay between the min
 * and max rates has passed. SpawnCrowImmediate ignores that delay but still resets it. ReleaseCrow
 * returns a crow to the pool.
 */
using UnityEngine;

public class CrowSpawner : MonoBehaviour {

	public static CrowSpawner instance;
	ObjectPool crowPool;
	public float minSpawnDelayRate = 1.0f;
	public float maxSpawnDelayRate = 5.0f;
	
	private float nextCrowTime = 0;
	
	void Awake () {
		instance = this;
	}
	
	// Use this for initialization
	void Start () {
		// The pool is fetched in Start, so spawn requests must not come from another object's
		// Awake.
		crowPool = GetComponent<ObjectPool>();
	}
	
	public void ReleaseCrow (GameObject crow) {
		crowPool.ReleaseObject(crow);
	}

	
	public void SpawnCrowImmediate (Vector3 position) {
		GameObject newCrow = crowPool.GetObject("Crow");

		newCrow.transform.position = position;
		newCrow.SetActive(true);
		nextCrowTime = Time.time + Random.Range (minSpawnDelayRate, maxSpawnDelayRate);
	}

	public void SpawnCrow (Vector3 position) {
		if (Time.time >= nextCrowTime) {
			GameObject newCrow = crowPool.GetObject("Crow");
			
			newCrow.transform.position = position;
			newCrow.SetActive(true);
			nextCrowTime = Time.time + Random.Range (minSpawnDelayRate, maxSpawnDelayRate);
		}
	}
}
