using UnityEngine;

public class TrafficEndTrigger : MonoBehaviour {

    [System.NonSerialized]
    public TrafficSpawner mySpawner;

    public TrafficEndTrigger()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        mySpawner.EndTriggerReached(other.gameObject);
    }
}
