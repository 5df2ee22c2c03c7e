/*
 * In-game HUD that shows timed and stored pickups in three packed slots, animates a row of armour
 * icons, and routes on-screen buttons and gamepad input to pause, camera, screenshot and ability
 * use. Awake caches every child by its path, so the hierarchy names must match, and Start reads
 * the player's ability manager, which Update then polls each frame. Pickup events from
 * VehicleAbilityManager, subscribed in OnEnable, move ability roots in and out of the slots
 * through AddItem and RemoveItem. Stored abilities wait clickable and shrunk; using one restores
 * its look and hides the hint through a static flag that nothing here sets back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GameScreen : MonoBehaviour
{

    public static GameScreen instance;
    public Sprite[] cameraPerspectiveBrakes;
    public Sprite[] cameraPerspectiveBikes;
    /// <summary>
    /// Set in Start to cameraPerspectiveBrakes; index 0 is shown when the cockpit view is on and
    /// index 1 otherwise.
    /// </summary>
    private Sprite[] thisProjectPerspectiveIcons;
    Image cameraImage;

    /// <summary>
    /// Indexed by (int)Vehicle.Ability, so this order must match the enum and the five ability
    /// arrays built in Awake.
    /// </summary>
    string[] abilityTranslationKeys = new string[] { "game.pickup.missiles", "game.pickup.shield", "game.pickup.armor", "game.pickup.lmg", "game.pickup.hourglass", };
    GameObject[] abilityRoots;
    Image[] abilityFillIcons;
    Image[] abilityIcons;
    OscillatingMover[] abilityIconMovers;
    Button[] abilityButtons;

    /// <summary>
    /// Static, so once a stored ability has been used the hint stays hidden for every later
    /// GameScreen instance too.
    /// </summary>
    private static bool bShouldDisplayStoredPickupHelper = true;

    Image[] armorIcons;
    /// <summary>
    /// Per-icon visibility from 0 to 1: at 0 an icon is transparent at ARMOUR_ICON_SCALE_OUT, and
    /// at 1 it is at full alpha and scale 1.
    /// </summary>
    float[] armorIconStates;
    Color armorIconColor;
    RectTransform armorRect;
    const float ARMOUR_ICON_SCALE_OUT = 1.5f;
    /// <summary>
    /// Horizontal offset per missing armour point, used in Update to slide the armour row.
    /// </summary>
    float armorRowGap;

    Text pickupText;
    Animator textAnimator;
    Transform root;
    Transform[] itemSlot;
    Button cameraButton;
    Button screenshotButton;
    Button PauseButton;

    VehicleAbilityManager playerAbilities;

    GameObject StoredPickupHelper;

    public QuitGameDialog QuitDialog;

    void Awake(){
        instance = this;
        root = transform.Find("Root");
        abilityRoots = new GameObject[]{
            root.Find("Missile").gameObject,
            root.Find("Shield").gameObject,
            root.Find("Armor").gameObject,
            root.Find("LMG").gameObject,
            root.Find("Hourglass").gameObject,
        };
        abilityFillIcons = new Image[]{
            root.Find("Missile/Image").GetComponent<Image>(),
            root.Find("Shield/Image").GetComponent<Image>(),
            root.Find("Armor/Image").GetComponent<Image>(),
            root.Find("LMG/Image").GetComponent<Image>(),
            root.Find("Hourglass/Image").GetComponent<Image>(),
        };
        abilityIcons = new Image[]{
            root.Find("Missile/Icon").GetComponent<Image>(),
            root.Find("Shield/Icon").GetComponent<Image>(),
            root.Find("Armor/Icon").GetComponent<Image>(),
            root.Find("LMG/Icon").GetComponent<Image>(),
            root.Find("Hourglass/Icon").GetComponent<Image>(),
        };
        abilityButtons = new Button[]{
            root.Find("Missile/Icon").GetComponent<Button>(),
            root.Find("Shield/Icon").GetComponent<Button>(),
            root.Find("Armor/Icon").GetComponent<Button>(),
            root.Find("LMG/Icon").GetComponent<Button>(),
            root.Find("Hourglass/Icon").GetComponent<Button>(),
        };
        abilityIconMovers = new OscillatingMover[]{
            root.Find("Missile").GetComponent<OscillatingMover>(),
            root.Find("Shield").GetComponent<OscillatingMover>(),
            root.Find("Armor").GetComponent<OscillatingMover>(),
            root.Find("LMG").GetComponent<OscillatingMover>(),
            root.Find("Hourglass").GetComponent<OscillatingMover>(),
        };
        // Button i fires stored ability i, the same index used by every other ability array.
        for (int a = 0; a < abilityButtons.Length; ++a){
            int index = a;
            // Avoid capturing iterated value outside loop with this weirdness
            abilityButtons[index].onClick.AddListener(() => {
                OnStoredAbilityButtonClicked(index);
            });
        }

        var armorRectGo = root.Find("ArmorDisplay").gameObject;
        StoredPickupHelper = root.Find("PowerupHint").gameObject;
        // The hint stays hidden until a stored pickup arrives while
        // bShouldDisplayStoredPickupHelper is still true.
        StoredPickupHelper.SetActive(false);
        armorIcons = new Image[]{
            root.Find("ArmorDisplay/0").GetComponent<Image>(),
            root.Find("ArmorDisplay/1").GetComponent<Image>(),
            root.Find("ArmorDisplay/2").GetComponent<Image>(),
        };
        // The designed colour is captured before the alpha is zeroed below, so Update can fade
        // back up to the original alpha.
        armorIconColor = armorIcons[0].color;
        armorIconStates = new float[armorIcons.Length];
        for (int i = 0; i < armorIcons.Length; ++i){
            armorIcons[i].gameObject.SetActive(false);
            armorIcons[i].transform.localScale = Vector3.one * ARMOUR_ICON_SCALE_OUT;
            armorIcons[i].color = new Color(armorIconColor.r, armorIconColor.g, armorIconColor.b, 0f);
            armorIconStates[i] = 0f;
        }
        armorRect = armorRectGo.GetComponent<RectTransform>();
        // Half the spacing between icons 0 and 1, scaled by the row's x scale and negated; with
        // icons at x=0 and x=40 and scale 1 this gives -(0-40)/2 = 20.
        armorRowGap = -armorRect.localScale.x * (armorIcons[0].GetComponent<RectTransform>().anchoredPosition.x - armorIcons[1].GetComponent<RectTransform>().anchoredPosition.x) / 2f;
        itemSlot = new Transform[3];
        for(int i = 0; i < itemSlot.Length; ++i){
            // Finds the slots named ItemSlot_01 to ItemSlot_03.
            itemSlot[i] = root.Find("ItemSlot_0" + (i + 1));
        }
        cameraImage = root.Find("Camera/Image").GetComponent<Image>();
        cameraButton = root.Find("Camera").GetComponent<Button>();
        cameraButton.onClick.AddListener(ChangeCamera);
        textAnimator = root.Find("PickupName").GetComponent<Animator>();
        pickupText = root.Find("PickupName/Text").GetComponent<Text>();
        // Pause is looked up on this object rather than under Root, which EnableRoot only
        // activates when the game starts.
        PauseButton = transform.Find("Pause").GetComponent<Button>();

        PauseButton.onClick.AddListener (delegate {
            GameManager.instance.Pause();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

            // The callback is assigned before ShowInterstitial so the pause_show event is tracked
            // when the ad appears.
            if (RemoteSettingManager.Instance.isShowInterstitial){
                ChannelManager.Instance.interstitialShowCallback = () => {
                    TalkingDataPlugin.TrackEvent("pause_show");
                };
                ChannelManager.Instance.ShowInterstitial();
            }
        });

        screenshotButton = transform.Find("Root/Screenshot").GetComponent<Button>();
        screenshotButton.onClick.AddListener(delegate () {
            GameManager.instance.ScreenshotMode();
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        });
    }

    /// <summary>
    /// Parks the item hidden under root, then re-adds each later occupied slot's child so AddItem
    /// moves it into the first empty slot; removing A from A,B,C moves B to slot 0, then C to slot
    /// 1.
    /// </summary>
    private void RemoveItem(Transform item){
        item.gameObject.SetActive(false);
        item.SetParent(root, false);
        // move up
        for(int i = 1; i < itemSlot.Length; ++i){
            if(itemSlot[i].childCount != 0){
                AddItem(itemSlot[i].GetChild(0));
            }
        }
    }

    /// <summary>
    /// Places the item in the first empty slot and shows it; if all three slots are full, the item
    /// is left where it is.
    /// </summary>
    private void AddItem(Transform item){
        for(int i = 0; i < itemSlot.Length; ++i){
            if(itemSlot[i].childCount != 0){
                continue;
            }
            item.SetParent(itemSlot[i], false);
            item.localPosition = Vector3.zero;
            item.gameObject.SetActive(true);
            return;
        }
    }

    private void EnableRoot(){
        root.gameObject.SetActive(true);
    }

	/// <summary>
	/// With no saved CockpitView, icon 1 is shown; a saved value of 1 selects icon 0 and any other
	/// value icon 1.
	/// </summary>
	void Start () {
        playerAbilities = GameManager.instance.playerVehicle.abilityManager;

        thisProjectPerspectiveIcons = cameraPerspectiveBrakes;

        if (!PlayerPrefs.HasKey("CockpitView"))
        {
            cameraImage.sprite = thisProjectPerspectiveIcons[1];
        }
        else
        {
            cameraImage.sprite = PlayerPrefs.GetInt("CockpitView") == 1 ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];
        }

    }
	
    void OnEnable(){
        GameManager.onGameStarted += EnableRoot;
        VehicleAbilityManager.onPickupStatusChanged += PickupAbilityDisplayToggle;
        VehicleAbilityManager.onStoredPickupStatusChanged += StoredPickupAbilityDisplayToggle;
        // Re-evaluated on every enable, so the screenshot button follows the channel switch.
        screenshotButton.gameObject.SetActive(ChannelManager.Instance.IsSwitchOn);
    }

    void OnDisable(){
        GameManager.onGameStarted -= EnableRoot;
        VehicleAbilityManager.onPickupStatusChanged -= PickupAbilityDisplayToggle;
        VehicleAbilityManager.onStoredPickupStatusChanged -= StoredPickupAbilityDisplayToggle;
    }

    void ChangeCamera(){
        if (CameraManager.instance != null)
        {
            cameraImage.sprite = CameraManager.instance.ToggleView() ? thisProjectPerspectiveIcons[0] : thisProjectPerspectiveIcons[1];
        }
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    }

	/// <summary>
	/// Armor is never put in a slot because the armour row in Update shows it, so for Armor this
	/// only shows the pickup name; the activeSelf check stops a repeat event from re-adding the
	/// item or replaying the text.
	/// </summary>
	void PickupAbilityDisplayToggle(Vehicle.Ability type, bool isOn){
        int index = (int)type;
        if (isOn){
            if(type != Vehicle.Ability.Armor){
                if(abilityRoots[index].activeSelf){
                    return;
                }
                AddItem(abilityRoots[index].transform);
            }
            DisplayPickupText(Translation.Get(abilityTranslationKeys[index]));
        } else {
            if(type != Vehicle.Ability.Armor){
                RemoveItem(abilityRoots[index].transform);
            }
        }
    }

    void OnStoredAbilityButtonClicked(int index){
        // Clicks are turned off at once so the same stored ability isn't used twice; Armor leaves
        // the slots here, while the others stay with the fill reset to full size and the mover
        // re-enabled.
        abilityButtons[index].enabled = false;
        abilityIcons[index].raycastTarget = false;
        if(index == (int)Vehicle.Ability.Armor){
            StoredPickupAbilityDisplayToggle(Vehicle.Ability.Armor, false);
        }
        GameManager.instance.playerVehicle.abilityManager.UseStoredAbility(index);
        DisplayPickupText(Translation.Get(abilityTranslationKeys[index]));
        abilityFillIcons[index].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        abilityIconMovers[index].enabled = true;
        bShouldDisplayStoredPickupHelper = false;
        if(StoredPickupHelper.activeSelf){
            StoredPickupHelper.SetActive(false);
        }
    }

    /// <summary>
    /// Turning on adds the slot, makes the icon clickable, stops the mover and shrinks the fill to
    /// 0.875; turning off reverses each of these.
    /// </summary>
    void StoredPickupAbilityDisplayToggle(Vehicle.Ability type, bool isOn){
        int index = (int)type;
        if (isOn){
            if(abilityRoots[index].activeSelf){
                return;
            }
            AddItem(abilityRoots[index].transform);
            abilityButtons[index].enabled = true;
            abilityIcons[index].raycastTarget = true;
            abilityIconMovers[index].enabled = false;
            abilityFillIcons[index].transform.localScale = new Vector3(0.875f, 0.875f, 0.875f);
            if(bShouldDisplayStoredPickupHelper) {
                StoredPickupHelper.SetActive(true);
            }
        } else {
            RemoveItem(abilityRoots[index].transform);
            abilityButtons[index].enabled = false;
            abilityIcons[index].raycastTarget = false;
            abilityIconMovers[index].enabled = true;
            abilityFillIcons[index].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Activating the object and setting the Reset trigger replays the name animation even when a
    /// name is already showing.
    /// </summary>
    public void DisplayPickupText(string text){
        pickupText.text = text;
        textAnimator.gameObject.SetActive(true);
        textAnimator.SetTrigger("Reset");
    }

	void Update () {
        // The fill tracks the normalized time remaining and is hidden at zero; Armor is skipped
        // because it has no timer here.
        for(int i = 0; i < abilityRoots.Length; ++i){
            if(abilityRoots[i].activeSelf && i != (int)Vehicle.Ability.Armor){
                abilityFillIcons[i].fillAmount = playerAbilities.GetNormalizedTimeRemaining((Vehicle.Ability)i);
                abilityFillIcons[i].enabled = abilityFillIcons[i].fillAmount > 0f;
            }
        }
        Vector2 anchor = armorRect.anchoredPosition;
        // Max(1, ...) keeps the row at the one-point position at zero armour, so icon 0 stays in
        // place while it fades out; with the gap of 20, one point gives 40 and three points give
        // 0.
        var rowDest = armorRowGap * (armorIcons.Length - Mathf.Max(1, playerAbilities.GetCurrentArmorPoints()));
        // Unscaled time keeps the row moving at 256 units per second even when the time scale is
        // changed.
        anchor.x = Mathf.MoveTowards(anchor.x, rowDest, Time.unscaledDeltaTime * 256f);
        armorRect.anchoredPosition = anchor;
        for(int i = 0; i < armorIcons.Length; ++i){
            var state = i < playerAbilities.GetCurrentArmorPoints();
            // Dividing by 0.2 makes a full fade take 0.2 seconds.
            armorIconStates[i] = Mathf.MoveTowards(armorIconStates[i], state ? 1 : 0, Time.unscaledDeltaTime / 0.2f);
            armorIcons[i].color = new Color(armorIconColor.r, armorIconColor.g, armorIconColor.b, armorIconColor.a * armorIconStates[i]);
            armorIcons[i].transform.localScale = Vector3.one * Mathf.Lerp(ARMOUR_ICON_SCALE_OUT, 1f, armorIconStates[i]);
            // An icon stays active until its fade-out reaches zero, then it is switched off.
            armorIcons[i].gameObject.SetActive(state || armorIconStates[i] > 0);
        }
        // Back or Menu opens the quit dialog and pauses the game.
        if(Gamepad.GetButtonDown(Gamepad.Button.BACK) || Gamepad.GetButtonDown(Gamepad.Button.MENU)) {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            ChannelManager.Instance.ShowQuitDialog();
            GameManager.instance.Pause();
        }
        // Action is honoured only once the game has started and more than 5 distance units are
        // travelled; when UseStoredAbilities returns false, the press pauses the game instead.
        if(GameManager.gameStarted && GameData.travelledDistance > 5f && Gamepad.GetButtonDown(Gamepad.Button.ACTION)){
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            bShouldDisplayStoredPickupHelper = false;
            StoredPickupHelper.SetActive(false);
            if(!GameManager.instance.playerVehicle.abilityManager.UseStoredAbilities()){
                GameManager.instance.Pause();
            }
        }
        if (Gamepad.GetButtonDown(Gamepad.Button.CAMERA)){
            ChangeCamera();
        }
        if(Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT)){
            // The gamepad path needs a CameraManager, which the on-screen screenshot button does
            // not check.
            if(CameraManager.instance != null)
            {
                GameManager.instance.ScreenshotMode();
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            }
        }
	}
}
