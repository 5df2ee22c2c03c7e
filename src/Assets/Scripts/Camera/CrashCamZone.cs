/*
 * A trigger zone that publishes a fixed crash-camera position and field-of-view limits through
 * statics that CrashCam reads. A non-ghost vehicle or driver entering sets the flag and copies the
 * pose and limits of the child "CamXForm". While active, the zone recopies them every frame. Exit
 * clears the flag, and ghosts are ignored both ways. The statics are shared, so the zone entered
 * last wins.
 */
using UnityEngine;

public class CrashCamZone : MonoBehaviour 
{
	static public bool inCrashCamZone;
	static public Vector3 crashCamPos;
	static public Quaternion crashCamRot;
	private Transform camXForm;
	private bool iAmActive = false;
	public float minFOV = 20.0f;
	public float maxFOV = 65.0f;
	static public float sMinFOV = 20.0f;
	static public float sMaxFOV = 65.0f;

	private void OnEnable()
	{
		camXForm = transform.Find ("CamXForm");
		// Enabling any zone clears the shared flag.
		inCrashCamZone = false;
	}

	private void OnTriggerEnter(Collider other)
	{
		Vehicle vehicle = other.transform.root.GetComponent<Vehicle>();
		Driver driver = other.transform.root.GetComponent<Driver>();
		bool ignore = false;
		ignore |= vehicle != null ? vehicle.bGhost : false;
		ignore |= driver != null ? driver.bGhost : false;
		if (ignore)
		{
			return;
		}

		inCrashCamZone = true;
		iAmActive = true;
		UseMyData();
	}

	private void OnTriggerExit(Collider other)
	{
		Vehicle vehicle = other.transform.root.GetComponent<Vehicle>();
		Driver driver = other.transform.root.GetComponent<Driver>();
		if ((vehicle != null && vehicle.bGhost) || (driver != null && driver.bGhost))
		{
			return;
		}

		inCrashCamZone = false;
		iAmActive = false;
	}

	private void UseMyData()
	{
		crashCamPos = camXForm.position;
		crashCamRot = camXForm.rotation;
		sMinFOV = minFOV;
		sMaxFOV = maxFOV;
	}

	private void Update()
	{
		if (iAmActive)
			UseMyData();
	}
}
