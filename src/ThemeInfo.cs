/*
 * Theme assets hold environment, fog, lighting, effect and state-flag settings, and a static
 * current theme is kept. Reading current loads one lazily. The index comes from themeOverride or
 * the saved "ThemeIndex" preference when it lies within ThemeInfoSet's data, and is otherwise
 * drawn at random. FXOverride pairs an effect type with a replacement object.
 */
using UnityEngine;

[System.Serializable] // make visible in inspector
public class FXOverride {
    public FXManager.FXType type;
    public GameObject effect;
}

[CreateAssetMenu(fileName = "NewTheme")]
public class ThemeInfo : ScriptableObject {

    static ThemeInfo _current;
    public static ThemeInfo current {
        get {
            EnsureInit();
            return _current;
        }
    }
    public static int currentIndex { get; private set; }

    public static void EnsureInit() {
        // do nothing if we have already loaded an active theme
        if (_current != null) return;

        // With no saved preference this is 0, so theme 0 loads if the set has entries; an index
        // out of range falls back to a random theme.
        int loadIndex = GetThemePreference();
        if (loadIndex >= 0 && loadIndex < ThemeInfoSet.instance.data.Length) {
            SetTheme(loadIndex);
        } else {
            SetRandomTheme();
        }
    }

    /// <summary>
    /// Negative means no override, and the saved preference is used.
    /// </summary>
    public static int themeOverride = -1;
    /// <summary>
    /// Gives the exclusive upper bound for the random draw; if unset, Random.Range(0, 1) always
    /// returns 0.
    /// </summary>
    public static System.Func<int> GetRandomThemeRange;
    /// <summary>
    /// Maps the drawn index to another; the result is not range-checked before SetTheme.
    /// </summary>
    public static System.Func<int, int> OverrideThemeIndex;

    public static int GetThemePreference() {
        return (themeOverride >= 0)? themeOverride : PlayerPrefs.GetInt("ThemeIndex", 0);
    }

    public static void SetThemePreference(int index) {
        // Only saves the preference; the current theme is unchanged.
        PlayerPrefs.SetInt("ThemeIndex", index);
    }

    public static void SetTheme(int index) {
        currentIndex = index;
        // The index must lie within data, or the array access throws.
        _current = ThemeInfoSet.instance.data[index];
    }

    public static void SetRandomTheme() {
        int index = Random.Range(0, (GetRandomThemeRange != null)? GetRandomThemeRange() : 1);
        if (OverrideThemeIndex != null) {
            index = OverrideThemeIndex(index);
        }

        SetTheme(index);
    }

    [Tooltip("This will override the sky gradient in the environment scene.")]
    public Material envSky;
    public GameObject[] envTrees;
    public Texture2D[] envSplats;

    public string themeUIname = string.Empty;
    public Sprite themeIcon;
    public Color themeIconBGColor = Color.blue;

    [Tooltip("A space separated list of state flag names.")]
    public string[] stateFlags = new string[0];

    public Color fogColor = new Color(0.2784314f, 0.43529412f, 0.2509804f);
    public float fogStart = 75f;
    public float fogEnd = 350f;
    public string envScene = "Skybox";
    public Color envFogColor = new Color(0.2509804f, 0.43529412f, 0.33333334f);
    public float envFogStart = -37.72f;
    public float envFogEnd = 403.33f;

    public FXOverride[] fxOverrides;

    public Material wheelTrail;

    public GameObject wheelGroundFX;
    public GameObject wheelWaterFX;

    public float slowTimeIntensityScale = 1f;

    public string ambienceSound;
    public Vector3 lightRotation = new Vector3(-26.72953f, -63.81067f, 56.5094f);
    public Color lightColor = Color.white;
    public float lightIntensity = 1.03f;
    public Color ambientSkyColor;
    public Color ambientEquatorColor;
    public Color ambientGroundColor;
    public bool overrideLighting;

    /// <summary>
    /// LoadScene in its default mode replaces the loaded scenes with envScene.
    /// </summary>
    public void LoadEnvScene() {
        UnityEngine.SceneManagement.SceneManager.LoadScene(envScene);
    }

    public bool GetState(string stateName) {
        foreach (string flag in stateFlags) {
            if (flag.Equals(stateName)) return true;
        }
        return false;
    }

    /// <summary>
    /// Sets only the three ambient colours; overrideLighting is not read here.
    /// </summary>
    public void ApplyAmbientLightSettings() {
        RenderSettings.ambientSkyColor = ambientSkyColor;
        RenderSettings.ambientEquatorColor = ambientEquatorColor;
        RenderSettings.ambientGroundColor = ambientGroundColor;
    }
}
