/*
 * Tracks per-achievement progress from 0 to 1 in arrays indexed by each config's integer id, so
 * those ids must fall in 0..Count-1. Raising progress marks an entry dirty, and ReportAll sends
 * only dirty entries to Social as percentages. Refresh rebuilds the arrays from the platform's
 * stored values and clears every dirty flag.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public static class Achievements {

	static float[] progress;
	static bool[] dirty;

	static Achievements() {
		Clear ();
	}

	public static void Clear() {
		int count = GameCenter_GPGSConfig.instance.achievements.Count;
		progress = new float[count];
		dirty = new bool[count];	
	}

	public static void SetProgress(int id, float progress) {
		// Once an entry is dirty it stays dirty until reported. Lowering progress stores the value
		// but never marks the entry dirty.
		dirty[id] = dirty[id] || Achievements.progress[id] < progress;
		Achievements.progress[id] = progress;
	}

	public static bool IdIsValid(string id) {
		return GameCenter_GPGSConfig.instance.achievements.ContainsKey (id);
	}

	public static void SetProgress(string id, bool complete) {
		if (IdIsValid(id) == false)
			return;

		SetProgress (id, complete ? 1 : 0);
	}

	public static void SetProgress(string id, float progress) {
		if (IdIsValid(id) == false)
			return;

		GameCenter_GPGSConfig.Achievement a = GameCenter_GPGSConfig.instance.achievements [id];
		SetProgress (a.id, progress);
	}

	public static void SetProgress(string id, int progress, int target) {
		// For example, 3 of 4 gives 0.75, and the result is clamped into 0..1.
		SetProgress (id, Mathf.Clamp01 ((float)progress / target));
	}

	public static float GetProgress(string id) {
		return IdIsValid(id) ? progress[GameCenter_GPGSConfig.instance.achievements[id].id] : 0;
	}

	public static void NoReport() {
		for (int i = 0; i < GameCenter_GPGSConfig.instance.achievements.Count; i++) {
			dirty [i] = false;
		}
	}

	public static void ReportAll() {
		var achievementConfigs = GameCenter_GPGSConfig.instance.achievements.Values;
		foreach (var c  in achievementConfigs) {
			if(dirty[c.id] == false)
				continue;

			// Progress 0.75 is reported as 75.0, with no completion callback.
			Social.ReportProgress(c.gpgsID, progress[c.id] * 100.0, null);
			dirty[c.id] = false;
		}
	}
	
	public static GameCenter_GPGSConfig.Achievement GetAchievementFromGPGSID(string idStr) {
		var achievementConfigs = GameCenter_GPGSConfig.instance.achievements.Values;
		foreach (var c  in achievementConfigs) {
			if(c.gpgsID == idStr) {
				return c;
			}
		}
		return null;
	}

	public static GameCenter_GPGSConfig.Achievement GetAchievementFromGCID(string idStr) {
		var achievementConfigs = GameCenter_GPGSConfig.instance.achievements.Values;
		foreach (var c  in achievementConfigs) {
			if(c.gamecenterID == idStr) {
				return c;
			}
		}
		return null;
	}

	public static void Refresh() {
		Social.LoadAchievements (delegate(IAchievement[] achievements) {
			Clear ();

			foreach(IAchievement a in achievements) {
				GameCenter_GPGSConfig.Achievement ach = GetAchievementFromGPGSID(a.id);
				if (ach == null)
					continue;
				double pct100 = a.percentCompleted;
				// A platform value of 50 percent becomes 0.5. Achievements whose GPGS id has no
				// config are skipped.
				SetProgress (ach.id, (float) (pct100 * 0.01));
			}
			// Clears the dirty flags set by the loop, so values just loaded are not reported back.
			NoReport ();
		});
	}

	public static void Show() {
		Social.ShowAchievementsUI ();
	}

	public static void Reset() {
		Clear ();
	}

}
