/*
 * Adds the DraranorCompass component, initializes it, and subscribes three handlers. These grant
 * coins, save game data when a grant finishes, and push session stats with the current theme's run
 * count.
 */
using UnityEngine;

public class DraranorCompassWrapper {

	public static event System.Action<int> onAddMissionCoins;

	public static void Setup() {
		
		Global.instance.gameObject.AddComponent<DraranorCompass>();
		DraranorCompass.Init("1.0", "YOUR_APP_ID", new string[] { "YOUR_ZONE_ID_1", "YOUR_ZONE_ID_2" }, null);

		DraranorCompass.onGrantDigitalProductItem 		+= HandleGrantDigitalProductItem;
		DraranorCompass.onGrantDigitalProductItemFinalize += HandleGrantDigitalProductItemFinalize;
		DraranorCompass.onApplySessionStats				+= HandleSyncCompassStats;
	}

	static void HandleGrantDigitalProductItem(string product, int quantity) {
		// Only the "coins" product is granted, and any other product name is ignored.
		if(product.CompareTo("coins") == 0) {
			GameData.AddMissionCoins(quantity);
            if (onAddMissionCoins != null) {
                onAddMissionCoins(quantity);
            }
		}
	}

	static void HandleGrantDigitalProductItemFinalize() {
		GameData.Save();
	}

	static void HandleSyncCompassStats() {
		// Distances are scaled by 1000 and truncated, so 1.2345 becomes 1234.
		DraranorCompass.IncrementStat("distance_travelled",	(int)(GameData.travelledDistance*1000));
		DraranorCompass.IncrementStat("distance_thrown",		(int)(GameData.thrownDistance*1000));
		DraranorCompass.IncrementStat("height_thrown",		(int)(GameData.thrownHeight*1000));
		DraranorCompass.IncrementStat("car_flips",			GameData.carFlips);
		DraranorCompass.IncrementStat("trees_hit",			GameData.treesHit);
		DraranorCompass.IncrementStat("coins_collected",		GameData.coinsCollected);

		string[] themeNames = new string[]{
			"FailyFields", "DustyCanyon", "FrostyPeaks",
			"MagicFields", "ApocalypseDown", "Halloween", "Christmas", "China", "Japan"};

		// The list holds nine names indexed by ThemeInfo.currentIndex, and an index outside 0..8
		// yields an empty name, which produces the stat "theme_runs_".
		string currentThemeName = ThemeInfo.currentIndex < themeNames.Length && ThemeInfo.currentIndex >= 0
			?
				themeNames[ThemeInfo.currentIndex]
			:
				string.Empty;

		DraranorCompass.IncrementStat("theme_runs_" + currentThemeName,	1);
	}

}
