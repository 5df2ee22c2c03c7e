using UnityEngine;
using System;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;
using MiniJSON;
using android.os;
using android.content;
using android.app;
using UnityEngine.Networking;

public static class IAB
{
#if UNITY_ANDROID

	public const int BILLING_RESPONSE_RESULT_OK = 0;
	public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
	public const int BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 3;
	public const int BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 4;
	public const int BILLING_RESPONSE_RESULT_DEVELOPER_ERROR = 5;
	public const int BILLING_RESPONSE_RESULT_ERROR = 6;
	public const int BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 7;
	public const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

	static AndroidJavaClass unityPlayer = null;

	const int BIND_AUTO_CREATE = 0x0001;
	const int BILLING_API_VERSION = 3;

	static AndroidJavaObject activity;
	static string packageName;
	static ServiceConnection billingServiceConnection;

	static InAppBillingService service;
	internal static byte[] detail;

	static int paymentRequestCode;
	static string paymentRequestProduct;

	internal static void UnitySendMessage (string gameObjectName, string methodName, string message)
	{
		unityPlayer.CallStatic ("UnitySendMessage", gameObjectName, methodName, message);
	}

	public static void Init ()
	{
		var waiter = Global.CreateWaiter (() =>
		{
			GetPurchases ();
		});

		unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
		packageName = activity.Call<string> ("getPackageName");

		billingServiceConnection = new ServiceConnection ();
		billingServiceConnection.onDisconnected += () =>
		{
			lock (billingServiceConnection)
			{
				service = null;
			}
		};
		billingServiceConnection.onConnected += (binder) =>
		{
			lock (billingServiceConnection)
			{
				service = new InAppBillingService (binder);
				int result = service.isBillingSupported (3, packageName, "inapp");
				bool isBillingSupported = (result == BILLING_RESPONSE_RESULT_OK);

				Global.ReleaseWaiter (waiter);
				waiter = null;
			}
		};

		var serviceIntent = new AndroidJavaObject ("android.content.Intent", "com.android.vending.billing.InAppBillingService.BIND");
		serviceIntent.Call<AndroidJavaObject> ("setPackage", "com.android.vending");

		var packageManager = activity.Call<AndroidJavaObject> ("getPackageManager");
		AndroidJavaObject resolveInfoList = null;
		try
		{
			resolveInfoList = packageManager.Call<AndroidJavaObject> ("queryIntentServices", serviceIntent, 0);
		}
		catch {}
		if (resolveInfoList != null && !resolveInfoList.Call<bool> ("isEmpty"))
		{
			var binding = activity.Call<bool> ("bindService", serviceIntent, billingServiceConnection, BIND_AUTO_CREATE);
		}
		else
		{
		}
	}

	public static void CheckLicense ()
	{
		var licensingServiceConnection = new ServiceConnection ();
		LicensingService service = null;

		licensingServiceConnection.onDisconnected += () =>
		{
			service = null;
		};
		licensingServiceConnection.onConnected += (binder) =>
		{
			service = new LicensingService (binder);
			long nonce = 0;
			byte[] rand = new byte[8];
			System.Security.Cryptography.RandomNumberGenerator.Create ().GetBytes (rand);
			for (int i = 0; i < 8; ++i)
				nonce = (nonce << 8) | rand[i];

			var listener = new LicenseResultListener ();
			listener.onVerifyLicense += () =>
			{
				licensingServiceConnection.Unbind (activity);
				listener.token.Dispose ();
				listener = null;
			};
			service.checkLicense (nonce, packageName, listener);
		};

		licensingServiceConnection.Bind (activity, LicensingService.DESCRIPTOR, LicensingService.PACKAGE);
	}

	public static void Deinit ()
	{
		if (billingServiceConnection == null)
		{
			return;
		}
		lock (billingServiceConnection)
		{
			activity.Call ("unbindService", billingServiceConnection);
			unityPlayer = null;
			activity = null;
			billingServiceConnection = null;
			service = null;
		}
	}

