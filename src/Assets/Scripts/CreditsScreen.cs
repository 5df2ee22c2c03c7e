/*
 * Shows the credits with a back button and a gamepad back input, both of which return to the
 * settings screen. On Start, the fixed English role headings in the credits text are replaced with
 * translated strings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CreditsScreen : MonoBehaviour {
    Button backButton;
    public Text targetText;

    void Awake() {
        backButton = transform.Find("Back").GetComponent<Button>();
        backButton.onClick.AddListener(() => { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back); HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);});
        // Found by path, which replaces any value assigned to targetText beforehand.
        targetText = transform.Find("Text (1)/BrakesCredits").GetComponent<Text>();
    }

    void Start() {
        LocalizeCredits();
    }

    void OnEnable() {
        Gamepad.SetFirstButtonForNavigation(backButton);
    }

    void Update() {
        if(Gamepad.GetButtonDown(Gamepad.Button.BACK)) {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
        }
    }

    /// <summary>
    /// "Lead 3D Artist" must be replaced before "3D Art", because the shorter heading also occurs
    /// inside the longer one. Reordering these lines would leave that heading half translated. The
    /// Music heading reuses the settings translation key.
    /// </summary>
    void LocalizeCredits() {
        var str = targetText.text;
        str = str.Replace("Created By", Translation.Get("credits.createdby"));
        str = str.Replace("Producers", Translation.Get("credits.producers"));
        str = str.Replace("Lead Designer", Translation.Get("credits.leaddesigner"));
        str = str.Replace("Lead Programmer", Translation.Get("credits.leadprogrammer"));
        str = str.Replace("Lead 3D Artist", Translation.Get("credits.leadartist"));
        str = str.Replace("Programming", Translation.Get("credits.programming"));
        str = str.Replace("3D Art", Translation.Get("credits.3dart"));
        str = str.Replace("Marketing & Social Media", Translation.Get("credits.marketing"));
        str = str.Replace("Animation", Translation.Get("credits.animation"));
        str = str.Replace("Audio", Translation.Get("credits.audio"));
        str = str.Replace("2D Art & Concept", Translation.Get("credits.concept"));
        str = str.Replace("Music", Translation.Get("settings.music"));
        targetText.text = str;
    }
}
