/*
 * Reads the data URI of the current Android activity's intent and dispatches it to a handler
 * registered under the URI host. ResumeApplication re-arms a one-shot check, and
 * DoPendingDeeplinks consumes it. DoPendingDeeplinks stamps the intent with a timestamp extra so
 * the same intent is not dispatched twice, then checks the scheme against deeplinkProtocol, splits
 * out host, path and query, and calls ExecuteDeeplink. Handlers must be registered before
 * dispatch, or the link is dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeepLinks
{
	/// <summary>
	/// While null, no parsed URI matches, because Uri.Scheme is never null.
	/// </summary>
	public static string deeplinkProtocol = null;
	/// <summary>
	/// Time.time of the last dispatch; -1 means none yet.
	/// </summary>
	private static float lastDeeplinkTimestamp = -1f;
	private static bool bWaitingToCheckForDeeplinks = true;

	public static void ResumeApplication()
	{
		bWaitingToCheckForDeeplinks = true;
	}

	public static void DoPendingDeeplinks()
	{
		if ( false == bWaitingToCheckForDeeplinks )
			return;

		// Cleared before reading, so further calls do nothing until ResumeApplication runs.
		bWaitingToCheckForDeeplinks = false;
		string uriString = string.Empty;
		{
			var intent = android.app.Activity.current.getIntent ();
			uriString = intent.Call<string> ("getDataString");
			{
				// Adding any extra makes sure getExtras returns a Bundle rather than null.
				intent.Call<AndroidJavaObject> ("putExtra", "DUMMY_VALUE", string.Empty);
				var extras = new android.os.Bundle (intent.Call<AndroidJavaObject> ("getExtras"));
				{
					if (extras.containsKey ("KEY_TIMESTAMP"))
					{
						float timestamp = extras.getFloat ("KEY_TIMESTAMP");
						// Example: a dispatch at 12.5 writes 12.5, and on a later resume 12.5 <=
						// 12.5 skips it; a new intent lacks the key and passes.
						if ( timestamp <= lastDeeplinkTimestamp )
							return;
					}
					lastDeeplinkTimestamp = Time.time;

					intent.Call<AndroidJavaObject> ("putExtra", "KEY_TIMESTAMP", lastDeeplinkTimestamp);
				}
			}
		}

		if (string.IsNullOrEmpty (uriString))
			return;

		try
		{
			System.Uri uri = new System.Uri(uriString);
			if (uri.Scheme != deeplinkProtocol)
				return;

			// Substring(1) drops the leading '?'.
			Dictionary<string, object> queryArguments = string.IsNullOrEmpty (uri.Query) ? null : GetQueryArguments (uri.Query.Substring(1));
			ExecuteDeeplink(uri.Host, uri.AbsolutePath.Substring(1), queryArguments);
		}
		catch(System.UriFormatException)
		{

		}
	}

	private static Dictionary<string, object> GetQueryArguments(string query)
	{
		Dictionary<string, object> queryArguments = new Dictionary<string, object> ();

		char[] delimiters = new char[3] { '=', '&', ';' };
		string[] queryParameters = query.Split(delimiters);
		// For example, "a=1&b" splits into three parts and yields null; a duplicate key makes Add
		// throw ArgumentException, which the caller does not catch.
		if (queryParameters.Length % 2 != 0)
			return null;

		for (int i=0; i<queryParameters.Length; i+=2) {
			queryArguments.Add(queryParameters [i], queryParameters [i + 1]);
		}
		return queryArguments;
	}

	private static Dictionary<string, System.Action<string, Dictionary<string, object>>> registeredDeeplinkTypes = new Dictionary<string, System.Action<string, Dictionary<string, object>>>();

	public static void ExecuteDeeplink(string command, string pathname = "", Dictionary<string, object> queryArguments = null)
	{
		// Commands with no registered handler are ignored silently.
		if ( false == registeredDeeplinkTypes.ContainsKey(command))
			return;

		registeredDeeplinkTypes [command].Invoke(pathname, queryArguments);
	}

	public static void RegisterDeeplinkHandler(string command, System.Action<string, Dictionary<string, object>> handler)
	{
		// Registering the same command twice throws ArgumentException.
		registeredDeeplinkTypes.Add (command, handler);
	}
}
