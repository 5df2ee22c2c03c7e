/*
 * Drives one WheelCollider of a player vehicle and keeps its visual mesh, surface particle effects
 * and tyre trail in step with it. Update moves the mesh toward the collider's world pose and
 * derives a suspension value. Once the game has started and a driver is present, Update also
 * toggles the active particle effect and starts, ends or moves the trail. FixedUpdate sets brake
 * and motor torque from the owning Vehicle. For grounded drive wheels it also raycasts to learn
 * whether the surface is ground or water, and swaps the active effect when that changes. The
 * surfaceIndex written in FixedUpdate is what Update reads to decide trails, and myVehicle is
 * dereferenced from Start onward, so it must be assigned by then.
 */
using UnityEngine;

public class Wheel : MonoBehaviour
{
	public bool calculatePosition = true;
	public bool createTrails = true;
	public bool steeringWheel = false;
	public bool inverseSteering = false;
	public bool driveWheel = false;
	public float driveWheelRatio = 1f;
	public float suspensionPosition = 0f;

	public Transform wheelMeshxForm;

	ParticleSystem groundFX;
	ParticleSystem waterFX;
	ParticleSystem activeFX;
	WheelCollider wheel;
	WheelHit wHit;
	Vector3 wheelColliderPosition;
	Quaternion wheelColliderRotation;
	/// <summary>
	/// Used as the Lerp/Slerp factor rate * deltaTime: at 60 fps that is about 0.83 of the
	/// remaining gap per frame, and below 50 fps the factor reaches 1 and the mesh snaps to the
	/// collider pose.
	/// </summary>
	float wheelPoseLerpRate = 50f;

	public Rigidbody parentRigidbody;
	[System.NonSerialized]
	public Vehicle myVehicle;

	int groundLayer;
	int waterLayer;
	int surfaceMask;
	int surfaceIndex;
	int lastSurfaceIndex;
	RaycastHit surfaceHit;
	RaycastHit trailHit;
	bool effectPlaying;
	Vector3 surfaceCastOffset;
	float groundCheckRayLength;
	float wheelWidth;
	float wheelRadius;

	GameObject trailEmitterObject;
	Trails.TrailEmitter trailEmitter;

	Vector3 suspensionUpperLimit;
	Vector3 suspensionLowerLimit;

	void Awake ()
	{
		this.groundLayer = LayerMask.NameToLayer("Ground");
		this.waterLayer = LayerMask.NameToLayer("Water");

		// The surface starts as ground, matching activeFX below, so no effect swap happens until a
		// raycast reports a different layer.
		this.surfaceIndex = this.groundLayer;
		this.lastSurfaceIndex = this.surfaceIndex;

		int groundMask = 1 << this.groundLayer;
		int waterMask = 1 << this.waterLayer;
		// Combined bit mask used by both raycasts so they only hit ground or water colliders.
		this.surfaceMask = groundMask | waterMask;

		this.wheelMeshxForm = this.transform.Find("Mesh");
		this.wheel = this.GetComponent<WheelCollider>();

		ThemeInfo ti = ThemeInfo.current;

		// Ground FX effect
		Transform groundTransform = this.transform.Find("GroundFX");
		// The theme's effect prefab is parented under the "GroundFX" anchor with a zeroed local
		// pose, so it sits exactly on that anchor and moves with the wheel.
		GameObject fxObject = Instantiate(ti.wheelGroundFX, groundTransform.position, groundTransform.rotation);
		fxObject.transform.parent = groundTransform;
		fxObject.transform.localPosition = Vector3.zero;
		fxObject.transform.localEulerAngles = Vector3.zero;
		this.groundFX = fxObject.GetComponent<ParticleSystem>();

		// Water FX effect
		Transform waterTransform = this.transform.Find("WaterFX");
		GameObject waterObject = Instantiate(ti.wheelWaterFX, waterTransform.position, waterTransform.rotation);
		waterObject.transform.parent = waterTransform;
		waterObject.transform.localPosition = Vector3.zero;
		waterObject.transform.localEulerAngles = Vector3.zero;
		this.waterFX = waterObject.GetComponent<ParticleSystem>();

		this.activeFX = this.groundFX;

		this.surfaceCastOffset = new Vector3(0, 3f, 0);
		// The surface ray starts 3 units above the mesh, so the length is radius + 3 + 0.25 to
		// reach 0.25 below the wheel's bottom; for radius 0.4 that is 3.65.
		this.groundCheckRayLength = this.wheel.radius + this.surfaceCastOffset.y + 0.25f; // extra length for surface offset

		if (this.createTrails)
		{
			// Setup wheel trails
			this.wheelWidth = this.wheelMeshxForm.GetComponentInChildren<Renderer>().bounds.size.x;
			// Width and radius come from the mesh renderer's world-space bounds, not from the
			// collider.
			this.wheelRadius = this.wheelMeshxForm.GetComponentInChildren<Renderer>().bounds.size.y / 2;
			this.trailEmitterObject = new GameObject();
			this.trailEmitterObject.transform.eulerAngles = new Vector3(0, 0, 90);
			this.trailEmitterObject.name = "Trail";
			// The emitter starts at the bottom of the mesh and is parented to it, so it follows
			// the wheel between repositioning in Update.
			this.trailEmitterObject.transform.position = this.wheelMeshxForm.position + new Vector3(0f, -this.wheelRadius, 0f);
			this.trailEmitterObject.transform.parent = this.wheelMeshxForm;
			this.trailEmitterObject.AddComponent<Trails.TrailEmitter>();
			this.trailEmitter = this.trailEmitterObject.GetComponent<Trails.TrailEmitter>();
			this.trailEmitter.width = this.wheelWidth;
			this.trailEmitter.roughness = 2;
			this.trailEmitter.softSourceEnd = true;
			this.trailEmitter.material = ThemeInfo.current.wheelTrail;
		}

		// Decrease radius for below clipping
		this.wheelRadius = this.wheelRadius - 0.025f;
		
		// Upper and lower suspension travel around the collider centre, used in Update as the
		// input range for the suspension value.
		this.suspensionUpperLimit.y = this.wheel.center.y + (this.wheel.suspensionDistance / 2);
		this.suspensionLowerLimit.y = this.wheel.center.y - (this.wheel.suspensionDistance / 2);
	}

