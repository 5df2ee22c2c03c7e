/*
 * Base class for costume crash effects. LoadInstances creates one inactive instance for every
 * Effect value except None. Activate turns the chosen instance on, shows the timer and calls its
 * TriggerEffect override. Subclasses call ActivateUI to start the timer for duration seconds.
 */
using UnityEngine;

public class CrashEffect : MonoBehaviour {

	static GameObject[] crashEffectInstances = null;
	public enum Effect {None, HamsterBall, LowGravity, RocketPack, BombBoost};
	public Sprite icon;
	public string pickupMessage;
	protected Driver driver;
	protected bool bGhost;

	public float duration;
	
	
	public static void LoadInstances () {
		int effectCount = System.Enum.GetNames(typeof(CrashEffect.Effect)).Length;
		crashEffectInstances = new GameObject[effectCount];
		// Starts at 1, so the None slot stays null. Each later value loads a prefab named after
		// its enum member.
		for (int i = 1; i < effectCount; i ++) {
			crashEffectInstances[i] = Instantiate(Resources.Load<GameObject>("Common/Costumes/CostumeEffects/"+((Effect)i).ToString()));
			crashEffectInstances[i].SetActive(false);
		}
	}

	public static void Activate (Effect effect) {
		crashEffectInstances[(int)effect].GetComponent<CrashEffect>().Initialize();
	}

	public static CrashEffect GetEffectData (Effect effect) {
		return crashEffectInstances[(int)effect].GetComponent<CrashEffect>();
	}

	public void Awake () {
		driver = GameManager.instance.playerVehicle.myDriver;
		bGhost = driver.bGhost;
	}

	public void Initialize () {
		gameObject.SetActive(true);
		CommonScreen.instance.ShowCrashEffectTimer();
		TriggerEffect();
	}

	public virtual void TriggerEffect () {}

	public void ActivateUI () {
		CommonScreen.instance.ActivateCrashEffectTimer(duration);
	}
}
