/*
 * Runs the player camera rig: a damped chase camera behind the vehicle, a cockpit camera and a
 * crash camera, with exactly one of them shown at a time. Vehicle and GameManager events,
 * subscribed in OnEnable, switch into the crashed, cliff or screenshot setups. ToggleView and
 * ChangeView swap between chase and cockpit and save the choice in PlayerPrefs "CockpitView". Each
 * switch updates activeCamera and activeCameraTransform and raises onCameraChanged. Every
 * LateUpdate, CheckState chooses Grounded or Airborne and eases distance toward the matching
 * CameraSettings entry. The rig is then placed behind currentTarget and the shadow distance is
 * set. Crashed, CliffZone and Replay are sticky: CheckState never leaves them.
 */
using UnityEngine;

[System.Serializable]
public class CameraSettings 
{
	public CameraManager.CameraState state;
	/// <summary>
	/// When false, LateUpdate returns before moving the chase rig, so the camera holds its last
	/// pose while this entry is active.
	/// </summary>
	public bool doTrack = true;
	public float portraitDistance = 8.0f;
	public float landscapeDistance = 8.0f;
	public float portraitFOV = 90.0f;
	public float landscapeFOV = 70.0f;
	public float portraitHeight = 10.0f;
	public float landscapeHeight = 8.0f;
	public float heightDamping = 3.0f;
	public float rotationDamping = 3.0f;
	public float horizontalRate = 0.5f;
}

public class CameraManager : MonoBehaviour 
{
	public enum CameraState
	{
		None,
		Grounded,
		Airborne,
		Crashed,
		CliffZone,
		Replay
	};
		
	/// <summary>
	/// distanceLerp rises by this rate per second after a state change. At 1.0 the distance blend
	/// reaches its new value after about one second.
	/// </summary>
	public float distanceLerpRate = 1.0f;
	private CameraState currentState = CameraState.Grounded;
	private CameraState lastState = CameraState.Grounded;
	/// <summary>
	/// Needs at least one entry, because CheckState and LateUpdate index it directly. Any state
	/// with no entry uses index 0.
	/// </summary>
	public CameraSettings[] stateSettings;

	public static CameraManager instance;
	[System.NonSerialized]
	public Vehicle myVehicle;
	public GameObject crashCam;
	public GameObject cockpitCam;
	Lookat cockpitLookat;
	DynamicFOV cockpitDynamicFOV;
	/// <summary>
	/// When true, the chase yaw is forced to 0 instead of following the target's heading.
	/// </summary>
	public bool vrcam = false;
	public bool cockpit = false;
	public Transform xForm;
	public Transform target;
	public Transform crashedTarget;
	public Transform cockpitPosition;
	Vector3 startLocalTargetPosition;
	public float landscapeTargetHeightOffset = 1.0f;
	public GameObject myCameraGO;
	/// <summary>
	/// Cached index into stateSettings. It is refreshed only when the state changes.
	/// </summary>
	int currentStateIndex = 0;
	public Transform skyCameraXForm;
	public Transform activeCameraTransform;
	Transform vehicleCOM;

	CameraNoise mainCamNoise;
	Camera drivingCamera;
	public Camera activeCamera;
	Camera cockpitCamera;
	Camera crashCamera;
	bool screenshotMode;

	private float distance = 15.0f;
	private float height = 5.0f;
	private float heightDamping = 3.0f;
	private float rotationDamping = 3.0f;
	private float horizontalRate = 0.5f;
	private float transitionDuration = 0.75f;
	private float distanceLerp = 0.0f;
	private float wantedRotationAngle;
	private float wantedHeight;
	private float wantedHorizontal;
	private float currentRotationAngle;
	private float currentHeight;
	private float currentHorizontal;
	private Vector3 newPos;
	private float clampedX;
	private Transform currentTarget;
	private float transitionLerp;
	private bool transitioning;
	/// <summary>
	/// True while currentTarget rests at, or is blending toward, the vehicle COM rather than
	/// target.
	/// </summary>
	private bool targetIsCOM;
	#region Events
	public static event System.Action onCameraChanged;
	#endregion

