using UnityEngine;
using System.Xml.Serialization;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

public class Global : MonoBehaviour
{
	public static Global instance = null;

	public static Semaphore CreateWaiter (System.Action callback)
	{
		var sem = new Semaphore (0, 1);
		instance.StartCoroutine (WaitOnHandle (sem, callback));
		return sem;
	}

	public static void ReleaseWaiter (Semaphore sem)
	{
		sem.Release ();
	}

	static IEnumerator WaitOnHandle (WaitHandle handle, System.Action callback)
	{
		while (!handle.WaitOne (0))
			yield return null;
		callback ();
	}

	public static Coroutine After (YieldInstruction waitFor, System.Action callback)
	{
		return instance.StartCoroutine (WaitForYieldInstruction (waitFor, callback));
	}

	private static IEnumerator WaitForYieldInstruction (YieldInstruction waitFor, System.Action callback)
	{
		yield return waitFor;
		callback ();
	}

	protected virtual void Awake ()
	{
		instance = this;
		DontDestroyOnLoad (gameObject);

#if UNITY_ANDROID
		Handheld.SetActivityIndicatorStyle (AndroidActivityIndicatorStyle.Small);
#endif
	}

	void OnApplicationPause (bool pauseStatus)
	{
		if (pauseStatus)
		{
			Analytics.Flush ();
		}
		else
		{
			DeepLinks.ResumeApplication ();
		}
	}

	void OnApplicationQuit ()
	{
		Analytics.Flush ();
	}

	protected virtual void MuteGame (string str)
	{
	}

	protected virtual void UnmuteGame (string str)
	{
	}

	public void OnNewIntent (string action)
	{
		DeepLinks.ResumeApplication ();
	}

	static string _ResourceRoot = null;

	public static string ResourceRoot {
		get {
			if (_ResourceRoot == null)
			{
				var f = Resources.Load<TextAsset> ("ResourceRoot");
				if (f != null)
				{
					_ResourceRoot = f.text;
				}
				else
				{
				}
			}

			return _ResourceRoot;
		}
	}

	static string _LightbakeVersion = null;

	public static string LightbakeVersion {
		get {
			if (_LightbakeVersion == null)
			{
				var f = Resources.Load<TextAsset> (ResourceRoot + "/LightbakeVersion");
				if (f != null)
				{
					_LightbakeVersion = f.text;
				}
				else
				{
				}
			}

			return _LightbakeVersion;
		}
	}

#if UNITY_ANDROID
	/// Exit the Android app but don't kill it.
	public static void AndroidQuit()
	{
		android.app.Activity.current.exitToHome ();
	}
#endif

	public virtual string[] GetAdditionalCommonTranslationFiles()
	{
		return null;
	}

	public virtual string[] GetAdditionalTranslationFiles()
	{
		return null;
	}


	static int dimmerCounter = 0;

	public static void DisableScreenDimmer ()
	{
		dimmerCounter++;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public static void EnableScreenDimmer ()
	{
		--dimmerCounter;
		dimmerCounter = Mathf.Max (0, dimmerCounter);
		if (dimmerCounter == 0)
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	static int activityIndicatorCounter = 0;

	public static void DisableActivityIndicator ()
	{
		--activityIndicatorCounter;
		activityIndicatorCounter = Mathf.Max (0, activityIndicatorCounter);
		if (activityIndicatorCounter == 0)
		{
			Handheld.StopActivityIndicator ();
		}
	}

	public static void EnableActivityIndicator ()
	{
		if (activityIndicatorCounter == 0)
		{
			Handheld.StartActivityIndicator ();
		}
		++activityIndicatorCounter;
	}
}
