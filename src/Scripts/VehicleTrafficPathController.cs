/*
 * Steers a traffic vehicle along an ordered PathNode array by writing a signed angle into
 * VehicleTraffic.steeringAngle each frame. When the look-ahead point comes within minNodeDistance
 * of the current node it moves on, and after the last node it ends the vehicle's life. A caller
 * can reserve a free node with GetEmptyNode, then set currentNodeIndex and startNodePreset before
 * enabling so OnEnable keeps that start.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(VehicleTraffic))]
public class VehicleTrafficPathController : MonoBehaviour
{
    [HideInInspector]
    public PathNode[] pathNodes;

    [NonSerialized]
    public int currentNodeIndex = 1;
    [NonSerialized]
    public PathNode currentNode;
    [NonSerialized]
    public bool startNodePreset;

    VehicleTraffic myVehicle;
    Transform xForm;
    bool endOfPath = false;
    public float minNodeDistance = 1f;

    void Awake() {
        // Distances and angles are measured from this look-ahead child, not the vehicle root.
        xForm = transform.Find("Body/LookAhead");

        myVehicle = GetComponent<VehicleTraffic>();
        
        if (pathNodes.Length > 0) {
            currentNodeIndex = 0;
            currentNode = pathNodes[currentNodeIndex];
        }
    }

    void OnEnable() {
        if (pathNodes.Length > 0) {
            myVehicle.steeringAngle = 0;

            // Without a preset, each enable restarts at index 1. The flag is consumed, so the next
            // enable falls back to 1.
            if (startNodePreset == false) {
                currentNodeIndex = 1;
            }
            else {
                startNodePreset = false;
            }

            currentNode = pathNodes[currentNodeIndex];
            endOfPath = false;
        }

    }

    /// <summary>
    /// Starts at a random node and probes forward with wraparound; e.g. with 5 nodes and start 3 it
    /// checks 3, 4, 0, 1, 2. The node found is marked occupied, and -1 means every node is disabled
    /// or occupied.
    /// </summary>
    public int GetEmptyNode(ref System.Random rng) {
        int index = rng.Next(0, pathNodes.Length);

        for (int i = 0; i < pathNodes.Length; ++i) {
            if (pathNodes[index].disableSpawn == false && pathNodes[index].occupied == false) {
                pathNodes[index].occupied = true;

                return index;
            }

            index = index >= pathNodes.Length - 1 ? 0 : index + 1;
        }

        return -1;
    }

    void Start() {
        if (pathNodes.Length == 0) {
            // With no nodes the component stays off, so Update never reads a missing currentNode.
            enabled = false;
        }
    }

    void Update ()
    {
		if (endOfPath == false && myVehicle.crashed == false)
        {
            SteerToNode();
        }
	}

    void SteerToNode() {
        if (Vector3.Distance(xForm.position, currentNode.xForm.position) <= minNodeDistance) {
            ++currentNodeIndex;
            // Passing the last node ends the life once, and endOfPath stops further steering.
            if (currentNodeIndex == pathNodes.Length) {
                endOfPath = true;
                myVehicle.EndLife();
                return;
            }

            currentNode = pathNodes[currentNodeIndex];
        }

        Vector3 toNode = currentNode.xForm.position - xForm.position;
        // Vector3.Angle is unsigned, 0 to 180. The local X test below makes it negative when the
        // node lies to the left, e.g. 30° left gives -30.
        float angle = Vector3.Angle(toNode, xForm.forward);
        if (xForm.InverseTransformPoint(currentNode.xForm.position).x < 0) {
            angle *= -1;
        }
        myVehicle.steeringAngle = angle;
    }
}
