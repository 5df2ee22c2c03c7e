/*
 * A trigger volume that adds a ripple, a splash sound and a splash effect at water surface height
 * when a vehicle or driver collider enters, at most once per splashDelay seconds. Both
 * CreateSplash overloads project the position onto surfacePoint's Y and restart the throttle
 * timer.
 */
using UnityEngine;

public class WaterZone : MonoBehaviour 
{
	public Transform surfacePoint;

	int driverLayer;
	int vehicleLayer;

	float nextSplash = 0;
	float splashDelay = 0.1f;
	float surfaceYOffset = 0.05f;

	void Awake()
	{
		driverLayer = LayerMask.NameToLayer("Driver");
		vehicleLayer = LayerMask.NameToLayer("Vehicle");

		// Raised once here, so every splash sits 0.05 above the authored surface point.
		surfacePoint.Translate(Vector3.up * surfaceYOffset);
	}

	void OnTriggerEnter(Collider other)
	{
		var layer = other.gameObject.layer;
		if (layer == vehicleLayer || layer == driverLayer)
		{
			
			// E.g. a splash at 2.00 s blocks trigger splashes until after 2.10 s.
			if(Time.time > nextSplash)
			{
				CreateSplash(other.transform);
			}
		}
	}

	public void CreateSplash(Transform source)
	{
		Vector3 pos = source.position;
		pos.y = surfacePoint.position.y;

		surfacePoint.position = new Vector3(0, surfacePoint.position.y, 0);

		WaterRipplePool.instance.CreateRipple(pos);
		// The sound is attached to the entering object's transform.
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.WaterSplash, true, false, source);
		FXManager.instance.CreateFX(FXManager.FXType.WaterSplash, pos, Quaternion.identity);

		nextSplash = Time.time + splashDelay;
	}

	public void CreateSplash(Vector3 point)
	{
		Vector3 pos = point;
		pos.y = surfacePoint.position.y;

		// surfacePoint is moved under the hit point so the sound attached to it plays from there.
		surfacePoint.position = new Vector3(point.x, surfacePoint.position.y, point.z);

		WaterRipplePool.instance.CreateRipple(pos);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.WaterSplash, true, false, surfacePoint);
		FXManager.instance.CreateFX(FXManager.FXType.WaterSplash, pos, Quaternion.identity);

		nextSplash = Time.time + splashDelay;
	}
}
