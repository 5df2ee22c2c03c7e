/*
 * Loads one shared set of driver definitions from Resources on first access, and gives each entry
 * its position in data as its index whenever the asset is enabled. Destroying that asset clears
 * the cache, so the next access reloads it.
 */
using UnityEngine;

[CreateAssetMenu( fileName="DriverInfoSet")]
public class DriverInfoSet : ScriptableObject
{
	public static DriverInfoSet instance
	{
		get
		{
			if ( _instance == null )
			{
				_instance = Resources.Load< DriverInfoSet >(Global.ResourceRoot + "/DriverSet");
			}
			return _instance;
		}
	}
	private static DriverInfoSet _instance = null;

	[Tooltip("The order of this array is important, and defines the corresponding driver index. (This is used by the saved game.)")]
	public DriverInfo[] data;

	private void OnEnable()
	{
		if ( data == null )
			return;

		for ( int i = 0; i < data.Length; i++ )
		{
			data[i].index = i;
		}
	}

	private void OnDestroy()
	{
		if ( _instance == this )
			_instance = null;
	}
}
