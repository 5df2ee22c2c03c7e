/*
 * Shows the contents of one purchasable pack and runs its purchase. Show turns the pack's product
 * IDs into PackItem entries and fills a pool of PackScreenItem tabs that is cloned once from a
 * template. It then wires gamepad navigation and calls UpdateState to set the price, ownership
 * text and buy button. OnBuy starts a store payment and locks input. OnTransactionUpdate,
 * subscribed only while the screen is enabled, unlocks input, reports the outcome and refreshes
 * sibling vehicle and costume screens. Awake must run before Show, because Show relies on the
 * controls and the AllPacksScreen that Awake caches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PackScreen : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Sibling screen found in Awake; its largestPack sets how many tabs are created.
    /// </summary>
    AllPacksScreen allPacksScreen;

    /// <summary>
    /// Tab pool created on the first Show and reused afterwards; tabs beyond the current pack's
    /// item count are hidden rather than destroyed.
    /// </summary>
    List<PackScreenItem> packContentTabs;
    /// <summary>
    /// One displayable pack entry, filled from the catalog that matches its type when it is
    /// constructed.
    /// </summary>
    public class PackItem
    {
        public enum Type
        {
            Vehicle,
            Costume,
            Coin,
            Pack,
            Invalid
        }
        public Type type;
        public string ID;
        public string label;
        public string specialAbility;
        public int itemIndex;
        public int bonusCoins;
        public long price = -1;
        public Sprite itemImage;

        /// <summary>
        /// Set per type in the constructor so that unlocked is evaluated against GameData on every
        /// read instead of being cached.
        /// </summary>
        Func<bool> IsUnlocked;
        public bool unlocked
        {
            get { return IsUnlocked(); }
        }

        /// <summary>
        /// The ID must exist in the catalog for its type. Pack and Coin items keep itemIndex and
        /// bonusCoins at 0 and always report as locked.
        /// </summary>
        public PackItem(Type type, string ID)
        {
            this.type = type;
            this.ID = ID;
            switch (type)
            {
                case Type.Vehicle:
                    VehicleInfo vehicle = VehicleInfoSet.instance.GetVehicle(ID);
                    itemIndex = vehicle.index;
                    label = vehicle.getVehicleName();
                    specialAbility = vehicle.specialAbility.ToString();
                    bonusCoins = vehicle.bonusCoins;
                    itemImage = ItemPreviewSystem.instance.RenderSprite(ItemPreviewSystem.ItemType.Vehicle, itemIndex);
                    // An item counts as owned if it was either purchased or unlocked.
                    IsUnlocked = () => GameData.GetVehiclePurchased(itemIndex) || GameData.GetVehicleUnlocked(itemIndex);
                    break;
                case Type.Costume:
                    CostumeItemInfo costume = CostumeInfoSet.instance.GetCostume(ID);
                    itemIndex = costume.index;
                    label = costume.label;
                    specialAbility = costume.specialAbility.ToString();
                    bonusCoins = costume.bonusCoins;

                    // A driver value of 0 selects the male render, and any other value selects the
                    // female one.
                    ItemPreviewSystem.ItemType ipsItemType = costume.driver == 0 ? 
                                                             ItemPreviewSystem.ItemType.MaleCostume : 
                                                             ItemPreviewSystem.ItemType.FemaleCostume;
                    itemImage = ItemPreviewSystem.instance.RenderSprite(ipsItemType, itemIndex);
                    IsUnlocked = () => GameData.GetCostumePurchased(itemIndex) || GameData.GetCostumeUnlocked(itemIndex);
                    break;
                case Type.Pack:
                    PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(ID);
                    label = pack.title;                    
                    IsUnlocked = () => false;
                    break;
                case Type.Coin:
                    // Coin IDs are comma-separated with the amount second: "gold,500" gives s[1] =
                    // "500" and an amount of 500. An ID without a comma throws here.
                    string[] s = ID.Split(',');
                    int amnt = int.Parse(s[1]);
                    label = "金币 * " + amnt;
                    IsUnlocked = () => false;
                    itemImage = ItemPreviewSystem.instance.CoinImage;
                    break;
            }
        }
    }

    Button backBtn;
    Button buyBtn;

    Text packName;
    Text priceText;
    Text savingsText;

    ScrollRect itemsView;
    GridLayoutGroup packGrid;
    /// <summary>
    /// Template tab size captured in CreatePackContentTabs; RefreshContentView keeps one of its
    /// axes and stretches the other to the viewport.
    /// </summary>
    Vector2 cellSize;

    PurchasePacks.Pack currentPack;
    GameObject transactionStatus;
    Text transactionStatusText;
    /// <summary>
    /// True from OnBuy until a final transaction update arrives; while true it blocks the gamepad
    /// back button and keeps the buttons disabled through UpdateState.
    /// </summary>
    bool isTransacting;

    PackItem[] packContents;

    /// <summary>
    /// Store price in micros from the cached product, or -1 when nothing is cached; a negative
    /// value hides the buy button.
    /// </summary>
    long packPrice = -1;

    void Awake()
    {
        backBtn = transform.Find("Back").GetComponent<Button>();
        backBtn.onClick.AddListener(CloseScreen);        

        buyBtn = transform.Find("Buy").GetComponent<Button>();
        buyBtn.onClick.AddListener(OnBuy);
        priceText = buyBtn.transform.Find("BG/Text").GetComponent<Text>();

        savingsText = transform.Find("Savings").GetComponent<Text>();
		packName = transform.Find ("Header/Text").GetComponent<Text> ();

        itemsView = GetComponentInChildren<ScrollRect>();
        packGrid = itemsView.content.GetComponent<GridLayoutGroup>();

        var status = transform.Find("TransactionStatus");
        transactionStatus = status.gameObject;
        transactionStatusText = status.GetChild(0).GetComponent<Text>();
        transactionStatus.SetActive(false);

        // Searching with inactive children included finds AllPacksScreen even while it is hidden.
        allPacksScreen = transform.parent.GetComponentInChildren<AllPacksScreen>(true);
    }

    void OnEnable()
    {
		Gamepad.SetFirstButtonForNavigation(backBtn);

        // Both scroll axes are reset so that a reopened screen starts at the beginning of the
        // list.
        itemsView.horizontalNormalizedPosition = itemsView.verticalNormalizedPosition = 0;
        // These subscriptions are paired with OnDisable, so a hidden screen neither relays out nor
        // reacts to store events.
        GameManager.onOrientationChanged += UpdateContentOrientation;
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
    }

    /// <summary>
    /// Landscape (width greater than height) lays tabs out in fixed rows that scroll horizontally.
    /// Portrait or square screens use fixed columns that scroll vertically.
    /// </summary>
    void UpdateContentOrientation()
    {
        if (Screen.width > Screen.height)
        {
            packGrid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            itemsView.horizontal = true;
            itemsView.vertical = false;

            StartCoroutine(RefreshContentView(true));
        }
        else
        {
            packGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            itemsView.horizontal = false;
            itemsView.vertical = true;

            StartCoroutine(RefreshContentView(false));
        }
    }

    System.Collections.IEnumerator RefreshContentView(bool isLandscape)
    {
        // Waiting one frame lets the layout settle, so the viewport rect reflects the new
        // orientation before cells are sized from it.
        yield return null;
        itemsView.content.anchoredPosition = Vector2.zero;
        if (isLandscape)
        {
            // Cells keep the template width and fill the viewport height less 16; a viewport 400
            // high gives cells 384 high.
            packGrid.cellSize = new Vector2(cellSize.x, itemsView.viewport.rect.height - 16);
            itemsView.horizontalNormalizedPosition = 0;
        }
        else
        {
            packGrid.cellSize = new Vector2(itemsView.viewport.rect.width - 16, cellSize.y);
            // A vertical normalized position of 1 is the top of the list.
            itemsView.verticalNormalizedPosition = 1;
        }
    }

    void OnDisable()
    {
        GameManager.onOrientationChanged -= UpdateContentOrientation;
        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
    }

    void Update()
    {
        // Back is ignored while a payment is pending, so the screen cannot close mid-transaction.
        if (!isTransacting && Gamepad.GetButtonDown(Gamepad.Button.BACK))
        {
            CloseScreen();
        }
    }

    public void Show(PurchasePacks.Pack pack)
    {
        currentPack = pack;
        // Only cached product info is consulted; without it packPrice becomes -1.
        StoreProduct product = StoreManager.GetCachedProductInfo(pack.productID, DateTime.Now);
        packPrice = product != null ? product.priceAmountMicros : -1;

        // Tabs are built on the first call only, sized for the largest pack so that every later
        // pack fits.
        if (packContentTabs == null)
            CreatePackContentTabs(allPacksScreen.largestPack);
        
        // The resolved contents follow catalog order, not the order of productIDs.
        packContents = CreatePackContentList(currentPack.productIDs);

        for (int i = 0; i < packContentTabs.Count; i++)
        {
            // Tab i is shown only when the pack has an ith item; hidden tabs keep whatever data
            // they last held.
            packContentTabs[i].gameObject.SetActive(i < packContents.Length);

            if (!packContentTabs[i].gameObject.activeSelf)
                continue;

            int itemIndex = i;
            // Items that are neither vehicles nor costumes get a null handler, so pressing their
            // tab does nothing.
            packContentTabs[i].Show(packContents[itemIndex], GetPackContentItemClickHandler(packContents[itemIndex]));
        }
        for (int i = 0; i < packContentTabs.Count; i++)
            if (i > currentPack.productIDs.Length)
                packContentTabs[i].gameObject.SetActive(false);
                
        itemsView.horizontalNormalizedPosition = itemsView.verticalNormalizedPosition = 0;
        // Applies the grid constraint and schedules cell sizing now that the tabs and cellSize
        // exist.
        UpdateContentOrientation();

		// Gamepad order runs from top to bottom: the back button, each visible tab, then buy.
		List<Button> selectableItems = new List<Button>(packContentTabs.Count + 1);
        selectableItems.Add(backBtn.GetComponent<Button>());
		for (int i = 0; i < Mathf.Min (packContentTabs.Count, packContents.Length); i++) {
			selectableItems.Add(packContentTabs[i].button);
		}
		selectableItems.Add(buyBtn);

		// Navigation is a struct, so each one is copied out, edited and assigned back; editing a
		// button's navigation in place would change only a copy.
		UnityEngine.UI.Navigation[] navigations = new UnityEngine.UI.Navigation[selectableItems.Count];
		for (int i = 0; i < selectableItems.Count; i++)
		{
			navigations[i] = selectableItems[i].navigation;
			navigations[i].mode = Navigation.Mode.Explicit;
		}
		// Links each pair of neighbours both ways. With two tabs the chain is back, tab0, tab1,
		// buy. The first button keeps its existing up target and the last keeps its existing down
		// target.
		for (int i = 0; i < selectableItems.Count - 1; i++)
		{
			navigations[i].selectOnDown = selectableItems[i + 1];
			navigations[i + 1].selectOnUp = selectableItems[i];
		}
		for (int i = 0; i < selectableItems.Count; i++)
		{
			selectableItems[i].navigation = navigations[i];
		}

        UpdateState();
    }

    /// <summary>
    /// Clones the single template tab until the pool holds maxItems in total; a maxItems of 1 or
    /// less keeps only the template.
    /// </summary>
    void CreatePackContentTabs(int maxItems)
    {
        var first = GetComponentInChildren<PackScreenItem>(true);
        cellSize = first.GetComponent<RectTransform>().sizeDelta;

        packContentTabs = new List<PackScreenItem>();
        packContentTabs.Add(first);
        var rt = first.transform as RectTransform;

        for (int i = 1; i < maxItems; i++)
        {
            var clone = Instantiate(first.gameObject);
            packContentTabs.Add(clone.GetComponent<PackScreenItem>());

            var rtClone = clone.transform as RectTransform;

            // Passing false for worldPositionStays keeps the clone's local layout values.
            // SetAsLastSibling places it after the others, so grid order matches list order.
            rtClone.SetParent(rt.parent, false);
            rtClone.anchoredPosition = rt.anchoredPosition;
            rtClone.SetAsLastSibling();
			// Only the clones are switched to animation transitions; the template keeps the
			// transition it was authored with.
			clone.GetComponent<PackScreenItem>().button.transition = Selectable.Transition.Animation;
        }
    }

    /// <summary>
    /// Matches IDs by exact string against the vehicle, costume and pack catalogs, in that order.
    /// IDs containing "gold," become Coin items when the scan reaches them. IDs found nowhere that
    /// are not coins are dropped. Each matched ID is removed, so a catalog ID listed twice yields
    /// one item.
    /// </summary>
    public PackItem[] CreatePackContentList(string[] IDs)
    {
        List<string> ids = new List<string>(IDs);
        List<PackItem> contents = new List<PackItem>();        

        // The row index is cast straight to PackItem.Type, so rows 0 and 1 become Vehicle and
        // Costume.
        string[][] allIDs = new string[][] {
            System.Array.ConvertAll(VehicleInfoSet.instance.data, info => info.id),
            System.Array.ConvertAll(CostumeInfoSet.instance.data, info => info.GetId()),
            PurchasePacks.GetPackIDs()
        };

        for (int type = 0; type < allIDs.Length; type++)
        {
            for (int itemIndex = 0; itemIndex < allIDs[type].Length; itemIndex++)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    if (ids[i] == allIDs[type][itemIndex])
                    {
                        contents.Add(new PackItem((PackItem.Type)type, ids[i]));
                        ids.RemoveAt(i);
                        break;
                    }
                    else if (ids[i].Contains("gold,"))
                    {
                        contents.Add(new PackItem(PackItem.Type.Coin, ids[i]));
                        ids.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        return contents.ToArray();
    }
      
    /// <summary>
    /// Vehicles and costumes open their detail screen in place when a sibling screen exists under
    /// the same parent. Otherwise the handler stores the index in a static and loads a scene by
    /// build index. Other item types get null.
    /// </summary>
    Action GetPackContentItemClickHandler(PackItem item)
    {        
        switch (item.type)
        {
            case PackItem.Type.Vehicle:
                Transform vehicleScreen = transform.parent.Find("VehicleScreen");
                if (vehicleScreen)
                {
                    return () =>
                    {
                        // we're in the start screen
                        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

                        vehicleScreen.GetComponent<VehicleScreen>().GoToVehicle(item.itemIndex);
                        gameObject.SetActive(false);
                        vehicleScreen.gameObject.SetActive(true);
                    };
                }
                else
                {
                    return () =>
                    {
                        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                        // The static is set before the scene load, so it already holds the chosen
                        // index when scene 3 starts.
                        VehicleScreen.showThisVehicle = item.itemIndex;
                        UnityEngine.SceneManagement.SceneManager.LoadScene(3);
                    };
                }

            case PackItem.Type.Costume:
                Transform costumeScreen = transform.parent.Find("CostumeScreen");
                if (costumeScreen)
                {
                    return () =>
                    {
                        // we're in the start screen
                        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

                        costumeScreen.GetComponent<CostumeScreen>().GoToCostume(item.itemIndex);
                        gameObject.SetActive(false);
                        costumeScreen.gameObject.SetActive(true);
                    };
                }
                else
                {
                    return () =>
                    {
                        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                        CostumeScreen.showThisCostume = item.itemIndex;
                        UnityEngine.SceneManagement.SceneManager.LoadScene(4);
                    };
                }
           

            default: return null;
        }
    }

    /// <summary>
    /// Hides this screen and reactivates whichever of the vehicle, costume and start sibling
    /// screens exist, so the same method serves whichever screen opened it.
    /// </summary>
    void CloseScreen()
    {
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        gameObject.SetActive(false);

        Transform vehicleScreen = transform.parent.Find("VehicleScreen");
        if (vehicleScreen)
        {
            vehicleScreen.gameObject.SetActive(true);
        }

        Transform costumeScreen = transform.parent.Find("CostumeScreen");
        if (costumeScreen)
        {
            costumeScreen.gameObject.SetActive(true);
        }

        Transform startScreen = transform.parent.Find("StartScreen");
        if (startScreen)
        {
            startScreen.gameObject.SetActive(true);
        }
    }

    void OnBuy()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        // Input stays locked until OnTransactionUpdate receives a final state for this product.
        isTransacting = true;
        EnableInteraction(false);        
        StoreManager.RequestProductPayment(currentPack.productID);
    }

    void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        // Updates for other products, or updates arriving before any pack is shown, are ignored.
        // Purchasing is an interim state, so the lock holds until a later state arrives.
        if (currentPack == null || productIdentifier != currentPack.productID || state == StoreManager.SKPaymentTransactionState.Purchasing)
            return;

        isTransacting = false;
        // UpdateState runs first because it hides the status overlay and resets its text; the
        // outcome message is then written and shown.
        UpdateState();
        // Restored counts as success alongside Purchased.
        bool purchased = state == StoreManager.SKPaymentTransactionState.Purchased || state == StoreManager.SKPaymentTransactionState.Restored;
        transactionStatusText.text = Translation.Get(purchased ? "iap.purchasesuccessful" : "iap.purchasefailed");
        transactionStatus.SetActive(true);
        if (purchased)
            UpdateParentScene();
    }

    /// <summary>
    /// The pack counts as owned only when every item reports unlocked, so a pack holding a Pack or
    /// Coin item never shows as already owned. The price label uses the pack's own price field, not
    /// packPrice.
    /// </summary>
    public void UpdateState()
    {
        EnableInteraction(!isTransacting);
        transactionStatus.SetActive(false);
        
        bool locked = false;
		float retailPrice = 0;
        bool disable = (packPrice <= 0);
        for (int i = 0; i < packContents.Length; i++)
        {
            locked |= !packContents[i].unlocked;
            disable |= packContents[i].price <= 0;
			retailPrice += packContents[i].price;
		}
        savingsText.text = string.Empty;
        priceText.text = "¥" + currentPack.price;
        transactionStatusText.text = !locked ? Translation.Get("pack.alreadyowned") : string.Empty;

        // When everything is owned, the status overlay shows the already-owned text and the buy
        // button is made non-interactable.
        ToggleTransactionStatusText(!locked);
    }

    void EnableInteraction(bool interactable)
    {
        backBtn.interactable = interactable;
        buyBtn.interactable = interactable;

        for (int i = 0; i < packContentTabs.Count; i++)
        {
            packContentTabs[i].button.interactable = interactable;
        }
    }

    /// <summary>
    /// The buy button is hidden entirely when no store price is cached. The savings text shows only
    /// when the status is off and a price exists.
    /// </summary>
    void ToggleTransactionStatusText(bool active)
    {
        bool disable = packPrice < 0;
        buyBtn.gameObject.SetActive(!disable);
        buyBtn.interactable = !active;
        savingsText.gameObject.SetActive(!active && !disable);
        transactionStatus.SetActive(active);
    }

    /// <summary>
    /// Only the sibling screens present in the current scene are refreshed, so the newly bought
    /// items appear there as owned.
    /// </summary>
    void UpdateParentScene()
    {
        // update parent scene
        Transform vehicleScreen = transform.parent.Find("VehicleScreen");
        if (vehicleScreen)
        {
            vehicleScreen.GetComponent<VehicleScreen>().Refresh();
        }

        Transform costumeScreen = transform.parent.Find("CostumeScreen");
        if (costumeScreen)
        {
            costumeScreen.GetComponent<CostumeScreen>().Refresh();
        }
    }
}
