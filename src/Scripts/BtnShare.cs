/*
 * Builds a NativeShare request, sets its file, subject, target, text and title, and then calls
 * Share.
 */
using UnityEngine;

public class BtnShare : MonoBehaviour {
    public void ButtonShareClicked()
    {

        NativeShare nativeShare = new NativeShare();
        nativeShare.AddFile("");
        nativeShare.SetSubject("");
        nativeShare.SetTarget("");
        nativeShare.SetText("");
        nativeShare.SetTitle("");
        nativeShare.Share();

    }
}
