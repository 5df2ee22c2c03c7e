using System;
using UnityEngine;

// The packs on offer: which pack holds an item, and opening a pack on the pack screen.
public class AllPacksScreen : MonoBehaviour
{
    public static event Action<string> onPackDeeplink;

    static bool deeplinkRegistered;

    // failybrakes://pack/<packID> opens the pack: the registry takes each command once
    void Awake()
    {
        if (deeplinkRegistered)
            return;
        deeplinkRegistered = true;
        DeepLinks.RegisterDeeplinkHandler("pack", (path, args) =>
        {
            if (onPackDeeplink != null)
                onPackDeeplink(path);
        });
    }

    // the pack picked in the channel's pack list before the scene was loaded
    void Start()
    {
        if (string.IsNullOrEmpty(ChannelManager.Instance.CurrentPackId))
            return;
        GoToPack(ChannelManager.Instance.CurrentPackId);
        ChannelManager.Instance.CurrentPackId = null;
    }

    // the most items any pack holds: the pack screen makes that many item tabs
    public int largestPack
    {
        get
        {
            int largest = 0;
            foreach (string packID in PurchasePacks.GetPackIDs())
                largest = Mathf.Max(largest, PurchasePacks.GetPackFromPackProductID(packID).productIDs.Length);
            return largest;
        }
    }

    public void GoToPack(string packID)
    {
        PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(packID);
        if (pack == null)
            return;

        PackScreen packScreen = transform.parent.GetComponentInChildren<PackScreen>(true);
        packScreen.gameObject.SetActive(true);
        packScreen.Show(pack);
    }

    // the pack on offer that holds the item, or null
    public string GetPackID(string itemID)
    {
        foreach (PurchasePacks.Package package in PurchasePacks.instance.Packages)
        {
            if (Array.IndexOf(PurchasePacks.GetPackFromPackProductID(package.KEY).productIDs, itemID) >= 0)
                return package.KEY;
        }
        return null;
    }

    public string GetPackName(string packID)
    {
        return PurchasePacks.GetPackFromPackProductID(packID).title;
    }
}
