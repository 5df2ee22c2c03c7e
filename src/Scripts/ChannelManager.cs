using System;
using System.IO;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

// The game's glue to the channel's ad and payment SDK. The SDK is not part of this build: the device has no ad
// service, so no ad is ever available, shown or rewarded, and payments go on to the Android billing (IAB), which
// answers StoreManager's transaction update. The packs bought through the channel are kept in ChannelPackRecord.json.
public class ChannelManager : MonoBehaviour
{
    const string CHANNEL_DATA_FILE = "ChannelPackRecord.json";

    static ChannelManager instance;

    public static ChannelManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("ChannelManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<ChannelManager>();
            }
            return instance;
        }
    }

    public ChannelData ChannelData;

    // packs the channel does not sell
    public List<string> HidePackList = new List<string>();

    // the pack the player picked in the channel's pack list
    public string CurrentPackId;

    // the channel the SDK reports, and its online switches: none without the SDK
    public string CurrentChannel = string.Empty;
    public bool IsSwitchOn;
    public bool isSpecialOv;

    public bool IsShowRevive = true;

    public Action RewardVideoCallBack;
    public Action RewardVideoShowCallback;
    public Action RewardVideoCancelCallback;

    public Action interstitialCallBack;
    public Action interstitialShowCallback;
    public Action interstitialDismissCallBack;

    public Action checkBonusInterstitialButton;

    void Awake()
    {
        ChannelData = PersistentDataHelper.ReadWithLocalFile<ChannelData>(CHANNEL_DATA_FILE);
    }

    public void SaveChannelData()
    {
        string path = Path.Combine(Application.persistentDataPath, CHANNEL_DATA_FILE);
        File.WriteAllText(path, JsonSerializer.Serialize(ChannelData, new JsonSerializerOptions { IncludeFields = true }));
    }

    public void Pay(string key, string iapId)
    {
        Debug.Log("ChannelManager: pay " + key + " (" + iapId + ")");
        IAB.RequestProductPayment(key);
    }

    // purchases paid earlier but not yet applied: the billing side hands them on as PurchaseInfo
    public void ProcessDeferredPurchases()
    {
        IAB.GetPurchases();
    }

    public bool isRewardVideoADAvailable(string placementId = "")
    {
        return false;
    }

    public bool IsInterstitialAvailable()
    {
        return false;
    }

    public void ShowRewardVideo(bool muted = false, string placementId = "")
    {
        NoAdService("reward video " + placementId);
        if (RewardVideoCancelCallback != null)
            RewardVideoCancelCallback();
    }

    public void ShowInterstitial(bool rewarded = false)
    {
        NoAdService("interstitial");
        if (interstitialDismissCallBack != null)
            interstitialDismissCallBack();
    }

    public void ShowInterstitialRewardInfo()
    {
        NoAdService("interstitial reward info");
    }

    public void ShowFirstBanner()
    {
        NoAdService("banner");
    }

    public void HideBanner()
    {
        NoAdService("banner");
    }

    public void InitNativeAd()
    {
        NoAdService("native ad");
    }

    public void RequestToShowNativeAd()
    {
        NoAdService("native ad");
    }

    public void OnNativeAdClicked()
    {
        NoAdService("native ad");
    }

    // the channel has no exit dialog of its own here: the screen's quit dialog asks instead
    public void ShowQuitDialog()
    {
        QuitGameDialog dialog = null;
        StartScreen startScreen = FindObjectOfType<StartScreen>();
        GameScreen gameScreen = FindObjectOfType<GameScreen>();
        if (startScreen != null)
            dialog = startScreen.QuitDialog;
        else if (gameScreen != null)
            dialog = gameScreen.QuitDialog;

        if (dialog != null)
            dialog.Show();
    }

    static void NoAdService(string what)
    {
        Debug.Log("ChannelManager: no ad service on this device, no " + what);
    }
}
