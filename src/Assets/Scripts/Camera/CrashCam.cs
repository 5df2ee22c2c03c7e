/*
 * Crash and replay camera that deactivates itself in Awake until CameraManager activates it, and
 * that aims at the player driver's head. On enable, a playing replay overwrites its own normal
 * fields with the ghost values. Each LateUpdate it jumps to a point ahead of the target when the
 * target is too far past it or line of sight is blocked, at most once per second after a jump.
 * Otherwise it eases toward a point behind and above the target. It then refits the field of view
 * and smoothly re-aims.
 */
using UnityEngine;

public class CrashCam : MonoBehaviour 
{
	public static CrashCam instance;
	public CameraManager myManager;
	public LayerMask groundMask;
	public LayerMask lineOfSightmask;
	public Transform target;
	public Transform xForm;
	public float courseWidth = 20.0f;
	public float minGroundHeight = 5.0f;
	public float maxGroundHeight = 5.0f;
	public float minGhostGroundHeight = 3.0f;
	public float minTrackDistance = 5.0f;
	public float maxDistance = 50.0f;
	public float maxGhostDistance = 50.0f;
	public float crashZOffset = 25.0f;
	public float ghostZOffset = 25.0f;
	public float ghostXOffset = 5.0f;
	public float fovHeight = 2.0f;
	public float ghostFOVHeight = 2.0f;
	public float minFov = 35.0f;
	public float maxFov = 65.0f;
	public float minGhostFov = 20.0f;
	public float maxGhostFov = 75.0f;
	public float yOffset = 2.0f;
	public float ghostYOffset = 5.0f;
	public float trackRate = 1.0f;
	public float restedTrackRate = 0.25f;
	public float ghostTrackRate = 0.5f;
	public float lookAtRate = 5.0f;
	public float restedLookAtRate = 1.0f;
	public float ghostLookAtRate = 10.0f;

	private Camera myCamera;
	private GameObject smoothedTarget;
	private Vector3 targetVector;
	public Vector3 targetOffset;
	private float lastTransition = 0;

	private void Awake()
	{
		instance = this;
		xForm = transform;
		myCamera = GetComponent<Camera>();
		target = GameManager.instance.playerVehicle.myDriver.driversHead.transform;
		gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		if (BrakesReplayManager.PlayingReplay())
		{
			minGroundHeight = minGhostGroundHeight;
			minFov = minGhostFov;
			maxFov = maxGhostFov;
			fovHeight = ghostFOVHeight;
		}

		targetVector = target.position;
		UpdatePosition(true);
		UpdateFieldOfView();
		UpdateLookatTarget();
	}

	private void LateUpdate()
	{
		float distanceBetween = BrakesReplayManager.PlayingReplay() ? maxGhostDistance : maxDistance;
		bool hitObstacle = Physics.Linecast(transform.position, target.position, lineOfSightmask)
			&& Time.time - lastTransition > 1.0f;

		if (CrashCamZone.inCrashCamZone)
		{
			xForm.position = CrashCamZone.crashCamPos;
		}
		else if (target.position.z - xForm.position.z > distanceBetween || hitObstacle)
		{
			if (!GameManager.instance.playerVehicle.myDriver.cliffed)
			{
				lastTransition = Time.time;
				UpdatePosition(hitObstacle);
			}
		}

		if (!myManager.myVehicle.cliffed && !GameManager.instance.playerVehicle.myDriver.cliffed)
		{
			UpdateTrackPos();
		}
		UpdateFieldOfView();
		UpdateLookatTarget();
	}

	/// <summary>
	/// Chooses a field of view so that fovHeight world units at the target's depth fill the frame
	/// height. Example: fovHeight 2 at depth 10 gives 2·atan(0.1), about 11.4°, which is raised to
	/// minFov 35. A crash zone supplies its own limits instead.
	/// </summary>
	private void UpdateFieldOfView()
	{
		Vector3 targetVector = target.position - xForm.position;
		float depth = Vector3.Dot(targetVector, xForm.forward);

		float angle = Mathf.Atan(fovHeight * 0.5f / depth);
		myCamera.fieldOfView = angle * 2 * Mathf.Rad2Deg;

		if (CrashCamZone.inCrashCamZone)
		{
			if (myCamera.fieldOfView > CrashCamZone.sMaxFOV)
				myCamera.fieldOfView = CrashCamZone.sMaxFOV;
			else if (myCamera.fieldOfView < CrashCamZone.sMinFOV)
				myCamera.fieldOfView = CrashCamZone.sMinFOV;
		}
		else
		{
			if (myCamera.fieldOfView > maxFov)
				myCamera.fieldOfView = maxFov;
			else if (myCamera.fieldOfView < minFov)
				myCamera.fieldOfView = minFov;
		}
	}

