/*
 * An asset describing one vehicle: store ids, group, tier flags, display naming, prefab paths,
 * special ability and pricing. Coin cost and coin purchase come from the tier flags unless the
 * per-vehicle override fields are set, and the locked driver prefab is looked up under the
 * resource root before Common.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "NewVehicleInfo")]
public class VehicleInfo : ScriptableObject
{
	/// <summary>
	/// Filled by VehicleInfoSet.OnEnable from the asset's position in its data array.
	/// </summary>
	[NonSerialized]
	public int index;

	[Tooltip("The product_id, as used by the App Store and Google Play.")]
	public string id;
	[Tooltip("Vehicles of the same basic type should have the same group id.")]
	public string groupId;
	
	public bool premium;
	[Tooltip("Special vehicles will not be made available as trials or prizes.")]
	public bool special;
	[Tooltip("Bonus coins received for puchasing the vehicle with real money.")]
	public int bonusCoins;
		
	[Tooltip("Display name (in english) shown to the user.")]
	public string label;

	[Tooltip("related to an i18n vehicle's name. If not set, the label will be used as the vehicle's name")]
	public string labelKey;

    public string prefabName;
	public RuntimeAnimatorController characterAnimController = null;

    [Tooltip("Special vehicles Ability")]
	public Vehicle.Ability specialAbility = Vehicle.Ability.None;

	[Tooltip("Should this be enabled")]
	public bool available_store = true;

	[Tooltip("Should this be available in the prize pool?")]
	public bool available_prizepool = true;

    public string GetPrefabPath() {
        return Global.ResourceRoot + "/Vehicles/" + prefabName;
    }

    public string prefabNameGhost = "GhostCar";

    public string GetPrefabGhostPath() {
        return Global.ResourceRoot +  "/Ghosts/" + prefabNameGhost;
    }

    [Tooltip("Set this to be greater than -1 to override the coin cost set by the category to be unique for this vehicle")]
	public int overrideCoinCost = -1;
    /// <summary>
    /// Any override of 0 or more wins, so 0 makes the vehicle free. Otherwise special outranks
    /// premium: 2500, then 1500, else 800.
    /// </summary>
    public int GetCoinsCost() {
        if (overrideCoinCost > -1) {
            return overrideCoinCost;
        }
        if (special)
			return 2500;
		else if (premium)
			return 1500;
		else
			return 800;
	}

    [Tooltip("Set this to be greater than -1 to override if you can purchase this vehicle with coins (0=false, 1=true)")]
	public int overrideCanPurchaseCoins = -1;
    /// <summary>
    /// At -1 every tier returns true; otherwise only 1 allows buying with coins.
    /// </summary>
    public bool GetCanPurchaseWithCoins() {
		if (overrideCanPurchaseCoins == -1)
		{
			if (special)
				return true;
			else if (premium)
				return true;
			else
				return true;
		}
		else
		{
			return overrideCanPurchaseCoins == 1;
		}
	}

	[Tooltip ("Enter the name of the driver to override classic phil with (null means no override)")]
	public string lockedDriverPrefab = string.Empty;
	/// <summary>
	/// Any value other than the empty string counts as a locked driver.
	/// </summary>
	public bool HasLockedDriver () {
		return lockedDriverPrefab != string.Empty;
	}

	public GameObject LoadLockedDriverPrefab() {

		// The costume folder comes from the first driver entry's first name.
		string driverFullName = DriverInfoSet.instance.data[0].driverFirstName;
		GameObject driver = Resources.Load<GameObject>(Global.ResourceRoot + "/Costumes/" + driverFullName + "/" + lockedDriverPrefab);

        if (driver != null)
        {
			return driver;
        }

		return Resources.Load<GameObject>("Common/Costumes/" + driverFullName + "/" + lockedDriverPrefab);
	}

	public string getVehicleName () {
        // labelKey is preferred as the translation key; an empty translation falls back to the
        // plain label.
        string t = Translation.Get (string.IsNullOrEmpty(labelKey) ? label : labelKey);
        return !string.IsNullOrEmpty(t) ? t : label;
	}
		
}
