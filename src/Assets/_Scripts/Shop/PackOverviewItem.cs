/*
 * Fills a shop pack row. Show looks up each item id in VehicleInfoSet and sets the label. It turns
 * on one icon per special ability found among the pack's vehicles, using a separate money icon for
 * the piggybank vehicle. It then replaces the button's listener with the given action.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class PackOverviewItem : MonoBehaviour
{
    private const int PIGGYBANK_VEHICLE_INDEX = 51;

    private Transform xForm;
    private GameObject[] abilityIcons;
    private GameObject piggybankIcon;
    private Text label;
    private Text price;
    private Image icon;
    private Button button;

    private VehicleInfo[] bundleVehicles;

    private void Awake()
    {
        xForm = transform.Find("Root");

        Transform abilitiesRoot = xForm.Find("SpecialAbilities");

        // One child of SpecialAbilities is the Money icon, so the other children are looked up by
        // the Vehicle.Ability name matching each index from 0.
        abilityIcons = new GameObject[abilitiesRoot.childCount - 1];

        for (int i = 0; i < abilityIcons.Length; i++)
        {
            abilityIcons[i] = abilitiesRoot.Find(((Vehicle.Ability)i).ToString()).gameObject;
        }

        piggybankIcon = abilitiesRoot.Find("Money").gameObject;

        label = xForm.Find("Label").GetComponent<Text>();
        button = xForm.GetComponentInChildren<Button>();
        price = xForm.Find("Price").GetComponent<Text>();
    }

    public void Show(string[] itemIds, string name, UnityEngine.Events.UnityAction onPress)
    {
        bundleVehicles = new VehicleInfo[itemIds.Length];

        VehicleInfoSet vehicleInfoSet = VehicleInfoSet.instance;

        for (int d = 0; d < bundleVehicles.Length; d++)
        {
            bundleVehicles[d] = vehicleInfoSet.data[vehicleInfoSet.GetIndex(itemIds[d])];
        }

        label.text = name;

        for (int i = 0; i < abilityIcons.Length; i++)
        {
            abilityIcons[i].SetActive(false);
        }

        piggybankIcon.SetActive(false);

        for (int i = 0; i < bundleVehicles.Length; i++)
        {
            Vehicle.Ability ab = bundleVehicles[i].specialAbility;
            
            if (ab == Vehicle.Ability.None)
            {
                continue;
            }

            // Checked after the None test, so this vehicle shows the money icon only when it has
            // an ability.
            if (bundleVehicles[i].index == PIGGYBANK_VEHICLE_INDEX)
            {
                piggybankIcon.SetActive(true);
                continue;
            }

            abilityIcons[(int)ab].SetActive(true);
        }

        // Clearing first keeps repeated Show calls on a reused item from stacking listeners.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onPress);
    }
}
