/*
 * Gives the game's analytics calls a target in which every method has an empty body, so each call
 * returns at once and records nothing.
 */
using System;

public static class Analytics
{
	public static void Flush () { }
	public static void LogException (Exception exception, bool isFatal) { }

	/// <summary>
	/// Advertising, purchase, selection, social, game-flow, prize and banner events all follow this
	/// pattern: they take the event details as parameters and ignore them.
	/// </summary>
	public static void AdvertisingEvent (string zone, string result) { }
	public static void RewardAdSuccess () { }
	public static void InterstitialAdSuccess () { }
	
	public static void IAPEvent (string action, string product) { }
	public static void CoinsForProductEvent (string action, string product) { }
	/// <summary>
	/// Transaction takes the full receipt and signature, yet discards them like the rest.
	/// </summary>
	public static void Transaction (string productId, decimal amount, string currency, string receiptPurchaseData, string signature) { }
	
	public static void VehicleSelected (int index) { }
	public static void CostumeSelected (int index) { }
	
	public static void SocialEvent (string network, string action) { }
	
	public static void GameOver (float travelled, bool bGhostRun = false) { }
    public static void GameQuit(bool bGhostRun = false) { }
    public static void GameReplay () { }

    public static void PresentCollected (int value) { }
    public static void PrizeAwarded (int index, bool wasAvailable) { }
    public static void PrizeCostumeAwarded (int index, bool wasAvailable) { }
    /// <summary>
    /// Default parameter values let callers omit the trailing flags; the values go unused since the
    /// bodies are empty.
    /// </summary>
    public static void FreeTrial (int index, bool accepted, bool adSupported = false) { }
    public static void xPromoResponded(bool accepted, string GameNameStr) { }

    //Banner events
    public static void DraranorScreenBanner(string bannerName, bool accepted = true) { }
    public static void GameOverBanner(string bannerName, bool accepted = true) { }
    public static void NotificationOffer(string bannerName, bool accepted = true) { }

    public static void SharedReplay(bool stored) { }
    public static void ReplayChallenge(bool accepted, bool challenged = false) { }
}
