/*
 * Passes each object entering this trigger to mySpawner.EndTriggerReached; mySpawner must be
 * assigned from code first.
 */
using UnityEngine;

public class TrafficEndTrigger : MonoBehaviour {

    [System.NonSerialized]
    public TrafficSpawner mySpawner;

    void OnTriggerEnter(Collider other)
    {
        mySpawner.EndTriggerReached(other.gameObject);
    }
}
