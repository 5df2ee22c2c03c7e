/*
 * Each enable shows exactly one of objects, chosen by a generator seeded from
 * WorldBuilder.rngSeed, and hides the rest.
 */
using UnityEngine;

public class RandomObjectOnEnable : MonoBehaviour
{
	public GameObject[] objects;

	private System.Random rng;
	
	void Awake()
	{
		rng = new System.Random(WorldBuilder.rngSeed);
	}

	void OnEnable()
	{
		int index = rng.Next(objects.Length);
        for (int i = 0; i < objects.Length; i++)
		{
			objects[i].SetActive(i == index);
		}
	}
}
