/*
 * Drives one AI traffic car. It caches its rigidbody, wheels, mesh and sound in Awake, restores
 * its start pose and launch speed on each enable, and ends its life by handing the rigidbody's
 * object back to its TrafficSpawner. Without a path it ends on crossing endPoint along X, or
 * before the game starts on passing endPointXForm along Z; with a path,
 * VehicleTrafficPathController steers and Update sets motorTorque from the current node.
 */
using UnityEngine;
using System;
using System.Collections;

public class VehicleTraffic : MonoBehaviour
{
	AudioClip engineSound;
	public AudioClip hornSound;

	AudioSource mySound;

	[NonSerialized]
	public WheelTraffic[] wheels;
	[NonSerialized]
	public GameObject colliderRoot;
	[NonSerialized]
	public Rigidbody rBody;

	public bool crashed;
	[NonSerialized]
	public TrafficSpawner mySpawner;

	[NonSerialized]
	public Vector3 endPoint;

	[NonSerialized]
	public Transform endPointXForm;
	public bool spawnedLeftSide = false;

	[NonSerialized]
	public float steeringAngle;

    float hornDuration = 7;
    Vector3 rBodyStartLocalPosition;
    Quaternion rBodyStartLocalRotation;

    GameObject mesh;
    ExplosionTrigger explosion;
    Transform xForm;

	public float vehicleSpeedScale = 1f;
	public float motorTorque = 100;
	public float brakeTorque = 100;
	public float startVelocity = 25;

    [NonSerialized]
    public bool usingPath;
    [NonSerialized]
    public VehicleTrafficPathController pathController;
	
	void Awake() 
	{
		rBody = GetComponentInChildren<Rigidbody>();
		// The centre of mass is taken from the Body/COM marker's local position.
		rBody.centerOfMass = transform.Find("Body/COM").localPosition;
		xForm = rBody.transform;

		colliderRoot = xForm.Find("Collision").gameObject;
		explosion = GetComponentInChildren<ExplosionTrigger>();

		mesh = transform.Find("Body/Mesh").gameObject;
		mySound = GetComponentInChildren<AudioSource>();
		engineSound = mySound.clip;

		wheels = GetComponentsInChildren<WheelTraffic>();
		foreach(WheelTraffic wheel in wheels)
		{
			wheel.parentRigidbody = rBody;
            wheel.myVehicle = this;
		}

        // The rigidbody's starting local pose is saved so Reset can put a recycled car back in
        // place.
        rBodyStartLocalPosition = rBody.transform.localPosition;
        rBodyStartLocalRotation = rBody.transform.localRotation;
	}

	void OnEnable()
	{
		Reset();
		// endPoint has to be set before enabling; a negative X marks the left-side case used by
		// CheckEndPoint.
		spawnedLeftSide = endPoint.x < 0;
	}

    void Start()
    {
        if (usingPath) {
            // pathController is looked up only in path mode, and Update reads it only then.
            pathController = GetComponent<VehicleTrafficPathController>();
        }
    }

	public void Reset()
	{
		crashed = false;
		mySound.clip = engineSound;

		rBody.detectCollisions = true;
		rBody.isKinematic = false;
		mesh.SetActive(true);
        colliderRoot.SetActive(true);
        rBody.transform.localPosition = rBodyStartLocalPosition;
        rBody.transform.localRotation = rBodyStartLocalRotation;

        // Before the game starts every car launches at 44; afterwards at startVelocity.
        if (GameManager.gameStarted == false)
        {
            //Only for intro sequence car needs to be moving
		    rBody.velocity = rBody.transform.forward * 44f;   
		}
		else
		{
			rBody.velocity = rBody.transform.forward * startVelocity;
		}

		steeringAngle = 0;
	}

	public void Crash(bool explode)
	{
        if (explode)
        {
            explosion.Explode();
        }
        else
        {
            // A non-exploding crash honks; the horn clip stays assigned until Reset restores the
            // engine sound.
            StartCoroutine(HonkHorn());
        }

		crashed = true;
	}

	void Update()
	{
        if (usingPath == false)
        {
            CheckEndPoint();
        }
        else {
            // Drive while below the node's target speed, otherwise coast at zero torque. E.g.
            // target 20 and scale 1.5 drives until the speed reaches 30; the inspector motorTorque
            // is overwritten each frame in path mode.
            if (rBody.velocity.magnitude < pathController.currentNode.targetVelocity * vehicleSpeedScale) {
                motorTorque = pathController.currentNode.motorTorque * vehicleSpeedScale;
            }
            else {
                motorTorque = 0;
            }
            
        }
	}

	public void EndLife()
	{
		mySpawner.EndTriggerReached(rBody.gameObject);
	}

	void CheckEndPoint()
	{
        if (GameManager.gameStarted == false)
        {
            // Compared in the end marker's parent space, so the car ends once it passes the marker
            // along that Z axis.
            if (endPointXForm.parent.InverseTransformPoint(xForm.position).z >= endPointXForm.localPosition.z)
            {
                EndLife();
            }
            return;
        }

		// With endPoint.x below zero the car ends once its X drops below it, otherwise once its X
		// exceeds it.
		if (spawnedLeftSide) {
			if (xForm.position.x < endPoint.x) {
				EndLife();
				return;
			}
		}

		if (!spawnedLeftSide) {
			if (xForm.position.x > endPoint.x) {
				EndLife();
			}
		}
	}

	IEnumerator HonkHorn()
	{
		mySound.clip = hornSound;
		mySound.Play();

		yield return new WaitForSeconds(hornDuration);

		mySound.Stop();
	}
}
