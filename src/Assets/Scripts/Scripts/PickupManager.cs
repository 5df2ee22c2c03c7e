using UnityEngine;

public class PickupManager : MonoBehaviour
{
	/// <summary>
	/// Spawn state for one pickup type; coins are always eligible, other types are gated by
	/// travelled distance and player state.
	/// </summary>
	public class PickupInfo
	{
		public PickupType type = PickupType.CoinPickup;
		public float chance;
		public bool onField;
		private float rangeLimit;

		private float nextDistanceAllowed;

		public PickupInfo(PickupType pickupType, float spawnChance, float range)
		{
			type = pickupType;
			chance = spawnChance;
			rangeLimit = range;

			// The first allowed distance is random in [range/2, range], e.g. a range of 500 gives
			// 250 to 500.
			nextDistanceAllowed = Random.Range(rangeLimit / 2, rangeLimit);
		}

		public void Reset()
		{
			nextDistanceAllowed = Random.Range(rangeLimit / 2, rangeLimit);
			onField = false;
		}

		public bool isEligible()
		{
			// If the pickup is the default coin return true immediatly as we always need it eligible
			if (type == PickupType.CoinPickup)
			{
				return true;
			}
			// Else if this pickup was spawned last, is already in the scene or the distance limit is not reached return false
			else if (lastSpawnType == type || onField ||
				GameData.travelledDistance < nextDistanceAllowed ||
				// If the player already has a crash effect don't request it
				(type == PickupType.CrashEffectPickup && GameManager.instance.playerVehicle.myDriver.crashEffect != CrashEffect.Effect.None) ||
				(type == PickupType.ArmorPickup && GameManager.instance.playerVehicle.abilityManager.GetCurrentArmorPoints() >= 3))
			{
				return false;
			}
			// Else if the player already has the ability in the ready slot don't request it
			Vehicle.Ability a = vehicleAbilityByPickupType[(int)type];
			if (a != Vehicle.Ability.None && GameManager.instance.playerVehicle.abilityManager.HasStoredAbility((int)a))
			{
				return false;
			}
			// Otherwise let it run
			return true;
		}

		//picks up parameters of the pickup for spawning
		//makes the pickup do necessary setup behavior
		public void Spawn(Transform location, bool parentTo)
		{
			PickupPool.instance.SpawnPickup(location, (int)type, parentTo);
			onField = true;
		}

		/// <summary>
		/// Sets the next distance from the current travel distance at which we can make any pickup elligble to spawn.
		/// </summary>
		public void SetNextSpawnDistance()
		{
			// After a spawn this type waits a full rangeLimit of travel, e.g. 500 travelled plus
			// 750 gives 1250.
			nextDistanceAllowed = GameData.travelledDistance + rangeLimit;
		}
	}

	public enum PickupType
    {
		CoinPickup,
		CrashEffectPickup,
		ArmorPickup,
		ShieldPickup,
		LMGPickup,
		LauncherPickup,
		HourglassPickup
	}
	//array of available pickups with their spawning chances
	private static PickupInfo[] pickups;

	//tells a pickup that it is no longer on the field
	public static void ReleasePickup(int index)
	{
		// index is the pool index, which equals the PickupType because Spawn passes (int)type.
		pickups[index].onField = false;
	}

	void Start()
	{
		// pickups is static and outlives this component, so a later Start resets the existing
		// entries instead of rebuilding them.
		if (pickups == null)
		{
			pickups = new PickupInfo[spawnChances.Length];
			for (int i = 0; i < pickups.Length; i++)
			{
				pickups[i] = new PickupInfo((PickupType)i, spawnChances[i], rangeLimits[i]);
			}
		}
		else
		{

			for (int i = 0; i < pickups.Length; i++)
			{
				pickups[i].Reset();
			}

			lastSpawnType = PickupType.CoinPickup;
		}
	}

