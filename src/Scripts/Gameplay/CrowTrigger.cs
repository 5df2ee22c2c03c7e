using UnityEngine;

public class CrowTrigger : MonoBehaviour {

		
	//a parented crow flies at player from an offscreen direction 
	public Transform []spawnPoints;  

	//if a parented crow, need to disable it on spawn
	public GameObject crowMesh;
	
	//prevents spawning multiple crows on one trigger
	bool spawned = false;

	void Awake () {
		// A child named "Mesh" overrides whatever was assigned in the inspector.
		Transform meshXForm = transform.Find("Mesh");
		if (meshXForm != null) {
			crowMesh = meshXForm.gameObject;
		}
	}

	void OnEnable () {
		if (crowMesh != null) {
			crowMesh.SetActive(true);
		}
		// The trigger re-arms on enable so a reused trigger can fire again.
		spawned = false;
	}
	
	void OnTriggerEnter (Collider other) {
		if (other.tag == "Player" && !spawned) {
			
			if (crowMesh != null) {
				crowMesh.SetActive(false);
			}
			
			// At least one spawn point is required. A single point uses the rate-limited spawn,
			// while several all spawn at once.
			if (spawnPoints.Length <= 1) {
				CrowSpawner.instance.SpawnCrow (spawnPoints[0].position);		
			}
			else {
				for (int i = 0; i < spawnPoints.Length; i ++) {
					CrowSpawner.instance.SpawnCrowImmediate(spawnPoints[i].position);
				}
			}
			
			spawned = true;
		}
	}
}
