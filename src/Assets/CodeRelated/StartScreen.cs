/*
 * Runs the title screen: a splash view that gives way to a main menu whose buttons lead to play,
 * vehicle, costume, settings and missions screens, plus a theme picker and reward-video banners
 * that grant a timed vehicle ability. Awake finds each child by path, wires the buttons, and shows
 * at most one banner. Start either fades in through Begin or jumps to vehicle selection. Update
 * handles the splash tap, the hidden tap sequence, back-button quitting, deeplinks and closing the
 * theme menu. EnableInteraction locks and unlocks the main controls during transitions and ads,
 * and static flags keep state across scene reloads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StartScreen : MonoBehaviour
{
	/// <summary>
	/// When set before this screen starts, Begin goes straight into the game and then clears the
	/// flag, so it only affects one start.
	/// </summary>
	public static bool quickRestart;

	/// <summary>
	/// Set by SelectTheme just before a restart, so the next EnterMain replays the theme-name
	/// animation and then clears it.
	/// </summary>
	private static bool manualThemeChange;

	private GameObject splashUI;

	private GameObject mainUI;

	public ChallengeScreen challengeScreen;

	private Canvas canvas;

	private Button vehicleButton;

	private Button startButton;

	private Button costumeButton;

	private Button settingsButton;

	private Button compassButton;

	private Transform bannerRoot;

	private Transform earnShieldRoot;

	private Transform earnLMGRoot;

	private Transform earnMissileRoot;

	private Button earnShieldButton;

	private Button earnLMGButton;

	private Button earnMissileButton;

	public QuitGameDialog QuitDialog;

	private const string SHIELD_AD_PLACEMENT_NAME = "ad_item";

	private const string MISSILE_AD_PLACEMENT_NAME = "ad_item";

	private const string LMG_AD_PLACEMENT_NAME = "ad_item";

	private DynamicDialog notificationPopup;

	private DynamicDialog xPromotionPopup;

	[NonSerialized]
	public Button xPromotionButton;

	public RectTransform xPromoRect;

	private GameObject yesNoDialogObj;

	/// <summary>
	/// True when a forced theme override is active; EnableInteraction then keeps the theme button
	/// disabled.
	/// </summary>
	private bool themeSelectDisabled;

	private Sprite randomThemeIcon;

	private SdfImage themeImage;

	private Button themeButton;

	private GameObject themeMenu;

	private Button[] themeMenuButtons;

	/// <summary>
	/// True only during the frame the theme menu was opened, so LateUpdate does not close it on
	/// that same click's mouse-up.
	/// </summary>
	private bool themeMenuOpening;

	private Text themeNameDisplay;

	private Animator themeNameAnimator;

	/// <summary>
	/// Starts true so splash taps are ignored until the fade-in completes; the start button sets it
	/// again when leaving.
	/// </summary>
	private bool screenTransitioning = true;

	private Button enterMainButton;

	public LayerMask easterEggMask;

	private GameObject easterEggTrigger;

	private const float TAP_TIME_WINDOW = 0.25f;

	private const int TAP_COUNT_REQUIRED = 7;

	private const float EGG_RAY_DISTANCE = 50f;

	/// <summary>
	/// Unscaled time after which the next hit on the hidden target begins a new tap sequence.
	/// </summary>
	private float nextTouchTime;

	private int bigHeadTapCount;

	private bool eggHatched;

	private float attractModeTimer;

	private List<AdButtonPair> rewardVideoButtons = new List<AdButtonPair>();

	private NotificationArea notificationArea;

	private PackScreen packScreen;

	private AllPacksScreen allPacksScreen;

	private static bool bDeeplinksRegistered;

	/// <summary>
	/// Static, so once EnterMain has run, later loads of this screen skip the splash and open the
	/// main menu directly.
	/// </summary>
	private static bool showSplash = true;

	/// <summary>
	/// Links a reward-video button to the object that gets scaled and holds that object's current
	/// scale, which is eased every frame.
	/// </summary>
	private struct AdButtonPair
	{
		public Button button;

		public GameObject parent;

		public float scaler;

		public static AdButtonPair Create(Button _button, GameObject _parent)
		{
			AdButtonPair result = default(AdButtonPair);
			result.button = _button;
			result.parent = _parent;
			result.scaler = 1f;
			return result;
		}
	}

	/// <summary>
	/// Eases each reward button toward 1.125 scale while it has gamepad focus and back toward 1
	/// otherwise. Each frame it closes 45% of the gap: from 1 toward 1.125 the scale goes to
	/// 1.05625, then about 1.0872. The struct is read, changed and written back because the list
	/// indexer returns a copy.
	/// </summary>
	private void UpdateButtonPairs()
	{
		for (int i = 0; i < rewardVideoButtons.Count; i++)
		{
			float scaler = 1f;
			if (Gamepad.UsingGamepad())
			{
				if (Gamepad.GetCurrentlySelected() == rewardVideoButtons[i].button.gameObject)
				{
					scaler = 1.125f;
				}
				else
				{
					scaler = 1f;
				}
			}
			else
			{
				scaler = 1f;
			}
			AdButtonPair pair = rewardVideoButtons[i];
			pair.scaler += (scaler - pair.scaler) * 0.45f;
			rewardVideoButtons[i] = pair;
			rewardVideoButtons[i].parent.transform.localScale = new Vector3(pair.scaler, pair.scaler, pair.scaler);
		}
	}

	/// <summary>
	/// Raised when the hidden tap sequence reaches its count; it is not raised again for the
	/// lifetime of this component.
	/// </summary>
	public static event Action onEasterEggHatched;

	private void Awake()
	{
		// Layout is found by child paths, so renaming or moving these children breaks Awake with a
		// null reference.
		canvas = base.transform.GetComponentInParent<Canvas>();
		mainUI = base.transform.Find("Main").gameObject;
		splashUI = base.transform.Find("Splash").gameObject;
		// The screen always opens on the splash view; EnterMain swaps the views.
		mainUI.SetActive(value: false);
		splashUI.SetActive(value: true);
		enterMainButton = base.transform.Find("Splash/TapIcon/ControllerButton").gameObject.GetComponent<Button>();
		Transform mainRoot = mainUI.transform;
		notificationArea = mainRoot.Find("NotificationArea").GetComponent<NotificationArea>();
		settingsButton = mainRoot.Find("SettingsButton").GetComponent<Button>();
		settingsButton.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		});
		Transform autoRecordButton = mainRoot.Find("AutoRecordButton");
		autoRecordButton.gameObject.SetActive(value: false);
		themeNameAnimator = mainRoot.Find("ThemeName").GetComponent<Animator>();
		themeNameDisplay = themeNameAnimator.GetComponentInChildren<Text>();
		themeMenu = mainRoot.Find("ThemeMenu").gameObject;
		themeMenuButtons = themeMenu.GetComponentsInChildren<Button>();
		// The last theme button is the random choice and is wired separately below. A button whose
		// index is at or past both the random range and the theme data length has its parent
		// hidden.
		for (int i = 0; i < themeMenuButtons.Length - 1; i++)
		{
			if (i < Mathf.Min(BrakesThemeInfo.GetRandomThemeRange(), ThemeInfoSet.instance.data.Length))
			{
				ThemeInfo[] themes = ThemeInfoSet.instance.data;
				Image iconBackground = themeMenuButtons[i].transform.parent.GetComponent<Image>();
				iconBackground.color = themes[i].themeIconBGColor;
				themeMenuButtons[i].gameObject.GetComponent<SdfImage>().sprite = themes[i].themeIcon;
				// Passing i into OnThemeMenuButton gives each listener its own copy of the index.
				// A lambda over the shared loop variable would make every button see the final
				// value.
				themeMenuButtons[i].onClick.AddListener(OnThemeMenuButton(i));
			}
			else
			{
				themeMenuButtons[i].transform.parent.gameObject.SetActive(value: false);
			}
		}
		themeMenuButtons[themeMenuButtons.Length - 1].onClick.AddListener(OnThemeMenuButton(-1));
		themeButton = mainRoot.Find("ThemeButton").GetComponent<Button>();
		themeImage = themeButton.GetComponentInChildren<SdfImage>();
		randomThemeIcon = themeImage.sprite;
		themeButton.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			// Opening the theme menu hides the banner slot, and closing it shows the slot again.
			themeMenu.SetActive(!themeMenu.activeSelf);
			bannerRoot.gameObject.SetActive(!themeMenu.activeSelf);
			themeMenuOpening = themeMenu.activeSelf;
			if (Gamepad.UsingGamepad())
			{
				int preferredTheme = ThemeInfo.GetThemePreference();
				// With a gamepad, focus goes to the current preference. A preference of -1
				// (random) selects the last button, and an index past the theme buttons falls back
				// to the first.
				if (preferredTheme >= themeMenuButtons.Length - 1)
				{
					preferredTheme = 0;
				}
				if (preferredTheme < 0)
				{
					preferredTheme = themeMenuButtons.Length - 1;
				}
				themeMenuButtons[preferredTheme].Select();
			}
		});
		// For each slot that the override remaps, the button keeps its slot but shows the remapped
		// theme's icon and background color.
		for (int j = 0; j < BrakesThemeInfo.MAX_THEMES; j++)
		{
			int themeIndex = BrakesThemeInfo.OverrideThemeIndex(j);
			if (j != themeIndex)
			{
				ReplaceThemeButtonIndex(themeIndex, j);
			}
		}
		vehicleButton = mainRoot.Find("VehicleButton").GetComponent<Button>();
		vehicleButton.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(enable: false);
			GameManager.instance.LoadVehicleSelectionScene(changeTheme: false);
			if (ChannelManager.Instance.isSpecialOv)
			{
				ChannelManager.Instance.ShowInterstitial();
			}
		});
		startButton = mainRoot.Find("StartButton").GetComponent<Button>();
		startButton.onClick.AddListener(delegate
		{
			// The hidden tap target is turned off before the game starts. Controls are locked and
			// the game starts only after the 0.25 second fade-out ends.
			easterEggTrigger.SetActive(value: false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(enable: false);
			bannerRoot.gameObject.SetActive(value: false);
			screenTransitioning = true;
			Fader.instance.FadeOut(0.25f, fadeSound: true, delegate
			{
				HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
				GameManager.instance.StartGameIntro();
			});
			if (ChannelManager.Instance.isSpecialOv)
			{
				ChannelManager.Instance.ShowInterstitial();
			}
		});
		costumeButton = mainRoot.Find("CostumeButton").GetComponent<Button>();
		costumeButton.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(enable: false);
			GameManager.instance.LoadCostumeSelectionScene();
			if (ChannelManager.Instance.isSpecialOv)
			{
				ChannelManager.Instance.ShowInterstitial();
			}
		});
		TimeSpan timeToPresent = GameData.TimeToNextPresent();
		Text presentText = splashUI.transform.Find("Present/Text").GetComponent<Text>();
		// Only the Hours and Minutes parts of the span are shown: 2 hours 30 minutes left gives 2
		// and 30. A zero or negative span shows the ready text.
		presentText.text = ((timeToPresent <= TimeSpan.Zero) ? Translation.Get("common.ready") : Translation.Format("gameoverscreen.tillnextpresent", timeToPresent.Hours, timeToPresent.Minutes));
		notificationPopup = new DynamicDialog(mainRoot.Find("NotificationDialog"));
		compassButton = mainRoot.Find("CompassButton").GetComponent<Button>();
		compassButton.onClick.AddListener(delegate
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
		});
		// The three banners below share one pattern. Clicking hides the banner, and only if a
		// reward video is available are the shared show, reward and cancel callbacks replaced
		// before the video plays. Because the callbacks are shared, the reward goes to whichever
		// banner was clicked last.
		rewardVideoButtons.Clear();
		bannerRoot = mainRoot.Find("BannerSlot");
		earnShieldRoot = bannerRoot.Find("Root/ShieldAdBanner");
		earnShieldButton = earnShieldRoot.GetComponent<Button>();
		earnShieldButton.onClick.AddListener(delegate
		{
			earnShieldRoot.gameObject.SetActive(value: false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			if (ChannelManager.Instance.isRewardVideoADAvailable())
			{
				ChannelManager.Instance.RewardVideoCallBack = delegate
				{
					// A finished video grants 20 through OnAdResult, which also shows the banner
					// again in its reward state.
					OnAdResult(Vehicle.Ability.Shield, 20, earnShieldRoot);
					TalkingDataPlugin.TrackEvent("main_item_success");
				};
				ChannelManager.Instance.RewardVideoShowCallback = delegate
				{
					TalkingDataPlugin.TrackEvent("main_item_show");
				};
				ChannelManager.Instance.RewardVideoCancelCallback = OnAdClosed;
				ChannelManager.Instance.ShowRewardVideo();
			}
		});
		earnShieldRoot.gameObject.SetActive(value: false);
		rewardVideoButtons.Add(AdButtonPair.Create(earnShieldButton, earnShieldButton.gameObject));
		earnMissileRoot = bannerRoot.Find("Root/MissileAdBanner");
		earnMissileButton = earnMissileRoot.GetComponent<Button>();
		earnMissileButton.onClick.AddListener(delegate
		{
			earnMissileRoot.gameObject.SetActive(value: false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			if (ChannelManager.Instance.isRewardVideoADAvailable())
			{
				ChannelManager.Instance.RewardVideoCallBack = delegate
				{
					OnAdResult(Vehicle.Ability.Missiles, 20, earnMissileRoot);
					TalkingDataPlugin.TrackEvent("main_item_success");
				};
				ChannelManager.Instance.RewardVideoShowCallback = delegate
				{
					TalkingDataPlugin.TrackEvent("main_item_show");
				};
				ChannelManager.Instance.RewardVideoCancelCallback = OnAdClosed;
				ChannelManager.Instance.ShowRewardVideo();
			}
		});
		earnMissileRoot.gameObject.SetActive(value: false);
		rewardVideoButtons.Add(AdButtonPair.Create(earnMissileButton, earnMissileButton.gameObject));
		earnLMGRoot = bannerRoot.Find("Root/LMGAdBanner");
		earnLMGButton = earnLMGRoot.GetComponent<Button>();
		earnLMGButton.onClick.AddListener(delegate
		{
			earnLMGRoot.gameObject.SetActive(value: false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			if (ChannelManager.Instance.isRewardVideoADAvailable())
			{
				ChannelManager.Instance.RewardVideoCallBack = delegate
				{
					OnAdResult(Vehicle.Ability.LMG, 20, earnLMGRoot);
					TalkingDataPlugin.TrackEvent("main_item_success");
				};
				ChannelManager.Instance.RewardVideoShowCallback = delegate
				{
					TalkingDataPlugin.TrackEvent("main_item_show");
				};
				ChannelManager.Instance.RewardVideoCancelCallback = OnAdClosed;
				ChannelManager.Instance.ShowRewardVideo();
			}
		});
		earnLMGRoot.gameObject.SetActive(value: false);
		rewardVideoButtons.Add(AdButtonPair.Create(earnLMGButton, earnLMGButton.gameObject));
		// Checked in the order LMG, missiles, shield, so at most one banner opens already showing
		// its reward.
		VehicleAbilityManager abilityManager = GameManager.instance.playerVehicle.abilityManager;
		if (abilityManager.IsAdReady(Vehicle.Ability.LMG))
		{
			earnLMGRoot.gameObject.SetActive(value: true);
			earnLMGRoot.Find("Ready").gameObject.SetActive(value: false);
			earnLMGRoot.Find("Reward").gameObject.SetActive(value: true);
		}
		else if (abilityManager.IsAdReady(Vehicle.Ability.Missiles))
		{
			earnMissileRoot.gameObject.SetActive(value: true);
			earnMissileRoot.Find("Ready").gameObject.SetActive(value: false);
			earnMissileRoot.Find("Reward").gameObject.SetActive(value: true);
		}
		else if (abilityManager.IsAdReady(Vehicle.Ability.Shield))
		{
			earnShieldRoot.gameObject.SetActive(value: true);
			earnShieldRoot.Find("Ready").gameObject.SetActive(value: false);
			earnShieldRoot.Find("Reward").gameObject.SetActive(value: true);
		}
		packScreen = base.transform.parent.GetComponentInChildren<PackScreen>(includeInactive: true);
		allPacksScreen = base.transform.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();
		// Found by scene name, so it is null when no object in the scene has that name.
		easterEggTrigger = GameObject.Find("EasterEggTrigger");
		Gamepad.bListenForDraranorSecretCode = true;
		// After the first visit, showSplash is false and the main menu opens at once.
		if (!showSplash)
		{
			EnterMain();
		}
	}

	/// <summary>
	/// Shows theme NEW_INDEX's icon and background color on the button in slot OLD_INDEX; the
	/// button's click index is unchanged.
	/// </summary>
	private void ReplaceThemeButtonIndex(int NEW_INDEX, int OLD_INDEX)
	{
		Image icon = themeMenuButtons[OLD_INDEX].GetComponentInChildren<Image>();
		icon.sprite = ThemeInfoSet.instance.data[NEW_INDEX].themeIcon;
		themeMenuButtons[OLD_INDEX].transform.parent.GetComponent<Image>().color = ThemeInfoSet.instance.data[NEW_INDEX].themeIconBGColor;
	}

	private void OnAdClosed()
	{
		GameManager.UnmuteGame();
	}

	/// <summary>
	/// A positive reward unmutes the game, sets the ability's ad duration, and shows the banner in
	/// its reward state with its button disabled before animating the banner. A zero or negative
	/// reward only shows the banner again, and only if another video is available.
	/// </summary>
	private void OnAdResult(Vehicle.Ability ability, int rewardAmount, Transform rootAdObject)
	{
		GameManager.UnmuteGame();
		EnableInteraction(enable: true);
		if (rewardAmount > 0)
		{
			GameManager.DelayInterstitialAd();
			GameManager.instance.playerVehicle.abilityManager.SetAdDuration(ability, rewardAmount);
			rootAdObject.gameObject.SetActive(value: true);
			rootAdObject.Find("Ready").gameObject.SetActive(value: false);
			rootAdObject.Find("Reward").gameObject.SetActive(value: true);
			rootAdObject.GetComponent<Button>().interactable = false;
			bannerRoot.GetComponent<Animator>().SetTrigger("UpdateBanner");
		}
		else if (ChannelManager.Instance.isRewardVideoADAvailable())
		{
			rootAdObject.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// These three handlers only forward a reward amount to OnAdResult with their matching ability
	/// and banner.
	/// </summary>
	private void OnShieldAdShowResult(string rewardName, int rewardAmount)
	{
		OnAdResult(Vehicle.Ability.Shield, rewardAmount, earnShieldRoot);
	}

	private void OnMissileAdResult(string rewardName, int rewardAmount)
	{
		OnAdResult(Vehicle.Ability.Missiles, rewardAmount, earnMissileRoot);
	}

	private void OnLMGAdResult(string rewardName, int rewardAmount)
	{
		OnAdResult(Vehicle.Ability.LMG, rewardAmount, earnLMGRoot);
	}

	/// <summary>
	/// Subscriptions made here are undone in OnDisable; the pairs must stay matched so hidden
	/// screens stop receiving popups and pack deeplinks.
	/// </summary>
	private void OnEnable()
	{
		XPromo.instance.onUpdatedInfo += OnUpdatedXPromo;
		DraranorCompass.SetNotificationsAllowed(DraranorCompass.NotificationType.All);
		GameServices.RefreshStats();
		SetFirstButtonForNavigation();
		CommonScreen.instance.distanceLabel.text = string.Empty;
		DraranorMessages.showPopup += notificationPopup.Show;
		AllPacksScreen.onPackDeeplink += GoToPack;
		ChannelManager.Instance.ShowFirstBanner();
	}

	private void OnDisable()
	{
		XPromo.instance.onUpdatedInfo -= OnUpdatedXPromo;
		Gamepad.bListenForDraranorSecretCode = false;
		DraranorMessages.showPopup -= notificationPopup.Show;
		AllPacksScreen.onPackDeeplink -= GoToPack;
		ChannelManager.Instance.HideBanner();
	}

	/// <summary>
	/// Gives gamepad focus to the start button on the main menu or to the enter button on the
	/// splash; if both or neither view is active, it does nothing.
	/// </summary>
	private void SetFirstButtonForNavigation()
	{
		if (mainUI.activeSelf && !splashUI.activeSelf)
		{
			Gamepad.SetFirstButtonForNavigation(startButton);
		}
		else if (!mainUI.activeSelf && splashUI.activeSelf)
		{
			Gamepad.SetFirstButtonForNavigation(enterMainButton);
		}
	}

	public void EnterMain()
	{
		// Does nothing while the challenge screen is active, so a splash tap cannot open the menu
		// over it.
		if (!challengeScreen.active)
		{
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
			mainUI.SetActive(value: true);
			splashUI.SetActive(value: false);
			showSplash = false;
			if (manualThemeChange)
			{
				// If the animator is null or destroyed it is looked up again before use.
				if (!themeNameAnimator)
				{
					themeNameAnimator = mainUI.transform.Find("ThemeName").GetComponent<Animator>();
				}
				themeNameAnimator.gameObject.SetActive(value: true);
				themeNameAnimator.SetTrigger("Reset");
				manualThemeChange = false;
			}
			GetComponent<Animator>().SetTrigger("OpenMain");
			SetFirstButtonForNavigation();
		}
	}

	/// <summary>
	/// Passed to the fade-in in Begin; once the fade ends, splash taps are accepted.
	/// </summary>
	private void onFadeInOver()
	{
		screenTransitioning = false;
	}

	private void onAnimationInOver()
	{
		EnableInteraction(enable: true);
	}

	/// <summary>
	/// The notification area is only switched when the splash is hidden. The theme button also
	/// honors themeSelectDisabled. The banner slot and the secret-code listener follow the same
	/// flag.
	/// </summary>
	private void EnableInteraction(bool enable)
	{
		if (!splashUI.gameObject.activeSelf)
		{
			notificationArea.EnableInteraction(enable);
		}
		settingsButton.interactable = enable;
		vehicleButton.interactable = enable;
		costumeButton.interactable = enable;
		themeButton.interactable = enable && !themeSelectDisabled;
		startButton.interactable = enable;
		compassButton.interactable = enable;
		bannerRoot.gameObject.SetActive(enable);
		Gamepad.bListenForDraranorSecretCode = enable;
	}

	private void Begin()
	{
		// A quick restart enters the game before the fade-in starts and hides the hidden tap
		// target.
		if (quickRestart)
		{
			HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
			GameManager.instance.StartGameIntro();
			easterEggTrigger.SetActive(value: false);
			quickRestart = false;
		}
		Fader.instance.FadeIn(0.15f, fadeSound: true, onFadeInOver);
	}

	private void Start()
	{
		// Fade level 1 is set first so the screen is fully faded before either path runs.
		Fader.instance.SetFadeLevel(1f);
		// After a completed trial, unless a replay is queued, vehicle selection loads and Begin is
		// not called.
		if (GameData.IsTrialComplete() && !BrakesReplayManager.bReplayNext)
		{
			GameManager.instance.LoadVehicleSelectionScene(changeTheme: true);
		}
		else
		{
			Begin();
		}
		if (ThemeInfo.themeOverride >= 0)
		{
			themeSelectDisabled = true;
			themeButton.interactable = false;
		}
		UpdateThemeInfo(ThemeInfo.GetThemePreference());
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	/// <summary>
	/// Wraps the index in its own closure, so each theme button calls SelectTheme with its own
	/// index.
	/// </summary>
	private UnityAction OnThemeMenuButton(int index)
	{
		return delegate
		{
			SelectTheme(index);
		};
	}

	private void SelectTheme(int theme)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		themeMenu.SetActive(value: false);
		// The preference is read before the new one is saved, so the comparison below uses the
		// earlier value.
		theme = BrakesThemeInfo.OverrideThemeIndex(theme);
		int themePreference = ThemeInfo.GetThemePreference();
		ThemeInfo.SetThemePreference(theme);
		// Choosing the loaded theme or the earlier preference only refreshes the icon. Example:
		// with theme 2 loaded and preferred, choosing 2 does not restart, but choosing random (-1)
		// does, since -1 matches neither.
		if (theme == ThemeInfo.currentIndex || theme == themePreference)
		{
			UpdateThemeInfo(theme);
			themeButton.Select();
			return;
		}
		// Random (-1) is saved only as the preference; the restart with changeTheme then picks the
		// theme.
		if (theme != -1)
		{
			ThemeInfo.SetTheme(theme);
		}
		manualThemeChange = true;
		EnableInteraction(enable: false);
		GameManager.instance.Restart(noAd: true, changeTheme: true);
	}

	/// <summary>
	/// The icon comes from the current theme for a fixed choice and is the random icon for a
	/// negative one. The name always comes from the current theme.
	/// </summary>
	private void UpdateThemeInfo(int theme)
	{
		ThemeInfo current = ThemeInfo.current;
		themeImage.sprite = ((theme >= 0) ? current.themeIcon : randomThemeIcon);
		themeNameDisplay.text = Translation.Get(current.themeUIname);
	}

	private void UpdateBigHeadEasterEgg()
	{
		Vector3 pos = Vector3.zero;
		bool tapped = false;
		// A finished touch and a mouse press in the same frame both count as one tap, and the
		// mouse position wins.
		if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)
		{
			pos = Input.GetTouch(0).position;
			tapped = true;
		}
		if (Input.GetMouseButtonDown(0))
		{
			pos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f);
			tapped = true;
		}
		if (tapped)
		{
			Ray ray = UnityEngine.Camera.main.ScreenPointToRay(pos);
			if (Physics.Raycast(ray, EGG_RAY_DISTANCE, easterEggMask))
			{
				// A hit more than 0.25 seconds after the previous hit starts a new count. Hits at
				// 0, 0.2, 0.4 and so on up to 1.2 seconds reach 7.
				if (Time.unscaledTime > nextTouchTime)
				{
					bigHeadTapCount = 0;
				}
				bigHeadTapCount++;
				nextTouchTime = Time.unscaledTime + TAP_TIME_WINDOW;
			}
		}
		// At 7 hits the flag stops Update from calling this method again, so the event fires once.
		if (bigHeadTapCount >= TAP_COUNT_REQUIRED)
		{
			eggHatched = true;
			if (StartScreen.onEasterEggHatched != null)
			{
				StartScreen.onEasterEggHatched();
			}
		}
	}

	private void Update()
	{
		if (!eggHatched)
		{
			UpdateBigHeadEasterEgg();
		}
		if (splashUI.activeSelf)
		{
			// Only after the fade-in has finished does a splash click open the main menu.
			if (Input.GetMouseButtonDown(0) && !screenTransitioning)
			{
				EnterMain();
			}
		}
		else if (mainUI.activeSelf)
		{
			UpdateButtonPairs();
		}
		// Back opens the quit dialog only while the start button is interactive, and skips the
		// rest of this frame.
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK) && startButton.IsInteractable())
		{
			ChannelManager.Instance.ShowQuitDialog();
			return;
		}
		// With a gamepad, moving the selection off every theme button closes the menu.
		if (Gamepad.UsingGamepad() && themeMenu.activeSelf)
		{
			Button selected = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
			bool onThemeMenu = false;
			for (int i = 0; i < themeMenuButtons.Length; i++)
			{
				if (onThemeMenu)
				{
					break;
				}
				if (selected == themeMenuButtons[i])
				{
					onThemeMenu = true;
				}
			}
			if (!onThemeMenu)
			{
				themeMenu.SetActive(value: false);
			}
		}
		// Handlers are registered once per process through the static flag; pending deeplinks are
		// then processed every frame.
		RegisterDeeplinkHandlers();
		DeepLinks.DoPendingDeeplinks();
		// If the pack screen has become active, this screen deactivates itself, which runs
		// OnDisable.
		if (packScreen.gameObject.activeSelf)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private void LateUpdate()
	{
		// Any finished touch or mouse release closes the menu unless it was opened this frame. The
		// banner comes back only when no screen transition is in progress.
		if (themeMenu.activeSelf && !themeMenuOpening)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				if (Input.GetTouch(i).phase == TouchPhase.Ended)
				{
					themeMenu.SetActive(value: false);
					bannerRoot.gameObject.SetActive(!screenTransitioning);
				}
			}
			if (Input.GetMouseButtonUp(0))
			{
				themeMenu.SetActive(value: false);
				bannerRoot.gameObject.SetActive(!screenTransitioning);
			}
		}
		// Cleared every frame, so the guard lasts only for the frame the menu opened.
		themeMenuOpening = false;
	}

	private void RegisterDeeplinkHandlers()
	{
		if (!bDeeplinksRegistered)
		{
			DeepLinks.deeplinkProtocol = "failybrakes";
			CostumeScreen.RegisterDeeplinkHandlers();
			VehicleScreen.RegisterDeeplinkHandlers();
			Facebook.RegisterDeeplinkHandlers();
			ChallengeScreen.RegisterDeeplinkHandlers();
			bDeeplinksRegistered = true;
		}
	}

	private void OnUpdatedXPromo()
	{
		// The promotion button is visible only when a URL is present. The sprite is replaced only
		// when one is provided, and the label is always updated.
		xPromotionButton.gameObject.SetActive(XPromo.instance.xPromotionURL != null);
		if (XPromo.instance.xPromoSprite != null)
		{
			xPromotionButton.GetComponent<Image>().sprite = XPromo.instance.xPromoSprite;
		}
		xPromotionButton.GetComponentInChildren<Text>().text = XPromo.instance.xPromoGame;
	}

	/// <summary>
	/// Handles pack deeplinks while this screen is enabled by forwarding the pack id to the
	/// all-packs screen.
	/// </summary>
	private void GoToPack(string packID)
	{
		allPacksScreen.GoToPack(packID);
	}
}
