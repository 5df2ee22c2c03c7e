using UnityEngine;
using UnityEngine.UI;

// Asks whether to leave the game; confirming exits to the home screen.
public class QuitGameDialog : PopupDialog
{
    new void Awake()
    {
        base.Awake();
        Button button = transform.Find("Dialog/Options/Confirm").GetComponent<Button>();
        button.onClick.AddListener(Global.AndroidQuit);
    }
}
