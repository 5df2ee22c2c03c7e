/*
 * Blinks a list of objects by flipping each one's active state once every timePeriod seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Flash : MonoBehaviour {
    public List<GameObject> items;
    public float timePeriod = 0.25f;

    float timer = 0f;

	// Use this for initialization
	void Start () {
        // Gives this instance a random starting phase in [0, timePeriod).
        timer = (float)(new System.Random().NextDouble());
        timer *= timePeriod;
	}
	
	// Update is called once per frame
	void Update () {
        timer += Time.deltaTime;
        if(timer >= timePeriod)
        {
            // Subtracting keeps the overshoot, e.g. a period of 0.25 and a timer of 0.27 leaves
            // 0.02.
            timer -= timePeriod;
            for (int i = 0; i < items.Count; i++)
            {
                GameObject go = items[i];
                go.SetActive(!go.activeSelf);
            }
        }
	}
}
