using UnityEngine;
using System.Security.Cryptography.X509Certificates;

public class DraranorHaptic
{
	public static void Short ()
	{
#if UNITY_ANDROID
		var activity = android.app.Activity.current;
		var currentView = activity.jo.Call<AndroidJavaObject> ("getCurrentFocus");
		currentView.Call<bool> ("performHapticFeedback", 1);
#endif
	}

	public static void Long ()
	{
#if UNITY_ANDROID
		var activity = android.app.Activity.current;
		var currentView = activity.jo.Call<AndroidJavaObject> ("getCurrentFocus");
		currentView.Call<bool> ("performHapticFeedback", 0);
#endif
	}
}
