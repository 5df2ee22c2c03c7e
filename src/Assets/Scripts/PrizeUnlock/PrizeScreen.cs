/*
 * Runs the prize-unlock UI. On enable it spawns the UIPrizeSystem prefab. If the player has at
 * least 100 coins and at least one eligible car or costume, it shows a banner for picking the
 * prize type; otherwise it backs out at once. Picking a type calls Init, which subscribes to
 * PrizeScreenCameraController's static select and reveal events and starts the crate montage on
 * the spawned object. A crate pick triggers CollectPrize, which unlocks the item, spends 100 coins
 * and saves. The reveal then shows the result and the Use button, and UsePrize equips the item
 * before restarting or leaving the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class PrizeScreen : MonoBehaviour {

    public static System.Action onCoinsChanged;
    public static System.Action onPrizeScreenOpened;
    public static System.Action onPrizeScreenClosed;

    GameObject prizeScreenSystem;
    Button useButton;
    Button backButton;
    GameObject labelBanner;
    GameObject text_youWon;
    GameObject text_pick;
    Text text_carName;
    Text coinsLabel;

    Transform pickBanner;
    Button pickCarButton;
    Button pickCostumeButton;

    /// <summary>
    /// Ties a pick button to the parent transform that actually gets scaled, along with the current
    /// smoothed scale.
    /// </summary>
    struct PrizeButtonPair
    {
        public Button button;
        public Transform parent;
        public float scaler;

        public static PrizeButtonPair Create(Button _button, Transform _parent)
        {
            PrizeButtonPair pair;
            pair.button = _button;
            pair.parent = _parent;
            pair.scaler = 1;
            return pair;
        }
    }

    List<PrizeButtonPair> prizeButtons = new List<PrizeButtonPair>();

    bool isCar;

    /// <summary>
    /// Eases each pick button's parent toward a target scale. With a gamepad the target is 1.25 for
    /// the focused button and 0.875 for the others; without one it is 1. Each call closes 45% of
    /// the gap, so going from 1 toward 1.25 gives 1.1125 and then about 1.174. It is driven from
    /// FixedUpdate, so the speed follows the fixed timestep.
    /// </summary>
    void UpdateButtonPairs()
    {
        for (int i = 0; i < prizeButtons.Count; ++i)
        {
            float scaler = 1;

            if (Gamepad.UsingGamepad())
            {
                if (Gamepad.GetCurrentlySelected() == prizeButtons[i].button.gameObject)
                    scaler = 1.25f;
                else
                    scaler = 0.875f;
            }
            else
            {
                scaler = 1f;
            }

            // The list holds structs, so the indexer returns a copy. The entry must be copied out,
            // changed and written back, because assigning to prizeButtons[i].scaler directly does
            // not compile.
            var pair = prizeButtons[i];
            pair.scaler += (scaler - pair.scaler) * 0.45f;
            prizeButtons[i] = pair;

            prizeButtons[i].parent.localScale = new Vector3(pair.scaler, pair.scaler, pair.scaler);
        }
    }

    void Awake()
    {
        var transform = base.transform;

        backButton = transform.Find("Back").GetComponent<Button>();
        backButton.onClick.AddListener(OnBackPressed);

        useButton = transform.Find("Use").GetComponent<Button>();
        useButton.onClick.AddListener(UsePrize);


        coinsLabel = base.transform.Find("Coin/Text").GetComponent<Text>();
        coinsLabel.text = GameData.GetTotalCoinCount().ToString();

        labelBanner = transform.Find("BG").gameObject;
        text_youWon = transform.Find("Text_YouWon").gameObject;
        text_pick = transform.Find("BG/Text_Pick").gameObject;
        text_carName = transform.Find("BG/Text_CarName").GetComponent<Text>();

        pickBanner = base.transform.Find("PickPrizeTypeBanner");
        pickCarButton = pickBanner.Find("RewardCar/Button").GetComponent<Button>();
        pickCostumeButton = pickBanner.Find("RewardCostume/Button").GetComponent<Button>();

        prizeButtons.Clear();

        prizeButtons.Add(PrizeButtonPair.Create(pickCarButton, pickCarButton.transform.parent));
        prizeButtons.Add(PrizeButtonPair.Create(pickCostumeButton, pickCostumeButton.transform.parent));

        // Both pick handlers do the same work apart from the prize type and the tracked event
        // name. The interstitial is shown only when both remote flags are set.
        pickCarButton.onClick.AddListener(() =>
        {
            Init(true);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

            if (RemoteSettingManager.Instance.isShowInterstitial && RemoteSettingManager.Instance.isShowGiftInterstitial)
            {
                ChannelManager.Instance.ShowInterstitial();

                TalkingDataPlugin.TrackEvent("reward_car_count");
            }
        });

        pickCostumeButton.onClick.AddListener(() =>
        {
            Init(false);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);


            if (RemoteSettingManager.Instance.isShowInterstitial && RemoteSettingManager.Instance.isShowGiftInterstitial)
            {
                ChannelManager.Instance.ShowInterstitial();

                TalkingDataPlugin.TrackEvent("reward_costume_count");
            }
        });
    }

    void OnEnable()
    {
        // A fresh prize system is created on every enable and destroyed in OnBackPressed. Its
        // camera controller sets the static instance that PrizeSelected reads.
        prizeScreenSystem = Instantiate( Resources.Load( Global.ResourceRoot + "/UIPrizeSystem"), Vector3.zero, Quaternion.identity) as GameObject;

        CostumeItemInfo[] costumeInfo = GameData.GetEligiblePrizeCostumes();
        VehicleInfo[] carInfo = GameData.GetEligiblePrizeCars();

        // This event fires before the eligibility check below, so listeners are told the screen
        // opened even when it closes immediately.
        if (onPrizeScreenOpened != null)
            onPrizeScreenOpened();

        // The 100-coin threshold matches the amount CollectPrize spends. For example, 99 coins, or
        // zero eligible cars and costumes combined, sends the player straight back.
        if (GameData.GetTotalCoinCount() < 100 || ((costumeInfo.Length + carInfo.Length) == 0))
        {
            OnBackPressed();
            return;
        }

        Gamepad.SetFirstButtonForNavigation(pickCarButton);
        CommonScreen.instance.ToggleDistances(false);
        // An option is hidden when it has no eligible items, so 0 costumes and 3 cars leaves only
        // the car choice.
        pickCostumeButton.transform.parent.gameObject.SetActive(costumeInfo.Length > 0);
        pickCarButton.transform.parent.gameObject.SetActive(carInfo.Length > 0);
    }

    /// <summary>
    /// Needs prizeScreenSystem, which OnEnable creates. It switches the banner from the type choice
    /// to the crate pick before starting the montage.
    /// </summary>
    public void Init(bool carPrize)
    {
        pickBanner.gameObject.SetActive(false);

        isCar = carPrize;

        // These handlers are removed again in OnDisable.
        PrizeScreenCameraController.onPrizeRevealed += DisplayText;
        PrizeScreenCameraController.onPrizeSelected += PrizeSelected;

        labelBanner.SetActive(true);
        text_pick.SetActive(true);
        text_pick.GetComponent<UnityEngine.UI.Text>().text = (carPrize ? Translation.Get("prizescreen.pickacar") : Translation.Get("prizescreen.pickacostume"));

        text_youWon.SetActive(false);
        text_carName.gameObject.SetActive(false);

        useButton.gameObject.SetActive(false);

        // Show the box!
        prizeScreenSystem.GetComponent<PrizeScreenCameraController>().Init(isCar);

        Gamepad.SetFirstButtonForNavigation(pickCarButton);
    }

    void OnDisable()
    {
        PrizeScreenCameraController.onPrizeRevealed -= DisplayText;
        PrizeScreenCameraController.onPrizeSelected -= PrizeSelected;

        if (onPrizeScreenClosed != null)
            onPrizeScreenClosed();
    }

    void FixedUpdate()
    {
        UpdateButtonPairs();
    }

    void Update()
    {
        if( Gamepad.GetButtonDown(Gamepad.Button.BACK))
            OnBackPressed();
    }

    /// <summary>
    /// Puts the banners and labels back into the type-pick state, so the next time the screen opens
    /// it starts from that state. It then hands control to the GameOver screen.
    /// </summary>
    void OnBackPressed()
    {
        Destroy(prizeScreenSystem);

        pickBanner.gameObject.SetActive(true);

        labelBanner.SetActive(false);
        text_pick.SetActive(true);
        text_youWon.SetActive(false);
        text_carName.gameObject.SetActive(false);

        useButton.gameObject.SetActive(false);

        HUDManager.instance.GoToScreen(HUDManager.Screen.GameOver);

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        AudioManager.instance.DipMusic();
        GameManager.instance.HideUIVehicle();
    }

    /// <summary>
    /// Holds the vehicle or costume index of the won item. It stays -1 until CollectPrize sets it,
    /// and UsePrize reads it.
    /// </summary>
    int selection = -1;
    /// <summary>
    /// Handles onPrizeSelected by mapping the chosen crate slot (0 to 2) to the item index stored
    /// for that slot.
    /// </summary>
    void PrizeSelected()
    {
        PrizeScreenCameraController p = PrizeScreenCameraController.instance;
        CollectPrize(p.prizeInfo[p.selectedPrizeIndex].index);
    }

    void CollectPrize( int _selection ) 
    {
        text_pick.SetActive(false);
        selection = _selection;

        bool isNew;

        if (isCar)
        {
            VehicleInfo v = VehicleInfoSet.instance.data[selection];
            text_carName.text = v.getVehicleName().ToUpper() + "!";
            // Read before the unlock call, so the value reflects the state before this award.
            isNew = GameData.GetVehicleAvailable(selection);
            GameData.SetVehicleUnlocked(selection);
        }
        else
        {
            CostumeItemInfo c = CostumeInfoSet.instance.data[selection];
            text_carName.text = c.label.ToUpper() + "!";
            isNew = GameData.GetCostumeAvailable(selection);
            GameData.SetCostumeUnlocked(selection);
        }

        // The unlock, the coin spend and the prize count are persisted by a single Save.
        GameData.SpendCoinsOnPrize(100);
        GameData.AddPrizeCollected();
        GameData.Save();

        if (isCar)
            Analytics.PrizeAwarded(selection, isNew);
        else
            Analytics.PrizeCostumeAwarded(selection, isNew);

        if (onCoinsChanged != null)
            onCoinsChanged();

        UpdateCoinDisplay();
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.CoinPickup);
        AudioManager.instance.DipMusic();

        // Moves gamepad focus to the Use button, even though the button only becomes visible later
        // in DisplayText.
        Gamepad.SetFirstButtonForNavigation(useButton);
    }

    /// <summary>
    /// Handles onPrizeRevealed, which arrives FXDelay seconds after the opening sequence starts.
    /// The item name set in CollectPrize therefore appears together with the reveal.
    /// </summary>
    void DisplayText()
    {
        text_youWon.SetActive(true);
        text_carName.gameObject.SetActive(true);
        useButton.gameObject.SetActive(true);
    }

    void EnableInteraction( bool enable )
    {
        useButton.interactable = enable;
        backButton.interactable = enable;
    }

    void UpdateCoinDisplay()
    {
        coinsLabel.text = GameData.GetTotalCoinCount().ToString();
    }

    /// <summary>
    /// Equips the item won in CollectPrize. For a costume, the driver index comes from the costume
    /// data, so the costume and its driver are set together.
    /// </summary>
    void UsePrize()
    {
        if (isCar)
        {
            GameData.CancelTrial();
            GameData.SetVehicle(selection);
            Analytics.VehicleSelected(selection);
        }
        else
        {
            int driver = CostumeInfoSet.instance.data[selection].driver;

            GameData.SetCostume(driver, selection);
            GameData.SetDriver(driver);
            Analytics.CostumeSelected(selection);
        }

        GameData.Save();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        // Locks Use and Back so neither can fire again while the scene transition runs.
        EnableInteraction(false);

        // Only a costume prize with a completed trial goes to vehicle selection; every other case
        // restarts the game.
        if (!isCar && GameData.IsTrialComplete())
        {
            GameManager.instance.LoadVehicleSelectionScene(true);
        }
        else
        {
            GameManager.instance.Restart(false);
        }        
    }
}