	internal static void ProductsRequestWorker (object product_ids_obj)
	{
		AndroidJNI.AttachCurrentThread ();
		lock (billingServiceConnection)
		{
			if (service == null)
			{
				UnitySendMessage ("Global", "ProductInfo", "[]");
				AndroidJNI.DetachCurrentThread ();
				return;
			}

			var parsed_products = new StringBuilder ("[");
			int attached_products = 0;

			try
			{
				int start = 0;
				var product_ids = (string[])product_ids_obj;
				do
				{
					string[] page = new string[Mathf.Min (20, product_ids.Length - start)];
					Array.Copy (product_ids, start, page, 0, page.Length);
					start += page.Length;

					Bundle info = new Bundle ();
					info.putStringArrayList ("ITEM_ID_LIST", page);

					Bundle products = service.getSkuDetails (3, packageName, "inapp", info);
					int response = products.getResponseCode ();
					if (response == BILLING_RESPONSE_RESULT_OK)
					{
						string[] product_list = products.getStringArrayList ("DETAILS_LIST");
						for (int i = 0; i < product_list.Length; ++i)
						{
							if (attached_products++ != 0)
							{
								parsed_products.Append (',');
							}
							parsed_products.Append (product_list[i]);
						}
					}
				} while (start < product_ids.Length);
			}
			catch (Exception ex)
			{
				Analytics.LogException (ex, false);
			}

			parsed_products.Append (']');
			UnitySendMessage ("Global", "ProductInfo", parsed_products.ToString ());
		}
		AndroidJNI.DetachCurrentThread ();
	}

	public static void ProductsRequest (string[] product_ids)
	{
		string[] pp = new string[product_ids.Length];
		for (int i = 0; i < product_ids.Length; ++i)
		{
			pp[i] = product_ids[i].ToLowerInvariant ();
		}

		ThreadPool.QueueUserWorkItem (ProductsRequestWorker, pp);
	}

	internal static void GetPurchasesWorker (object state)
	{
		AndroidJNI.AttachCurrentThread ();
		lock (billingServiceConnection)
		{
			if (service == null)
			{
				AndroidJNI.DetachCurrentThread ();
				return;
			}

			try
			{
				string continuationToken = null;
				do
				{
					Bundle purchases = service.getPurchases (3, packageName, "inapp", continuationToken);
					int response = purchases.getResponseCode ();

					if (response != BILLING_RESPONSE_RESULT_OK)
						break;

					if (!purchases.containsKey ("INAPP_PURCHASE_DATA_LIST") || !purchases.containsKey ("INAPP_DATA_SIGNATURE_LIST"))
						break;

					string[] purchaseList = purchases.getStringArrayList ("INAPP_PURCHASE_DATA_LIST");
					string[] signatureList = purchases.getStringArrayList ("INAPP_DATA_SIGNATURE_LIST");
					int count = purchaseList.Length;
					for (int i = 0; i < count; ++i)
					{
						bool purchaseVerified = AppKey.Verify (purchaseList[i], signatureList[i]);
						if (purchaseVerified)
						{
							UnitySendMessage ("Global", "PurchaseInfo", purchaseList[i]);
						}
					}

					continuationToken = purchases.getString ("INAPP_CONTINUATION_TOKEN");
				}
				while (continuationToken != null && continuationToken.Length > 0);
			}
			catch (Exception ex)
			{
				Analytics.LogException (ex, false);
			}
		}
		AndroidJNI.DetachCurrentThread ();
	}

	public static void GetPurchases ()
	{
		ThreadPool.QueueUserWorkItem (GetPurchasesWorker);
	}

	public static bool CheckProductPayment (string payload)
	{
		if (detail == null)
		{
			return false;
		}

		byte[] d = detail;
		byte[] loaded = Convert.FromBase64String (payload);
		detail = null;

		if (loaded.Length != d.Length)
		{
			return false;
		}

		for (int i = 0; i < 8; ++i)
		{
			if (loaded[i] != d[i])
			{
				return false;
			}
		}

		return true;
	}

	public static void RequestProductPayment (string productStr)
	{
		lock (billingServiceConnection)
		{
			if (service == null)
			{
				UnitySendMessage ("Global", "TransactionUpdate", productStr + ",2");
				AndroidJNI.DetachCurrentThread ();
				return;
			}

			try
			{
				detail = new byte[8];
				RandomNumberGenerator.Create ().GetBytes (detail);

				string d = System.Convert.ToBase64String (detail);
				Bundle buy = service.getBuyIntent (3, packageName, productStr, "inapp", d);
				int response = buy.getResponseCode ();
				if (response == BILLING_RESPONSE_RESULT_OK)
				{
					paymentRequestCode = 1337;
					paymentRequestProduct = productStr;

					var buyIntent = buy.getParcelable ("BUY_INTENT");
					var intentSender = buyIntent.Call<AndroidJavaObject> ("getIntentSender");
					activity.Call ("startIntentSenderForResult", intentSender, paymentRequestCode, null, 0, 0, 0);
					return;
				}
			}
			catch (Exception ex)
			{
				Analytics.LogException (ex, false);
			}

			UnitySendMessage ("Global", "TransactionUpdate", productStr + ",2");
		}
	}

