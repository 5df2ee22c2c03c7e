using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeScreen : MonoBehaviour
{
    public static ChallengeScreen instance;
    static DownloadCache replayFilesCache = null;

    // Replay Data
    BrakesReplay replay;
    string dataURL;
    string replay_id;

    static bool bActive;
    static Action<ChallengeScreen> onLoad;

    // UI
    Image vehicleRender;
    Image costumeRender;
    Text vehicleName;
    Text costumeName;
    Text distanceText;
    Text themeText;
    Image themeIcon;

    // Popups
    DynamicDialog dynamicDialog;
    PopupDialog popup;
    PopupDialog feedback;
    Text feedbackText;
    CanvasGroup cg;

    // ---------------------------------------------- INTERFACE

    T Get<T>(Transform root, string path)
    {
        return root.Find(path).GetComponent<T>();
    }

    void SetButton(Transform root, string path, UnityEngine.Events.UnityAction action)
    {
        Get<Button>(root, path).onClick.AddListener(action);
    }

    // ---------------------------------------------- ENGINE

    void Awake()
    {
        instance = this;

        popup = Get<PopupDialog>(transform, "Root");
        feedback = Get<PopupDialog>(transform, "Feedback");
        feedbackText = Get<Text>(feedback.transform, "Dialog/Text");

        Transform dialog = transform.Find("Root/Dialog");
        vehicleRender = Get<Image>(dialog, "Equipped/Vehicle/Image");
        vehicleName = Get<Text>(dialog, "Equipped/Vehicle/Text");
        costumeRender = Get<Image>(dialog, "Equipped/Costume/Image");
        costumeName = Get<Text>(dialog, "Equipped/Costume/Text");
        distanceText = Get<Text>(dialog, "Info/Distance/Text");
        themeText = Get<Text>(dialog, "Info/Theme/Text");
        themeIcon = Get<Image>(dialog, "Info/Theme/Image");

        dynamicDialog = new DynamicDialog(transform.parent.Find("DynamicDialog"));
        if (replayFilesCache == null)
        {
            replayFilesCache = new DownloadCache("replays", false, 10, false);
        }
    }

    public bool active
    {
        get
        {
            return popup.gameObject.activeSelf || feedback.gameObject.activeSelf;
        }
    }

    void OnEnable()
    {
        bActive = true;
        PendDeeplinkCheck();
    }

    void OnDisable()
    {
        bActive = false;
        Clear();
    }

    void SetLoaded()
    {
        feedback.Dismiss();

        // Vehicle
        VehicleInfo vehicle = VehicleInfoSet.instance.GetVehicle(replay.vehicleID);
        vehicleRender.sprite = ItemPreviewSystem.instance.RenderSprite(ItemPreviewSystem.ItemType.Vehicle, vehicle.index);
        vehicleName.text = vehicle.getVehicleName();

        // Costume
        CostumeItemInfo costume = CostumeInfoSet.instance.GetCostume(replay.costumeID);
        ItemPreviewSystem.ItemType type = (replay.driverID == 0) ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;
        costumeRender.sprite = ItemPreviewSystem.instance.RenderSprite(type, costume.index);
        costumeName.text = costume.label;

        // Info
        distanceText.text = String.Format("{0:00}m", replay.distance);

        // Theme
        ThemeInfo theme = ThemeInfoSet.instance.data[replay.themeID];
        themeText.text = Translation.Get(theme.themeUIname);
        themeIcon.sprite = theme.themeIcon;

        popup.Show(ResolveChallenge);
    }

    void SetLoading()
    {
        feedback.Show();
    }

    void SetLoadingFeedback(string text)
    {
        feedbackText.text = text;
    }

    void ResolveChallenge(int result)
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        if (result == 0)
        {
            // Decline
            return;
        }

        DownloadFullReplay(() =>
        {
            if (result == 1)
            {
                // Watch and Then Challenge
                BrakesReplayManager.ViewThisReplayNext(replay);
                Analytics.ReplayChallenge(true);
            }
            else if (result == 2)
            {
                // Challenge
                BrakesReplayManager.ChallengeThisReplayNext(replay);
                Analytics.ReplayChallenge(true, true);
            }

            GoToGame();
        }
        );

    }

    void UpdateState()
    {
    }

    void DismissAll()
    {
        popup.Dismiss();
        feedback.Dismiss();
        Clear();
    }

    public static void GenerateAndShareLink(string linkURL, string subject, string messageFormat, Transform tform, string imagepath = "")
    {
        string sharemessage = String.Format(messageFormat, linkURL);

        using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.intent.action.SEND"))
        {
            intentObject.Call<AndroidJavaObject>("addFlags", new object[] { 0x00080000 }).Dispose();

            // Choose what type of share to use.
            if (!string.IsNullOrEmpty(imagepath))
            {
                AndroidJavaObject fileObject;
                using (AndroidJavaClass fileClass = new AndroidJavaClass("android.net.Uri"))
                {
                    fileObject = fileClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagepath);
                }
                // Sharing image file. See https://developer.android.com/reference/android/content/Intent.html
                intentObject.Call<AndroidJavaObject>("addFlags", new object[] { 0x00080000 }).Dispose();
                intentObject.Call<AndroidJavaObject>("setType", "image/jpeg").Dispose();
                intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.STREAM", fileObject).Dispose();
            }
            else
            {
                // Sharing text.
                intentObject.Call<AndroidJavaObject>("setType", "text/plain").Dispose();
            }

            intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.SUBJECT", subject).Dispose();
            intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", sharemessage).Dispose();

            AndroidJavaObject jChooser = intentObject.CallStatic<AndroidJavaObject>("createChooser", intentObject, null);

            android.app.Activity.current.startActivity(jChooser);
        }
    }

    // ---------------------------------------------- SHARED LINK LOGIC

    void FetchReplayMetaThenShowInfo(string id)
    {
        EnableInteraction(false);

        // Download Data for replay about to be selected.
        SetLoading();
        SetLoadingFeedback(Translation.Get("onlinereplays.gettingmeta"));
        replay_id = id;
        DraranorHttp.Request("GET", Resources.Load<TextAsset>(Global.ResourceRoot + "/ReplayServer").text.Trim() + id, (byte[])null, null).onResponse = http =>
        {
            Dictionary<string, object> metaData = http.text != null ? MiniJSON.Json.Deserialize(http.text) as Dictionary<string, object> : null;
            if (http.errorMessage != null || metaData == null)
            {
                OnReplayDataFetch(null);
                return;
            }
            ReplayMetaData meta = new ReplayMetaData();
            meta.ParseMeta(metaData);
            dataURL = meta.dataURL;
            replayFilesCache.FetchBytes(replay_id, dataURL, OnReplayDataFetch);
        };
    }

    void OnReplayDataFetch(byte[] data)
    {
        if (data == null)
        {
            ShowErrorMsg(BaseReplay.Error.Unknown);
            Clear();
        }
        else
        {
            replay = new BrakesReplay();
            if (replay.LoadDataFromMemory(data, true))
            {
                SetLoaded();
                UpdateState();
            }
            else
            {
                ShowErrorMsg(replay.GetError());
                DismissAll();
            }
        }

        EnableInteraction(true);
    }

    public static void GoToStore()
    {
        string url = string.Empty;

        #if UNITY_ANDROID
            url = "https://play.google.com/store/apps/details?id=com.melrerix.failybrakes";
        #else
            url = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
        #endif

        if (!string.IsNullOrEmpty(url))
            Application.OpenURL(url);
    }
    void ShowErrorMsg(BaseReplay.Error error)
    {
        switch (error)
        {
            case BaseReplay.Error.None:
            case BaseReplay.Error.Unknown:
                {
                    dynamicDialog.Show("Error", Translation.Get("onlinereplays.Unknown"), null, false, (result) =>
                    {
                        DismissAll();
                    }, Translation.Get("popup.okay"));
                }
                break;
            case BaseReplay.Error.RulesHashError:
                {
                    dynamicDialog.Show("Error", Translation.Get("onlinereplays.RulesHashError"), (result) =>
                    {
                        if (result == 0)
                        {
                            GoToStore();
                        }
                        else
                        {
                            DismissAll();
                        }
                    }, Translation.Get("onlinereplays.update"), Translation.Get("popup.cancel"));
                }
                break;
            case BaseReplay.Error.NewerVersion:
                {
                    dynamicDialog.Show("Error", Translation.Get("onlinereplays.NewerVersion"), (result) =>
                    {
                        if (result == 0)
                        {
                            GoToStore();
                        }
                        else
                        {
                            DismissAll();
                        }
                    }, Translation.Get("onlinereplays.update"), Translation.Get("popup.cancel"));
                }
                break;
            case BaseReplay.Error.OlderVersion:
                {
                    dynamicDialog.Show("Error", Translation.Get("onlinereplays.OlderVersion"), (result) =>
                    {
                        DismissAll();
                    }, Translation.Get("popup.okay"));
                }
                break;
            case BaseReplay.Error.WrongVersion:
                {
                    dynamicDialog.Show("Error", Translation.Get("onlinereplays.versionmajorwrong"), (result) =>
                    {
                        DismissAll();
                    }, Translation.Get("popup.okay"));
                }
                break;
        }
    }

    void DownloadFullReplay(System.Action OnComplete)
    {
        EnableInteraction(false);

        // Download Data for replay about to be selected.
        SetLoading();
        SetLoadingFeedback(Translation.Get("onlinereplays.gettingfile"));

        replayFilesCache.FetchBytes(replay_id, dataURL, replayData =>
        {
            if (replayData == null)
            {
                ShowErrorMsg(BaseReplay.Error.Unknown);
                Clear();
            }
            else
            {
                replay = new BrakesReplay();
                if (replay.LoadDataFromMemory(replayData))
                {
                    replay.WasDownloaded = true;
                    OnComplete();
                }
                else
                {
                    ShowErrorMsg(replay.GetError());
                    Clear();
                }
            }

            EnableInteraction(true);
        });
    }

    void Clear()
    {
        dataURL = null;
        replay_id = null;
        replay = null;
    }

    void GoToGame()
    {
        Fader.instance.FadeOut(0.5f, false, () =>
        {
            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            StartScreen.quickRestart = true;
            GameManager.instance.Restart(false, true);
            DismissAll();
            Fader.instance.FadeIn(0.5f, false);
        });
    }

    public static void RegisterDeeplinkHandlers()
    {
        DeepLinks.RegisterDeeplinkHandler("replay", (path, args) =>
        {
            onLoad = (screen) =>
            {
                screen.FetchReplayMetaThenShowInfo(path);
            };

            if (bActive)
                instance.PendDeeplinkCheck();
        });
    }

    void PendDeeplinkCheck()
    {
        if (object.ReferenceEquals(null, ChallengeScreen.onLoad)) return;

        ChallengeScreen.onLoad(this);
        ChallengeScreen.onLoad = null;
    }

    void EnableInteraction(bool on)
    {
        if (!cg)
        {
            cg = GetComponent<CanvasGroup>();
        }

        cg.interactable = on;
    }

}
