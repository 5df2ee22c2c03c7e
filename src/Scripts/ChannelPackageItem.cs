/*
 * Represents a pack list entry that shows an icon and a text; a click records the pack key and
 * loads the vehicle selection scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChannelPackageItem : MonoBehaviour
{
    public Text Text;
    public Image Icon;
    public Button Button;
    
    public void Init(Sprite icon, string text,string name)
    {
        this.Icon.sprite = icon;
        this.Text.text = text;
        // The listener captures the name; each call to Init adds another listener.
        this.Button.onClick.AddListener(delegate () { this.OnButtonClicked(name); });
    }

    private void OnButtonClicked(string name)
    {
        ChannelManager.Instance.CurrentPackId = name;
        GameManager.instance.LoadVehicleSelectionScene();
    }
}