	static void TransactionCanceled ()
	{
		StoreManager.SendTransactionUpdateEvent (paymentRequestProduct, StoreManager.SKPaymentTransactionState.Canceled);
		Analytics.IAPEvent ("Canceled", paymentRequestProduct);
		paymentRequestCode = 0;
		paymentRequestProduct = null;
	}

	static void TransactionFail ()
	{
		StoreManager.SendTransactionUpdateEvent (paymentRequestProduct, StoreManager.SKPaymentTransactionState.Failed);
		Analytics.IAPEvent ("Failed", paymentRequestProduct);
		paymentRequestCode = 0;
		paymentRequestProduct = null;
	}

	static void TransactionInvalid ()
	{
		StoreManager.SendTransactionUpdateEvent (paymentRequestProduct, StoreManager.SKPaymentTransactionState.Failed);
		Analytics.IAPEvent ("Purchased_Invalid", paymentRequestProduct);
		paymentRequestCode = 0;
		paymentRequestProduct = null;
	}

	static void TransactionComplete ()
	{
		StoreManager.SendTransactionUpdateEvent (paymentRequestProduct, StoreManager.SKPaymentTransactionState.Purchased);
		Analytics.IAPEvent ("Purchased", paymentRequestProduct);
		paymentRequestCode = 0;
		paymentRequestProduct = null;
	}

	public static void OnActivityResult (string jsonObject)
	{
		Dictionary<string, object> result = Json.Deserialize (jsonObject) as Dictionary<string, object>;
		int request = Convert.ToInt32 (result["request"]);
		int result_code = Convert.ToInt32 (result["result"]);
		if (request != paymentRequestCode)
		{
			return;
		}
		if (!result.ContainsKey ("data"))
		{
			TransactionFail ();
			return;
		}

		Dictionary<string, object> data = result["data"] as Dictionary<string, object>;
		int response = -1;
		if (data.ContainsKey ("RESPONSE_CODE"))
		{
			response = Convert.ToInt32 (data["RESPONSE_CODE"]);
		}
		if (response == BILLING_RESPONSE_RESULT_USER_CANCELED)
		{
			TransactionCanceled ();
			return;
		}
		if (response != BILLING_RESPONSE_RESULT_OK)
		{
			TransactionFail ();
			return;
		}
		if (!data.ContainsKey ("INAPP_PURCHASE_DATA") || !data.ContainsKey ("INAPP_DATA_SIGNATURE"))
		{
			TransactionFail ();
			return;
		}
		string purchaseDataJson = data["INAPP_PURCHASE_DATA"] as string;
		string dataSignature = data["INAPP_DATA_SIGNATURE"] as string;

		bool purchaseVerified = AppKey.Verify (purchaseDataJson, dataSignature);
		if (!purchaseVerified)
		{
			TransactionInvalid ();
			return;
		}

		try
		{
			StoreManager.instance.PurchaseInfo (purchaseDataJson);
			TransactionComplete ();

			Dictionary<string, object> jsonDootA = Json.Deserialize(purchaseDataJson) as Dictionary<string, object>;
			string productId = jsonDootA["productId"] as string;

			StoreManager.GetStoreProducts(new []{productId}, (
				Dictionary<string, StoreProduct> products) =>
			{
				if(!products.ContainsKey(productId))
					return;

				StoreProduct prod = products[productId];
				decimal amount = (decimal)prod.priceAmountMicros / (decimal)1e6;
				Analytics.Transaction(prod.productIdentifier, amount, prod.priceCurrencyCode, purchaseDataJson, dataSignature);
			});
		}
		catch (Exception ex)
		{
			TransactionInvalid ();

			Analytics.LogException (ex, false);
		}
	}

	internal static void ConsumePurchaseWorker (object state)
	{
		AndroidJNI.AttachCurrentThread ();
		string purchaseToken = (string)state;

		lock (billingServiceConnection)
		{
			if (service == null)
			{
				AndroidJNI.DetachCurrentThread ();
				return;
			}

			try
			{
				service.consumePurchase (3, packageName, purchaseToken);
			}
			catch (Exception ex)
			{
				Analytics.LogException (ex, false);
			}
		}
		AndroidJNI.DetachCurrentThread ();
	}