	//when something is requesting a pickup spawn, it is handled here
	public static void RequestSpawn(Transform location, bool parentTo)
	{
		if (PickupPool.instance == null)
			return;

		// If we have the challenge pickup index value use that
		if (onHandlePercentilesBefore != null)
        {
			int pickupOverrideIndex = onHandlePercentilesBefore();
			if (pickupOverrideIndex > -1)
            {
				pickups[pickupOverrideIndex].Spawn(location, parentTo);
				return;
            }
        }

		bool[] eligible = new bool[pickups.Length];
		for (int i = 0; i < pickups.Length; i++)
		{
			eligible[i] = pickups[i].isEligible();
		}

		// Coins are always eligible with weight 1, so totalWeight is at least 1. With only coin
		// and armor eligible the total is 1.125; a roll of 1.05 leaves 0.05 after the coin and
		// -0.075 after armor, so armor is chosen.
		float totalWeight = 0;
		for (int i = 0; i < pickups.Length; i++)
		{
			if (eligible[i])
			{
				totalWeight += pickups[i].chance;
			}
		}

		int index = -1;
		float finalSelected = Random.Range(0, totalWeight);
		index = 0;
		for (; index < pickups.Length; index++)
		{
			if (!eligible[index])
			{
				continue;
			}
			finalSelected -= spawnChances[index];
			if (finalSelected <= 0)
			{
				break;
			}
		}
		// a float remainder past the last eligible pickup still picks it
		if (index == pickups.Length)
			index = System.Array.LastIndexOf(eligible, true);

		lastSpawnType = pickups[index].type;
		pickups[index].SetNextSpawnDistance();
		pickups[index].Spawn(location, parentTo);
		if (onHandlePercentilesAfter != null)
		{
			onHandlePercentilesAfter(index);
		}
	}

	/// <summary>
	/// Indexed by (int)PickupType; coin and crash effect pickups grant no vehicle ability.
	/// </summary>
	public static Vehicle.Ability[] vehicleAbilityByPickupType =
	{
		Vehicle.Ability.None,
		Vehicle.Ability.None,
		Vehicle.Ability.Armor,
		Vehicle.Ability.Shield,
		Vehicle.Ability.LMG,
		Vehicle.Ability.Missiles,
		Vehicle.Ability.Hourglass,
		Vehicle.Ability.None
	};

	public static PickupType[] pickupTypebyVehicleAbility =
	{
		PickupType.LauncherPickup,
		PickupType.ShieldPickup,
		PickupType.ArmorPickup,
		PickupType.LMGPickup,
		PickupType.HourglassPickup
	};

	/// <summary>
	/// Both arrays are indexed by PickupType: relative spawn weights and travel distances between
	/// spawns.
	/// </summary>
	static float[] spawnChances = { 1f, .10f, .125f, .15f, .175f, .20f, .25f };
	static float[] rangeLimits = { 0f, 1000, 500f, 1000, 750, 750, 500 };
	private static PickupType lastSpawnType = PickupType.CoinPickup;

	/// <summary>
	/// Sets the next pickup spawn distance for the pickup matching the given ability type,
	/// so that it can only spawn again within the limitations
	/// </summary>
	public static void SetNextPickupDistance(Vehicle.Ability type)
	{
		// Starts at 2 to skip the coin and crash effect entries, which map to no ability.
		for (int i = 2; i < vehicleAbilityByPickupType.Length; i++)
		{
			if (type == vehicleAbilityByPickupType[i])
			{
				pickups[i].SetNextSpawnDistance();
				return;
			}
		}
	}

	public delegate void HandlePercentilesAfter(int id);
	public static HandlePercentilesAfter onHandlePercentilesAfter;

	public delegate int HandlePercentilesBefore();
	public static HandlePercentilesBefore onHandlePercentilesBefore;

	/// <summary>
	/// Replay path: activates the pickup's ability with the recorded duration instead of its normal
	/// one.
	/// </summary>
	public static void ApplyPickup(int index, float duration = 0f)
    {
		Vehicle.Ability a = vehicleAbilityByPickupType[index];
		if (a != Vehicle.Ability.None)
		{
			GameManager.instance.playerVehicle.abilityManager.ActivateAbilityForReplay(a, duration);
		}
	}
}
