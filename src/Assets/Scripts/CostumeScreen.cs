/*
 * Runs the costume selection screen. Costumes are sorted into three index lists: store costumes
 * not yet owned for each of the two drivers, and every owned costume. The player cycles through
 * the current list, and the chosen costume is shown on one of two doll models by copying meshes
 * and textures from a temporary copy of its prefab. Awake caches scene objects and wires the
 * buttons, Start fades in, builds the lists and picks a starting category, and UpdateState
 * refreshes the screen after every change of selection, category or purchase. Use saves the
 * costume and driver, then loads scene 1.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

public class CostumeScreen : MonoBehaviour {
	/// <summary>
	/// A value of -1 means no category has been chosen yet, so SetCategory has no previous position
	/// to store.
	/// </summary>
	int category = -1;

	CostumeInfoSet costumes;
	Transform xForm;

	Text label;
	Text order;

	Button nextButton;
	Button prevButton;

	Button useButton;
	Button buyButton;
	Button exitButton;

	CopyTransform selectionHighlight;

	/// <summary>
	/// Position inside categorySet[category], not a costume index.
	/// </summary>
	int selection;
	/// <summary>
	/// Index of the costume now loaded on a doll. It starts at -1 so the first UpdateState always
	/// builds a model, and the early return in UpdateState relies on it.
	/// </summary>
	int currentCostume = -1;

	/// <summary>
	/// Set while fading in or out. It blocks the back input in Update and keeps buttons disabled
	/// when a coin transaction ends during a fade.
	/// </summary>
	bool inTransition = true;

	const int CATEGORY_COUNT = (int)CostumeInfoSet.Category.Count;
	/// <summary>
	/// Remembers the last position viewed in each category, so switching back to a category returns
	/// to the same costume.
	/// </summary>
	int[] categorySelection = new int[CATEGORY_COUNT];
	/// <summary>
	/// Costume indices for each category, rebuilt by PopulateCostumeCategories.
	/// </summary>
	int[][] categorySet = new int[CATEGORY_COUNT][];

	Button[] categoryButtons;

	Animator[] driverModels;
    /// <summary>
    /// For each doll, its non-head mesh filters. UpdateState overwrites these by position with
    /// meshes from the chosen costume's prefab.
    /// </summary>
    MeshFilter[][] driverMeshes;

    GameObject specialWindow;
    CostumeSpecialEffectsWindow costumeEffectsWindow;
	GameObject coinTab;
	Text coinAmountText;

	/// <summary>
	/// One entry per costume index. OnBuyClicked treats a null entry as no known price.
	/// </summary>
	string[] prices;
	Text priceText;
	GameObject transactionStatus;

	Text transactionStatusText;
	/// <summary>
	/// Set for the three-second coin purchase wait, during which the back input is ignored.
	/// </summary>
	bool isTransacting;

    Image labelBackground;
    /// <summary>
    /// Static so a deep link can set it before this scene loads. Start shows that costume once,
    /// then resets it to -1.
    /// </summary>
    public static int showThisCostume = -1;

    /// <summary>
    /// When true, SetFirstButton focuses Use or Buy, depending on ownership, instead of Back.
    /// </summary>
    bool bPostPurchase;

    SelectionCategoryContainer[] selectionCategoryContainers;

    Text currentCoinsText;
    GameObject currentCoins;

    PurchaseDialog purchaseDialog;

    GameObject availabilityNote;
    bool bShouldShowAvailabilityNote = false;

    GameObject packTab;
    Button goToPack;
    PackScreen packContentsScreen;
    AllPacksScreen allPacksScreen;
    /// <summary>
    /// Pack ID of the costume on display, or null/empty when it belongs to no pack. GoToPack opens
    /// this pack.
    /// </summary>
    string currentCostumeBundleID;

    void Awake() {
        xForm = transform;
        // Doll 0 and doll 1 are indexed by the costume's driver value in UpdateState.
        driverModels = new Animator[] { GameObject.Find("DollMale").GetComponent<Animator>(), GameObject.Find("DollFemale").GetComponent<Animator>() };

        // Find children stuff and hookup buttons for menus
        driverMeshes = new MeshFilter[][]{ driverModels[0].GetComponentsInChildren<MeshFilter>(), driverModels[1].GetComponentsInChildren<MeshFilter>()};
        // Head meshes are filtered out so they are never replaced. The remaining order must match
        // the mesh order in costume prefabs, because meshes are copied by index.
        for (int i = 0; i < driverMeshes.Length; i++) {
            driverMeshes[i] = Array.FindAll(driverMeshes[i], (MeshFilter mesh) => {return mesh.transform.parent.name != "Head";});
        }

        label = xForm.Find("CostumeName").GetComponent<Text>();
        order = xForm.Find("CostumeName/Order").GetComponent<Text>();
        labelBackground = xForm.Find("Gradient").GetComponent<Image>();
            
        exitButton = xForm.Find("Back").GetComponent<Button>();
        exitButton.onClick.AddListener(OnBackClicked);

        useButton = xForm.Find("Use").GetComponent<Button>();
        useButton.onClick.AddListener(OnUseClicked);

        // The array order must match category indices 0, 1 and 2 (male, female, owned), which
        // SetCategory and PopulateCostumeCategories use directly.
        categoryButtons = new Button[]{
            xForm.Find("ToMale").GetComponent<Button>(),
            xForm.Find("ToFemale").GetComponent<Button>(),
            xForm.Find("ToOwned").GetComponent<Button>(),
        };

        categoryButtons[0].onClick.AddListener(() => { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); SetCategory(0); });
        categoryButtons[1].onClick.AddListener(() => { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); SetCategory(1); });
        categoryButtons[2].onClick.AddListener(() => { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); SetCategory(2); });

        selectionHighlight = xForm.Find("SelectionHighlight").GetComponent<CopyTransform>();

        nextButton = xForm.Find("BodyNext").GetComponent<Button>();
        nextButton.onClick.AddListener(() => { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); SelectionCycle(1); });

        prevButton = xForm.Find("BodyPrevious").GetComponent<Button>();
        prevButton.onClick.AddListener(() => { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); SelectionCycle(-1); });

        buyButton = xForm.Find("Buy").GetComponent<Button>();
        buyButton.onClick.AddListener(OnBuyClicked);
        // The price label is expected as the buy button's first child.
        priceText = buyButton.transform.GetChild(0).GetComponent<Text>();

		Transform ts = xForm.Find("TransactionStatus");
		transactionStatus = ts.gameObject;
		transactionStatusText = ts.GetChild(0).GetComponent<Text>();

        costumes = CostumeInfoSet.instance;

        // Indexed by category. Each container supplies the background tint that SetCategory
        // applies.
        selectionCategoryContainers = new SelectionCategoryContainer[(int)CostumeInfoSet.Category.Count];
        selectionCategoryContainers[(int)CostumeInfoSet.Category.Male] = categoryButtons[0].GetComponent<SelectionCategoryContainer>();
        selectionCategoryContainers[(int)CostumeInfoSet.Category.Female] = categoryButtons[1].GetComponent<SelectionCategoryContainer>();
        selectionCategoryContainers[(int)CostumeInfoSet.Category.Owned] = categoryButtons[2].GetComponent<SelectionCategoryContainer>();

        bPostPurchase = false;
		costumeEffectsWindow = GetComponentInChildren<CostumeSpecialEffectsWindow>();
		specialWindow = xForm.Find("SpecialWindow").gameObject;
		coinTab = specialWindow.transform.Find("CoinTab").gameObject;
		coinAmountText = coinTab.transform.Find("Coins").GetComponent<Text>();

        currentCoinsText = xForm.Find("Coins/Text").gameObject.GetComponent<Text>();
        currentCoins = xForm.Find("Coins").gameObject;
        currentCoins.SetActive(false);

        // The purchase dialog and the pack screens are found under this screen's parent, not under
        // this screen.
        purchaseDialog = xForm.parent.Find("PurchaseDialog").GetComponent<PurchaseDialog>();

        availabilityNote = xForm.Find("AvailabilityNote").gameObject;
        availabilityNote.SetActive(false);

        packContentsScreen = xForm.parent.GetComponentInChildren<PackScreen>(true);
        allPacksScreen = xForm.parent.Find("AllPacksScreen").GetComponent<AllPacksScreen>();

        packTab = xForm.Find("PackWindow").gameObject;
        goToPack = packTab.transform.Find("Button").GetComponent<Button>();
        goToPack.onClick.AddListener(GoToPack);
    }

    /// <summary>
    /// Opens the pack screen for the displayed costume's pack and hides this screen.
    /// </summary>
    void GoToPack() {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        allPacksScreen.GoToPack(currentCostumeBundleID);
        gameObject.SetActive(false);
    }

    public void UpdateCoinDisplay() {
        currentCoinsText.text = GameData.GetTotalCoinCount().ToString();
    }

    /// <summary>
    /// Restores gamepad focus each time the screen is activated again, for example after returning
    /// from another screen.
    /// </summary>
    void OnEnable() {
        SetFirstButton();
    }

    void OnDisable() {
    }

    /// <summary>
    /// Buttons stay disabled until the fade-in callback clears inTransition.
    /// </summary>
    void Start () {
        inTransition = true;
        EnableInteraction(false);
        Fader.instance.FadeIn(0.15f, true, () => {
            inTransition = false;
            EnableInteraction(!inTransition);
        });

        // Make these stupid shadows smaller
        QualitySettings.shadowDistance = 10.0f;

        // Generate the costume list
        PopulateCostumeCategories();

        // Find the selection from full selection list
        int[] startCostumes = new int[3];
        // Each driver list starts at its first entry, and the owned list starts at the costume
        // saved for the current driver. FindIndex returns -1 for an empty list or a costume that
        // is missing from the list, and UpdateState then returns early because selection is
        // negative.
        startCostumes[0] = categorySet[0].Length > 0 ? categorySet[0][0] : -1;
        startCostumes[1] = categorySet[1].Length > 0 ? categorySet[1][0] : -1;
        startCostumes[2] = GameData.GetCostume(GameData.GetDriver());

        for (int i = 0; i < CATEGORY_COUNT; i++)
        {
            categorySelection[i] = Array.FindIndex(categorySet[i], (int costume) => { return costume == startCostumes[i]; }); // Find index of costume from gamedata
        }

        // Start menus
        if(showThisCostume > -1) {
            GoToCostume(showThisCostume);
            showThisCostume = -1;
        } else
            SetCategory((int)CostumeInfoSet.Category.Owned);

        UpdateState();

        // Sized to the full costume table so that entries line up with costume indices.
        prices = new string[costumes.data.Length];

        bShouldShowAvailabilityNote = false;

        // Hide purchase note if player has purchased anything from store
        if (GameData.HasInAppPurchasedAnything())
        {
            transform.Find("PurchaseNote").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reduces the items to their indices and filters them with the overload below.
    /// </summary>
    int[] MakeCostumeIndexList(CostumeItemInfo[] costumes, bool inverseResult = false) {
        return MakeCostumeIndexList(Array.ConvertAll(costumes, (CostumeItemInfo info) => { return info.index; }), inverseResult);
    }

    /// <summary>
    /// With inverseResult false this keeps owned costumes. With true it keeps store costumes that
    /// are not owned. A costume neither owned nor in the store lands in no list.
    /// </summary>
    int[] MakeCostumeIndexList(int[] costumes, bool inverseResult = false) {
        return Array.FindAll(costumes, (int info) => { return (inverseResult != GameData.GetCostumeAvailable(info)) && (this.costumes.data[info].available_store || GameData.GetCostumeAvailable(info)); });
    }

    /// <summary>
    /// Steps through the current list and wraps around. With 4 entries, moving +1 from 3 gives 0,
    /// and moving -1 from 0 gives 3.
    /// </summary>
    void SelectionCycle(int direction) {
        int categoryLength = categorySet[category].Length;
        selection += direction;

        if (selection >= categoryLength) { // Wrap to beginning
            selection = 0;
        } else if (selection <= -1) {// Wrap to end
            selection = categoryLength - 1;
        }

        UpdateState();
    }

    /// <summary>
    /// Stores the outgoing category's position unless force is set. Callers that have just written
    /// categorySelection for the target category pass force, so an unchanged category cannot
    /// overwrite that value.
    /// </summary>
    void SetCategory(int index, bool force = false) {
        if(!force && category >= 0)
            categorySelection[category] = selection;

        category = index;
        selection = categorySelection[category];

        // TINT THE BACKGROUND / GRADIENT
        labelBackground.color = selectionCategoryContainers[category].BGColor;

        // MOVE THE HIGHLIGHT TO THE SELECTED CATEGORY
        selectionHighlight.target = categoryButtons[category].transform;

        // Passing true stops UpdateState from redirecting to the owned category, which would call
        // SetCategory again.
        UpdateState(true); // Should interrupt any UpdateState select action
    }
    void OnBackClicked() {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        ReturnToMain();
    }

    /// <summary>
    /// Saves the selected costume for its driver, makes that driver current, saves, and leaves the
    /// screen.
    /// </summary>
    void OnUseClicked() {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        CostumeItemInfo info = costumes.data[categorySet[category][selection]];
        GameData.SetCostume(info.driver, info.index);
        GameData.SetDriver(info.driver);
        GameData.Save();

        ReturnToMain();
    }

    /// <summary>
    /// Interaction stays disabled, and scene 1 loads once the fade-out ends.
    /// </summary>
    void ReturnToMain() {
        inTransition = true;
        EnableInteraction(false);

        Fader.instance.FadeOut(0.15f, true, () => {
            SceneManager.LoadScene(1);
        });
    }

    /// <summary>
    /// The gamepad back input works only when no fade, no coin transaction and no pack contents
    /// screen is active.
    /// </summary>
    void Update() {
        if(!inTransition && !isTransacting && !packContentsScreen.gameObject.activeSelf && Gamepad.GetButtonDown(Gamepad.Button.BACK))
            OnBackClicked();
    }

    void EnableInteraction(bool enable) {
        buyButton.interactable = enable;
        useButton.interactable = enable;
        exitButton.interactable = enable;
        nextButton.interactable = enable;
        prevButton.interactable = enable;
        foreach(Button button in categoryButtons)
            button.interactable = enable;
        
        if(enable) SetFirstButton();
    }

    /// <summary>
    /// Gamepad focus goes to Back unless bPostPurchase is set.
    /// </summary>
    void SetFirstButton() {
        Gamepad.SetFirstButtonForNavigation(bPostPurchase ? (GameData.GetCostumeAvailable(currentCostume) ? useButton : buyButton) : exitButton);
    }

    /// <summary>
    /// Owned costumes open in the owned list, others in their driver's list. The driver value
    /// doubles as the category index. A costume missing from the list gives position -1.
    /// </summary>
    public void GoToCostume(int id) {
        CostumeItemInfo costume = CostumeInfoSet.instance.data[id];
        int category = GameData.GetCostumeAvailable(id) ? (int)CostumeInfoSet.Category.Owned : costume.driver;
        categorySelection[category] = Array.FindIndex(categorySet[category], (int idx) => { return idx == id; }); // For costumes that are owned
        SetCategory(category, true);
    }

    /// <summary>
    /// Rebuilds the lists, but categorySelection positions are kept as they were.
    /// </summary>
    public void Refresh() {
        PopulateCostumeCategories();
        UpdateState();
    }

    public void PopulateCostumeCategories() {
        categorySet[0] = MakeCostumeIndexList(costumes.driverSet[0], true);
        categorySet[1] = MakeCostumeIndexList(costumes.driverSet[1], true);
        categorySet[2] = MakeCostumeIndexList(costumes.data); // Owned

        // Hide categories that have no costumes
        for(int i = 0; i < CATEGORY_COUNT; i++)
            categoryButtons[i].gameObject.SetActive(categorySet[i].Length > 0);
    }

    void UpdateState(bool ignoreCategoryHijack = false) {
        // A negative position, such as an empty list at start, leaves the screen unchanged.
        if(selection < 0)
            return;
        
        // Move to owned when....
        if(!ignoreCategoryHijack && GameData.GetCostumeAvailable(currentCostume) && category != (int)CostumeInfoSet.Category.Owned) {
            categorySelection[(int)CostumeInfoSet.Category.Owned] = Array.FindIndex(categorySet[(int)CostumeInfoSet.Category.Owned], (int idx) => { return idx == currentCostume; });
            SetCategory((int)CostumeInfoSet.Category.Owned, true);
            return;
        }

        int costumeIndex = categorySet[category][selection];
        CostumeItemInfo costume = costumes.data[costumeIndex];
        int driverIndex = costume.driver;

        // Pack
        string packId = costume.GetId();
        currentCostumeBundleID = allPacksScreen.GetPackID(packId);
        if (!string.IsNullOrEmpty(currentCostumeBundleID))
        {
            // The window starts at 08:00 UTC on the most recent Sunday and lasts 80 hours. On a
            // Tuesday at 10:00, DayOfWeek is 2, so the start is Sunday 08:00 and the time is 50
            // hours in, which is inside. On a Saturday the time is about 146 hours in, which is
            // outside.
            var time = DateTime.UtcNow;
            var nextWeekend = time.Date.AddHours(8).AddDays(-(int)time.DayOfWeek);
            // The "pack.timelimit" pack is only advertised inside that window. Every other pack is
            // always shown.
            if (currentCostumeBundleID != "pack.timelimit" || (time > nextWeekend && time < nextWeekend.AddHours(80)))
            {
                packTab.transform.Find("Text").GetComponent<Text>().text = Translation.Format("pack.partof", allPacksScreen.GetPackName(currentCostumeBundleID));
                packTab.SetActive(true);
            }
            else
            {
                packTab.SetActive(false);
            }
        }
        else
        {
            packTab.SetActive(false);
        }
       
        // Special Effects
		costumeEffectsWindow.UpdateState(costume.specialAbility, costume.objectTrail);

        // Coins
		bool coinTabActive = costume.bonusCoins > 0;
		coinTab.SetActive(coinTabActive);

		if(costume.bonusCoins > 0)
			coinAmountText.text = Translation.Format("costumes.coins", costume.bonusCoins);

        // Name
        label.text = costume.label;

        // Order
        order.text = string.Format("{0}/{1}", selection + 1, categorySet[category].Length);

        // Buy appears for unowned costumes that can be bought with coins. The availability note
        // appears for other unowned costumes, but only when bShouldShowAvailabilityNote is set.
        // Use appears only for owned costumes.
        bool isOwned = GameData.GetCostumeAvailable(costume.index);
        bool allowPurchase = false;
        allowPurchase |= costume.GetCanPurchaseWithCoins();
        buyButton.gameObject.SetActive(!isOwned && allowPurchase);
        availabilityNote.SetActive(!isOwned && !allowPurchase && bShouldShowAvailabilityNote);
        useButton.gameObject.SetActive(isOwned);

		ToggleTransactionStatusText(false);

        // Quit here if the driver is the same
        if(costumeIndex == currentCostume) return;

        // Setting the Driver Model
        for(int i = 0; i < driverModels.Length; i++)
            driverModels[i].gameObject.SetActive(driverIndex == i);

        VehicleInfo currentVehicle = VehicleInfoSet.instance.data[GameData.GetVehicle()];
        // Costume 0 uses the current vehicle's locked-driver prefab when that vehicle has one.
        GameObject tempModel = Instantiate(costumeIndex == 0 && currentVehicle.HasLockedDriver() ? currentVehicle.LoadLockedDriverPrefab() : costume.LoadPrefab());
        MeshFilter[] meshes = tempModel.GetComponentsInChildren<MeshFilter>();
        // Meshes are copied by position. The prefab must not have more meshes than the doll's
        // non-head list, and doll meshes past the prefab's count keep their old mesh.
        for (int i = 0; i < meshes.Length; i++)
        {
            driverMeshes[driverIndex][i].sharedMesh = meshes[i].sharedMesh;
            // Only the texture is taken from the prefab's shared material. It is assigned to the
            // doll renderer's own material.
            driverMeshes[driverIndex][i].GetComponent<MeshRenderer>().material.mainTexture = meshes[i].GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
        }
        // The temporary instance exists only as a source for the copy.
        Destroy(tempModel);

        // The animator controller is reloaded only when its name differs from the costume's
        // animName.
        if (driverModels[driverIndex].runtimeAnimatorController.name != costume.animName)
        {
            driverModels[driverIndex].runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(costume.GetAnimationPath());
        }
        
        driverModels[driverIndex].SetTrigger("OnNewCostume");

        // Recording this lets the early return above skip rebuilding when the same costume comes
        // up again.
        currentCostume = costumeIndex;

        UpdateCoinDisplay();
    }

    /// <summary>
    /// Does nothing for a costume that is already owned. The coin balance is checked only later, in
    /// CoinsForProductTransaction.
    /// </summary>
    void OnBuyClicked() {
        int costumeIndex = categorySet[category].GetValue(selection) as int? ?? 0;
        if (GameData.GetCostumeAvailable(costumeIndex)) return;

        CostumeItemInfo info = costumes.data[costumeIndex];
        bool hasEnoughCoins = info.GetCoinsCost() < GameData.GetTotalCoinCount();
        // When no price is stored, the dialog receives "ERROR" as its price text.
        bool hasGotPrice = (prices != null) && (prices[info.index] != null);
        bool isCoinsPurchaseAllowed = info.GetCanPurchaseWithCoins();
        // A dialog result of 1 starts the coin purchase.
        purchaseDialog.Show(isCoinsPurchaseAllowed, hasGotPrice, info.GetCoinsCost(), hasGotPrice ? prices[info.index] : "ERROR", info.label, (int result) => { AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select); if (result == 1) CoinsForProductTransaction(info.index); });
    }

    /// <summary>
    /// Marks a transaction as running and disables the buttons.
    /// </summary>
    void StartTransaction(string product) {
		isTransacting = true;
        EnableInteraction(false);
    }

    /// <summary>
    /// Shows a purchasing message and decides the outcome after three seconds. Buying fails only
    /// when the cost exceeds the coins, so a cost of 500 with 500 coins succeeds.
    /// </summary>
    void CoinsForProductTransaction(int costumeIndex) {
        isTransacting = true;
        EnableInteraction(false);
        ToggleTransactionStatusText(true);
        transactionStatusText.text = Translation.Get("iap.purchasing");

        Global.After(new WaitForSeconds(3f), () => {
            isTransacting = false;
            // Buttons stay disabled if a fade started during the wait.
            EnableInteraction(!inTransition);
            CostumeItemInfo info = costumes.data[costumeIndex];
            if (info.GetCoinsCost() > GameData.GetTotalCoinCount())
            {
                transactionStatusText.text = "Not enough coins";
            }
            else
            {
                transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
                GameData.SpendCoinsOnProduct(info.GetCoinsCost());
                GameData.SetCostumeUnlocked(costumeIndex);
                GameData.Save();
                Analytics.CoinsForProductEvent("Purchased", info.GetId());
                PopulateCostumeCategories();
            }
            // After a purchase the lists have been rebuilt, so this call moves the now-owned
            // costume into the owned list.
            UpdateState();
            // UpdateState hides the status text, so it is shown again here to keep the result
            // message visible.
            ToggleTransactionStatusText(true);
        });
    }

    void ToggleTransactionStatusText(bool active) {
        transactionStatus.SetActive(active);
    }

    /// <summary>
    /// The deep link path may be a numeric index or a costume ID. The costume opens only if it is
    /// in range and either sold in the store or owned. The scene then reads showThisCostume in
    /// Start.
    /// </summary>
    public static void RegisterDeeplinkHandlers()
    {
        DeepLinks.RegisterDeeplinkHandler("costume", (path, args) =>
        {
            var costumeId = path;

            int index = 0;
            if (!int.TryParse(costumeId, out index))
            {
                index = CostumeInfoSet.instance.GetIndex(costumeId);
            }

            if (index >= 0 && index < CostumeInfoSet.instance.data.Length && (CostumeInfoSet.instance.data[index].available_store || GameData.GetCostumeAvailable(index)))
            {
                showThisCostume = index;
                GameManager.instance.LoadCostumeSelectionScene(false);
            }
        });
    }
}