	/// <summary>
	/// Makes the first child Camera the driving camera and the initial active camera. Also caches
	/// the cockpit helpers that CrashedState disables.
	/// </summary>
	private void Awake()
	{
		xForm = transform;
		activeCameraTransform = xForm;
		instance = this;
		myCameraGO = GetComponentInChildren<Camera>().gameObject;
		drivingCamera = myCameraGO.GetComponent<Camera>();
		activeCamera = drivingCamera;
		mainCamNoise = GetComponentInChildren<CameraNoise>();
		cockpitLookat = cockpitCam.GetComponent<Lookat>();
		cockpitDynamicFOV = cockpitCam.GetComponent<DynamicFOV>();
		// Clears the static zone flag so a value left from an earlier scene cannot pin the crash
		// camera in place.
		CrashCamZone.inCrashCamZone = false;
		landscapeOffsetVector.y = landscapeTargetHeightOffset;
	}

	void OnEnable()
	{
		Vehicle.onVehicleCrashed += CrashedState;
		Vehicle.onVehicleCliffed += CliffedState;
		GameManager.onOrientationChanged += CheckOrientation;
		GameManager.onScreenShotToggled += ScreenshotModeState;
	}

	void OnDisable()
	{
		Vehicle.onVehicleCrashed -= CrashedState;
		Vehicle.onVehicleCliffed -= CliffedState;
		GameManager.onOrientationChanged -= CheckOrientation;
		GameManager.onScreenShotToggled -= ScreenshotModeState;
	}

	/// <summary>
	/// Ignored once the cliff camera has taken over. In screenshot mode only the state is recorded,
	/// so ScreenshotModeState can call this again later to perform the swap. Otherwise it hides the
	/// chase and cockpit views, restores the driver's head and windscreen, and makes the crash cam
	/// active.
	/// </summary>
	void CrashedState()
	{
		if (currentState == CameraState.CliffZone)
			return;

		currentState = CameraState.Crashed;

		if (screenshotMode)
			return;

		myCameraGO.SetActive(false);
		myVehicle.myDriver.driversHead.gameObject.SetActive(true);
		if (cockpit)
		{
			cockpit = false;
			cockpitCam.SetActive(false);
			cockpitLookat.enabled = false;
			cockpitDynamicFOV.enabled = false;
			myVehicle.ShowWindScreen (true);
		}
		crashCam.SetActive(true);
		activeCameraTransform = crashCam.transform;
		activeCamera = crashCamera;

		if (onCameraChanged != null)
		{
			onCameraChanged();
		}
	}

	/// <summary>
	/// Skipped if the player driver has any crash effect other than None. It returns to the chase
	/// camera, and LateUpdate then only aims that camera at target because the vehicle is cliffed.
	/// </summary>
	void CliffedState()
	{
		if (GameManager.instance.playerVehicle.myDriver.crashEffect != CrashEffect.Effect.None)
			return;

		currentState = CameraState.CliffZone;

		cockpit = false;
		myCameraGO.gameObject.SetActive(true);
		activeCameraTransform = xForm;
		activeCamera = drivingCamera;
		crashCam.SetActive(false);
		cockpitCam.SetActive(false);
		myVehicle.myDriver.driversHead.gameObject.SetActive(true);
		myVehicle.ShowWindScreen(true);

		if (onCameraChanged != null)
		{
			onCameraChanged();
		}
	}

	/// <summary>
	/// Flips the local flag. While GameManager reports screenshot mode, all three camera objects
	/// are switched off. When it is off again, the view matching the current state is reapplied.
	/// </summary>
	void ScreenshotModeState()
	{
		screenshotMode = !screenshotMode;

		if (GameManager.instance.screenshotMode)
		{
			myCameraGO.SetActive(false);
			crashCam.SetActive(false);
			cockpitCam.SetActive(false);
			myVehicle.myDriver.driversHead.gameObject.SetActive(true);
			myVehicle.ShowWindScreen (true);
		}
		else
		{
			if (currentState == CameraState.Crashed)
			{
				CrashedState();
			}
			else if (currentState == CameraState.CliffZone)
			{
				CliffedState();
			}
			else
			{
				ChangeView(cockpit);
			}
		}
	}

