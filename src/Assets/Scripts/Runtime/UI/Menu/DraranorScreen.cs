using UnityEngine;
using UnityEngine.UI;

public class DraranorScreen : MonoBehaviour
{
	private HUDManager.Screen lastScreen;

	private const string draranorInvaders_URL = "";
	private const string cartoonSurvivor_URL = "";
	private const string failyBrakes_URL = "";
	private const string failyRider_URL = "";

	//Social Urls	
	private const string twitterURL = "https://twitter.com/studio_example";
	private const string facebookURL = "https://www.facebook.com/000000000000000";

	private Button backButton;






	private void Awake()
	{
		//ADD A BUTTON LISTENER TO EACH
		backButton = transform.Find ("Back").GetComponent<Button> ();
		backButton.onClick.AddListener (() => {
			AudioManager.instance.PlaySoundEffect (AudioManager.SoundType.UI_Button_Back);
			HUDManager.instance.GoToScreen (HUDManager.Screen.Settings);
		});



		// Landscape and portrait layouts hold separate copies of each button, so both sets get the
		// same listeners.
		Transform landscape = transform.Find ("Landscape/Scroll View/Viewport/Content");
		foreach (Transform tr in landscape) 
		{
			// Child names act as the game codes matched in OpenGamePage; copied per iteration so
			// each listener keeps its own code.
			string gameCode = tr.name;
			tr.GetComponentInChildren<Button> ().onClick.AddListener (() => {
				OpenGamePage (gameCode);
			});
		}

		Transform portrait = transform.Find ("Portrait/Scroll View/Viewport/Content");
		foreach (Transform tr in portrait) 
		{
			string gameCode = tr.name;
			tr.GetComponentInChildren<Button> ().onClick.AddListener (() => {
				OpenGamePage (gameCode);
			});
		}

		//Social Links
		Button twitterButtonLS = transform.Find ("Landscape/Twitter").GetComponent<Button> ();
		twitterButtonLS.onClick.AddListener (() => OpenTwitter ());

		Button twitterButtonPT = transform.Find ("Portrait/Twitter").GetComponent<Button> ();
		twitterButtonPT.onClick.AddListener (() => OpenTwitter ());

		Button facebookButtonLS = transform.Find ("Landscape/Facebook").GetComponent<Button> ();
		facebookButtonLS.onClick.AddListener (() => OpenFaceBook ());

		Button facebookButtonPT = transform.Find ("Portrait/Facebook").GetComponent<Button> ();
		facebookButtonPT.onClick.AddListener (() => OpenFaceBook ());
	}

	private void OnEnable()
	{
		// Arriving from Credits keeps the earlier stored target, so back never leads into Credits.
		HUDManager.Screen screen = HUDManager.instance.GetLastScreen ();
		if (screen != HUDManager.Screen.Credits) 
			lastScreen = screen;
	}

		void Update()
        {
                // Both the gamepad back and action buttons return to lastScreen, whereas the
                // on-screen Back button always goes to Settings.
                if (Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.ACTION))
                {
                        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
                        HUDManager.instance.GoToScreen(lastScreen);
                }
        }

        private void OpenGamePage(string game)
        {
                switch (game)
                {
                        case "CS":
				Analytics.DraranorScreenBanner ("CartoonSurvivor", true);
                                Application.OpenURL(cartoonSurvivor_URL);
                                break;
                        case "SI":
				Analytics.DraranorScreenBanner ("DraranorInvaders", true);
                                Application.OpenURL(draranorInvaders_URL);
                                break;
                        case "FB":
				Analytics.DraranorScreenBanner ("FailyBrakes", true);
                                Application.OpenURL(failyBrakes_URL);
                                break;
						case "FR":
						Analytics.DraranorScreenBanner("FailyRider", true);
								Application.OpenURL(failyRider_URL);
								break;
                        // Unrecognised codes open nothing and log no analytics event.
                        default:
                                break;
                }
        }

	private void OpenTwitter()
	{
		Application.OpenURL (twitterURL);
	}

	private void OpenFaceBook()
	{
		Application.OpenURL (facebookURL);
	}
}
