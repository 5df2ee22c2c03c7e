/*
 * Activates every object in brakesObjects at Start; bikesObjects is never touched here.
 */
using UnityEngine;

public class ProjectObjectEnabler : MonoBehaviour
{
	public GameObject[] bikesObjects;
	public GameObject[] brakesObjects;
	void Start()
	{
		foreach (GameObject brakesObject in brakesObjects)
		{
			// Enable the object
			brakesObject.SetActive(true);
		}
	}
}
