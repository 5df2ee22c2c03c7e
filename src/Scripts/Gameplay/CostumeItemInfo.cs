/*
 * Describes one purchasable costume: store id, driver slot, model and animation names, crash
 * effect, trail and pricing overrides. It loads its model from Resources, trying the game root
 * first and then Common, and copies that model's meshes onto a doll's placeholder meshes. It also
 * builds the resource paths for animations and dolls. index is not saved; the costume catalogue
 * fills it in at runtime.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCostumeItemInfo")]
public class CostumeItemInfo : ScriptableObject, ISerializationCallbackReceiver {
    /// <summary>
    /// Not stored with the asset; it is set from the costume's position in the catalogue's data
    /// array.
    /// </summary>
    [System.NonSerialized] public int index; 

	[Tooltip("The product_id, as used by the App Store and Google Play.")]
	[SerializeField] public string id;

	[Tooltip("The tier of product pricing")]
	public bool premium;

	[Tooltip("Which driver this costume is for (0=Phil, 1=Anita).")]
	public int driver;

	[Tooltip("The name of the FBX it's referring to")]
	public string fbxName;

	[Tooltip("The name of the animation controller to use")]
	public string animName;

	[Tooltip("The bonus coins the player gets when purchasing this costume")]
	public int bonusCoins;

	[Tooltip("The type of special effect system to spawn in on crash, if any.")]
	public CrashEffect.Effect specialAbility;

    [Tooltip("The type of object trail to spawn in on crash, if any.")]
    public ObjectTrail.Trail objectTrail;

	[Tooltip("If any of the suits have irregular backs, these values need to be tuned to make the jetpack sit nicely on them.")]
	public float jetpackYOffset;
	public float jetpackXRotation;

	[SerializeField] bool isCockup = false;

	[Tooltip("Should this be available in the store?")]
	public bool available_store = true;

	[Tooltip("Should this be available in the prize pool?")]
	public bool available_prizepool = true;

	// The coin cost of the costume is categorized
	// by default rules, but can be overridden here
	[Tooltip("Set this to be greater than -1 to override the coin cost set by the category to be unique for this costume")]
	public int overrideCoinCost = -1;

	// The purchasing ability of a costume with coins
	// is categorized by default rules, but can be overridden here
	[Tooltip("Set this to be greater than -1 to override if you can purchase this costume with coins (0=false, 1=true)")]
	public int overrideCanPurchaseCoins = -1;

	public string label {
		get {
			// The store id doubles as the translation key for the display name.
			return Translation.Get(id);
		}
	}

	public string GetId() {
		return id;
	}

	public void OnBeforeSerialize() {
		CheckCockup();
	}

	public void OnAfterDeserialize() {
		CheckCockup();
	}

	public void CheckCockup() {
	}

	public GameObject LoadPrefab() {
		// driver selects the folder name, so it must be a valid index into the driver data.
		string driverName = DriverInfoSet.instance.data[driver].driverFirstName;

		// The game-specific resource root is tried first, with a fallback to the shared Common
		// folder when nothing is found there.
		GameObject prefab = Resources.Load<GameObject>(Global.ResourceRoot + "/Costumes/" + driverName + "/" + fbxName);
		if (prefab != null) return prefab;

		return Resources.Load<GameObject>("Common/Costumes/" + driverName + "/" + fbxName);
	}

	public GameObject ApplyCostume(GameObject doll) {
		// Head placeholders are skipped below, so only body parts receive costume meshes, matched
		// to the remaining placeholders in hierarchy order.
		var placeholders = doll.GetComponentsInChildren<MeshFilter>();	
		GameObject costumeModel = Object.Instantiate(LoadPrefab());
		var costumeMeshes = costumeModel.GetComponentsInChildren<MeshFilter>();
		var costumeMeshList = new System.Collections.Generic.List<MeshFilter>();

		for(int i = 0; i < placeholders.Length; i ++) {
			if (placeholders[i].transform.parent.name != "Head") {
				costumeMeshList.Add(placeholders[i]);
			}
		}
		for (int i = 0; i < costumeMeshes.Length; i ++) {
			// The i-th costume mesh goes onto the i-th kept placeholder, so both hierarchies must
			// list their parts in the same order.
			costumeMeshList[i].sharedMesh = costumeMeshes[i].mesh;
		}

		// The instantiated model only serves as a mesh source. The doll is changed in place and
		// returned.
		GameObject.Destroy(costumeModel);
		return doll;
	}


	public string GetAnimationPath() {
		return "Common/Costumes/Animations/" + animName;
	}

	public string GetDollPath() {
		// Driver 0 picks the Male doll, and any other value picks the Female one.
		return "Common/Costumes/Doll" + ((driver == 0)?"Male":"Female");
	}

	public int GetCoinsCost() {
		// Any value of 0 or more overrides the tier. For example, overrideCoinCost 0 makes the
		// costume free, while -1 gives 400 coins for premium and 100 otherwise.
		if (overrideCoinCost > -1) return overrideCoinCost;

		return (premium) ? 400 : 100;
	}

	public bool GetCanPurchaseWithCoins() {
        return true;
    }
}