	public static void ConsumePurchase (string purchaseToken)
	{
		ThreadPool.QueueUserWorkItem (ConsumePurchaseWorker, purchaseToken);
	}

	class InAppBillingService
	{
		const string DESCRIPTOR = "com.android.vending.billing.IInAppBillingService";
		const int TRANSACTION_isBillingSupported = 1;
		const int TRANSACTION_getSkuDetails = 2;
		const int TRANSACTION_getBuyIntent = 3;
		const int TRANSACTION_getPurchases = 4;
		const int TRANSACTION_consumePurchase = 5;

		IBinder mRemote;

		public InAppBillingService (IBinder remote)
		{
			mRemote = remote;
		}

		public int isBillingSupported (int apiVersion, string packageName, string type)
		{
			Parcel data = Parcel.obtain ();
			Parcel reply = Parcel.obtain ();
			try
			{
				data.writeInterfaceToken (DESCRIPTOR);
				data.writeInt (apiVersion);
				data.writeString (packageName);
				data.writeString (type);
				mRemote.transact (TRANSACTION_isBillingSupported, data, reply, 0);
				reply.readException ();
				return reply.readInt ();
			}
			finally
			{
				reply.recycle ();
				data.recycle ();
			}
		}

		public Bundle getSkuDetails (int apiVersion, string packageName, string type, Bundle skusBundle)
		{
			Parcel data = Parcel.obtain ();
			Parcel reply = Parcel.obtain ();
			try
			{
				data.writeInterfaceToken (DESCRIPTOR);
				data.writeInt (apiVersion);
				data.writeString (packageName);
				data.writeString (type);
				if (skusBundle != null)
				{
					data.writeInt (1);
					skusBundle.writeToParcel (data, 0);
				}
				else
				{
					data.writeInt (0);
				}
				mRemote.transact (TRANSACTION_getSkuDetails, data, reply, 0);
				reply.readException ();
				if (reply.readInt () != 0)
				{
					return Bundle.createFromParcel (reply);
				}
				return null;
			}
			finally
			{
				reply.recycle ();
				data.recycle ();
			}
		}

		public Bundle getBuyIntent (int apiVersion, string packageName, string sku, string type, string developerPayload)
		{
			Parcel data = Parcel.obtain ();
			Parcel reply = Parcel.obtain ();
			try
			{
				data.writeInterfaceToken (DESCRIPTOR);
				data.writeInt (apiVersion);
				data.writeString (packageName);
				data.writeString (sku);
				data.writeString (type);
				data.writeString (developerPayload);
				mRemote.transact (TRANSACTION_getBuyIntent, data, reply, 0);
				reply.readException ();
				if (reply.readInt () != 0)
				{
					return Bundle.createFromParcel (reply);
				}
				return null;
			}
			finally
			{
				reply.recycle ();
				data.recycle ();
			}
		}

		public Bundle getPurchases (int apiVersion, string packageName, string type, string continuationToken)
		{
			Parcel data = Parcel.obtain ();
			Parcel reply = Parcel.obtain ();
			try
			{
				data.writeInterfaceToken (DESCRIPTOR);
				data.writeInt (apiVersion);
				data.writeString (packageName);
				data.writeString (type);
				data.writeString (continuationToken);
				mRemote.transact (TRANSACTION_getPurchases, data, reply, 0);
				reply.readException ();
				if (reply.readInt () != 0)
				{
					return Bundle.createFromParcel (reply);
				}
				return null;
			}
			finally
			{
				reply.recycle ();
				data.recycle ();
			}
		}

		public int consumePurchase (int apiVersion, string packageName, string purchaseToken)
		{
			Parcel data = Parcel.obtain ();
			Parcel reply = Parcel.obtain ();
			try
			{
				data.writeInterfaceToken (DESCRIPTOR);
				data.writeInt (apiVersion);
				data.writeString (packageName);
				data.writeString (purchaseToken);
				mRemote.transact (TRANSACTION_consumePurchase, data, reply, 0);
				reply.readException ();
				return reply.readInt ();
			}
			finally
			{
				reply.recycle ();
				data.recycle ();
			}
		}
	}
#endif
}
