/*
 * Runs a coin-bonus button that offers the player a reward for watching either a reward video or
 * an interstitial ad. The count of bonus ads watched is kept in PlayerPrefs; below 5 the video is
 * tried first, and from 5 on the interstitial is tried first. Each show method sets callbacks on
 * the ChannelManager singleton before asking it to show the ad. Those callbacks grant the coins,
 * save, play the coin animation and bump the count. CheckButtonAvailable re-enables the button and
 * decides, from ad availability and the remote settings, whether the object stays visible.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BonusInterstitial : MonoBehaviour {
    private DateTime lastLoginTime;
    /// <summary>
    /// Bonus ads counted so far, mirrored to the PlayerPrefs key "BonusAdAmount"; it picks the
    /// preferred ad type and is checked against RemoteSettingManager.BonusAdLimit.
    /// </summary>
    private int bonusWatched;
    public Text textInfo;
    private Button button;
    // Use this for initialization
    void Start () {
        // Starts hidden; CheckButtonAvailable turns it back on only when an ad is ready and the
        // remote limits allow it.
        gameObject.SetActive(false);
        // Must be fetched before CheckButtonAvailable runs, because that method writes
        // button.enabled.
        button = GetComponent<Button>();
        textInfo.text = "免费+" + RemoteSettingManager.BonusAdReward;
        bonusWatched = PlayerPrefs.GetInt("BonusAdAmount", 0);
        CheckButtonAvailable();
        // Lets ChannelManager ask this button to refresh its visibility; OnDestroy clears the
        // delegate so no call reaches a destroyed object.
        ChannelManager.Instance.checkBonusInterstitialButton = CheckButtonAvailable;
    }

    private void OnDestroy()
    {
        ChannelManager.Instance.checkBonusInterstitialButton = null;
    }

    public void OnButtonClicked()
    {
        // For example, with bonusWatched at 3 and both ad types ready, the reward video is shown;
        // at 5 the interstitial is shown instead.
        if (bonusWatched < 5)
        {
            if (ChannelManager.Instance.isRewardVideoADAvailable(""))
                ShowRewardVideo();
            else if (ChannelManager.Instance.IsInterstitialAvailable())
                ShowInterstitial();
        }
        else
        {
            if (ChannelManager.Instance.IsInterstitialAvailable())
                ShowInterstitial();
            else if (ChannelManager.Instance.isRewardVideoADAvailable(""))
                ShowRewardVideo();
        }
    }

    void ShowInterstitial()
    {
        // For these two channel values no click callback is set; OnInterstitialShow grants the
        // reward as soon as the ad appears instead.
        if (ChannelManager.Instance.CurrentChannel != "ly7pEr" && ChannelManager.Instance.CurrentChannel != "EwDZ9y")
            ChannelManager.Instance.interstitialCallBack = OnInterstitialClick;
        ChannelManager.Instance.interstitialDismissCallBack = CheckButtonAvailable;
        // Blocks repeat taps while the ad is up; CheckButtonAvailable re-enables the button on
        // dismiss or after the reward.
        button.enabled = false;
        ChannelManager.Instance.interstitialShowCallback = OnInterstitialShow;
        ChannelManager.Instance.ShowInterstitial(true);
    }

    void OnInterstitialClick()
    {
        GameData.AddCoinsByAd(RemoteSettingManager.BonusAdReward);
        GameData.Save();
        // The button's world position is converted into the coin canvas's local space so the
        // animation starts at the button.
        CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.transform.InverseTransformPoint(transform.position), RemoteSettingManager.BonusAdReward);
        CheckButtonAvailable();
        TalkingDataPlugin.TrackEvent("main_coin_success");
        // On the interstitial path the count rises only when the reward is granted, not merely
        // when the ad is shown.
        bonusWatched++;
        PlayerPrefs.SetInt("BonusAdAmount", bonusWatched);
    }

    private void OnInterstitialShow()
    {
        if (ChannelManager.Instance.CurrentChannel == "ly7pEr" || ChannelManager.Instance.CurrentChannel == "EwDZ9y")
        {
            OnInterstitialClick();
        }
        else
        {
            ChannelManager.Instance.ShowInterstitialRewardInfo();
        }
        TalkingDataPlugin.TrackEvent("main_coin_click");
    }
    

    void ShowRewardVideo()
    {
        // Runs when the video reward is earned; unlike the interstitial path, it does not change
        // the watched count.
        ChannelManager.Instance.RewardVideoCallBack = delegate ()
        {
            GameData.AddCoinsByAd(RemoteSettingManager.BonusAdReward);
            GameData.Save();
            CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.transform.InverseTransformPoint(transform.position), RemoteSettingManager.BonusAdReward);
            CheckButtonAvailable();
            TalkingDataPlugin.TrackEvent("main_coin_success");
        };
        // The count rises when the video starts, so a video that is shown and then cancelled still
        // counts toward the limit.
        ChannelManager.Instance.RewardVideoShowCallback = delegate ()
        {
            TalkingDataPlugin.TrackEvent("main_coin_click");
            bonusWatched++;
            PlayerPrefs.SetInt("BonusAdAmount", bonusWatched);
        };
        ChannelManager.Instance.RewardVideoCancelCallback = CheckButtonAvailable;
        ChannelManager.Instance.ShowRewardVideo(false, "55021");
    }

    /// <summary>
    /// Worked case: with bonusWatched 2, a video ready, IsShowRewardInterstitial true and
    /// BonusAdLimit 10, the object becomes active; with BonusAdLimit 2 it is hidden.
    /// </summary>
    void CheckButtonAvailable()
    {
        button.enabled = true;
        if (bonusWatched < 5)
        {
            if (ChannelManager.Instance.isRewardVideoADAvailable("55021"))
            {
                CheckRewardVideo();
            }
            else if (ChannelManager.Instance.IsInterstitialAvailable())
            {
                CheckInterstitial();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            if (ChannelManager.Instance.IsInterstitialAvailable())
                CheckInterstitial();
            else if (ChannelManager.Instance.isRewardVideoADAvailable(""))
                CheckRewardVideo();
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    private void CheckRewardVideo()
    {
        // All three conditions must hold; the remote flag or reaching BonusAdLimit hides the
        // button even when an ad is ready.
        gameObject.SetActive(ChannelManager.Instance.isRewardVideoADAvailable("55021") && RemoteSettingManager.IsShowRewardInterstitial && bonusWatched < RemoteSettingManager.BonusAdLimit);
    }

    private void CheckInterstitial()
    {
        gameObject.SetActive(ChannelManager.Instance.IsInterstitialAvailable() && RemoteSettingManager.IsShowRewardInterstitial && bonusWatched < RemoteSettingManager.BonusAdLimit);
    }
}
