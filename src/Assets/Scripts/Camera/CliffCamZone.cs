/*
 * A trigger that marks a driver collider as cliffed, or calls Cliffed on a vehicle, whichever is
 * found in the collider's parents. The two layer indices are looked up once and shared statically
 * by all instances.
 */
using UnityEngine;

public class CliffCamZone : MonoBehaviour 
{
	private static int vehicleLayer = -1;
	private static int driverLayer = -1;

	private void Awake()
	{
		if (vehicleLayer < 0 && driverLayer < 0)
		{
			vehicleLayer = LayerMask.NameToLayer("Vehicle");
			driverLayer = LayerMask.NameToLayer("Driver");
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == driverLayer)
		{
			Driver driver = other.transform.GetComponentInParent<Driver>();
			if (driver != null)
			{
				driver.cliffed = true;
			}
		}
		else if (other.gameObject.layer == vehicleLayer)
		{
			Vehicle vehicle = other.transform.GetComponentInParent<Vehicle>();
			if (vehicle != null)
			{
				vehicle.Cliffed();
			}
		}
	}
}
