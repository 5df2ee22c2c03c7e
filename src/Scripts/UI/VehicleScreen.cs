/*
 * Drives the vehicle selection screen. It sorts vehicle indices into four lists (unowned standard,
 * premium and special vehicles, and owned "my cars") and lets the player page through the current
 * list. For the shown vehicle it updates the name, notes, pack tab and the buy or use buttons.
 * Awake finds child objects by path and wires the handlers, Start fades in and picks the starting
 * vehicle, and UpdateState redraws everything from category and selection. Input is blocked during
 * fades and coin transactions, and leaving always goes through ReturnToMain, which fades out and
 * loads scene 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class VehicleScreen : MonoBehaviour
{
    /// <summary>
    /// category and selection start negative, so UpdateState does nothing until SetCategory has
    /// chosen a real position.
    /// </summary>
    int category = -1;
    int currentVehicle = -1;
    /// <summary>
    /// Each entry holds indices into vehicles.data for one category. categorySelection keeps the
    /// last position in each list, so switching back to a category restores where the player was.
    /// </summary>
    int[][] categorySet = new int[CATEGORY_COUNT][];
    int[] categorySelection = new int[CATEGORY_COUNT];

    Text label;
    GameObject themeNote;
    Text themeNoteTxt;
    Image themeNoteImg;

    VehicleInfoSet vehicles;

    int selection;

    Button useButton;
    Button buyButton;
    Button backButton;
    Button nextButton;
    Button prevButton;

    const int CATEGORY_COUNT = 4;
    Button[] categoryButtons;
    SelectionCategoryContainer[] selectionCategoryContainers;

    public Color standardBGColor = Color.green;
    public Color premiumBGColor = Color.yellow;
    public Color specialBGColor = Color.red;
    public Color mycarsBGColor = Color.blue;

    public Color standardBGHighlightedColor = Color.green;
    public Color premiumBGHighlightedColor = Color.yellow;
    public Color specialBGHighlightedColor = Color.red;
    public Color mycarsBGHighlightedColor = Color.blue;

    GameObject buyButtonObj;
    GameObject useButtonObj;
    Text orderText;
    Text priceText;
    GameObject transactionStatus;
    Text transactionStatusText;
    /// <summary>
    /// Set by the deep link handler before the scene loads, read once in Start, then reset to -1.
    /// </summary>
    static public int showThisVehicle = -1;

    GameObject specialWindow;
    CopyTransform selectionHighlight;
    Image carNameBG;
    string[] prices;

    /// <summary>
    /// Starts true so the gamepad back button is ignored until the fade-in completes.
    /// </summary>
    bool inTransition = true;
    bool isTransacting = false;

    GameObject trialNoteObject;
    GameObject availabilityNote;
    bool bShouldShowAvailabilityNote;
    GameObject trialButtonBanner;
    Button trialButton;
    const string TRIAL_AD_PLACEMENT_NAME = "ad_test";
    /// <summary>
    /// Decides the default gamepad focus in SetFirstButton: the back button before a trial or
    /// purchase, otherwise use or buy.
    /// </summary>
    bool bPostTrial;
    PurchaseDialog purchaseDialog;

    GameObject packTab;
    Button goToPack;
    PackScreen packContentsScreen;
    AllPacksScreen allPacksScreen;

    GameObject bonusCoinsBox;
    Text bonusCoinsBoxText;

    public VehicleForcedCostumePreview forcedCostumeManager;
    string currentVehiclePackID;

    void Awake()
    {
        var me = transform;
        themeNote = me.Find("ThemeNote").gameObject;
        themeNoteTxt = me.Find("ThemeNote/BG/Text").GetComponent<Text>();
        themeNoteImg = me.Find("ThemeNote/BG/Icon").GetComponent<Image>();

		selectionHighlight = me.Find("SelectionHighlight").GetComponent<CopyTransform>();

		specialWindow = me.Find("SpecialWindow").gameObject;

        bonusCoinsBox = transform.Find("SpecialWindow/Coins").gameObject;
        bonusCoinsBoxText = transform.Find("SpecialWindow/Coins/Text").GetComponent<Text>();

		label = me.Find("CarName").GetComponent<Text>();
		carNameBG = me.Find("CarNameBG").GetComponent<Image>();

		backButton = me.Find("Back").GetComponent<Button>();
		backButton.onClick.AddListener(OnBackClicked);

        nextButton = me.Find("Next").GetComponent<Button>();
        // Wraps forward, so with 5 vehicles, selection 4 becomes 0.
        nextButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            selection = (selection + 1) % categorySet[category].Length;
            trialNoteObject.SetActive(false);
            UpdateState();
        });
        prevButton = me.Find("Previous").GetComponent<Button>();
        prevButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            // Wraps backward, so selection 0 jumps to the last entry.
            selection = (selection > 0 ? selection - 1 : categorySet[category].Length - 1);
            trialNoteObject.SetActive(false);
            UpdateState();
        });

        // Button order must match the CarCategory values, because other code indexes these arrays
        // with (int)CarCategory.
        categoryButtons = new Button[] {
            me.Find("StandardButton").GetComponent<Button>(),
            me.Find("PremiumButton").GetComponent<Button>(),
            me.Find("SpecialButton").GetComponent<Button>(),
            me.Find("MycarsButton").GetComponent<Button>(),
        };
        selectionCategoryContainers = new SelectionCategoryContainer[] {
            me.Find("StandardButton").GetComponent<SelectionCategoryContainer>(),
            me.Find("PremiumButton").GetComponent<SelectionCategoryContainer>(),
            me.Find("SpecialButton").GetComponent<SelectionCategoryContainer>(),
            me.Find("MycarsButton").GetComponent<SelectionCategoryContainer>()
        };

        selectionCategoryContainers[0].BGColor = standardBGColor;
        selectionCategoryContainers[0].BGHighlightedColor = standardBGHighlightedColor;
        selectionCategoryContainers[1].BGColor = premiumBGColor;
        selectionCategoryContainers[1].BGHighlightedColor = premiumBGHighlightedColor;
        selectionCategoryContainers[2].BGColor = specialBGColor;
        selectionCategoryContainers[2].BGHighlightedColor = specialBGHighlightedColor;
        selectionCategoryContainers[3].BGColor = mycarsBGColor;
        selectionCategoryContainers[3].BGHighlightedColor = mycarsBGHighlightedColor;

        for (int i = 0; i < CATEGORY_COUNT; i++)
        {
            // A helper method builds each listener, so every closure captures its own index rather
            // than the shared loop variable, which would end at 4.
            categoryButtons[i].onClick.AddListener(GetCategoryClickHandler(i));
        }

        useButtonObj = me.Find("Use").gameObject;
        useButton = useButtonObj.GetComponent<Button>();
        useButton.onClick.AddListener(OnUseClicked);

        buyButtonObj = me.Find("Buy").gameObject;
        buyButton = buyButtonObj.GetComponent<Button>();
        buyButton.onClick.AddListener(OnBuyClicked);

        orderText = me.Find("Order").GetComponent<Text>();
        priceText = buyButtonObj.transform.GetChild(0).GetComponent<Text>();

        trialNoteObject = me.Find("TrialNote").gameObject;
        trialButtonBanner = me.Find("TrialBanner").gameObject;
        trialButton = trialButtonBanner.GetComponentInChildren<Button>();
        // The trial button is shown only if a reward video is ready when the screen wakes.
        // Availability is checked again on click.
        trialButton.gameObject.SetActive(ChannelManager.Instance.isRewardVideoADAvailable(string.Empty));
        trialButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            if (ChannelManager.Instance.isRewardVideoADAvailable(string.Empty))
            {
                // The callbacks are assigned before ShowRewardVideo, so they are in place when the
                // ad reports back. A finished video starts the trial for the vehicle shown at that
                // moment and leaves the screen.
                ChannelManager.Instance.RewardVideoCallBack = () =>
                {
                    TalkingDataPlugin.TrackEvent("try_video_success");
                    GameData.ActivateTrial(currentVehicle);
                    GameData.Save();
                    ReturnToMain();
                };

                ChannelManager.Instance.RewardVideoCancelCallback = OnTrialAdClosed;
                ChannelManager.Instance.RewardVideoShowCallback = () =>
                {
                    TalkingDataPlugin.TrackEvent("try_video_click");
                };
                ChannelManager.Instance.ShowRewardVideo(false, string.Empty);
            }
        });

        purchaseDialog = me.parent.Find("PurchaseDialog").GetComponent<PurchaseDialog>();

        var tsTr = me.Find("TransactionStatus");
        transactionStatus = tsTr.gameObject;
        transactionStatusText = tsTr.GetChild(0).GetComponent<Text>();

        bPostTrial = GameData.IsTrialComplete();

        availabilityNote = me.Find("AvailabilityNote").gameObject;
        availabilityNote.SetActive(false);

        // Passing true includes inactive children, so the pack screen is found even while hidden.
        packContentsScreen = me.parent.GetComponentInChildren<PackScreen>(true);
        allPacksScreen = me.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();
        packTab = me.Find("PackWindow").gameObject;
        goToPack = packTab.transform.Find("Button").GetComponent<Button>();
        goToPack.onClick.AddListener(GoToPack);
    }

    void Start()
    {
        inTransition = true;
        isTransacting = false;
        EnableInteraction(false);
        // The fade-in callback re-enables input only if no coin transaction has started in the
        // meantime.
        Fader.instance.FadeIn(0.15f, true, () =>
        {
            inTransition = false;
            EnableInteraction(!inTransition && !isTransacting);
        });

        vehicles = VehicleInfoSet.instance;
        PopulateCarCategories();

        int startingVehicle = GameData.GetVehicle();

        trialNoteObject.SetActive(false);
        // A completed trial takes priority over a deep-linked vehicle. showThisVehicle is cleared
        // either way, so a later visit does not reuse it.
        if (GameData.IsTrialComplete())
        {
            startingVehicle = GameData.GetTrialVehicle();
            trialNoteObject.SetActive(true);
        }
        else if (showThisVehicle >= 0)
        {
            startingVehicle = showThisVehicle;
        }

        showThisVehicle = -1;

        // Make new back button always default to the equpped vehicle
        int primaryVehicle = GameData.GetPrimaryVehicle();
        // Points the Mycars position at the equipped vehicle. If that vehicle is not in the list,
        // FindIndex gives -1 and UpdateState ignores that category until the selection changes.
        categorySelection[(int)CarCategory.Mycars] = Array.FindIndex(categorySet[(int)CarCategory.Mycars], idx => idx == primaryVehicle);

        GoToVehicle(startingVehicle);

        // One slot per vehicle, indexed by vehicle index. It is read only on the in-app purchase
        // path in OnBuyClicked.
        prices = new string[vehicles.data.Length];
        bShouldShowAvailabilityNote = false;
        if (GameData.HasInAppPurchasedAnything())
        {
            transform.Find("PurchaseNote").gameObject.SetActive(false);
        }

        // Runs without ignoring the hijack, so an owned starting vehicle that landed outside
        // Mycars is moved there.
        UpdateState();
    }

    int[] MakeCarIndexList(VehicleInfo[] cars, bool inverseResult = false)
    {
        return MakeCarIndexList(Array.ConvertAll(cars, info => info.index), inverseResult);
    }

    int[] MakeCarIndexList(int[] cars, bool inverseResult = false)
    {
        // Keeps indices whose ownership differs from inverseResult and that are either in the
        // store or owned. With inverseResult true, owned vehicles drop out. With false, only owned
        // ones remain, including owned vehicles that are not in the store. Unowned vehicles
        // missing from the store appear in no list.
        return Array.FindAll(cars, info => ((inverseResult != GameData.GetVehicleAvailable(info)) && (vehicles.data[info].available_store || GameData.GetVehicleAvailable(info))));
    }

    void PopulateCarCategories()
    {
        categorySet[(int)CarCategory.Standard] = MakeCarIndexList(vehicles.standardSet, inverseResult: true);
        categorySet[(int)CarCategory.Premium] = MakeCarIndexList(vehicles.premiumSet, inverseResult: true);
        categorySet[(int)CarCategory.Special] = MakeCarIndexList(vehicles.specialSet, inverseResult: true);
        categorySet[(int)CarCategory.Mycars] = MakeCarIndexList(vehicles.data, inverseResult: false);

        for (int i = 0; i < CATEGORY_COUNT; i++)
        {
            // Categories with no vehicles have their buttons hidden.
            categoryButtons[i].gameObject.SetActive(categorySet[i].Length > 0);
        }
    }

    void OnEnable()
    {
        SetFirstButton();
    }

    void OnDisable()
    {

    }

    void Update()
    {
        // Back handler
        if (!inTransition && !isTransacting && !packContentsScreen.gameObject.activeSelf)
        {
            if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
            {
                OnBackClicked();
            }
        }
    }

    float trialButtonScale = 1f;
    void FixedUpdate()
    {
        float targetScale = 1, anim_alpha = 0.45f;
        // Display animation
        if (Gamepad.UsingGamepad())
        {
            if (Gamepad.GetCurrentlySelected() == trialButton.gameObject)
                targetScale = 1.125f;
            else {
                targetScale = 0.875f;
            }
        } else {
            targetScale = 1;
        }
        // Eases toward the target by 45% per fixed step, so growing from 1 to 1.125 gives 1.05625
        // after one step.
        trialButtonScale += (targetScale - trialButtonScale) * anim_alpha;
        trialButtonBanner.transform.localScale = new Vector3(trialButtonScale, trialButtonScale, trialButtonScale);
    }

    void EnableInteraction(bool enable)
    {
        trialButton.interactable = enable;
        buyButton.interactable = enable;
        prevButton.interactable = enable;
        nextButton.interactable = enable;
        backButton.interactable = enable;
        useButton.interactable = enable;
        foreach (var button in categoryButtons)
        {
            button.interactable = enable;
        }

        // Re-enabling also resets gamepad focus, because the previously focused button may have
        // been non-interactable.
        if (enable) SetFirstButton();
    }

    void SetFirstButton()
    {
        Gamepad.SetFirstButtonForNavigation( (bPostTrial) ? ((GameData.GetVehicleAvailable(currentVehicle))? useButton:buyButton) : backButton );
    }

    /// <summary>
    /// force skips saving the old position. Callers that use it have already written the new
    /// position for the target category, and saving would overwrite it when the target is the
    /// current category.
    /// </summary>
    void SetCategory(int index, bool force = false)
    {
        if (!force && category >= 0)
            categorySelection[category] = selection;
        category = index;
        selection = categorySelection[category];
		// The color order must match the categoryButtons order.
		Color[] colors = new Color[] { standardBGColor, premiumBGColor, specialBGColor, mycarsBGColor };
		carNameBG.color = colors[category];
		selectionHighlight.target = categoryButtons[category].transform;
        // Skips the hijack, because currentVehicle still holds the previously shown vehicle. An
        // owned one would otherwise bounce an explicit Standard or Premium choice back to Mycars.
        UpdateState(true);
    }

    UnityAction GetCategoryClickHandler(int index)
    {
        return () =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            SetCategory(index);
            trialNoteObject.SetActive(false);
        };
    }

    void OnBackClicked()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);

        ReturnToMain();
    }

    /// <summary>
    /// Does nothing for an unowned vehicle. Picking a different vehicle cancels any trial before
    /// equipping it. A vehicle with a locked driver resets the saved costume to 0, 0.
    /// </summary>
    void OnUseClicked()
    {
        if (!GameData.GetVehicleAvailable(currentVehicle))
        {
            return;
        }

        var old = GameData.GetVehicle();
        if (currentVehicle != old)
        {
            GameData.CancelTrial();
            GameData.SetVehicle(currentVehicle);
            GameData.Save();
            Analytics.VehicleSelected(currentVehicle);
        }

        VehicleInfo car = VehicleInfoSet.instance.data[currentVehicle];
        if (car.HasLockedDriver())
        {
            GameData.SetCostume(0, 0);
            GameData.Save();
        }
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        ReturnToMain();
    }

    /// <summary>
    /// Sets inTransition and disables input so no button or back press acts during the fade-out.
    /// The scene loads only in the fade-out callback.
    /// </summary>
    void ReturnToMain()
    {
        if (GameData.IsTrialComplete())
        {
            GameData.ClearTrialVehicle();
            GameData.Save();
        }

        inTransition = true;
        EnableInteraction(false);
        Fader.instance.FadeOut(0.15f, true, () =>
        {
            GameManager.ConfigureNextScene(false);
            SkyboxRenderer.LoadFromResources();

            SceneManager.LoadScene(1);
        });
    }

    /// <summary>
    /// Ignores owned vehicles. Since canIAP is false, the price text is the literal "ERROR" and
    /// only a coin purchase is acted on. Any dialog result still hides the trial note and sets
    /// bPostTrial.
    /// </summary>
    void OnBuyClicked()
    {
        if (GameData.GetVehicleAvailable(currentVehicle))
        {
            return;
        }

        VehicleInfo vehicle = vehicles.data[currentVehicle];

        bool canPurchaseWithCoins = vehicle.GetCanPurchaseWithCoins();
        bool canIAP = false;
        purchaseDialog.Show(canPurchaseWithCoins, canIAP, vehicle.GetCoinsCost(),
            canIAP ? prices[vehicle.index] : "ERROR",
            vehicle.getVehicleName(),
            result =>
            {
                trialNoteObject.SetActive(false);
                bPostTrial = true;
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                if (result == (int)PurchaseDialog.Result.PurchaseCoins)
                {
                    CoinsForProductTransaction(vehicle.index);
                }
            });
    }

    /// <summary>
    /// Owned vehicles go to Mycars. Otherwise the order is special, then premium, then standard, so
    /// an unowned vehicle flagged both special and premium lands in Special. If the id is not in
    /// that list, FindIndex gives -1 and UpdateState does nothing.
    /// </summary>
    public void GoToVehicle(int id)
    {
        VehicleInfo car = VehicleInfoSet.instance.data[id];
        var vehicleCategory = GameData.GetVehicleAvailable(id) ? CarCategory.Mycars : (car.special ? CarCategory.Special : (car.premium ? CarCategory.Premium : CarCategory.Standard));
        categorySelection[(int)vehicleCategory] = Array.FindIndex(categorySet[(int)vehicleCategory], idx => idx == id);
        SetCategory((int)vehicleCategory, true);
    }

    /// <summary>
    /// Hands the current pack ID to the all-packs screen and hides this screen.
    /// </summary>
    void GoToPack()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        allPacksScreen.GoToPack(currentVehiclePackID);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the category lists from current ownership and redraws, for callers outside this
    /// screen.
    /// </summary>
    public void Refresh()
    {
        PopulateCarCategories();
        UpdateState();
    }

    void UpdateState(bool ignoreCategoryHijack = false)
    {
        if (category < 0) return;
        if (selection < 0) return;

        // Category hijack: if the user is on the "Standard" category and a vehicle is available, switch
        // This case happens if a user is in the standard category but taps the vehicle free trial banner
        // She should be kicked into the mycars category and see that vehicle
        if (!ignoreCategoryHijack)
        {
            // Runs before currentVehicle is updated, so it sees the vehicle shown last, such as
            // one just bought or started as a trial.
            if (GameData.GetVehicleAvailable(currentVehicle) && category != (int)CarCategory.Mycars)
            {
                categorySelection[(int)CarCategory.Mycars] = Array.FindIndex(categorySet[(int)CarCategory.Mycars], idx => idx == currentVehicle);
                SetCategory((int)CarCategory.Mycars, true);
                return;
            }
        }

        int oldVehicle = currentVehicle;
        currentVehicle = categorySet[category][selection];
        VehicleInfo info = vehicles.data[currentVehicle];

        // The costume preview is rebuilt only when the vehicle changes, so refreshes do not
        // instantiate the driver prefab again.
        if (oldVehicle != currentVehicle)
        {
            if (info.HasLockedDriver())
            {
                forcedCostumeManager.SetCostume(0, Instantiate(info.LoadLockedDriverPrefab()));
            }
            else
            {
                forcedCostumeManager.Clear();
            }
        }

        currentVehiclePackID = allPacksScreen.GetPackID(info.id);

        if (!string.IsNullOrEmpty(currentVehiclePackID))
        {
            DateTime now = DateTime.UtcNow;
            // Gives the most recent Sunday at 08:00 UTC, since Sunday's DayOfWeek is 0. On a
            // Wednesday at 10:00 the result is the Sunday before at 08:00.
            DateTime thisWeek = now.Date.AddHours(8).AddDays(-((int)now.DayOfWeek));

            // Don't show the timed limited pack info if we're not in the current week
            if (currentVehiclePackID != "pack.timelimit" || now > thisWeek && now < thisWeek.AddHours(80))
            {
                packTab.transform.Find("Text").GetComponent<Text>().text = Translation.Format("pack.partof", allPacksScreen.GetPackName(currentVehiclePackID));
                packTab.SetActive(true);
            }
            else
            {
                packTab.SetActive(false);
            }
        }
        else {
            packTab.SetActive(false);
        }

        // Shows a 1-based position, so selection 0 of 5 reads "1/5".
        orderText.text = string.Format("{0}/{1}", selection + 1, categorySet[category].Length);

        int themeOverride = GameManager.GetThemeOverrideForVehicle(currentVehicle);
        // The note is active for any value but -1, but it is filled in only for values of 0 or
        // more.
        themeNote.SetActive(themeOverride != -1);
        if (themeOverride >= 0)
        {
            var theme = ThemeInfoSet.instance.data[themeOverride];
            themeNoteImg.sprite = theme.themeIcon;
            themeNoteTxt.text = Translation.Get(theme.themeUIname);
        }

        // Unity's bool check on the instance also fails for a destroyed object.
        if (CarSelection.instance)
        {
            CarSelection.instance.SetCar(info.index);
        }

        label.text = info.getVehicleName();

        if (info.special)
        {
            specialWindow.SetActive(true);
            SpecialWindow.selectedAbility = info.specialAbility;
        }
        else
        {
            specialWindow.SetActive(false);
        }

        if (info.bonusCoins > 0) {
            bonusCoinsBox.SetActive(true);
            bonusCoinsBoxText.text = Translation.Format("costumes.coins", info.bonusCoins);
        } else {
            bonusCoinsBox.SetActive(false);
        }

        bool owned = GameData.GetVehicleAvailable(info.index);
        bool purchaseable = info.GetCanPurchaseWithCoins();
        // Owned vehicles get Use. Unowned vehicles that can be bought with coins get Buy. The rest
        // get the availability note, but only when bShouldShowAvailabilityNote is set, and Start
        // sets it false.
        buyButtonObj.SetActive(!owned && purchaseable);
        availabilityNote.SetActive(!owned && !purchaseable && bShouldShowAvailabilityNote);
        useButtonObj.SetActive(owned);

        // Hides the status text and re-evaluates the trial banner for the new vehicle.
        ToggleTransactionStatusText(false);
    }

    /// <summary>
    /// Blocks input and shows a purchasing message, then after 3 seconds of scaled time checks the
    /// balance. On success it spends the coins, unlocks and saves the vehicle, and rebuilds the
    /// lists. The following UpdateState then hijacks to Mycars because the vehicle is now owned.
    /// </summary>
    void CoinsForProductTransaction(int vehicleIndex)
    {
        isTransacting = true;
        EnableInteraction(false);
        ToggleTransactionStatusText(true);
        transactionStatusText.text = Translation.Get("iap.purchasing");

        Global.After(new WaitForSeconds(3), () =>
        {
            isTransacting = false;
            // Input stays off if a scene transition began during the wait.
            EnableInteraction(!inTransition);

            VehicleInfo info = vehicles.data[vehicleIndex];
            if (info.GetCoinsCost() > GameData.GetTotalCoinCount())
            {
                transactionStatusText.text = Translation.Get("coinsforcars.notenough");
            }
            else
            {
                transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
                GameData.SpendCoinsOnProduct(info.GetCoinsCost());
                GameData.SetVehicleUnlocked(vehicleIndex);
                GameData.Save();
                Analytics.CoinsForProductEvent("Purchased", info.id);
                PopulateCarCategories();
            }
            UpdateState();
            // Called after UpdateState because UpdateState hides the status, which would lose the
            // result message.
            ToggleTransactionStatusText(true);
        });
    }


    void ToggleTransactionStatusText(bool active)
    {
        var info = vehicles.data[currentVehicle];
        var buyable = GameData.GetVehicleAvailable(info.index);
        // 'buyable' holds ownership, so the banner shows only for an unowned vehicle. The status
        // text and trial note must also be hidden, and a reward video must be available.
        trialButtonBanner.SetActive(!active && !buyable && !trialNoteObject.activeSelf && ChannelManager.Instance.isRewardVideoADAvailable(string.Empty));
        transactionStatus.SetActive(active);
    }

    void OnTrialAdClosed()
    {
        GameManager.UnmuteGame();
    }

    /// <summary>
    /// A duration of zero or less means no trial was granted, so input is restored and the view
    /// redrawn. Otherwise the trial starts for the shown vehicle and the screen is left.
    /// </summary>
    void OnTrialAdReward(string str, int duration)
    {
        if (duration <= 0)
        {
            EnableInteraction(true);
            UpdateState();
            return;
        }

        GameManager.DelayInterstitialAd();

        GameData.ActivateTrial(currentVehicle);
        GameData.Save();

        Analytics.FreeTrial(currentVehicle, true, true);

        ReturnToMain();
    }

    public static void RegisterDeeplinkHandlers()
    {
        // The path may be a numeric index or a name looked up by GetIndex. Indices outside the
        // data, and vehicles neither in the store nor owned, are ignored. A valid index is stored
        // for Start to use and the selection scene is loaded.
        DeepLinks.RegisterDeeplinkHandler("vehicle", (path, args) =>
        {
            int id = 0;
            if (!int.TryParse(path, out id))
            {
                id = VehicleInfoSet.instance.GetIndex(path);
            }
            if (id >= 0 && id < VehicleInfoSet.instance.data.Length && (VehicleInfoSet.instance.data[id].available_store || GameData.GetVehicleAvailable(id)))
            {
                showThisVehicle = id;
                GameManager.instance.LoadVehicleSelectionScene(false);
            }
        });
    }
}
