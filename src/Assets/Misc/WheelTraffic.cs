/*
 * Mirrors a WheelCollider for a traffic vehicle. Update copies steering from the owning
 * VehicleTraffic and eases the mesh toward the collider pose. FixedUpdate applies brake torque
 * when crashed and motor torque while grounded. parentRigidbody and myVehicle are not serialized,
 * so code must set them before the first FixedUpdate.
 */
using UnityEngine;

public class WheelTraffic : MonoBehaviour
{
	public bool steeringWheel;

	[System.NonSerialized]
	public Rigidbody parentRigidbody;

	Transform wheelMeshxForm;
	/// <summary>
	/// The ease factor is 30 * deltaTime, about 0.5 per frame at 60 fps.
	/// </summary>
	float wheelPoseLerpRate = 30f;

	[System.NonSerialized]
	public WheelCollider wheel;
	WheelHit wHit;
	Vector3 wheelColliderPosition;
	Quaternion wheelColliderRotation;

	[System.NonSerialized]
	public VehicleTraffic myVehicle;

	void Awake ()
	{
		this.wheelMeshxForm = this.transform.Find("Mesh");
		this.wheel = this.GetComponent<WheelCollider>();
	}

	void Update ()
	{
		// Update steering value
		if (this.steeringWheel)
		{
			this.wheel.steerAngle = myVehicle.steeringAngle;
		}

		// update visual wheels
		this.wheel.GetWorldPose(out this.wheelColliderPosition, out this.wheelColliderRotation);
		this.wheelMeshxForm.position = Vector3.Lerp(this.wheelMeshxForm.position, this.wheelColliderPosition, this.wheelPoseLerpRate * Time.deltaTime);
		this.wheelMeshxForm.rotation = Quaternion.Slerp(this.wheelMeshxForm.rotation, this.wheelColliderRotation, this.wheelPoseLerpRate * Time.deltaTime);
	}

	void FixedUpdate ()
	{
		if (myVehicle.crashed)
		{
			this.wheel.brakeTorque = myVehicle.brakeTorque;
			return;
		}

		if (this.wheel.isGrounded)
		{
			this.wheel.GetGroundHit(out this.wHit);
			// Path-following vehicles get torque directly. Otherwise force and torque are applied
			// only below startVelocity, and motorTorque keeps its last value above it.
			if (myVehicle.usingPath)
			{
				this.wheel.motorTorque = myVehicle.motorTorque;
			}
			else
			{
				if (parentRigidbody.velocity.magnitude < myVehicle.startVelocity)
				{
					parentRigidbody.AddForceAtPosition(transform.forward * myVehicle.motorTorque, this.wHit.point, ForceMode.Force);

					this.wheel.motorTorque = myVehicle.motorTorque;
				}
			}
		}
	}
}
