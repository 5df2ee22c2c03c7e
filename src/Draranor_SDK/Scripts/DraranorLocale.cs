/*
 * Exposes the device's locale country and continent codes, and parses and dispatches remote
 * messages from JSON dictionaries. `Message` objects hold lists of `Action`s, and each action
 * chooses a handler from its "type" key when it is constructed. Those handlers open links, run
 * deeplinks, update cross-promotion data, add or remove entries in the shared static notification
 * store, or build a `Popup`. `Notification` and `Popup` raise events that UI code subscribes to.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// I know it's wrong. Unity's Application.systemLanguage is... too wrong and Application.loadCurrentLocale() on Android is buggy!
/// (a mixup of locale after GameActivity.initMobileSettings)
/// </summary>
public class DraranorLocale
{
	static Dictionary<string, string> country_continent = null;

	/// <summary>
	/// Reads the country from the Android activity's resources, then configuration, then locale via
	/// Unity's Java bridge, bypassing Unity's own language APIs.
	/// </summary>
	public static string GetCountryCode()
	{
		return android.app.Activity.current.jo
			.Call<UnityEngine.AndroidJavaObject>("getResources")
			.Call<UnityEngine.AndroidJavaObject>("getConfiguration")
			.Get<UnityEngine.AndroidJavaObject>("locale")
			.Call<string>("getCountry");
	}

	/// <summary>
	/// Falls back to the device country when none is given. The lookup is case-sensitive, so "de"
	/// finds nothing while "DE" gives "EU". Unknown codes return "--".
	/// </summary>
	public static string GetContinentCode(string country = null)
	{
		if (string.IsNullOrEmpty(country))
			country = GetCountryCode();

		// The table is built on first use only and then reused for every later call.
		if (country_continent == null)
		{
			// The string alternates country code and continent code, so "FR,EU" makes the pair
			// FR→EU. Entries mapped to "--" have no continent.
			string[] pairs = "A1,--,A2,--,AD,EU,AE,AS,AF,AS,AG,NA,AI,NA,AL,EU,AM,AS,AN,NA,AO,AF,AP,AS,AQ,AN,AR,SA,AS,OC,AT,EU,AU,OC,AW,NA,AX,EU,AZ,AS,BA,EU,BB,NA,BD,AS,BE,EU,BF,AF,BG,EU,BH,AS,BI,AF,BJ,AF,BL,NA,BM,NA,BN,AS,BO,SA,BR,SA,BS,NA,BT,AS,BV,AN,BW,AF,BY,EU,BZ,NA,CA,NA,CC,AS,CD,AF,CF,AF,CG,AF,CH,EU,CI,AF,CK,OC,CL,SA,CM,AF,CN,AS,CO,SA,CR,NA,CU,NA,CV,AF,CX,AS,CY,AS,CZ,EU,DE,EU,DJ,AF,DK,EU,DM,NA,DO,NA,DZ,AF,EC,SA,EE,EU,EG,AF,EH,AF,ER,AF,ES,EU,ET,AF,EU,EU,FI,EU,FJ,OC,FK,SA,FM,OC,FO,EU,FR,EU,FX,EU,GA,AF,GB,EU,GD,NA,GE,AS,GF,SA,GG,EU,GH,AF,GI,EU,GL,NA,GM,AF,GN,AF,GP,NA,GQ,AF,GR,EU,GS,AN,GT,NA,GU,OC,GW,AF,GY,SA,HK,AS,HM,AN,HN,NA,HR,EU,HT,NA,HU,EU,ID,AS,IE,EU,IL,AS,IM,EU,IN,AS,IO,AS,IQ,AS,IR,AS,IS,EU,IT,EU,JE,EU,JM,NA,JO,AS,JP,AS,KE,AF,KG,AS,KH,AS,KI,OC,KM,AF,KN,NA,KP,AS,KR,AS,KW,AS,KY,NA,KZ,AS,LA,AS,LB,AS,LC,NA,LI,EU,LK,AS,LR,AF,LS,AF,LT,EU,LU,EU,LV,EU,LY,AF,MA,AF,MC,EU,MD,EU,ME,EU,MF,NA,MG,AF,MH,OC,MK,EU,ML,AF,MM,AS,MN,AS,MO,AS,MP,OC,MQ,NA,MR,AF,MS,NA,MT,EU,MU,AF,MV,AS,MW,AF,MX,NA,MY,AS,MZ,AF,NA,AF,NC,OC,NE,AF,NF,OC,NG,AF,NI,NA,NL,EU,NO,EU,NP,AS,NR,OC,NU,OC,NZ,OC,O1,--,OM,AS,PA,NA,PE,SA,PF,OC,PG,OC,PH,AS,PK,AS,PL,EU,PM,NA,PN,OC,PR,NA,PS,AS,PT,EU,PW,OC,PY,SA,QA,AS,RE,AF,RO,EU,RS,EU,RU,EU,RW,AF,SA,AS,SB,OC,SC,AF,SD,AF,SE,EU,SG,AS,SH,AF,SI,EU,SJ,EU,SK,EU,SL,AF,SM,EU,SN,AF,SO,AF,SR,SA,ST,AF,SV,NA,SY,AS,SZ,AF,TC,NA,TD,AF,TF,AN,TG,AF,TH,AS,TJ,AS,TK,OC,TL,AS,TM,AS,TN,AF,TO,OC,TR,EU,TT,NA,TV,OC,TW,AS,TZ,AF,UA,EU,UG,AF,UM,OC,US,NA,UY,SA,UZ,AS,VA,EU,VC,NA,VE,SA,VG,NA,VI,NA,VN,AS,VU,OC,WF,OC,WS,OC,YE,AS,YT,AF,ZA,AF,ZM,AF,ZW,AF".Split(',');
			country_continent = new Dictionary<string, string>(pairs.Length / 2);
			for (int i = 0; i < pairs.Length; i += 2)
				country_continent.Add(pairs[i], pairs[i + 1]);
		}
		string continent;
		return country_continent.TryGetValue(country, out continent) ? continent : "--";
	}
}


/// <summary>
/// Remote messages client side code.
/// </summary>
public class DraranorMessages
{
	/// <summary>
	/// Raised after a notification is stored, including when it replaces one with the same id.
	/// </summary>
	public static event Action<Notification> notificationAdded;
	public static event Action<Popup> showPopup;

	// cached images
	public static DownloadCache imageCache = new DownloadCache("images", false, 100, false);

	/// <summary>
	/// Stays null until the first AddNotification, which lets GetNotifications and GetNotification
	/// tell "never used" apart from "empty".
	/// </summary>
	static Dictionary<string, Notification> notifications = null;

	/// <summary>
	/// Runs once before the class is first used. Directory errors are swallowed so a failed cleanup
	/// cannot stop the class from loading.
	/// </summary>
	static DraranorMessages()
	{
		try
		{
			// Ensure no older image cache exists in temps.
			string tmp = DownloadCache.GetTemporaryCacheDirectory();
			string tmpImgCacheDir = tmp + "/messages_images";
			string tmpMessagesCacheDir = tmp + "/messages";
			if (System.IO.Directory.Exists(tmpImgCacheDir))
				System.IO.Directory.Delete(tmpImgCacheDir, true);
			if (System.IO.Directory.Exists(tmpMessagesCacheDir))
				System.IO.Directory.Delete(tmpMessagesCacheDir, true);
		}
		catch (Exception) { }
	}

	#region NOTIFICATIONS

	/// <summary>
	/// Returns null if nothing was ever added. Otherwise it returns a fresh array, possibly empty,
	/// so later adds or removes do not change it.
	/// </summary>
	public static Notification[] GetNotifications()
	{
		if (notifications == null)
			return null;

		var notes = new Notification[notifications.Count];
		notifications.Values.CopyTo(notes, 0);
		return notes;
	}

	public static void AddNotification(Notification note)
	{
		if (notifications == null)
			notifications = new Dictionary<string, Notification>();

		// A repeated id overwrites the old entry without calling that entry's OnRemove.
		notifications[note.id] = note;
		if (notificationAdded != null)
			notificationAdded(note);
	}

	public static void RemoveNotification(string id)
	{
		if (notifications != null)
		{
			Notification note;
			// The note's own onRemove subscribers run before it leaves the store. An unknown id
			// does nothing.
			if (notifications.TryGetValue(id, out note))
			{
				note.OnRemove();
			}
			notifications.Remove(id);
		}
	}

	public static Notification GetNotification(string id)
	{
		// Once the store exists, the dictionary indexer throws KeyNotFoundException for an id that
		// is not present, rather than returning null.
		return notifications == null ? null : notifications[id];
	}

	public static void ShowPopup(Popup popup)
	{
		// With no subscriber, the popup is dropped.
		if (showPopup != null)
			showPopup(popup);
	}

	public struct ImageInfo
	{
		public string url;
		public bool sdf;
		public UnityEngine.Color color;

		public void Parse(object obj)
		{
			// Resets to white first, so a missing or unparsable colour yields white.
			color = UnityEngine.Color.white;
			Dictionary<string, object> dict = obj as Dictionary<string, object>;
			if (dict == null)
				return;

			object val;
			if (dict.TryGetValue("url", out val))
				url = val as string;

			// The flag is set by the key's presence alone, whatever its value.
			sdf = dict.ContainsKey("sdf");

			if (dict.TryGetValue("color", out val) && val.GetType() == typeof(string))
			{
				try
				{
					string webCol = (val as string);
					// A prefix such as "#" makes parsing throw before any channel is set, leaving
					// white. HexNumber also accepts eight digits whose top bit is set and returns
					// a negative int. The masks below still extract each byte correctly.
					int col = int.Parse(webCol, System.Globalization.NumberStyles.HexNumber);
					// Example: "80FF0040" gives r=128/255, g=1, b=0, a=64/255. "FF8000" takes the
					// RGB branch: r=1, g≈0.502, b=0, a=1.
					if (webCol.Length == 8) // rgba
					{
						color.r = ((col >> 24) & 0xff) / 255.0f;
						color.g = ((col >> 16) & 0xff) / 255.0f;
						color.b = ((col >>  8) & 0xff) / 255.0f;
						color.a = ((col >>  0) & 0xff) / 255.0f;
					}
					else // assume rgb
					{
						color.r = ((col >> 16) & 0xff) / 255.0f;
						color.g = ((col >>  8) & 0xff) / 255.0f;
						color.b = ((col >>  0) & 0xff) / 255.0f;
						color.a = 1;
					}
				}
				catch (Exception) {}
			}
		}
	}

	public class Notification
	{
		public string id;
		public System.Action onTap;
		public System.Action onDismiss; // user deleted
		public bool autoCancel;
		public bool persist;
		public string title;
		public string sub;
		public ImageInfo icon;

		public event System.Action onRemove; // internal

		/// <summary>
		/// Any failure, including bad JSON or a missing "id" key, returns false instead of
		/// throwing.
		/// </summary>
		public bool Parse(string json)
		{
			try
			{
				return Parse(MiniJSON.Json.Deserialize(json) as Dictionary<string,object>);
			}
			catch (Exception) {}
			return false;
		}

		public bool Parse(Dictionary<string, object> dict)
		{
			if (dict == null)
				return false;

			// The indexer throws when "id" is absent, which only the string overload catches.
			id = dict["id"] as string;
			if (string.IsNullOrEmpty(id))
				return false;

			object obj;
			if (dict.TryGetValue("title", out obj))
				title = obj as string;

			if (dict.TryGetValue("sub", out obj))
				sub = obj as string;

			if (dict.TryGetValue("icon", out obj))
				icon.Parse(obj);

			// The nested dictionary becomes an `Action`, and its Invoke is stored, so tapping runs
			// whatever handler that action's "type" chose.
			if (dict.TryGetValue("onTap", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
				onTap = new Action(obj as Dictionary<string, object>).Invoke;

			if (dict.TryGetValue("onDismiss", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
				onDismiss = new Action(obj as Dictionary<string, object>).Invoke;

			// Both flags are true whenever the key exists, whatever its value.
			autoCancel = dict.ContainsKey("autoCancel");
			persist = dict.ContainsKey("persist");
			return true;
		}

		public void OnRemove()
		{
			if (onRemove != null)
				onRemove();
		}

		public string GetTitle()
		{
			return Translation.Str(title);
		}

		public string GetSubTitle()
		{
			return Translation.Str(sub);
		}
	}

	#endregion

	#region POPUPS

	public class Popup
	{
		public string head, body;
		public ImageInfo icon;
		public string[] buttonLabels;
		public System.Action[] buttonActions;
		public int defaultBtn;
		public System.Action onAbort, onClose;

		public bool Parse(string json)
		{
			try
			{
				return Parse(MiniJSON.Json.Deserialize(json) as Dictionary<string, object>);
			}
			catch (Exception) {}
			return false;
		}

		/// <summary>
		/// Unlike Notification.Parse, no field is required. Any dictionary returns true.
		/// </summary>
		public bool Parse(Dictionary<string, object> dict)
		{
			if (dict == null)
				return false;

			object obj;
			if (dict.TryGetValue("head", out obj))
				head = obj as string;

			if (dict.TryGetValue("body", out obj))
				body = obj as string;

			if (dict.TryGetValue("icon", out obj))
				icon.Parse(obj);

			// Both arrays match the list length. An entry that is not a dictionary leaves a null
			// label and a null action at that index.
			if (dict.TryGetValue("buttons", out obj) && obj.GetType() == typeof(List<object>))
			{
				var btns = obj as List<object>;
				buttonLabels = new string[btns.Count];
				buttonActions = new System.Action[btns.Count];
				for (int i = 0; i < btns.Count; i++)
				{
					var button = btns[i] as Dictionary<string, object>;
					if (button == null)
						continue;

					if (button.TryGetValue("label", out obj))
						buttonLabels[i] = obj as string;

					if (button.TryGetValue("action", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
						buttonActions[i] = new Action(obj as Dictionary<string, object>).Invoke;
				}
			}

			// -1 means no default button when "defaultBtn" is absent.
			defaultBtn = -1;
			if (dict.TryGetValue("defaultBtn", out obj))
				defaultBtn = Convert.ToInt32(obj);

			if (dict.TryGetValue("onAbort", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
				onAbort = new Action(obj as Dictionary<string, object>).Invoke;

			if (dict.TryGetValue("onClose", out obj) && obj.GetType() == typeof(Dictionary<string, object>))
				onClose = new Action(obj as Dictionary<string, object>).Invoke;

			return true;
		}

		public string GetHead()
		{
			return Translation.Str(head);
		}

		public string GetBody()
		{
			return Translation.Str(body);
		}

		/// <summary>
		/// Indexes buttonLabels directly, so an index outside the parsed list throws.
		/// </summary>
		public string GetButtonLabel(int i)
		{
			return Translation.Str(buttonLabels[i]);
		}
	}

	#endregion

	#region ACTIONS

	/// <summary>
	/// Wraps one action dictionary and resolves it to a handler once, at construction, and not on
	/// each Invoke.
	/// </summary>
	public class Action
	{
		Action<Action> actionDelegate;
		Dictionary<string, object> data;

		public Action(Dictionary<string, object> dict)
		{
			this.data = dict;
			// With no "type" key, or a type not in the map, actionDelegate stays null and Invoke
			// does nothing.
			if (dict.ContainsKey("type"))
			{
				var map = new Dictionary<string, Action<Action>>();
				map.Add("link",                OpenLink);
				map.Add("deeplink",              Deeplink);
				map.Add("xPromo",          xPromo);
				map.Add("notification.add",    AddNotification);
				map.Add("notification.remove", RemoveNotification);
				map.Add("popup",               ShowPopup);

				string type = dict["type"] as string;
				map.TryGetValue(type, out actionDelegate);
			}
		}

		/// <summary>
		/// Passes itself as sender, so handlers can use either `data` or `sender.data` and read the
		/// same dictionary.
		/// </summary>
		public void Invoke()
		{
			if (actionDelegate != null)
				actionDelegate(this);
		}

		// "link" action
		void OpenLink(Action sender)
		{
			UnityEngine.Application.OpenURL(data["URL"] as string);
		}

		// "deeplink" action
		void Deeplink(Action sender)
		{
			string cmd = data["command"] as string;
			Dictionary<string, object> args = null;
			// Missing "path" defaults to an empty string and missing "args" to null before the
			// deeplink call.
			string path = string.Empty;

			if (data.ContainsKey("path"))
				path = data["path"] as string;

			if (data.ContainsKey("args"))
				args = data["args"] as Dictionary<string, object>;

			DeepLinks.ExecuteDeeplink(cmd, path, args);
		}


        // "xPromo" action
        void xPromo(Action sender)
        {
            XPromo.instance.Set(sender.data);
            XPromo.instance.SaveToCache(sender.data);
        }

        // "notification.add" action
        void AddNotification(Action sender)
		{
			var note = new Notification();
			// The parse result is ignored, so a notification that fails to parse is still added.
			note.Parse(data);
			DraranorMessages.AddNotification(note);
		}

		// "notification.remove" action
		void RemoveNotification(Action sender)
		{
			DraranorMessages.RemoveNotification(data["id"] as string);
		}

		void ShowPopup(Action sender)
		{
			// Skips parsing entirely when nothing listens for popups.
			if (showPopup == null)
				return;

			var popup = new Popup();
			popup.Parse(data);
			showPopup(popup);
		}

		/// <summary>
		/// Each item must be a dictionary. Any other item becomes null, and the constructor then
		/// fails on it.
		/// </summary>
		public static Action[] ParseArray(List<object> items)
		{
			var ret = new Action[items.Count];
			for (int i = 0; i < items.Count; i++)
				ret[i] = new Action(items[i] as Dictionary<string, object>);
			return ret;
		}
	}

	/// <summary>
	/// Keeps the raw dictionary in `data` alongside the actions parsed from its "actions" list.
	/// </summary>
	public class Message
	{
		Action[] actions;

		public Dictionary<string, object> data;

		/// <summary>
		/// Runs actions in list order. A message without "actions" does nothing.
		/// </summary>
		public void InvokeActions()
		{
			if (actions != null)
			{
				foreach (var action in actions)
					action.Invoke();
			}
		}

		public static Message Parse(string js)
		{
			return Parse(MiniJSON.Json.Deserialize(js) as Dictionary<string, object>);
		}

		public static Message Parse(Dictionary<string, object> dict)
		{
			var ret = new Message();
			ret.data = dict;

			if (dict.ContainsKey("actions"))
				ret.actions = Action.ParseArray(dict["actions"] as List<object>);

			return ret;
		}

		/// <summary>
		/// Expects the JSON top level to be an array of message objects.
		/// </summary>
		public static Message[] ParseArray(string json)
		{
			var arr = MiniJSON.Json.Deserialize(json) as List<object>;
			var ret = new Message[arr.Count];
			for (int i = 0; i < arr.Count; i++)
				ret[i] = Parse(arr[i] as Dictionary<string, object>);
			return ret;
		}
	}

	#endregion
}
