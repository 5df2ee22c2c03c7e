/*
 * Loads the theme list asset from Resources at Global.ResourceRoot + "/ThemeSet" on first access
 * and caches it. OnDestroy clears the cache so the next access loads the asset again. The order of
 * data fixes the theme indices ThemeInfo uses.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ThemeSet")]
public class ThemeInfoSet : ScriptableObject {
    private static ThemeInfoSet _instance = null;
    public static ThemeInfoSet instance {
        get {
            // Resources.Load returns null when the asset is missing, so each access tries again.
            if (_instance == null) {
                _instance = Resources.Load<ThemeInfoSet>(Global.ResourceRoot + "/ThemeSet");
            }
            return _instance;
        }
    }

    private void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }

    [Tooltip("The order of this array is usually important, and defines the corresponding object index. (eg. May be used by the saved game.)")]
    public ThemeInfo[] data;
}
