/*
 * Instantiates the prefab that Resources holds at Global.ResourceRoot plus "/" plus the current
 * theme's path. The new object goes at the origin of spawnParent if one is set, otherwise at this
 * object's position. With spawnOnce, only the first Spawn call on this component creates anything.
 */
using UnityEngine;

public class ThemeSpawnObject : ThemeSelectObject {

    public ThemeSelectString themeLoadPaths;

    public bool spawnOnEnable;
    public bool spawnOnce;
    private bool spawned = false;
    public Transform spawnParent;

    void OnEnable()
    {
        if (spawnOnEnable) Spawn();
    }

    public void Spawn()
    {
        // spawned is set only after an instance exists, so with spawnOnce a later enable or call
        // does nothing.
        if (spawnOnce && spawned)
            return;
        var thing = Instantiate(Resources.Load<GameObject>(Global.ResourceRoot + "/" + themeLoadPaths.result)).transform;
        if (spawnParent)
        {
            // Assigning parent keeps the world position, so localPosition is zeroed afterwards to
            // snap onto spawnParent's origin.
            thing.parent = spawnParent;
            thing.localPosition = Vector3.zero;
        }
        else
        {
            thing.position = transform.position;
        }
        spawned = true;
    }
}