	void Start ()
	{
		if (this.createTrails)
		{
			this.trailEmitter.decayTime = 3f;
			this.trailEmitter.roughness = 2;
			// Bikes get half-width trails; this runs in Start rather than Awake because myVehicle
			// is read here.
			if (myVehicle.isBike)
			{
				this.trailEmitter.width = this.wheelWidth / 2f;
			}
		}
	}

	// Work out the normalised suspension value normally manually because the keyframes in the animation are innacurate
	public float GetNormalisedRangeValue (float minOutputValue, float maxOutputValue, float inputValue, float minRange, float maxRange)
	{
		// Linear remap of inputValue from [minRange, maxRange] onto [minOutputValue,
		// maxOutputValue]; for 0..1 with range -0.1..0.1, input 0.05 gives 0.75.
		return minOutputValue + ((inputValue - minRange) * (maxOutputValue - minOutputValue) / (maxRange - minRange));
	}

	void Update ()
	{
		// Update steering value
		if (this.steeringWheel)
		{
			this.wheel.steerAngle = (this.inverseSteering) ? -myVehicle.steeringAngle : myVehicle.steeringAngle;
		}

		// update visual wheels
		this.wheel.GetWorldPose(out this.wheelColliderPosition, out this.wheelColliderRotation);
		this.wheelMeshxForm.position = Vector3.Lerp(this.wheelMeshxForm.position, this.wheelColliderPosition, this.wheelPoseLerpRate * Time.deltaTime);
		if (this.calculatePosition)
		{
			// With the + 0.5 shift, a mesh at the lower limit gives 0.5 and one at the upper limit
			// gives 1.5.
			this.suspensionPosition = GetNormalisedRangeValue(0f, 1f, this.wheelMeshxForm.localPosition.y, this.suspensionLowerLimit.y, this.suspensionUpperLimit.y) + 0.5f;
		}

		// In intro mode only steering and position smoothing run; rotation, effects and trails are
		// skipped.
		if (GameManager.introMode) return;

		if (myVehicle.myDriver != null || myVehicle.testSteering)
		{
			// Under slow motion the rotation is eased; at normal speed it is copied so wheel spin
			// shows exactly.
			if(Time.timeScale < 1) {
				this.wheelMeshxForm.rotation = Quaternion.Slerp(this.wheelMeshxForm.rotation, this.wheelColliderRotation, this.wheelPoseLerpRate * Time.deltaTime);
			}
			else {
				this.wheelMeshxForm.rotation = this.wheelColliderRotation;
			}
			
			// Fix bike wheel rot
			if (myVehicle.isBike && this.steeringWheel)
			{
				// On a bike's steering wheel only the local X (spin) angle is kept, so the mesh
				// does not yaw or roll with the collider pose.
				this.wheelMeshxForm.localEulerAngles = new Vector3(this.wheelMeshxForm.localEulerAngles.x, 0f, 0f);
			}
		}

		// Effects and trails only run during play with a driver; this also keeps UpdateWheelFX
		// from ever running without one.
		if (!GameManager.gameStarted || myVehicle.myDriver == null) return;
		
		UpdateWheelFX();

		if (this.createTrails)
		{
			// Wheel Trails
			if (myVehicle.rBody.velocity.magnitude < 1f)
			{
				if (this.trailEmitter.Active)
				{
					this.trailEmitter.EndTrail();
				}
				return;
			}

			// A trail starts only on a grounded wheel not over water; surfaceIndex is only
			// refreshed for grounded drive wheels, so other wheels keep the ground layer.
			if (this.wheel.isGrounded && !this.trailEmitter.Active && this.surfaceIndex != this.waterLayer)
			{
				this.trailEmitter.NewTrail();
			}

			if (this.surfaceIndex == this.waterLayer || (!this.wheel.isGrounded && this.trailEmitter.Active))
			{
				this.trailEmitter.EndTrail();
			}
			
			if (this.trailEmitter.Active)
			{
				// project emitter on ground w/ offset
				if (Physics.Raycast(this.wheelMeshxForm.position, Vector3.down, out this.trailHit, this.groundCheckRayLength, this.surfaceMask, QueryTriggerInteraction.Ignore))
				{
					this.trailEmitterObject.transform.position = this.trailHit.point + new Vector3(0f, 0.025f, 0f);
				}
				else
				{
					this.trailEmitterObject.transform.position = this.wheelMeshxForm.position + new Vector3(0f, -this.wheelRadius, 0f);
				}
			}
		}
	}

