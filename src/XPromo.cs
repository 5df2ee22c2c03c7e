/*
 * A lazily created singleton holding cross-promotion text, a link and a sprite. The constructor
 * makes a cache folder under the temporary cache path, fills the fields with the static defaults,
 * then applies any cached JSON through Set. Set copies fields from a dictionary, loads an image
 * either from the cached file or through a download coroutine on Global.instance, and raises
 * onUpdatedInfo. Image loading raises onUpdatedInfo again once the sprite exists. SaveToCache
 * writes JSON that the next construction reads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MiniJSON;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class XPromo
{

    public static string xPromotionURLDefault = "https://play.google.com/store/apps/details?id=com.example.game";
    public Action onUpdatedInfo = null;

    public static string xPromoGameDefault = "FAILY RIDER";
    public static string xPromoStudioDefault = "Example Studio";

    public static string xPromoButtonNameDefault = "XPromotionButtonBrakes";
    public static string xPromoAnalyticsStrDefault = "FailyBikes";
    public static string xPromoCustomMessageDefault = "Check out our other game\nFAILY RIDER!";

    /// <summary>
    /// These start as null, but the constructor replaces them with the static defaults.
    /// </summary>
    public string xPromotionURL = null;
    public string xPromoGame = null;
    public string xPromoStudio = null;

    public string xPromoButtonName = null;
    public string xPromoAnalyticsStr = null;

    public string xPromoCustomMessage = null;

    public Sprite xPromoSprite = null;


    #region Singleton stuff

    private static XPromo _instance = null;

    /// <summary>
    /// Private, so the instance property is the only way in; the constructor runs on first access.
    /// </summary>
    private XPromo()
    {
        if (!Directory.Exists(GetPath()))
            Directory.CreateDirectory(GetPath());
        
        xPromotionURL = xPromotionURLDefault;
        xPromoGame = xPromoGameDefault;
        xPromoStudio = xPromoStudioDefault;

        xPromoButtonName = xPromoButtonNameDefault;
        xPromoAnalyticsStr = xPromoAnalyticsStrDefault;
        xPromoCustomMessage = xPromoCustomMessageDefault;

		// Runs last so cached values override the defaults; onUpdatedInfo is still null here, so
		// no listener hears this first Set.
		LoadFromCache();
    }

	public static XPromo instance
    {
        get {
            if (_instance == null)
                _instance = new XPromo();
            return _instance;
        }
    }

    #endregion

    /// <summary>
    /// Missing keys do not keep current values. The URL and message become null, and the game,
    /// studio and analytics strings become empty. xPromoButtonName is never changed. A value that
    /// is not a string also becomes null through the as cast.
    /// </summary>
    public void Set(Dictionary<string, object> dict)
    {
        xPromotionURL = dict.ContainsKey("xPromotionURL") ? dict["xPromotionURL"] as string : null;

        xPromoGame = dict.ContainsKey("xPromoGame") ? dict["xPromoGame"] as string : string.Empty;
        xPromoStudio = dict.ContainsKey("xPromoStudio") ? dict["xPromoStudio"] as string : string.Empty;

        xPromoAnalyticsStr = dict.ContainsKey("xPromoAnalyticsStr") ? dict["xPromoAnalyticsStr"] as string : string.Empty;
        xPromoCustomMessage = dict.ContainsKey("xPromoCustomMessage") ? dict["xPromoCustomMessage"] as string : null;

        // The URL is used only when no cached image file exists; an existing file wins even if the
        // URL has changed.
        if (dict.ContainsKey("xPromoImageURL"))
            DownloadImage(dict["xPromoImageURL"] as string);

        if (onUpdatedInfo != null)
            onUpdatedInfo();
    }

    public static string GetParentCacheDir()
    {
        return Application.temporaryCachePath;
    }

    public string GetPath()
    {
        // Ends with a slash, so callers append the bare names file and image.
        return GetParentCacheDir() + "/xpromo/";
    }

    /// <summary>
    /// Removes the cached JSON and image files; fields already in memory keep their values.
    /// </summary>
    public void ClearCache()
    {
        string fileName = GetPath() + "file";
        if (File.Exists(fileName))
            File.Delete(fileName);

        string imageFileName = GetPath() + "image";
        if (File.Exists(imageFileName))
            File.Delete(imageFileName);

    }

    void LoadFromCache()
    {
        string fileName = GetPath() + "file";
        if (!File.Exists(fileName))
            return;
        String jsonString = File.ReadAllText(fileName);
        Set(Json.Deserialize(jsonString) as Dictionary<string, object>);
    }

    /// <summary>
    /// Writes the dictionary without applying it; the fields change only through Set.
    /// </summary>
    public void SaveToCache(Dictionary<string, object> dict)
    {
        string fileName = GetPath() + "file";
        if (File.Exists(fileName))
            File.Delete(fileName);
    
        File.WriteAllText (fileName, Json.Serialize(dict));
    }

    IEnumerator DownloadImageBackground(string url)
    {
        UnityWebRequest www = UnityWebRequest.Get(url);
        // The coroutine resumes on a later frame, once the request has completed.
        yield return www.Send();

        // On failure nothing is written and the current sprite is kept.
        if (www.isNetworkError || www.isHttpError)
            yield break;

        string imageFileName = GetPath() + "image";
        if (File.Exists (imageFileName))
            File.Delete (imageFileName);

        // The stored bytes make later DownloadImage calls read this file instead of downloading
        // again.
        File.WriteAllBytes(imageFileName, www.downloadHandler.data);

        LoadImage(www.downloadHandler.data);
    }

    public void DownloadImage(string url)
    {
        string imageFileName = GetPath() + "image";
        if (File.Exists (imageFileName))
        {
            LoadImage(File.ReadAllBytes(imageFileName));
            return;
        }

        // XPromo is not a MonoBehaviour, so the coroutine is started on Global.instance.
        Global.instance.StartCoroutine(DownloadImageBackground(url));
    }

	public void LoadImage(byte[] bytes)
    {
        // Listeners are notified again after the sprite is replaced, on top of the notification
        // from Set.
        xPromoSprite = DownloadCache.LoadSprite(bytes);

        if (onUpdatedInfo != null)
            onUpdatedInfo();
    }
}