	/// <summary>
	/// Needs myVehicle assigned beforehand. It creates currentTarget as a child of target at zero
	/// offset, so tracking starts exactly on target.
	/// </summary>
	private void Start()
	{
		vehicleCOM = myVehicle.transform.Find ("Body/COM");
		currentTarget = new GameObject().transform;
		currentTarget.name = "CurrentCameraTarget";
		currentTarget.parent = target;
		currentTarget.localPosition = Vector3.zero;
		currentTarget.localEulerAngles = Vector3.zero;

		crashedTarget = myVehicle.myDriver.driversHead.transform;
		crashCam.GetComponent<CrashCam>().target = crashedTarget;
		// Unparented so the crash cam moves independently of the rig.
		crashCam.transform.parent = null;
		crashCamera = crashCam.GetComponent<Camera>();
		cockpitCam.GetComponent<Lookat>().target = crashedTarget;
		cockpitCam.transform.parent = cockpitPosition;
		cockpitCam.transform.localPosition = Vector3.zero;
		cockpitCam.transform.localEulerAngles = Vector3.zero;
		cockpitCamera = cockpitCam.GetComponent<Camera>();
		startLocalTargetPosition = target.localPosition;

		// On first run it stores 0 and keeps the default chase view. On later runs it restores the
		// saved view.
		if (!PlayerPrefs.HasKey ("CockpitView")) {
			PlayerPrefs.SetInt ("CockpitView", 0);
		} else {
			cockpit = PlayerPrefs.GetInt ("CockpitView") == 1 ? true : false;
			ChangeView (cockpit);
		}
		CheckOrientation ();

		// One entry per Unity layer (32). An entry of 0 keeps the camera's far clip plane, so only
		// these three layers are culled early.
		float[] distances = new float[32];
		int destructible = LayerMask.NameToLayer ("Destructible");
		int destructibleSmall = LayerMask.NameToLayer ("DestructibleSmall");
		int shadow = LayerMask.NameToLayer ("Shadows");
		distances [destructible] = 300;
		distances [destructibleSmall] = 200;
		distances [shadow] = 125;
		drivingCamera.layerCullDistances = distances;
		cockpitCamera.layerCullDistances = distances;
		crashCamera.layerCullDistances = distances;


		if (onCameraChanged != null)
		{
			onCameraChanged();
		}
	}

