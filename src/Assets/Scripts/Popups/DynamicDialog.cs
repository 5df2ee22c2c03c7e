/*
 * Drives a popup prefab whose "Dialog" child holds a header, a text-and-image content area and a
 * row of option buttons. The constructor looks up and caches those parts once, and each Show call
 * fills them and shows one button per option string. Show then hands the result callback to the
 * PopupDialog component, and Dismiss drives that same callback with -1. The overload taking a
 * DraranorMessages.Popup translates its labels, wraps its actions into that callback and loads an
 * icon by URL when one is given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class DynamicDialog {
    protected PopupDialog popupDialog;
    private Text messageText;
    private Text headerTxt;
    private ImageField messageImg;
    private GameObject headerObj;
    /// <summary>
    /// Button objects and their label texts share indices, in the same order as the children under
    /// "Options".
    /// </summary>
    private GameObject[] buttonObjs;
    private Text[] buttonTxts;

    public DynamicDialog(Transform xForm){
        this.popupDialog = xForm.GetComponent<PopupDialog>();

        Transform dialog = popupDialog.transform.Find("Dialog");
        this.headerObj = dialog.Find("Header").gameObject;
        this.headerTxt = headerObj.GetComponentInChildren<Text>(true);
        this.messageText = dialog.Find("Content/Text").GetComponent<Text>();
        this.messageImg = new ImageField(dialog.Find("Content/ImageField"));
        Transform options = dialog.Find("Options");

        this.buttonObjs = new GameObject[options.childCount];
        this.buttonTxts = new Text[options.childCount];
        for(int i=0; i < options.childCount; i++){
            buttonObjs[i] = options.GetChild(i).gameObject;
            buttonTxts[i] = buttonObjs[i].GetComponentInChildren<Text>(true);
        }
    }

    public bool active {
        get { return popupDialog.gameObject.activeSelf; }
    }

    /// <summary>
    /// Option i labels button i, and buttons past options.Length are hidden. Options past the
    /// number of buttons get no button. With three buttons and two options, the third button is
    /// hidden.
    /// </summary>
    public void Show(string header, string message, Sprite image, bool sdf, Action<int> result, params string[] options){
        // A null or empty header hides the whole header row rather than showing an empty bar.
        headerObj.SetActive(!string.IsNullOrEmpty(header));
        headerTxt.text = header;
        messageText.text = message;
        messageImg.Set(image, sdf);
        for(int i = 0; i < buttonObjs.Length; i++) {
            if(i < options.Length)
                buttonTxts[i].text = options[i];
            buttonObjs[i].SetActive(i < options.Length);
        }
        popupDialog.Show(result);
    }

    public void Show(string header, string message, Action<int> result, params string[] options){
        Show(header, message, null, false, result, options);
    }

    public void Show(DraranorMessages.Popup popup){
        string header = popup.GetHead();
        string message = popup.GetBody();
        if(!string.IsNullOrEmpty(popup.icon.url)){

            DraranorMessages.imageCache.FetchSprite(popup.icon.url, (Sprite sprite) => {
                // after callback, if parent has been destroyed, return.
                if(this == null) return;

                messageImg.Set(sprite, popup.icon.sdf);
            });

        } else {
            messageImg.Set(null, false);
        }
        // A non-negative result runs the matching button action when one exists, and otherwise
        // onAbort runs, so the -1 from Dismiss counts as an abort. onClose runs afterwards in
        // every case.
        Action<int> result = (int res) => {
            if(res > -1 && popup.buttonActions != null && popup.buttonActions[res] != null){
                popup.buttonActions[res]();
            } else if(popup.onAbort != null){
                popup.onAbort();
            }
            if(popup.onClose != null)
                popup.onClose();
        };
        // Each label is passed through Translation.Str before it becomes button text.
        string[] texts = Array.ConvertAll(popup.buttonLabels, l => Translation.Str(l));
        Show(header, message, null, popup.icon.sdf, result, texts);
    }

    public void Dismiss(){
        popupDialog.DismissWithResult(-1);
    }

    /// <summary>
    /// Holds two Image components for the same slot, one plain and one for SDF sprites. Set enables
    /// exactly one of them and gives both the sprite, and a null sprite hides the whole field.
    /// </summary>
    private struct ImageField {
        GameObject obj;
        Image img;
        Image sdf;
        public ImageField(Transform root){
            this.img = root.Find("Image").GetComponent<Image>();
            this.sdf = root.Find("SDF").GetComponent<Image>();
            this.obj = root.gameObject;
        }
        public void Set(Sprite sprite, bool isSdf){
            if(sprite == null){
                obj.SetActive(false);
                return;
            }
            img.enabled = !isSdf;
            sdf.enabled = isSdf;

            sdf.sprite = img.sprite = sprite;
            obj.SetActive(true);
        }
    }
}