	void FixedUpdate ()
	{
		// With no driver the wheel is held by a fixed 1000 brake torque; before the game starts it
		// uses the vehicle's current brake torque, and afterwards it applies none.
		if (myVehicle.myDriver == null)
		{
			this.wheel.brakeTorque = 1000;
		}

		// Brake on start and no input yet given
		else if (!GameManager.gameStarted)
		{
			this.wheel.brakeTorque = myVehicle.currentBreakTorque;
		}
		else
		{
			this.wheel.brakeTorque = 0;
		}
		
		if (myVehicle.crashed)
		{
			this.wheel.motorTorque = 0;
			return;
		}

		if (myVehicle.testSteering) return;

		// Add driving force.
		if (this.wheel.isGrounded && this.driveWheel)
		{
			this.wheel.GetGroundHit(out this.wHit);
			// Drive is applied twice: as a direct force along the wheel's forward at the contact
			// point, and as collider motor torque. Both are scaled by driveWheelRatio, so a torque
			// of 200 with ratio 0.5 gives 100.
			parentRigidbody.AddForceAtPosition(transform.forward * (myVehicle.currentTorque * this.driveWheelRatio), this.wHit.point,ForceMode.Force);
			this.wheel.motorTorque = myVehicle.currentTorque * this.driveWheelRatio;

			this.UpdateSurfaceLayerIndex();
		}
	}

	void UpdateSurfaceLayerIndex ()
	{
		// A miss counts as ground, so leaving water without hitting anything still swaps back to
		// the ground effect.
		if (Physics.Raycast(this.wheelMeshxForm.position + this.surfaceCastOffset, Vector3.down, out this.surfaceHit, this.groundCheckRayLength, this.surfaceMask, QueryTriggerInteraction.Ignore))
		{
			this.surfaceIndex = this.surfaceHit.transform.gameObject.layer;
		}
		else
		{
			this.surfaceIndex = this.groundLayer;
		}

		// On a surface change the old effect stops and effectPlaying is cleared, so UpdateWheelFX
		// restarts the new effect when the wheel next turns on the ground. Entering water also
		// spawns a splash from the hit WaterZone, if it has one.
		if (this.surfaceIndex != this.lastSurfaceIndex)
		{
			this.activeFX.Stop();

			if (this.surfaceIndex == this.groundLayer)
			{
				this.activeFX = this.groundFX;
			}
			else if (this.surfaceIndex == this.waterLayer)
			{
				WaterZone zone = this.surfaceHit.collider.GetComponent<WaterZone>();
				if (zone != null) zone.CreateSplash(this.wheelMeshxForm);
				this.activeFX = this.waterFX;
			}
			this.lastSurfaceIndex = this.surfaceIndex;

			this.effectPlaying = false;
		}
	}

	void SetActiveFXState ()
	{
		if (this.effectPlaying)
		{
			this.activeFX.Play();
		}
		else
		{
			this.activeFX.Stop();
		}
	}

	/// <summary>
	/// Play or Stop is only called when effectPlaying flips: the effect stops below 1 rpm or when
	/// airborne, and starts above 1 rpm on the ground.
	/// </summary>
	void UpdateWheelFX ()
	{
		if (myVehicle.myDriver == null)
		{
			this.effectPlaying = false;
			SetActiveFXState();		
		}
		else
		{
			if (this.wheel.rpm < 1f && this.effectPlaying)
			{
				this.effectPlaying = false;
				SetActiveFXState();
			}

			if (this.wheel.isGrounded)
			{
				if (this.wheel.rpm > 1f && !this.effectPlaying)
				{
					this.effectPlaying = true;
					SetActiveFXState();
				}
			}
			else if (this.effectPlaying)
			{
				this.effectPlaying = false;
				SetActiveFXState();		
			}
		}
	}
}
