/*
 * Marks a path point with a target velocity and motor torque, a runtime occupied flag and a spawn
 * switch. The editor sphere is red when spawning is disabled, otherwise yellow if occupied and
 * green if free.
 */
using System;
using UnityEngine;

public class PathNode : MonoBehaviour {

    [NonSerialized]
    public bool occupied = false;
    [HideInInspector]
    public Transform xForm;
    public float targetVelocity = 5.0f;
    public float motorTorque = 10.0f;
    public bool disableSpawn = false;

    // Use this for initialization
    void Awake() {
        xForm = transform;
    }

    void OnDrawGizmos() {
        if(disableSpawn) {
            Gizmos.color = Color.red;
        }
        else {
            Gizmos.color = occupied ? Color.yellow : Color.green;
        }
        Gizmos.DrawSphere(transform.position, 2f);
    }
}
