/*
 * Hides its marker mesh and, on enable, registers once with the parent WorldSection to request a
 * pickup here when the section generates.
 */
using UnityEngine;

public class PickupSpawn : MonoBehaviour
{
	public Vehicle.Ability[] allowedSpawns;

	public bool spawnAny = true;

	WorldSection section;

	public bool parentToObject = false;

	void Awake()
	{
		GetComponent<MeshRenderer>().enabled = false;   
	}

    void OnEnable()
    {
        if (section != null) return;
        section = GetComponentInParent<WorldSection>();
        section.OnGenerate(Spawn);
    }

	
	void Spawn(System.Random rng)
	{
		// Clearing the section lets the next OnEnable register again; the null check stops
		// duplicate registration while a call is pending.
		section = null;
		PickupManager.RequestSpawn(transform, parentToObject);
	}
}