	/// <summary>
	/// targetVector is a smoothed aim point that trails the target plus targetOffset. Replay and
	/// rested drivers use their own rates.
	/// </summary>
	private void UpdateLookatTarget()
	{
		float lookAtRate = this.lookAtRate;
		if (BrakesReplayManager.PlayingReplay())
		{
			lookAtRate = ghostLookAtRate;
		}
		else if (GameManager.instance.playerVehicle.myDriver.starsCreated)
		{
			lookAtRate = restedLookAtRate;
		}
		targetVector = Vector3.Lerp(targetVector, target.position + targetOffset, Time.deltaTime * lookAtRate);
		xForm.rotation = Quaternion.LookRotation(targetVector - xForm.position);
	}

	/// <summary>
	/// Eases toward a point minTrackDistance behind the target in z and yAdd above it, then keeps
	/// at least minGroundHeight of clearance. With no ground within 250 units below, the camera
	/// snaps to the chase rig's position.
	/// </summary>
	private void UpdateTrackPos()
	{
		float yAdd = BrakesReplayManager.PlayingReplay() ? ghostYOffset : yOffset;
		Vector3 newPos = new Vector3(target.position.x, target.position.y + yAdd, target.position.z - minTrackDistance);

		float trackRate = this.trackRate;
		if (BrakesReplayManager.PlayingReplay())
		{
			trackRate = ghostTrackRate;
		}
		else if (GameManager.instance.playerVehicle.myDriver.starsCreated)
		{
			trackRate = restedTrackRate;
		}
		xForm.position = Vector3.Lerp(xForm.position, newPos, trackRate * Time.deltaTime);

		RaycastHit hit;
		if (Physics.Raycast(xForm.position, Vector3.down, out hit, 250.0f, groundMask))
		{
			if (hit.distance < minGroundHeight)
			{
				xForm.position = new Vector3(xForm.position.x, hit.point.y + minGroundHeight, xForm.position.z);
			}
		}
		else
		{
			xForm.position = CameraManager.instance.xForm.position;	
		}
	}

	/// <summary>
	/// Places the camera zOffset ahead of the target at the target's x, clamped to ±courseWidth. In
	/// a replay it instead sits on the opposite side: a target at x 3 puts the camera at
	/// -ghostXOffset.
	/// </summary>
	private void UpdatePosition(bool firstUpdate)
	{
		bool ghostCamera = BrakesReplayManager.PlayingReplay();
		float xOffSet = target.position.x;

		if (ghostCamera)
		{ 
			xOffSet = xOffSet > 0 ? -ghostXOffset : ghostXOffset;
		}
		xOffSet = Mathf.Clamp(xOffSet, -courseWidth, courseWidth);
		float zOffSet = ghostCamera ? ghostZOffset : crashZOffset;
		Vector3 newPos = new Vector3(xOffSet, target.position.y, target.position.z + zOffSet);
		Vector3 targetPos = newPos;
		targetPos.z = target.position.z + 20;

		// If the line from the target to a point 20 ahead is blocked, the chase rig's position is
		// used instead.
		if (firstUpdate || ghostCamera)
		{
			xForm.position = Physics.Linecast(target.position, targetPos, lineOfSightmask) ? CameraManager.instance.xForm.position : newPos;
			firstUpdate = false;
		}
		else 
		{
			if (Physics.Linecast(target.position, targetPos, lineOfSightmask) && !myManager.myVehicle.myDriver.rested)
			{
				xForm.position = CameraManager.instance.xForm.position;
				return;
			}
			RaycastHit hit;
			// Height is set 3 units above minGroundHeight over the ground found below the new
			// point.
			if (Physics.Raycast(newPos, Vector3.down, out hit, 250.0f, groundMask))
			{
				newPos.y = hit.point.y + minGroundHeight + 3;
			}
			xForm.position = newPos;
		}
	}
}
