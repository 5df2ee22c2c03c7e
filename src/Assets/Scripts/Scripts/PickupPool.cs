/*
 * Single scene instance that wraps an ObjectPool of pickup prefabs. Some theme indices replace
 * slot 0 before the pool is built. The int index passed to SpawnPickup is kept on the Pickup and
 * reused on release to clear PickupManager's onField flag for that slot. Because PickupManager
 * passes its PickupType value as this index, the objects array must follow the PickupType order.
 */
using UnityEngine;

public class PickupPool : MonoBehaviour
{

	public static PickupPool instance;
	public GameObject[] objects;

	private ObjectPool pickupPool;

	// The world defined despawn distance to remove pickups from the scene.
	public const float pickupDespawnDistance = 25f;

	void Awake()
	{
		instance = this;
		pickupPool = GetComponent<ObjectPool>();
		// Change the pickup mesh depending on presents or other decoarations
		if(ThemeInfo.currentIndex == 7)
		{
			objects[0] = Resources.Load<GameObject>(Global.ResourceRoot + "/PresentPickup");
		}
		if (ThemeInfo.currentIndex == 0)
		{
			objects[0] = Resources.Load<GameObject>(Global.ResourceRoot + "/CoinPickup_China");
		}

		if (ThemeInfo.currentIndex == 8)
		{
			objects[0] = Resources.Load<GameObject>(Global.ResourceRoot + "/CoinPickup_China");
		}

		// Slot 0 must be swapped before Init, or the pool would build from the default prefab.
		pickupPool.objects = objects;
		pickupPool.Init(objects, false);
	}

	public int FindPickupIndex(string name)
	{
		return pickupPool.GetObjectIndex(name);
	}

	//used to pool the pickup gameobject
	public void ReleasePickup(GameObject pickup)
	{
		PickupManager.ReleasePickup(pickup.GetComponent<Pickup>().index);
		pickupPool.ReleaseObject(pickup);
	}

	public void SpawnPickup(Transform xForm, int index, bool parent = false)
	{
		GameObject pickup = pickupPool.GetObject(index);
		pickup.transform.position = xForm.position;
		if (parent)
		{
			// Parenting and rotation apply only when requested; otherwise only the position is
			// copied.
			pickup.transform.parent = xForm;
			pickup.transform.rotation = xForm.rotation;
		}
		// This is set before activation so a later release clears the right flag.
		pickup.GetComponent<Pickup>().index = index;
		pickup.SetActive(true);
	}

}