	Vector3 landscapeOffsetVector;
	/// <summary>
	/// In LandscapeLeft, target is raised by landscapeOffsetVector, whose y is
	/// landscapeTargetHeightOffset. Every other orientation restores the starting local position,
	/// so repeated calls never accumulate.
	/// </summary>
	void CheckOrientation()
	{
		if (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
		{
			target.localPosition = startLocalTargetPosition + landscapeOffsetVector;
		}
		else
		{
			target.localPosition = startLocalTargetPosition;
		}
	}

	/// <summary>
	/// Returns the first matching entry, or 0 when none matches.
	/// </summary>
	int GetStateIndex()
	{
		for (int i = 0; i < stateSettings.Length; i++)
		{
			if (stateSettings[i].state == currentState)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// A requested Grounded or Airborne is immediately replaced by what the vehicle's airborne flag
	/// says. Crashed, CliffZone and Replay stay as set.
	/// </summary>
	public void SetState(CameraState state)
	{
		currentState = state;
		CheckState();
	}

	void CheckState()
	{
		if (currentState == CameraState.Crashed || currentState == CameraState.CliffZone 
			|| currentState == CameraState.Replay)
			return;

		// A playing replay moves the state to Replay and shows the crash camera.
		if (BrakesReplayManager.PlayingReplay())
		{
			currentState = CameraState.Replay;
			CrashedState();
			return;
		}
		
		if (myVehicle.airborne)
		{
			currentState = CameraState.Airborne;
			// Camera noise is disabled in the air and enabled on the ground.
			mainCamNoise.enabled = false;
		}
		else
		{
			currentState = CameraState.Grounded;
			mainCamNoise.enabled = true;
		}

		// The distance blend restarts only on an actual state change.
		if (lastState != currentState)
		{
			currentStateIndex = GetStateIndex();
			lastState = currentState;
			distanceLerp = 0.0f;
		}

		// Example at 60 fps with rate 1: distanceLerp grows by about 0.017 per frame. Each frame
		// distance moves that growing fraction of the remaining gap, and it equals the target once
		// distanceLerp reaches 1. Field of view below snaps at once.
		if (distanceLerp < 1)
		{
			distanceLerp += Time.deltaTime * distanceLerpRate;
		}
		else
		{
			distanceLerp = 1.0f;
		}

		if (GameManager.instance.orientation == ScreenOrientation.Portrait)
		{
			drivingCamera.fieldOfView = stateSettings[currentStateIndex].portraitFOV;
			distance = Mathf.Lerp(distance, stateSettings[currentStateIndex].portraitDistance, distanceLerp);
		}
		else
		{
			drivingCamera.fieldOfView = stateSettings[currentStateIndex].landscapeFOV;
			distance = Mathf.Lerp(distance, stateSettings[currentStateIndex].landscapeDistance, distanceLerp);
		}
	}
		
	/// <summary>
	/// Returns the cockpit flag after the switch.
	/// </summary>
	public bool ToggleView()
	{
		if (cockpit)
		{
			ChangeView(false);
		}
		else
		{
			ChangeView(true);
		}
		return cockpit;
	}

	/// <summary>
	/// The cockpit view hides the driver's head and windscreen, and the chase view restores them.
	/// Both save the choice. crashCam is not touched here.
	/// </summary>
	public void ChangeView(bool inCockpit)
	{
		if (inCockpit)
		{
			cockpit = true;
			myCameraGO.gameObject.SetActive(false);
			cockpitCam.SetActive(true);
			activeCameraTransform = cockpitCam.transform;
			activeCamera = cockpitCamera;
			myVehicle.myDriver.driversHead.gameObject.SetActive(false);
			myVehicle.ShowWindScreen(false);
			PlayerPrefs.SetInt ("CockpitView", 1);



			if (onCameraChanged != null)
			{
				onCameraChanged();
			}
		}
		else
		{
			cockpit = false;
			myCameraGO.gameObject.SetActive(true);
			activeCameraTransform = xForm;
			activeCamera = drivingCamera;
			cockpitCam.SetActive(false);
			myVehicle.myDriver.driversHead.gameObject.SetActive(true);
			myVehicle.ShowWindScreen(true);
			PlayerPrefs.SetInt ("CockpitView", 0);


			if (onCameraChanged != null)
			{
				onCameraChanged();
			}
		}


	}

	/// <summary>
	/// When FlipCarTrigger.inRoll starts or stops, moves currentTarget between the pose of target
	/// and the pose of vehicleCOM over transitionDuration seconds. Example: at 60 fps a 0.75 s
	/// blend takes 45 frames.
	/// </summary>
	private void TransitionCurrentTarget()
	{
		// The !transitioning guards mean a roll change during a blend is picked up only after that
		// blend finishes.
		if (FlipCarTrigger.inRoll && !targetIsCOM && !transitioning)
		{
			transitioning = true;
			targetIsCOM = true;
			transitionLerp = 0.0f;
		}
		if (!FlipCarTrigger.inRoll && targetIsCOM && !transitioning)
		{
			transitioning = true;
			targetIsCOM = false;
			transitionLerp = 0.0f;
		}

		if (transitioning)
		{
			// Both blends read the local values of target and vehicleCOM and apply them in
			// vehicleCOM's parent space.
			currentTarget.parent = vehicleCOM.parent;

			transitionLerp += Time.deltaTime;
			float lerp = transitionLerp / transitionDuration;
			if (lerp > 1.0f) lerp = 1.0f;
			if (targetIsCOM)
			{
				// A damping of 0 makes the matching lerp in LateUpdate hold the camera's current
				// height or yaw. LateUpdate reloads these from stateSettings every frame before
				// this call, so the freeze lasts only during the blend toward COM.
				if (!FlipCarTrigger.dampCamHeight)
				{
					heightDamping = 0.0f;
				}
				if (!FlipCarTrigger.dampCamRotation)
				{
					rotationDamping = 0.0f;
				}
				currentTarget.localPosition = Vector3.Lerp(target.localPosition, vehicleCOM.localPosition, lerp);
				currentTarget.localRotation = Quaternion.Slerp(target.localRotation, vehicleCOM.localRotation, lerp);
			}
			else
			{
				currentTarget.localPosition = Vector3.Lerp(vehicleCOM.localPosition, target.localPosition, lerp);
				currentTarget.localRotation = Quaternion.Slerp(vehicleCOM.localRotation, target.localRotation, lerp);
			}
			// Snaps to the exact end pose so rounding in the lerp leaves no offset.
			if (lerp >= 1.0f)
			{
				transitioning = false;
				if (targetIsCOM)
				{
					currentTarget.localPosition = vehicleCOM.localPosition;
					currentTarget.localRotation = vehicleCOM.localRotation;
				}
				else
				{
					currentTarget.localPosition = target.localPosition;
					currentTarget.localRotation = target.localRotation;
				}
			}
		}
	}
		
	/// <summary>
	/// The order is: state update, then camera enable and shadow distance for the current HUD
	/// screen, then rig placement.
	/// </summary>
	private void LateUpdate()
	{
		CheckState();

		HUDManager.Screen currentScreen = HUDManager.instance.GetCurrentScreen();
		// On these screens, or with no screen, nothing is rendered and shadowDistance is fixed at
		// 30.
		if (currentScreen == HUDManager.Screen.Prize
			|| currentScreen == HUDManager.Screen.GiftCollect
			|| currentScreen == HUDManager.Screen.PresentCollect
			|| currentScreen == HUDManager.Screen.None)
		{
			if (activeCamera.enabled)
			{
				activeCamera.enabled = false;
			}
			QualitySettings.shadowDistance = 30.0f;
		}
		else if (GameManager.instance.screenshotMode)
		{
			if (!activeCamera.enabled)
			{
				activeCamera.enabled = true;
			}
			QualitySettings.shadowDistance = 12.0f;
		}
		else
		{
			if (!activeCamera.enabled)
			{
				activeCamera.enabled = true;
			}

			// Shadows reach 3 units past the target (4 in the crashed case). Example: a chase
			// camera 8 units from target gives 11.
			if (currentState != CameraState.Crashed)
			{
				if (cockpit)
				{
					QualitySettings.shadowDistance = Vector3.Distance(cockpitCam.transform.position, target.position) + 3;
				}
				else
				{
					QualitySettings.shadowDistance = Vector3.Distance(xForm.position, target.position) + 3;
				}
			}
			else
			{
				QualitySettings.shadowDistance = Vector3.Distance(crashCam.transform.position, CrashCam.instance.target.position) + 4;
			}
		}
			
		// After a crash or cliff the rig stops following and only turns toward target.
		if (myVehicle.crashed || myVehicle.cliffed)
		{
			xForm.LookAt(target);
		}
		else
		{
			if (target)
			{
				// This return also skips the roll transition.
				if (!stateSettings[currentStateIndex].doTrack)
					return;

				if (GameManager.instance.orientation == ScreenOrientation.Portrait)
				{
					height = stateSettings[currentStateIndex].portraitHeight;
				}
				else
				{
					height = stateSettings[currentStateIndex].landscapeHeight;
				}

				heightDamping = stateSettings[currentStateIndex].heightDamping;
				rotationDamping = stateSettings[currentStateIndex].rotationDamping;
				horizontalRate = stateSettings[currentStateIndex].horizontalRate;

				TransitionCurrentTarget();

				// Yaw, height and world x are each damped separately toward currentTarget.
				wantedRotationAngle = currentTarget.eulerAngles.y;
				wantedHeight = currentTarget.position.y + height;
				wantedHorizontal = currentTarget.position.x;

				currentRotationAngle = xForm.eulerAngles.y;
				currentHeight = xForm.position.y;
				currentHorizontal = xForm.position.x;

				if (!vrcam)
				{
					currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
				}
				else
				{
					currentRotationAngle = 0.0f;
				}
				currentHeight = Mathf.Lerp(currentHeight, wantedHeight, (heightDamping * Time.deltaTime));
				currentHorizontal = Mathf.Lerp(currentHorizontal, wantedHorizontal, (horizontalRate * Time.deltaTime));

				Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

				// Example: target at (2, 1, 100), yaw 0 and distance 8 put z at 92. x and y then
				// come from the damped values.
				newPos = currentTarget.position;
				newPos -= currentRotation * Vector3.forward * distance;
				newPos.x = currentHorizontal;
				newPos.y = currentHeight;
				xForm.position = newPos;

				xForm.LookAt(currentTarget);

				// Outside VR mode the rig's x is kept within ±20.
				if (!GameManager.instance.vrMode)
				{
					ClampHorizontal();
				}
			}
		}
	}
	/// <summary>
	/// Example: x = 23 becomes 20, and y and z are unchanged.
	/// </summary>
	void ClampHorizontal()
	{
		clampedX = Mathf.Clamp(xForm.position.x, -20.0f, 20.0f);
		xForm.position = new Vector3(clampedX, xForm.position.y, xForm.position.z);
	}
}
