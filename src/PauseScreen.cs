/*
 * Runs the in-game pause menu with resume, restart, camera view and sound controls. Awake wires
 * the buttons and hides three off-gameplay buttons, and Start sets the camera icon from the saved
 * CockpitView preference. Every handler plays a UI sound after acting. Resume is reached from its
 * button, from the gamepad back or menu button, and automatically on enable when the game is
 * muted.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseScreen : MonoBehaviour
{
    public Sprite soundOn, soundOff;
    public Sprite[] cameraPerspectiveBrakes;
    public Sprite[] cameraPerspectiveBikes;
    Sprite[] thisProjectPerspectiveIcons;

    Image soundImage, cameraImage;
    Button[] buttons;
    Button resumeButton;

    void Awake()
    {
        // Collected here, so EnableInteraction covers only the buttons that are active at this
        // moment.
        buttons = GetComponentsInChildren<Button>();

        // initialize buttons and register listener
        Transform transform = base.transform;
        soundImage = transform.Find("Sound/Image").GetComponent<Image>();
        cameraImage = transform.Find("Camera/Image").GetComponent<Image>();

        resumeButton = transform.Find("Resume").GetComponent<Button>();
        resumeButton.onClick.AddListener(Resume);
        transform.Find("Restart").GetComponent<Button>().onClick.AddListener(Restart);
        transform.Find("Camera").GetComponent<Button>().onClick.AddListener(ChangeCamera);
        transform.Find("Sound").GetComponent<Button>().onClick.AddListener(ToggleSound);

        // hack off-gameplay buttons
        transform.Find("Button_Coin").gameObject.SetActive(false);
        transform.Find("Button_Debug").gameObject.SetActive(false);
        transform.Find("Button_God").gameObject.SetActive(false);
    }

    void Start()
    {
        // Icon 0 stands for the cockpit view and icon 1 for the other view. With no saved
        // preference icon 1 is shown, and a saved value of 1 selects icon 0.
        thisProjectPerspectiveIcons = cameraPerspectiveBrakes;
        if (!PlayerPrefs.HasKey("CockpitView"))
        {
            cameraImage.sprite = thisProjectPerspectiveIcons[1];
        }
        else
        {
            cameraImage.sprite = (PlayerPrefs.GetInt("CockpitView") == 1) ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];
        }
    }

    void EnableInteraction(bool enable)
    {
        foreach (Button b in buttons)
        {
            b.interactable = enable;
        }
    }

    void Update()
    {
        // Checked every frame while the menu is active, so either gamepad button triggers Resume.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.MENU))
            Resume();
    }

    void Resume()
    {
        GameManager.instance.Pause();
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

    void OnEnable()
    {
		Gamepad.SetFirstButtonForNavigation(resumeButton);
		// When muted, Resume is called as soon as the menu is enabled.
		if (GameManager.muted)
			Resume();
    }

    void OnDisable()
    {

    }

    void Restart()
    {
		// Buttons are disabled first so the restart cannot be triggered a second time while it
		// runs.
		EnableInteraction(false);

        // The static flag is set before Restart is called.
        StartScreen.quickRestart = true;
        GameManager.instance.Restart(noAd: false,
            changeTheme: true,
            noFade: false);
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		// Quit analytics are sent only outside replay playback, flagged with whether a replay is
		// being challenged.
		if (!BrakesReplayManager.PlayingReplay())
		{
			Analytics.GameQuit(BrakesReplayManager.ChallengingReplay());
		}
    }

    void ChangeCamera()
    {
        if (CameraManager.instance != null)
        {
            // ToggleView's result picks the icon with the same mapping Start uses. Without a
            // CameraManager the icon stays as it is, but the sound still plays.
            cameraImage.sprite = CameraManager.instance.ToggleView() ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];
        }
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

    void ToggleSound()
    {
        // The new state is the inverse of the current one, and the icon follows it.
        var enabled = !AudioManager.instance.IsSoundEnabled();
        AudioManager.instance.EnableSound(enabled);
        soundImage.sprite = enabled ? soundOn : soundOff;

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }


}
