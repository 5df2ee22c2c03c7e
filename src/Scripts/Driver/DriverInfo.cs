using UnityEngine;

[CreateAssetMenu( fileName="NewDriverInfo")]
public class DriverInfo : ScriptableObject
{
	/// <summary>
	/// Not saved. DriverInfoSet.OnEnable sets it from this asset's position in its array.
	/// </summary>
	[System.NonSerialized]
	public int index;

	public string driverFirstName;

	public string driverLastName;

	// The Prefab for this driver
	public GameObject prefab;

	// audio clips
	public AudioClip[] shortScreams;
	public AudioClip[] screams;
	public AudioClip[] hurtSounds;  // a short grunt/curse/exclamation that can play randomly; if none are assigned then no random hurt noises will play
}
