/*
 * A lazily loaded singleton holding every VehicleInfo. On enable it builds lookups from id to
 * index and from group id to member indices, and splits vehicles into standard, premium and
 * special index sets. Each set is then reordered by the comma-separated id list in its text asset.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "VehicleInfoSet")]
public class VehicleInfoSet : ScriptableObject
{
	public TextAsset orderListStandard;
	public TextAsset orderListPremium;
	public TextAsset orderListSpecial;

	[Tooltip("The order of this array is important, and defines the corresponding vehicle index. (This is used by the saved game.)")]
	public VehicleInfo[] data;

	[System.NonSerialized]
	public int[] standardSet;
	[System.NonSerialized]
	public int[] premiumSet;
	[System.NonSerialized]
	public int[] specialSet;

	Dictionary<string, int> indexLookup;
	Dictionary<string, int[]> groupLookup;

	static VehicleInfoSet _instance = null;
	public static VehicleInfoSet instance
	{
		get 
		{
			if (_instance == null) {
				_instance = Resources.Load<VehicleInfoSet>(Global.ResourceRoot +  "/VehicleSet");
			}
			return _instance;
		}
	}

	public int GetIndex(string id)
	{
		int i;
		if (indexLookup.TryGetValue(id, out i))
		{
			return i;
		}

		return -1;
	}

	public VehicleInfo GetVehicle(int index)
	{
		return data[index];
	}

	public VehicleInfo GetVehicle(string ID) 
	{
		return data[GetIndex(ID)];
	}

	public int[] GetGroup(string groupId)
	{
		return groupLookup[groupId];
	}

	void OnEnable()
	{
		// Builds once; skipped when data is unassigned or the lookups already exist.
		if(data == null || indexLookup != null)
			return;

		indexLookup = new Dictionary<string, int>(data.Length);
		Dictionary<string, int> groupCount = new Dictionary<string, int>();

		List<int> standardList = new List<int>();
		List<int> premiumList = new List<int>();
		List<int> specialList = new List<int>();

		for(int i=0; i<data.Length; ++i)
		{
			data[i].index = i;
			// A repeated id keeps the later index.
			indexLookup[data[i].id] = i;

			string groupId = data[i].groupId;
			groupCount[groupId] = groupCount.ContainsKey(groupId) ? (groupCount[groupId]+1) : 1;

			(data[i].special ? specialList : (data[i].premium ? premiumList : standardList)).Add(i);
		}

		standardSet = standardList.ToArray();
		premiumSet = premiumList.ToArray();
		specialSet = specialList.ToArray();

		// Sorting runs after indexLookup is complete, because SortSet resolves ids through it.
		SortSet(standardSet, orderListStandard);
		SortSet(premiumSet, orderListPremium);
		SortSet(specialSet, orderListSpecial);

		groupLookup = new Dictionary<string, int[]>(groupCount.Count);
		foreach(string groupId in groupCount.Keys)
		{
			// -1 marks an empty slot for the fill pass below.
			int[] array = new int[groupCount[groupId]];
			for(int i=0; i<array.Length; ++i)
			{
				array[i] = -1;
			}

			groupLookup[groupId] = array;
		}


		foreach(VehicleInfo vehicle in data)
		{
			int[] array = groupLookup[vehicle.groupId];
			// Each vehicle takes the first empty slot, so group members keep data order.
			int i = System.Array.IndexOf(array, -1);

			array[i] = vehicle.index;
		}
	}

	void SortSet(int[] set, TextAsset order)
	{
		// Moves each listed id to position i by swapping. E.g. set [4,7,9] with ids for 9 then 4:
		// i=0 swaps to [9,7,4], i=1 to [9,4,7]. Unlisted vehicles end up after the listed ones.
		string[] sortedIds = order.text.Trim().Split(new char[]{','});

		for(int i=0, k=sortedIds.Length; i<k; ++i)
		{
			int globalIndex = indexLookup[sortedIds[i]];
			int existing = System.Array.FindIndex(set, (int idx) => {
				return idx == globalIndex;
			});

			if (existing > i) {
				int temp = set[i];
				set[i] = set[existing];
				set[existing] = temp;
			}
		}
	}

	void OnDestroy()
	{
		// Clears the cached singleton so the next access reloads the asset.
		if (_instance == this)
			_instance = null;
	}
}
