/*
 * On Awake, sets target active or inactive from the current theme's value in themeEnableStates;
 * target defaults to this GameObject.
 */
using UnityEngine;

public class ThemeEnableObject : ThemeSelectObject {

    public ThemeSelectBool themeEnableStates;

    public GameObject target;

	void Awake ()
    {
        if (target == null)
            target = gameObject;
        target.SetActive(themeEnableStates.result);
	}
}
