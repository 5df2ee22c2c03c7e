using System;
using UnityEngine;

public class CrashEffectPickup : Pickup
{
	// How long each effect stays selected before cycling
	[SerializeField]
	private float selectionDuration = 2;
	public AnimationCurve effectPulse;

	// The index of the currently selected effect
	private int selectionIndex;
	private float selectionTimestamp;

	// The effect root
	private Transform effectRoot;

	public GameObject[] effects;

	// Define the delegate for handle get replay
	public delegate int HandleGetReplayCrashEffect();
	public static HandleGetReplayCrashEffect onHandleGetReplayCrashEffect;

	public delegate void HandleSetReplayCrashEffect(int id);
	public static HandleSetReplayCrashEffect onHandleSetReplayCrashEffect;

	public delegate void HandleGetSeedForCrashEffectPickup(ref int seed, int range);
	public static HandleGetSeedForCrashEffectPickup onHandleGetSeedForCrashEffectPickup;

	private void Awake()
	{
		// Awake runs before the first OnEnable, so effectRoot is already set when OnEnable builds
		// the effect list.
		effectRoot = transform.Find("Base");
	}

	private void Start()
	{
		// Get the crash effects
		SetProjectCrashEffects();
		// A registered seed handler sets the starting index by ref and is given effects.Length as
		// the range; otherwise the index is random in [0, effects.Length).
		if (onHandleGetSeedForCrashEffectPickup != null)
		{
			onHandleGetSeedForCrashEffectPickup(ref selectionIndex, effects.Length);
		}
		else
		{
			selectionIndex = UnityEngine.Random.Range(0, effects.Length);
		}
	}

	private void SetProjectCrashEffects()
	{
		// The first enum value is skipped, so effects holds one child of Base per remaining
		// CrashEffect.Effect value, found by name; a missing child makes Find return null and the
		// .gameObject access throw.
		CrashEffect.Effect[] values = (CrashEffect.Effect[])Enum.GetValues(typeof(CrashEffect.Effect));
		effects = new GameObject[values.Length - 1];
		for (int i = 0; i < effects.Length; i++)
		{
			effects[i] = effectRoot.Find(values[i + 1].ToString()).gameObject;
		}
	}

	private void OnEnable()
	{
		if (effects == null)
		{
			SetProjectCrashEffects();
		}
	}

	private void Update()
	{
		// Calculate how much time has transpired relative the the selections
		float value = (Time.time - selectionTimestamp) / selectionDuration;

		// Tween the root to the correct scale from the animation
		effectRoot.localScale = Vector3.one * effectPulse.Evaluate(value);

		if (value >= 1)
		{
			CycleSelection();
		}
	}

	private void CycleSelection()
	{
		// Disable the current pickup
		effects[selectionIndex].SetActive(false);
		// Increment the selection
		selectionIndex = selectionIndex < effects.Length - 1 ? selectionIndex + 1 : 0;
		// Enable the next pickup
		effects[selectionIndex].SetActive(true);
		// Update the timestamp
		selectionTimestamp = Time.time;
	}

	protected override void OnCollected(Collider other)
	{
		// By default no effect index is set
		int abilityType = -1;
		if (onHandleGetReplayCrashEffect != null)
		{
			// If challenging a replay set the type index using the type recorded in the replay
			abilityType = onHandleGetReplayCrashEffect();
		}
		// -1 means the replay gave no recorded effect.
		if (abilityType == -1)
		{
			// If no replay value was provided use the currently selected effect
			abilityType = selectionIndex;
		}
		if (onHandleSetReplayCrashEffect != null)
		{
			onHandleSetReplayCrashEffect(selectionIndex);
		}
		// The effect is passed by its object's name, which matches the enum name used to find it;
		// the flag is true only when the player has crashed and the collider is on the Driver
		// layer.
		GameManager.instance.playerVehicle.myDriver.AddCrashEffect(effects[abilityType].name, GameManager.instance.playerVehicle.crashed && other.gameObject.layer == driverLayer);
		base.OnCollected(other);
	}
}
