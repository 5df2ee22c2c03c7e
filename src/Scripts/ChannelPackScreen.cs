/*
 * Drives a pack-offer screen that lists the purchase packs not yet bought and not hidden by the
 * channel. It also shows a popup image for special packs and a weekly time-limited offer with a
 * live countdown. Awake builds the list and then runs the time-limited check, which can take over
 * the popup. Clicking the popup or a list item stores the pack key in ChannelManager.CurrentPackId
 * and loads the vehicle selection scene. For the native ad slot, ChannelManager is asked to show
 * an ad, ShowNativeAd later fills it in, and OnDestroy calls InitNativeAd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.Networking;

public class ChannelPackScreen : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so the most recently awoken screen is the one reachable here.
    /// </summary>
    public static ChannelPackScreen instance;
    public Sprite[] Icons;
    public ChannelPackageItem ItemPrefab;
    public Transform root;
    public Animator tapHint;
    bool userInteracted;
    float timeSinceNotificationAppeared;
    public GameObject popupImageRoot;
    public Button popUpImage;
    public Sprite timeLimited;
    public Sprite valentine;
    public Sprite firstBuy;
    public Sprite weiyaji;

    //CountDown
    public Sprite springFestival;
    public Image countDownBg;
    public Text day;
    public Text hour;
    public Text minute;
    public Text second;
    public DateTime currentTime;
    public DateTime startTime;
    string packId;
    /// <summary>
    /// Length in hours of the weekly time-limited window, counted from startTime.
    /// </summary>
    public const int TOTAL_HOURS = 80;

    public GameObject nativeAdContainer;
    public Button nativeAdButton;
    public Text nativeDesc;
    public Image nativeIcon;

    void Awake () {
        instance = this;
        popupImageRoot.SetActive(false);
        // Replaces any Animator assigned in the inspector with the one on this object.
        tapHint = GetComponent<Animator>();
        CheckPackStatus();
        nativeAdButton.onClick.AddListener(ChannelManager.Instance.OnNativeAdClicked);
        ChannelManager.Instance.RequestToShowNativeAd();
    }

    void Start()
    {
    }
    private void OnDestroy()
    {
        ChannelManager.Instance.InitNativeAd();
    }

    public void CheckPackStatus()
    {
        var PurchasedPack = PersistentDataHelper.ReadWithLocalFile<ChannelData>("ChannelPackRecord.json").PurchasedPack;
        var packs = PurchasePacks.instance.Packages;

        foreach (var item in packs)
        {
            if (!PurchasedPack.Contains(item.KEY) && !ChannelManager.Instance.HidePackList.Contains(item.KEY))
            {
                var channelPackageItem = Instantiate(ItemPrefab);
                channelPackageItem.transform.SetParent(root, false);
                // Looks up the icon whose sprite name equals the pack key; the result is null if
                // no sprite matches.
                var icon = Array.Find<Sprite>(Icons, x => x.name.Equals(item.KEY));
                channelPackageItem.Init(icon, item.Text, item.KEY);
                Debug.Log("<color=green> 渠道购买弹框展示： "+ item.KEY + "</color>");
                // If several of these special packs are listed, the last one in Packages decides
                // the popup sprite and packId.
                if (item.KEY.Equals("pack.valentine") || item.KEY .Equals("pack.timelimit") || item.KEY.Equals("pack.novice") || item.KEY.Equals("pack.weiyaji")
                    || item.KEY.Equals("pack.cnnewyear"))
                {
                    popupImageRoot.SetActive(true);
                    ChangeButtonSprite(item.KEY);
                    packId = item.KEY;
                }
            }
        }
        // Runs after the loop so that an active time-limited window overrides the packId and
        // sprite chosen there.
        CheckTimeLimitedPack();
    }

    void ChangeButtonSprite(string packId)
    {
        if (packId.Equals("pack.novice"))
        {
            popUpImage.image.sprite = firstBuy;
        }
        else if (packId.Equals("pack.valentine"))
        {
            popUpImage.image.sprite = valentine;
        }
        else if (packId.Equals("pack.weiyaji"))
        {
            popUpImage.image.sprite = weiyaji;
        }
        else if (packId.Equals("pack.cnnewyear"))
        {
            popUpImage.image.sprite = springFestival;
        }
    }
    public void OnButtonCloseClicked()
    {
        popupImageRoot.SetActive(false);
    }

    public void OnPopUpImageClicked()
    {
        ChannelManager.Instance.CurrentPackId = packId;
        GameManager.instance.LoadVehicleSelectionScene();
    }

    public void CheckTimeLimitedPack()
    {
        currentTime = DateTime.UtcNow;
        // startTime is the most recent Sunday at 08:00 UTC. For example, Wednesday at 10:00 gives
        // 74 hours elapsed, which is within 80 and so active; Thursday at 17:00 gives 105 hours,
        // which is inactive. On Sunday before 08:00 startTime lies later that day, so the check
        // fails.
        startTime = currentTime.Date.AddHours(8.0f).AddDays(-(int)currentTime.DayOfWeek);
        if (currentTime > startTime && currentTime - startTime <= TimeSpan.FromHours(TOTAL_HOURS))
        {
            packId = "pack.timelimit";
            countDownBg.gameObject.SetActive(true);
            popUpImage.image.sprite = timeLimited;
            popupImageRoot.SetActive(true);
            ChangeButtonSprite("pack.timelimited");
        }
    }

    void UpdateHint()
    {
        
    }

    void Update()
    {
        // The countdown is only maintained while CheckTimeLimitedPack has switched its background
        // on.
        if (!countDownBg.gameObject.activeSelf)
            return;

        currentTime = DateTime.UtcNow;
        TimeSpan timeSinceStart = currentTime - startTime;
        TimeSpan countDownTime = startTime.AddHours(TOTAL_HOURS) - currentTime;
        if (timeSinceStart > TimeSpan.FromHours(TOTAL_HOURS))
        {
            // Once more than 80 hours have passed since startTime, the popup root is hidden.
            popupImageRoot.SetActive(false);
        }
        // Shows the components of the remaining time; for example, 30 h 5 m 9 s left shows 1, 6,
        // 5, 9.
        day.text = countDownTime.Days.ToString();
        hour.text = countDownTime.Hours.ToString();
        minute.text = countDownTime.Minutes.ToString();
        second.text = countDownTime.Seconds.ToString();
    }

    public void ShowNativeAd(string iconUrl, string desc, string btnText)
    {
        // The icon downloads asynchronously while the texts are set at once; the container appears
        // only after a successful download.
        StartCoroutine(GetIconSprite(iconUrl));
        nativeDesc.text = desc;
        nativeAdButton.GetComponentInChildren<Text>().text = btnText;
    }

    IEnumerator GetIconSprite(string url)
    {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
        yield return www.SendWebRequest();
        // On a network or HTTP error nothing is changed, so the native ad container keeps its
        // current state.
        if (www.isNetworkError || www.isHttpError)
        {
           
        }
        else if (www.isDone)
        {
            Texture2D texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
            // Uses the whole texture with a centred pivot at 100 pixels per unit.
            Sprite sprite= Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
            nativeIcon.sprite = sprite;
            nativeAdContainer.SetActive(true);
        }
        www.Dispose();
    }
}
