/*
 * Keeps a local JSON array of purchased non-consumable product identifiers in the persistent data
 * folder. OnTransactionUpdate appends to it, and RestorePurchases replays each entry to a handler,
 * so both must agree on the path and the list format.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class EditorPurchases {
    public static void RestorePurchases(System.Action<string> handler)
    {
        string path = Application.persistentDataPath + "/purchases.json";
        if (System.IO.File.Exists(path))
        {
            List<object> purchases = Json.Deserialize(System.IO.File.ReadAllText(path)) as List<object>;

            for (int i = 0; i < purchases.Count; i++)
            {
                // Entries are cast with as, so a non-string entry reaches the handler as null.
                handler(purchases[i] as string);
            }
        }
    }

	public static void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state) {
		// Only the Purchased state records anything; every other state is ignored.
		if (state == StoreManager.SKPaymentTransactionState.Purchased) {
            if (GameData.IsConsumable(productIdentifier))
            {
                // Consumables return before being written, so they are never restored.
                return;
            }

		    if (productIdentifier.Equals("brakes.removeads"))
            {
		        // The ad-removal flag is saved through GameData before the file is touched.
		        GameData.adsRemoved = true;
                GameData.Save();
		    }

            string path = Application.persistentDataPath + "/purchases.json";

		    List<object> purchases = null;

            if (System.IO.File.Exists(path))
            {
                purchases = Json.Deserialize(System.IO.File.ReadAllText(path)) as List<object>;
            }
            else {
                purchases = new List<object>(1);
            }

            // Nothing checks for duplicates, so a repeated purchase appends the identifier again.
            purchases.Add(productIdentifier);

            // The whole list is reserialized and overwrites the file.
            System.IO.File.WriteAllText(path, Json.Serialize(purchases));
        }
    }
}
