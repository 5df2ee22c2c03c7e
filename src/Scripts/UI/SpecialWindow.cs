using UnityEngine;

// The vehicle screen's window for special vehicles: the ability of the special vehicle being looked at.
public class SpecialWindow : MonoBehaviour
{
    public static Vehicle.Ability selectedAbility = Vehicle.Ability.None;
}
