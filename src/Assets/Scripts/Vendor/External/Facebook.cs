/*
 * Reports app install and activation events to the Facebook Graph activities endpoint as form
 * POSTs, and loads avatar images into UI Images. OnLaunch checks the Installed PlayerPrefs key,
 * requests the advertising identifier, and then starts the reporting coroutine through the lazily
 * created singleton. That coroutine sends the install event only for a new install, then sends the
 * activation event on every launch. The class has no base type, so each coroutine is started on
 * Global.instance.
 */
using System;
using MiniJSON;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;

public class Facebook
{

    //callbacks
    static Action<string, Dictionary<string, object>> gp;

    /// <summary>
    /// A private constructor forces callers to use the instance property.
    /// </summary>
    private Facebook(){}

    private static Facebook _instance = null;

    public static Facebook instance
    {
        get{
            if(_instance == null){
                _instance = new Facebook();
            }
            return _instance;
        }

    }

    private void FillFacebookTrackingData(WWWForm data, string advertisingId, bool trackingEnabled)
    {
        // The advertiser ID is sent only when tracking is enabled, but the tracking flag is always
        // sent as 1 or 0.
        if (trackingEnabled)
            data.AddField("advertiser_id", advertisingId);
        data.AddField("advertiser_tracking_enabled", trackingEnabled ? 1 : 0);
        data.AddField("application_tracking_enabled", 1);
        data.AddField("bundle_id", Application.identifier);
        data.AddField("bundle_version", Application.version);
        // Both version fields come from Application.version.
        data.AddField("bundle_short_version", Application.version);
    }

    //App launch installation metrics
    IEnumerator OnLaunchReportToFacebook(string appid, bool newInstall, string advertisingId, bool trackingEnabled)
    {
        if (newInstall)
        {
            WWWForm data = new WWWForm();
            FillFacebookTrackingData(data, advertisingId, trackingEnabled);
            data.AddField("event", "MOBILE_APP_INSTALL");
            UnityWebRequest www = UnityWebRequest.Post(string.Format("https://graph.facebook.com/{0}/activities", appid), data);

            yield return www.Send();

            if (!www.isNetworkError)
            {
                // The key is set only when there is no network error, so a failed install report
                // is sent again on the next launch.
                PlayerPrefs.SetInt("Installed", 1);
                string t = www.downloadHandler.text;
            }
            
        }

        {
            // This runs after the install request has finished, or at once when the launch is not
            // a new install.
            WWWForm data = new WWWForm();
            FillFacebookTrackingData(data, advertisingId, trackingEnabled);
            data.AddField("event", "CUSTOM_APP_EVENTS");
            List<object> customEvents = new List<object>();
            Dictionary<string, object> customEvent = new Dictionary<string, object>();
            customEvent.Add("_eventName", "fb_mobile_activate_app");
            DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // Whole seconds since the Unix epoch in UTC; any fraction is dropped by the int cast.
            int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
            customEvent.Add("_logTime", cur_time);
            customEvents.Add(customEvent);
            // The field carries a JSON array holding the single activation event.
            data.AddField("custom_events", Json.Serialize(customEvents));
            UnityWebRequest www = UnityWebRequest.Post(string.Format("https://graph.facebook.com/{0}/activities", appid), data);

            yield return www.Send();

            if (!www.isNetworkError)
            {
                string t = www.downloadHandler.text;
            }

        }

    }


    public static void OnLaunch(string appId)
    {
        // Read before the asynchronous call, so it reflects the state at launch rather than
        // whenever the callback arrives.
        bool newInstall = !PlayerPrefs.HasKey("Installed");
        Application.RequestAdvertisingIdentifierAsync(
            (string advertisingId, bool trackingEnabled, string errorMsg) =>
            {
                // errorMsg is not checked, so reporting proceeds whatever the identifier request
                // returned.
                Global.instance.StartCoroutine(instance.OnLaunchReportToFacebook(appId, newInstall, advertisingId, trackingEnabled));
            }
        );
    }


    public static void RegisterDeeplinkHandlers()
    {
        DeepLinks.RegisterDeeplinkHandler("facebook", (path, args) =>
        {
            if (args.ContainsKey("token"))
            {
            }
        });

    }

    IEnumerator BackgroundLoadFacebookAvatar(string url, Image destinationImage)
    {
        WWW www = new WWW(url);
        yield return www;

        Texture2D tex = new Texture2D(50, 50, TextureFormat.RGB24, false);
        // The downloaded image replaces the texture contents, and the sprite then takes the 50x50
        // region at the origin.
        www.LoadImageIntoTexture(tex);
        Rect rect = new Rect(0, 0, 50, 50);
        Vector2 pivot = new Vector2(0, 0);
        Sprite sprite = Sprite.Create(tex, rect, pivot);

        destinationImage.sprite = sprite;
        // The Image is activated only once its sprite is assigned.
        destinationImage.gameObject.SetActive(true);
    }

    public void LoadFacebookAvatar(string url, Image destinationImage)
    {
        Global.instance.StartCoroutine(BackgroundLoadFacebookAvatar(url, destinationImage));
    }

}
