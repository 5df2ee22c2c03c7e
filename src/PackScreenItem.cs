/// <summary>
/// Displays one PackScreen.PackItem as a selectable tab. Awake caches the child image, icon, name,
/// special-ability and bonus-coin objects by path, and Show fills them in. The icon sprite is
/// picked from itemTypes by the item's type number, so itemTypes needs an entry at that index. Only
/// the ability icon whose object name equals the ability string is shown, and the bonus badge is
/// hidden when the amount is 0. Coin items hide the rendered image and reset the icon's material
/// and colour. OnSelect clears the handler after calling it, so each Show allows at most one press.
/// </summary>
public class PackScreenItem : UnityEngine.MonoBehaviour
{
    [System.NonSerialized]
    public UnityEngine.UI.Button button;
    UnityEngine.UI.Image itemImg;
    UnityEngine.UI.Image itemIcon;
    UnityEngine.GameObject bonusCoinsObj;
    UnityEngine.UI.Text bonusCoinsTxt;

    public UnityEngine.Sprite[] itemTypes;

    public UnityEngine.GameObject[] specialAbilities;
    UnityEngine.GameObject specialAbility;
    UnityEngine.UI.Text itemName;

    System.Action onSelect;

    string bonusCoins
    {
        get { return bonusCoinsTxt.text; }
        set
        {
            bonusCoinsObj.SetActive(value != "0");

            if (!bonusCoinsObj.activeSelf)
                return;

            bonusCoinsTxt.text = "+" + value;
        }
    }

    void Awake()
    {
        button = transform.GetComponentInChildren<UnityEngine.UI.Button>();
        button.onClick.AddListener(OnSelect);

        itemImg = transform.Find("ItemRender").GetComponent<UnityEngine.UI.Image>();
        itemIcon = transform.Find("Icon").GetComponent<UnityEngine.UI.Image>();
        itemName = transform.Find("Name").GetComponent<UnityEngine.UI.Text>();

        specialAbility = transform.Find("SpecialAbility").gameObject;
        var ports = transform.Find("SpecialAbility/Icons");
        specialAbilities = new UnityEngine.GameObject[ports.childCount];
        for (int i = 0; i < specialAbilities.Length; i++)
            specialAbilities[i] = ports.GetChild(i).gameObject;

        bonusCoinsObj = transform.Find("BonusCoins").gameObject;
        bonusCoinsTxt = bonusCoinsObj.GetComponentInChildren<UnityEngine.UI.Text>();
    }

    public void Show(PackScreen.PackItem data, System.Action onPress)
    {
        onSelect = onPress;
        
        itemImg.sprite = data.itemImage;
        if (data.type == PackScreen.PackItem.Type.Coin)
        {
            itemImg.gameObject.SetActive(false);
            itemIcon.material = null;
            itemIcon.color = UnityEngine.Color.white;
        }

        itemIcon.sprite = itemTypes[(int)data.type];
        itemName.text = data.label;

        specialAbility.SetActive(data.specialAbility != "None");
        if (specialAbility.activeSelf)
            foreach (var obj in specialAbilities)
                obj.SetActive(obj.name == data.specialAbility);

        bonusCoins = data.bonusCoins.ToString();
    }

    void OnSelect()
    {
        if (onSelect != null)
        {
            onSelect();
            onSelect = null;
        }
    }
}
