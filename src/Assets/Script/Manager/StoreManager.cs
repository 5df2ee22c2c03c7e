using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class StoreManager : MonoBehaviour 
{
	public static StoreManager instance;

    public const string REMOVE_ADS_IDENTIFIER = ".noads";

    public delegate void StoreProductHandler(Dictionary<string, StoreProduct> products);
    public delegate void AppReceiptHandler(IAP.AppReceipt appReceipt);
    public delegate void OperationResultHandler(bool result);
    public delegate void TransactionUpdateHandler(string productIdentifier, SKPaymentTransactionState state);

    public enum SKPaymentTransactionState
    {
        Purchasing = 0,
        Purchased = 1,
        Failed = 2,
        Restored = 3,
        Deferred = 4,
        Canceled = 5
    }

    //
    class ProductRequest
    {
        public DateTime timeout;
        public string[] productIds;
        public StoreProductHandler handler;
    }                                      
    static Queue<ProductRequest> productRequestQueue = new Queue<ProductRequest>();

    //
    static Dictionary<string, StoreProduct> cachedStoreProducts = new Dictionary<string, StoreProduct>();
	static List<string> deferredTransactions = null;

	public static Func<string[], Dictionary<string, StoreProduct>> OnFakeProductRequest;

	static Action<string> im;

	public static string GetAppStoreReceiptPath()
    {
#if UNITY_IPHONE || UNITY_IOS || UNITY_TVOS
        return Application.streamingAssetsPath + "/AppStore.storekit";
#else
        return null;
#endif
    }


    public static void Create()
    {
		if (instance != null) return;
		instance = Global.instance.gameObject.AddComponent<StoreManager>();
    }

	// messages are sent to the game object this script is attached to
    void Awake() 
	{
#if UNITY_ANDROID || UNITY_IPHONE || UNITY_IOS || UNITY_TVOS 
        // Restore previous IAP purchases
        EditorPurchases.RestorePurchases(GameData.ApplyNonConsumable);
        validAppReceiptFound = true;
#endif

        // Initialize in-app-purchase SDK
        IAB.Init();
    }

    // Returns the first key in the cached StoreProducts lookup table that matches the value.
    // If this functions returns a non-empty string, it is considered valid.
    public static string GetProductString(string iapId)
    {
        foreach(KeyValuePair<string, StoreProduct> entry in cachedStoreProducts){
            if(entry.Value.iapId == iapId){
                return entry.Key;
            }
        }
        return String.Empty;
    }

    public static event TransactionUpdateHandler TransactionUpdateEvent;

    public static StoreProduct GetCachedProductInfo(string productId, DateTime validAtTime)
    {
        if (!cachedStoreProducts.ContainsKey(productId))
            return null;

        StoreProduct product_data = cachedStoreProducts[productId];

        if (product_data.validTil.CompareTo(validAtTime) < 0)
            return null;

        return product_data;
    }

    static Dictionary<string, StoreProduct> GetCachedProductInfos(string[] product_ids)
    {
        Dictionary<string, StoreProduct> products = new Dictionary<string, StoreProduct>(product_ids.Length);

        DateTime now = DateTime.UtcNow;

        foreach(string productId in product_ids)
        {
            if (!cachedStoreProducts.ContainsKey(productId))
                return null;

            StoreProduct product = cachedStoreProducts[productId];

            if (product.validTil.CompareTo(now) < 0)
            {
                return null;
            }

            products[productId] = product;
        }
        return products;
    }


    public void ProductInfo(string productsString)
    {
        if (productRequestQueue.Count == 0)
            return;

        List<object> productsArray = Json.Deserialize(productsString) as List<object>;

        Dictionary<string, StoreProduct> products = new Dictionary<string, StoreProduct>(productsArray.Count);

        DateTime validTil = DateTime.UtcNow.AddMinutes(15);

        for(int i = 0; i < productsArray.Count; i ++)
        {
            Dictionary<string, object> json_product = productsArray[i] as Dictionary<string, object>;
            StoreProduct product = new StoreProduct();
            product.productIdentifier   = json_product["productId"] as string;
            product.localizedTitle      = json_product["title"] as string;
            product.localizedDescription= json_product["description"] as string;
            product.price               = json_product["price"] as string;
            product.priceCurrencyCode   = json_product["price_currency_code"] as string;
            product.priceAmountMicros   = Convert.ToInt64(json_product["price_amount_micros"]);
            product.validTil            = validTil;

            products[product.productIdentifier] = product;
            cachedStoreProducts[product.productIdentifier] = product;
        }

        ProductRequest request = productRequestQueue.Dequeue();
        request.handler(products);

        if (productRequestQueue.Count > 0)
            IssueNextProductRequest();
    }


    public static void FakeCacheProduct(StoreProduct product, string productID)
    {
        cachedStoreProducts[productID] = product;
    }


    IEnumerator FakeProductRequest(string[] product_ids)
    {
        yield return new WaitForSeconds(1);

        if (OnFakeProductRequest != null)
        {
            Dictionary<string, StoreProduct> products = OnFakeProductRequest(product_ids);

			// GameData.consumableCounts는 FakeProduct가 돌고 난 후
			ChannelManager.Instance.ProcessDeferredPurchases();

			Dictionary<string, StoreProduct> arrangedProducts = new Dictionary<string, StoreProduct>(product_ids.Length);
			foreach(string iapID in product_ids)
			{
				if(products.ContainsKey(iapID)){
					arrangedProducts[iapID] = products[iapID];
				}
			}

            ProductRequest request = productRequestQueue.Dequeue();
            request.handler(arrangedProducts);

            if (productRequestQueue.Count > 0)
                IssueNextProductRequest();
        }
    }

    public static void ExportProductsForGooglePlay()
    {
        Dictionary<string, StoreProduct> products = OnFakeProductRequest(new string[]{});

        StoreProduct[] products2 = new StoreProduct[products.Count];
        products.Values.CopyTo(products2, 0);

        List<string> items = new List<string>(0);
        StringBuilder builder = new StringBuilder();

        builder.AppendLine("Product ID,Published State,Purchase Type,Auto Translate,Locale; Title; Description,Auto Fill Prices,Price,Pricing Template ID");

        for (int i = 0; i < products2.Length; i++)
        {
            StoreProduct product = products2[i];
            items.Clear();
            items.Add(product.productIdentifier);
            items.Add("published");
            items.Add("managed_by_android");
            items.Add("false");
            items.Add("en_US; " + product.localizedTitle + "; " + (String.IsNullOrEmpty(product.localizedDescription) ? product.localizedTitle : product.localizedDescription));
            items[items.Count-1] = items[items.Count-1].Replace(",", String.Empty);
            items.Add("false");
            items.Add("USD; " + (product.priceAmountMicros * 10000).ToString());
            builder.AppendLine(String.Join(",", items.ToArray()) + ",");
        }

        string s = Application.persistentDataPath + "/GooglePlayIAP.csv";
        File.WriteAllText(s, builder.ToString());
    }

    static void IssueNextProductRequest()
    {
        ProductRequest topRequest = productRequestQueue.Peek();

        Dictionary<string, StoreProduct> products = GetCachedProductInfos(topRequest.productIds);

        if (products != null)
        {
            topRequest.handler(products);
            productRequestQueue.Dequeue();

            if (productRequestQueue.Count > 0)
                IssueNextProductRequest();

            return;
        }
        instance.StartCoroutine(instance.FakeProductRequest(topRequest.productIds));
    }

    public static void GetStoreProducts(string[] product_ids, StoreProductHandler handler) 
	{
		// releaes oldest queue if timeout is up
        if (productRequestQueue.Count > 0 && productRequestQueue.Peek().timeout.CompareTo(DateTime.UtcNow) <= 0)
        {
            while(productRequestQueue.Count > 0)
            {
                productRequestQueue.Dequeue().handler(new Dictionary<string, StoreProduct>());
            }
        }
        
        ProductRequest request = new ProductRequest();
        request.timeout     = DateTime.UtcNow.AddMinutes(1);// wait until timed-out.
        request.productIds  = product_ids;
        request.handler     = handler;

        productRequestQueue.Enqueue(request);

		// If there is no previous request, then process requests
		if(productRequestQueue.Count == 1)
        	IssueNextProductRequest();
    }

    public static bool IsAnyTransactionDeferred()
    {
        return deferredTransactions != null && deferredTransactions.Count > 0;
    }

    public static bool IsTransactionDeferred(string product)
    {
        return deferredTransactions != null && deferredTransactions.Contains(product);
    }

    static void AddDeferredTransaction(string product)
    {
        if (deferredTransactions == null)
            deferredTransactions = new List<string>(1);

        if (!deferredTransactions.Contains(product))
            deferredTransactions.Add(product);
    }

    static void RemoveDeferredTransaction(string product)
    {
        if (deferredTransactions == null || !deferredTransactions.Contains(product))
            return;

        deferredTransactions.Remove(product);

        if (deferredTransactions.Count == 0)
            deferredTransactions = null;
    }

	IEnumerator FakePurchaseFlow(string productStr)
	{
		yield return new WaitForEndOfFrame();
		TransactionUpdate(productStr + "," + 0);
		yield return new WaitForSeconds(3);
		TransactionUpdate(productStr + "," + 1 + ",0");
	}

    public static void RequestProductPayment(string productStr) 
	{
        string productIdentifier = cachedStoreProducts[productStr].iapId;

        ChannelManager.Instance.Pay(productStr, productIdentifier);
	}

    public static void requestOwnProp(string productStr) {
        instance.StartCoroutine(instance.FakePurchaseFlow(productStr));
    }


	public void TransactionUpdate(string transaction)
	{
        string[] parse = transaction.Split(new char[]{','});

        string productIdentifier = parse[0];
        SKPaymentTransactionState state = (SKPaymentTransactionState)int.Parse(parse[1]);

        string transactionIdentifier = null;
        if (state == SKPaymentTransactionState.Purchased || state == SKPaymentTransactionState.Restored)
        {
            transactionIdentifier = parse[2];
        }

        if (state == SKPaymentTransactionState.Purchased || state == SKPaymentTransactionState.Restored)
        {
            ValidatePurchase(productIdentifier, state == SKPaymentTransactionState.Purchased,
                (bool valid)=>
                {
                    if (valid)
                        OnTransactionStateHandled(productIdentifier, state, transactionIdentifier);

                    if (!valid)
                    {
                        SendTransactionUpdateEvent(productIdentifier, SKPaymentTransactionState.Failed);
                        string evMsg = state == SKPaymentTransactionState.Purchased ? "Purchased" : "Restored";
                        Analytics.IAPEvent(evMsg + "_Invalid", productIdentifier);
                    }
                }
            );
        }
        else
        {
            OnTransactionStateHandled(productIdentifier, state, transactionIdentifier);
        }
    }



    public static void SendTransactionUpdateEvent(string productIdentifier, SKPaymentTransactionState state)
    {
        EditorPurchases.OnTransactionUpdate(productIdentifier, state);

        if (TransactionUpdateEvent != null)
            TransactionUpdateEvent(productIdentifier, state);
    }

    static void OnTransactionStateHandled(string productIdentifier, SKPaymentTransactionState state, string transactionIdentifier)
    {
        if (state == SKPaymentTransactionState.Purchased)
        {
            if (GameData.IsConsumable(productIdentifier))
                GameData.ApplyConsumable(productIdentifier, 1);
            else
                GameData.ApplyNonConsumable(productIdentifier);

            // Remove previsouly recorded deferred transaction
            RemoveDeferredTransaction(productIdentifier);
        }
        else if (state == SKPaymentTransactionState.Restored)
        {
            GameData.ApplyNonConsumable(productIdentifier);

            // Remove previsouly recorded deferred transaction
            RemoveDeferredTransaction(productIdentifier);
        }
        else if (state == SKPaymentTransactionState.Failed)
        {
            // Remove previsouly recorded deferred transaction
            RemoveDeferredTransaction(productIdentifier);
        }
        else if (state == SKPaymentTransactionState.Deferred)
        {
            AddDeferredTransaction(productIdentifier);
        }

        SendTransactionUpdateEvent(productIdentifier, state);

        if(state != SKPaymentTransactionState.Purchasing)
            Analytics.IAPEvent(state.ToString(), productIdentifier);
    }


    static void ValidatePurchase(string productIdentifier, bool report, OperationResultHandler resultHandler)
    {
        resultHandler(true);
    }

    static bool IsValidPurchase(IAP.AppReceipt appReceipt, string productIdentifier)
    {
        if (appReceipt == null)
            return false;        

        foreach (IAP.InAppPurchaseReceipt purchase in appReceipt.in_app)
        {
            if (purchase.product_id.Equals(productIdentifier))
                return true;
        }
        return false;
    }

    public static bool validAppReceiptFound
    {
        get;
        private set;
    }

    static event AppReceiptHandler onReceiptRefreshed;

    void OnReceiptRefreshed(string result)
    {
        if (onReceiptRefreshed == null)
            return;

        AppReceiptHandler handler = onReceiptRefreshed;
        onReceiptRefreshed = null;

        bool valid = result.Equals("true"); 

        if(valid)
            LoadAppReceipt(handler);
        else
            handler(null);
    }

    static bool appReceiptRefreshEnabled = false;
    
    /// <summary>
    /// Only called on AppStore.
    /// Enable the refresh request of the app receipt.
    /// </summary>
    public static void EnableAppReceiptRefresh()
    {
        if (appReceiptRefreshEnabled)
            return;
        appReceiptRefreshEnabled = true;

        if (onReceiptRefreshed == null)
            return;
        instance.OnReceiptRefreshed("false");
    }

    public static void RefreshReceipt(AppReceiptHandler handler)
    {
        onReceiptRefreshed += handler;

        if (!appReceiptRefreshEnabled)
            return;

        handler(null);
    }

    public static void LoadAppReceipt(AppReceiptHandler handler)
    {
        string app_receipt_path = GetAppStoreReceiptPath();

        if (app_receipt_path != null)
        {
            IAP.AppReceipt appReceipt = IAP.LoadReceiptFile(app_receipt_path);
            
            if (appReceipt != null)
            {
                validAppReceiptFound = true;
                handler(appReceipt);
                return;
            }
        }
        handler(null);
    }

    static void ApplyNonConsumablePurchases(IAP.AppReceipt appReceipt)
    {
        if (appReceipt == null || appReceipt.in_app == null)
            return;

        foreach (IAP.InAppPurchaseReceipt purchase in appReceipt.in_app)
        {
            GameData.ApplyNonConsumable(purchase.product_id);
        }

    }

    public static void RestorePurchases(OperationResultHandler resultHandler)
    {
		resultHandler(true);
    }

    // Only used on Android and UWA-WP
    public static void ApplyPurchase(string productId, string purchaseToken)
    {
        if (GameData.IsConsumable(productId))
        {
            GameData.ApplyConsumable(productId, 1);
            IAB.ConsumePurchase(purchaseToken);
        }
        else
        {
            GameData.ApplyNonConsumable(productId);
        }
    }


    public void PurchaseInfo(string jsonObject)
    {
        Dictionary<string, object> Obj = Json.Deserialize(jsonObject) as Dictionary<string, object>;
        string productId = Obj["productId"] as string;
        string purchaseToken = Obj["purchaseToken"] as string;
        int purchaseState = Convert.ToInt32(Obj["purchaseState"]);

        if (purchaseState == 0)
            ApplyPurchase(productId, purchaseToken);
    }


    public void OnActivityResult(string jsonObject)
    {
        IAB.OnActivityResult(jsonObject);
    }
}
