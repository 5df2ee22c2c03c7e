/*
 * Holds one replay leaderboard entry parsed from a string-keyed dictionary. The stored theme,
 * vehicle and costume ids are turned into display text through the info sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReplayMetaData {

    public int rank = -1;
	public string id;
	public string dataURL;
	private int themeID;
	private int vehicleID;
	private int driverID;
	private int costumeID;
	public string name;
	public float distance;

	public void Parse(int r, Dictionary<string, object> scoreData) {
		rank = r;
		ParseMeta(scoreData);
	}

	public void ParseMeta(Dictionary<string, object> metaData) {
		id = metaData["_id"] as string;

		dataURL = metaData["data"] as string;

		// name is set only when "user" exists and otherwise keeps its earlier value, which starts
		// as null.
		if (metaData.ContainsKey("user")) {
			name = (metaData["user"] as Dictionary<string, object>)["name"] as string;
		}
			
		// score is in thousandths and the result is truncated, so 123456 gives 123.
		distance = (int)(System.Convert.ToInt32(metaData["score"]) / 1000F);

		themeID = System.Convert.ToInt32(metaData["theme"]);
		vehicleID = System.Convert.ToInt32(metaData["vehicle"]);
		driverID = System.Convert.ToInt32(metaData["driver"]);
		costumeID = System.Convert.ToInt32(metaData["costume"]);
	}

	public string GetName() {
		return name;
	}

	public string GetDistance() {
		return distance.ToString() + "m";
	}

	public string GetRank() {
		// rank is zero-based and -1 means no rank, so rank 0 shows as "1.".
		return rank < 0 ? string.Empty : (rank + 1).ToString() + ".";
	}

	public string GetVehicle() {
		VehicleInfo info = VehicleInfoSet.instance.data[vehicleID];
		return info.getVehicleName();
	}

	public string GetCostume() {
		CostumeItemInfo info = CostumeInfoSet.instance.data[costumeID];
		return info.label;
	}

	public string GetTheme() {
		// -1 is returned as the literal "Random", untranslated.
		if(themeID == -1) {
			return "Random";
		}
		
		return Translation.Get(ThemeInfoSet.instance.data[themeID].themeUIname);
	}

}
