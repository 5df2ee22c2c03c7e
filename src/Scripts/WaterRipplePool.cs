/*
 * Keeps a fixed ring of pre-instantiated ripple objects under a "Ripple_Pool" parent and hands
 * them out round-robin through a static instance, so CreateRipple never instantiates at runtime.
 */
using UnityEngine;

public class WaterRipplePool : MonoBehaviour 
{
	public static WaterRipplePool instance;

	public GameObject ripplePrefab;
	public int numRipples;
	int rippleIndex;

	GameObject[] ripplePool;

	void Awake()
	{
		instance = this;

		var parentPool = new GameObject();
		parentPool.name = "Ripple_Pool";

		ripplePool = new GameObject[numRipples];
		for(int i=0; i<numRipples; ++i)
		{
			ripplePool[i] = GameObject.Instantiate(ripplePrefab, Vector3.zero, Quaternion.identity);
			ripplePool[i].transform.parent = parentPool.transform;
		}
	}

	public void CreateRipple(Vector3 pos)
	{
		ripplePool[rippleIndex].transform.position = pos;
		ripplePool[rippleIndex].SetActive(true);

		// Wraps to 0, so with numRipples 4 the fifth call reuses the first ripple even if it is
		// still showing.
		++rippleIndex;
		if(rippleIndex == ripplePool.Length)
			rippleIndex = 0;
	}
}
