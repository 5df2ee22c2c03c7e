/*
 * Fires a set of mounted machine guns in turn while the LMG ability is on. AttachGunToMount builds
 * the gun list and hangs each mount under the base object. Ability-change and cliff events set or
 * clear the firing flag. Update then activates the base and guns once, and fires one gun per
 * fireDelay window. DisableLMGs resets the rotation so the next activation starts from the first
 * gun.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightMachineGuns : MonoBehaviour {
	
	public GameObject gunPrefab;
	public LayerMask bulletTravelMask;

	[System.NonSerialized] public GameObject baseObject;
	[System.NonSerialized] public ObjectPool casingPool;

	bool firing;
	float fireTimer;
	public float fireDelay = 0.125f;
	public float fireEffectsDuration = 0.1f;
	public float fireRange = 100f;

	int gunIndex;
	/// <summary>
	/// -1 means no gun has fired in the current window, so the gun at gunIndex may fire.
	/// </summary>
	int lastGunIndex = -1;
	List<MachineGun> gunList = new List<MachineGun>();

	void Awake(){
		baseObject = transform.Find("LMG_Base").gameObject;
		casingPool = GetComponent<ObjectPool>();
	}

	public void AttachGunToMount( Transform mount) {

		GameObject gunObject = Instantiate( gunPrefab, mount.position, mount.rotation );
	
		gunObject.transform.parent = mount;
		gunObject.GetComponent<AE_DisableObject>().theObject = baseObject;

		gunList.Add( gunObject.GetComponent<MachineGun>() );

		mount.parent = baseObject.transform;
	
	}

	void OnEnable()
	{
		VehicleAbilityManager.onPickupStatusChanged += ToggleLMGs;
		Vehicle.onVehicleCliffed += DisableLMGs;
	}

	void OnDisable()
	{
		VehicleAbilityManager.onPickupStatusChanged -= ToggleLMGs;
		Vehicle.onVehicleCliffed -= DisableLMGs;
	}

	void ToggleLMGs(Vehicle.Ability type, bool isOn)
	{
		if (type != Vehicle.Ability.LMG)
			return;

		if (isOn)
		{
			firing = true;
		}
		else
		{
			DisableLMGs();
		}
	}

	void DisableLMGs()
	{
		if (!firing)
			return;

		foreach (MachineGun gun in gunList)
		{
			gun.Disable();
		}

		gunIndex = 0;
		lastGunIndex = -1;
		fireTimer = 0f;
		firing = false;
	}

	void Update()
	{
		if (firing)
		{
			if (!baseObject.activeSelf)
			{
				baseObject.SetActive(true);
				foreach (var gun in gunList)
				{
					gun.Enable();
				}
			}
			if (fireTimer < fireDelay)
			{
				// Each gun fires once per window; with three guns and fireDelay 0.125, gun 0 fires
				// at once, gun 1 about 0.125 s later, gun 2 at 0.25 s, then gun 0 again.
				if (gunIndex != lastGunIndex)
				{
					gunList[gunIndex].Fire();
					lastGunIndex = gunIndex;
				}
				fireTimer += Time.deltaTime;
			}
			else
			{
				// With one gun the index never changes, so clearing lastGunIndex lets that gun
				// fire again in the next window.
				if (gunList.Count > 1)
					gunIndex = gunIndex < gunList.Count - 1 ? gunIndex + 1 : 0;
				else
					lastGunIndex = -1;

				fireTimer = 0f;
			}
		}
	}
}
