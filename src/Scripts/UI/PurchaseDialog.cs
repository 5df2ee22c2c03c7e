using System;
using UnityEngine;
using UnityEngine.UI;

// Asks how to buy an item: with coins (its cost) or in the store (its price); answers with a Result.
public class PurchaseDialog : PopupDialog
{
    public enum Result
    {
        Cancel = 0,
        PurchaseCoins = 1,
        PurchaseIAP = 2
    }

    Text nameText;
    Button coinsButton;
    Text coinsText;
    Button iapButton;
    Text iapText;

    // the options answer by name, not by their place under Dialog/Options
    new void Awake()
    {
        Transform options = transform.Find("Dialog/Options");
        nameText = transform.Find("Dialog/Name").GetComponent<Text>();

        coinsButton = options.Find("Coins").GetComponent<Button>();
        coinsText = coinsButton.GetComponentInChildren<Text>(true);
        coinsButton.onClick.AddListener(() => DismissWithResult((int)Result.PurchaseCoins));

        iapButton = options.Find("IAP").GetComponent<Button>();
        iapText = iapButton.GetComponentInChildren<Text>(true);
        iapButton.onClick.AddListener(() => DismissWithResult((int)Result.PurchaseIAP));

        options.Find("Cancel").GetComponent<Button>().onClick.AddListener(() => DismissWithResult((int)Result.Cancel));
    }

    public void Show(bool coins, bool iap, int cost, string price, string name, Action<int> result)
    {
        Show(result);

        nameText.text = name;
        coinsButton.gameObject.SetActive(coins);
        coinsText.text = cost.ToString();
        iapButton.gameObject.SetActive(iap);
        iapText.text = price;
    }
}
