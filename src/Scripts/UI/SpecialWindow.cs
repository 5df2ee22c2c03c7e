using System;
using UnityEngine;

// The vehicle screen's window for special vehicles: the panel of the ability of the special vehicle being looked at.
public class SpecialWindow : MonoBehaviour
{
    public static Vehicle.Ability selectedAbility = Vehicle.Ability.None;

    // the vehicle screen sets the ability after showing the window: its panel on, the other abilities' off
    void Update()
    {
        foreach (Transform panel in transform)
        {
            if (Enum.IsDefined(typeof(Vehicle.Ability), panel.name))
                panel.gameObject.SetActive(panel.name == selectedAbility.ToString());
        }
    }
}
