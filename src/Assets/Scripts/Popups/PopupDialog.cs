using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupDialog : MonoBehaviour {
    // the result a dismissal without a choice hands on
    const int ABORTED = -1;

    private Action<int> onResult;

    protected void Awake(){
        // each option under Dialog/Options answers with its index
        Transform options = transform.Find("Dialog/Options");
        if(options == null) return;
        for(int i = 0; i < options.childCount; i++){
            Button button = options.GetChild(i).GetComponent<Button>();
            if(button == null) continue;
            int index = i;
            button.onClick.AddListener(() => DismissWithResult(index));
        }
    }

    protected void Update(){
        // back button closes the popup without a choice
        if(Input.GetKeyDown(KeyCode.Escape))
            Dismiss();
    }

    public void Show(){
        Show(null);
    }

    public void Show(Action<int> result){
        onResult = result;
        gameObject.SetActive(true);
    }

    public void Dismiss(){
        DismissWithResult(ABORTED);
    }

    public void DismissWithResult(int result){
        if(!gameObject.activeSelf) return;
        gameObject.SetActive(false);
        Action<int> callback = onResult;
        onResult = null;
        if(callback != null)
            callback(result);
    }
}
