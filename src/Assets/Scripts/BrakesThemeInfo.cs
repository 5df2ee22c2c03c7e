/*
 * Supplies game-specific theme callbacks: the random range is fixed at MAX_THEMES (6) and theme
 * indices pass through unchanged.
 */
using UnityEngine;

public class BrakesThemeInfo {
	public const int FOREST_INDEX		= 1;
	public const int HALLOWEEN_INDEX	= 6;
	public const int SNOW_INDEX			= 3;
	public const int CHRISTMAS_INDEX	= 7;
    public const int ACID_INDEX	= 4;
    public const int CHINA_INDEX = 0;
    public const int JAPAN_INDEX = 8;
    public const int MAX_THEMES = 6;

    static public int GetRandomThemeRange() {
        return MAX_THEMES;
	}

	static public int OverrideThemeIndex(int index) {
		return index;
	}

	/// <summary>
	/// Nothing changes in ThemeInfo until this runs, which BrakesGlobal.Awake does.
	/// </summary>
	static public void SetupCallbacks() {
		ThemeInfo.GetRandomThemeRange	= GetRandomThemeRange;
		ThemeInfo.OverrideThemeIndex	= OverrideThemeIndex;
	}
}
