/*
 * Loads the costume catalogue once from Resources. When enabled, it builds an id-to-index lookup,
 * stamps each costume with its array index, and parses two comma-separated text lists into
 * per-driver arrays of catalogue indices. Lookups by an unknown id return -1 or null, while
 * per-driver lookups go through driverSet into data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "CostumeInfoSet")]
public class CostumeInfoSet : ScriptableObject {
	public enum Category { Male, Female, Owned, Count }
	public const int DEFAULT_COSTUME = GameData.DEFAULT_COSTUME_ANITA;

	public TextAsset[] orderLists;

	[Tooltip("The order of this array is important, and defines the corresponding index. (This is used by the saved game.)")]
	public CostumeItemInfo[] data;
	public int[][] driverSet;
	static CostumeInfoSet _instance = null;
	public static CostumeInfoSet instance {
		get {
			if (_instance == null) {
				_instance = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
			}
			return _instance;
		}
	}

	Dictionary<string, int> indexLookup;

	void OnEnable() {
		// Skips when there is no data or the lookup already exists, so repeated enables don't
		// rebuild it.
		if (data == null || indexLookup != null) {
			return;
		}

		indexLookup = new Dictionary<string, int>(data.Length);
		var driverCount = new int[2];
		for (int i = 0; i < data.Length; i++) {
			string id = data[i].GetId();
			// Each costume records its array position, the index the saved game uses.
			data[i].index = i;
			indexLookup[id] = i;

			// add up how many costumes there are for each driver
			driverCount[data[i].driver]++;
		}

		// split up the text lists into proper arrays
		driverSet = new int[2][];
		for (int d = 0; d < 2; d++) {
			var idList = orderLists[d].text.Trim().Split(',');
			// Each listed id is mapped to its catalogue index, and unknown ids map to -1.
			driverSet[d] = Array.ConvertAll(idList, id => GetIndex(id));
		}
	}

	public int GetIndex(string id) {
		int index;
		return indexLookup.TryGetValue(id, out index) ? index : -1;
	}

	public CostumeItemInfo GetCostume(int index) {
		return (index >= 0 && index < data.Length) ? data[index] : null;
	}

	public CostumeItemInfo GetCostume(string ID) {
		return GetCostume(GetIndex(ID));
	}

	public CostumeItemInfo GetDriverCostume(int driver, int index) {
		// index is a position in that driver's order list, not in data.
		return data[driverSet[driver][index]];
	}

	void OnDestroy() {
		if (_instance == this) {
			_instance = null;
		}
	}
}
