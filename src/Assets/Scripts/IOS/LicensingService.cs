#if UNITY_ANDROID
using System;
using android.os;

public class LicenseResultListener : Binder
{
	const string DESCRIPTOR = "com.android.vending.licensing.ILicenseResultListener";
	const int INTERFACE_TRANSACTION = 1598968902;
	const int TRANSACTION_verifyLicense = 1;

	public event Action onVerifyLicense;

	int hashCode ()
	{
		return GetHashCode ();
	}

	protected override bool onTransact (int code, Parcel data, Parcel reply, int flags)
	{
		switch (code)
		{
		case INTERFACE_TRANSACTION:
			reply.writeString (DESCRIPTOR);
			return true;
		case TRANSACTION_verifyLicense:
			data.enforceInterface (DESCRIPTOR);
			int responseCode = data.readInt ();
			string signedData = data.readString ();
			string signature = data.readString ();
			verifyLicense (responseCode, signedData, signature);
			return true;
		default:
			return base.onTransact (code, data, reply, flags);
		}
	}

	internal void verifyLicense (int responseCode, string signedData, string signature)
	{
		if (onVerifyLicense == null)
		{
			return;
		}

		if (responseCode < 0 || string.IsNullOrEmpty (signedData) || string.IsNullOrEmpty (signature))
		{
			onVerifyLicense ();
			return;
		}

		bool verified = AppKey.Verify (signedData, signature);
		if (onVerifyLicense != null)
		{
			onVerifyLicense ();
		}
	}
}

public class LicensingService
{
	public const string DESCRIPTOR = "com.android.vending.licensing.ILicensingService";
	public const string PACKAGE = "com.android.vending";

	const int TRANSACTION_checkLicense = 1;
	const int FLAG_ONEWAY = 1;

	IBinder mRemote;

	public LicensingService (IBinder remote)
	{
		mRemote = remote;
	}

	public void checkLicense (long nonce, string packageName, LicenseResultListener listener)
	{
		Parcel data = Parcel.obtain ();
		try
		{
			data.writeInterfaceToken (DESCRIPTOR);
			data.writeLong (nonce);
			data.writeString (packageName);
			data.writeStrongBinder (listener);
			mRemote.transact (TRANSACTION_checkLicense, data, null, FLAG_ONEWAY);
		}
		finally
		{
			data.recycle ();
		}
	}
}
#endif
