/*
 * Forces a roll on a vehicle that enters the trigger by applying relative torque every physics
 * step until the vehicle crashes or moves deactivateDistance away. Static flags are shared by
 * every trigger. inRoll lets only one roll run at a time, and the camera damping flags stay set
 * until the game-start event calls Reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class FlipCarTrigger : MonoBehaviour {
    public static bool inRoll = false;

    public static bool dampCamHeight = false;
    public static bool dampCamRotation = false;

    int vehicleLayer;

    public Vector3 torqueDirection;
    public float deactivateDistance;
    public bool adjustForceByEntryAngle = true;
    public bool dampenCameraHeight = false;
    public bool dampenCameraRotation = false;

    Transform xForm;

    void Awake()
    {
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        xForm = transform;
    }

    void OnEnable()
    {
        GameManager.onGameStarted += Reset;
    }

    void OnDisable()
    {
        GameManager.onGameStarted -= Reset;
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.layer == vehicleLayer)
        {
            if (inRoll)
                return;
            // Ghost vehicles pass through without flipping.
            Vehicle v = col.transform.root.GetComponent<Vehicle>();
            if (v != null && v.bGhost)
                return;

            CollisionManager.flipping = true;
            Rigidbody carRB = col.GetComponentInParent<Rigidbody>();
            // The torque is then scaled per axis by the vehicle's own flipTorquesPerAxis.
            Vector3 applyTorqueDirection = adjustForceByEntryAngle ? AdjustForceByEntryAngles(carRB) : torqueDirection;
            applyTorqueDirection.Scale(carRB.GetComponentInParent<Vehicle>().flipTorquesPerAxis);
            StartCoroutine(ApplyTorque(carRB, applyTorqueDirection));
        }
    }

    /// <summary>
    /// For each nonzero torque axis, removes that axis from the car and trigger vectors and takes
    /// the angle between them as a fraction of a full turn. It signs that value by the cross
    /// product on the same axis and adds it. A 90 degree misalignment adds or subtracts 0.25.
    /// </summary>
    Vector3 AdjustForceByEntryAngles(Rigidbody carRB)
    {
        Vector3[] carVectors = { carRB.transform.forward, carRB.transform.forward, carRB.transform.up };
        Vector3[] terrainVectors = { xForm.forward, xForm.forward, xForm.up };

        Vector3 appliedTorqueDirection = torqueDirection;

        for(int i=0; i<3; i++)
        {
            if(torqueDirection[i] != 0)
            {
                Vector3 cVector = carVectors[i];
                Vector3 tVector = terrainVectors[i];
                cVector[i] = 0;
                tVector[i] = 0;

                float angle = Vector3.Angle(cVector, tVector) / 360 * Mathf.Sign(Vector3.Cross(cVector, tVector)[i]);
                appliedTorqueDirection[i] += angle;
            }
        }

        return appliedTorqueDirection;
    }

    IEnumerator ApplyTorque(Rigidbody carRB, Vector3 force)
    {
        inRoll = true;
        if (dampenCameraHeight)
            dampCamHeight = true;
        if (dampenCameraRotation)
            dampCamRotation = true;

        InputManager.instance.inFlip = true;

        Transform carXForm = carRB.transform;
        Vehicle thisVehicle = carRB.GetComponentInParent<Vehicle>();

        // The loop ends on a crash or once the car is far enough away. The roll flags are cleared
        // afterwards, but the camera damping flags are not.
        while (!thisVehicle.crashed && 
               Vector3.Distance(transform.position, carXForm.position) < deactivateDistance)
        {
            carRB.AddRelativeTorque(force, ForceMode.Force);
            // Waits one physics step so the torque is applied at the fixed rate.
            yield return new WaitForFixedUpdate();
        }

        inRoll = false;
        CollisionManager.flipping = false;
        InputManager.instance.inFlip = false;
    }

    void Reset()
    {
        inRoll = false;
        dampCamHeight = false;
        dampCamRotation = false;
    }
}
