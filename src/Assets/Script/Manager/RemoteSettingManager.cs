using UnityEngine;

// Settings the game takes from its remote configuration. There is no settings server: the values are the
// defaults kept in Resources/<root>/RemoteSettings.json.
public class RemoteSettingManager : ScriptableObject
{
	public bool isShowInterstitial;
	public bool isShowGiftInterstitial;
	public bool isShowRewardInterstitial;
	public int bonusAdReward;
	public int bonusAdLimit;

	static RemoteSettingManager _instance = null;
	public static RemoteSettingManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Resources.Load<RemoteSettingManager>(Global.ResourceRoot + "/RemoteSettings");
			}
			return _instance;
		}
	}

	// coins a watched bonus ad gives
	public static int BonusAdReward { get { return Instance.bonusAdReward; } }

	// bonus ads a player may watch
	public static int BonusAdLimit { get { return Instance.bonusAdLimit; } }

	public static bool IsShowRewardInterstitial { get { return Instance.isShowRewardInterstitial; } }
}
