using UnityEngine;

/// <summary>
/// Points this transform at the named object until gameplay starts. It then restores the starting
/// local rotation and disables itself.
/// </summary>
public class DriverHeadLook : MonoBehaviour
{
	public string targetName = string.Empty;

	private Transform target;

	private Transform xForm;

	private Quaternion startRotation;

	private void Awake()
	{
		xForm = transform;
		startRotation = xForm.localRotation;
	}

	private void OnEnable()
	{
		// If the game is already running, the rotation is reset at once. Otherwise the reset waits
		// for the cutscene event.
		if ( GameManager.gameStarted )
			DisableHeadTracking();
		else
			Cutscene.onCutSceneStarted += DisableHeadTracking;
	}

	private void OnDisable()
	{
		Cutscene.onCutSceneStarted -= DisableHeadTracking;
	}

	// Use this for initialization
	private void Start()
	{
		// The target is looked up once. If none is found, LateUpdate disables the component
		// without restoring the rotation.
		GameObject targetObject = GameObject.Find( targetName );
		if ( targetObject != null )
			target = GameObject.Find(targetName).transform;
	}

	// Update is called once per frame
	private void LateUpdate()
	{
		// To make sure this doesn't happen in between one of the blended cutscenes...
		if ( GameManager.gameStarted )
		{
			DisableHeadTracking();
			return;
		}

		if ( target == null )
		{
			enabled = false;
			return;
		}

		xForm.LookAt( target );
	}

	private void DisableHeadTracking()
	{
		xForm.localRotation = startRotation;
		enabled = false;
	}
}
