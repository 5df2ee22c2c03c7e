/*
 * Handles a collectible in the track. A trigger entry counts only if the collider's layer is in
 * collectLayers and it is not a ghost vehicle during a replay challenge. OnCollected then plays
 * the sound, grants the ability, logs the claim to any replay being recorded or challenged, and
 * returns the object to the pool. Update also returns the pickup to the pool once the player
 * passes it by more than the despawn distance.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{

	//Indicates what the pickup adds to the airbike
	public Vehicle.Ability abilityType;
	public AudioManager.SoundType soundEffect;
	public LayerMask collectLayers;
	
	//layers
	protected int driverLayer;
	protected int hamsterLayer;
	protected int vehicleLayer;

	[System.NonSerialized]
	public int index;

	private Transform xForm;
	private Rigidbody carRB;

	void Awake()
	{
		driverLayer = LayerMask.NameToLayer("Driver");
		hamsterLayer = LayerMask.NameToLayer("HamsterBall");
		vehicleLayer = LayerMask.NameToLayer("Vehicle");

		xForm = transform;
		// Awake can run before the player's rigidbody exists, so Update retries this lookup while
		// it is null.
		carRB = GameManager.instance.playerVehicle.rBody;
	}

	void OnTriggerEnter (Collider other)
	{
		Vehicle v = other.GetComponentInParent<Vehicle>();
		if (v != null && v.bGhost && BrakesReplayManager.ChallengingReplay())
			return;
		// Bit test on the layer: layer 9 gives 512, which matches only when bit 9 of collectLayers
		// is set.
		if(1 << other.gameObject.layer == (1 << other.gameObject.layer & collectLayers))
		{
			OnCollected(other);
		}
	}

	protected virtual void OnCollected(Collider other)
	{
		AudioManager.instance.PlaySoundEffect(soundEffect, true, false, transform);
        if (abilityType != Vehicle.Ability.None)
        {
            GameManager.instance.playerVehicle.abilityManager.ActivateAbility(abilityType);
        }
		if (BrakesReplayManager.RecordingReplay() || BrakesReplayManager.ChallengingReplay())
        {
			// Pickups without an ability record a duration of 0.
			float abilityDuration = abilityType != Vehicle.Ability.None ? GameManager.instance.playerVehicle.abilityManager.GetAbilityDuration(abilityType) : 0;
			BrakesReplayManager.instance.AddClaimedPickupToCurrent(index, abilityDuration);
		}
		ReturnToPool();
	}

	void Update()
	{
		if(carRB == null)
		{
			carRB = GameManager.instance.playerVehicle.rBody;
		}
		else if(carRB.position.z - xForm.position.z > PickupPool.pickupDespawnDistance)
		{
			ReturnToPool();
		}
	}

	private void ReturnToPool()
	{
		PickupPool.instance.ReleasePickup(gameObject);
	}
}
