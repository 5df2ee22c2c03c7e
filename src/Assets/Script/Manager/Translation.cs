/*
 * Builds one shared key-to-text table for the device language and answers lookups from it. The
 * language code is picked from the system language. JSON tables are loaded from Resources and
 * merged in order: common, resource root, additional common, then per-item tables, with later
 * tables overwriting earlier keys. A cached file in the app's files directory is then overlaid if
 * its file-name version is newer than the app version. Get, Str and Format all read from that
 * table.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Globalization;

public class Translation {
	private static Translation _instance = null;
	public  static bool bEnglish = false;

	public static string[] ValidLanguages = new[] { "en", "cs", "zh-CN", "ja", "fr", "de", "ko", "it", "ru", "zh-TW", "sv", "da", "vi", "id", "th", "es", "no", "pt-PT"};

	private Dictionary<string , string> lookupTable;
	internal static string androidSavePath;

	private readonly string _Language;
	private readonly CultureInfo _CultureInfo;

	private Translation()
	{
		_Language = GetLanguage();
		_CultureInfo = CultureInfo.CreateSpecificCulture(_Language);
	}

	public static Translation instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new Translation();
				// _instance is assigned before the table is built because BuildTranslationTable
				// reads Language, which goes through this getter; building first would recurse
				// back into the constructor.
				_instance.BuildTranslationTable();
			}

			return _instance;
		}
	}


	public static string Get(string key)
	{
		if (instance == null)
			return string.Empty;

		if (instance.lookupTable == null)
			return string.Empty;

		string text = string.Empty;

		// A missing key yields an empty string, not the key itself.
		if (instance.lookupTable.TryGetValue(key, out text))
			return text;

		return string.Empty;
	}


	public static string Str(string input)
	{
		if(input == null)
			return string.Empty;

		// Only prefixed strings are translated, for example "t9n:title" becomes Get("title"); any
		// other string is returned unchanged.
		if(input.StartsWith("t9n:"))
			return Get(input.Substring("t9n:".Length));

		return input;
	}

	Dictionary<string, string> TextAssetToTable(string filepath)
	{	
		TextAsset asset = Resources.Load <TextAsset> (filepath);
		// A missing resource returns null, and every caller treats null as "skip this table".
		if(asset != null) return JsonToTable(asset.ToString());
		return null;
	}

	Dictionary<string, string> JsonToTable(string js)
	{
		// Expects a top-level JSON object; values that are not strings are stored as null by the
		// as-cast.
		Dictionary<string, object> loadedData = MiniJSON.Json.Deserialize(js) as Dictionary<string, object>;
		Dictionary<string, string> t = new Dictionary<string, string>(loadedData.Count);
		foreach(KeyValuePair<string, object> entry in loadedData)
		{
			string value = entry.Value as string;
			string key = entry.Key;
			t.Add(key, value);
		}
		return t;
	}

	void LoadTranslationTable(string language)
	{
		// Load common resource translation table
		lookupTable = TextAssetToTable("Common/Translation/" + language);
		if(lookupTable == null)
			lookupTable = TextAssetToTable(Global.ResourceRoot + "/Translation/" + language);
		else
		{
			Dictionary<string, string> table = TextAssetToTable(Global.ResourceRoot + "/Translation/" + language);
			if(table != null) UpdateTranslationTable(table);
		}

		// Additional common t9n translation tables
		string[] additionalFiles = Global.instance.GetAdditionalCommonTranslationFiles();
		if(additionalFiles != null)
		{
			for(int i=0; i<additionalFiles.Length; i++)
			{
				Dictionary<string, string> addedTable = TextAssetToTable("Common/Translation/" + additionalFiles[i] + "/" + language);
				if(addedTable != null) UpdateTranslationTable(addedTable);
			}
		}

		// Additional t9n translation tables added by items
		additionalFiles = Global.instance.GetAdditionalTranslationFiles();
		if(additionalFiles != null)
		{
			for(int i=0; i<additionalFiles.Length; i++)
			{
				Dictionary<string, string> addedTable = TextAssetToTable(Global.ResourceRoot + "/Translation/" + additionalFiles[i] + "/" + language);
				if(addedTable != null) UpdateTranslationTable(addedTable);
			}
		}
	}

	void ClearTranslationTable()
	{
		if(lookupTable != null)
			lookupTable.Clear();
	}

	void UpdateTranslationTable(Dictionary<string, string> newValues)
	{
		foreach(KeyValuePair<string, string> entry in newValues)
		{
			string value = entry.Value;
			string key = entry.Key;
			// Assigning by index lets a later table overwrite a key already present, where Add
			// would throw.
			lookupTable[key] = value;
		}
	}

	static string GetParentCacheDir()
	{
		// The path is fetched once from the current Android activity's getFilesDir and then reused
		// from androidSavePath.
		if(androidSavePath == null)
		{
			using(AndroidJavaClass player = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using(AndroidJavaObject main = player.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using(AndroidJavaObject cache = main.Call<AndroidJavaObject>("getFilesDir"))
						androidSavePath = cache.Call<string>("getAbsolutePath");
				}
			}
		}
		return androidSavePath;
	}

	public void BuildTranslationTable()
	{
		ClearTranslationTable();
		LoadTranslationTable(Language);

		Version appVersion = new Version(Application.version);
		string parentDir = GetParentCacheDir() + "/translations/" + Language + "/";
		// Any exception here, including a file name that is not a version, is swallowed and leaves
		// the Resources tables as they are.
		try 
		{
			if(!Directory.Exists(parentDir))
				Directory.CreateDirectory(parentDir);

			string[] files = Directory.GetFiles(parentDir);
			// Only the first file is checked: with app version 1.2.5, a file "1.3.0.json" is newer
			// and overlaid, while with app version 1.3.0 it is equal and deleted.
			if(files.Length > 0)
			{
				Version transVersion = new Version(Path.GetFileNameWithoutExtension(files[0]));
				if(transVersion.CompareTo(appVersion) > 0)
					UpdateTranslationTable(JsonToTable(File.ReadAllText(files[0])));
				else File.Delete(files[0]); // If app version is higher than or same with, delete the obsolete file.
			}
		} 
		catch{}
	}

	public static string Language { 
		get { 
			return instance._Language; 
		} 
	}

	private string GetLanguage()
	{
		switch(Application.systemLanguage)
		{
		// Only an English system language sets bEnglish; unlisted languages also fall back to "en"
		// but leave it false.
		case SystemLanguage.English:		bEnglish = true; return "en";
		case SystemLanguage.Czech:			return "cs";
		case SystemLanguage.ChineseSimplified:	return "zh-CN"; 
		case SystemLanguage.Japanese:		return "ja";
		case SystemLanguage.French: 		return "fr";
		case SystemLanguage.German:			return "de";
		case SystemLanguage.Korean:			return "ko";
		case SystemLanguage.Italian:		return "it";
		case SystemLanguage.Russian:		return "ru";
		case SystemLanguage.ChineseTraditional:	return "zh-TW";
		case SystemLanguage.Swedish:		return "sv";
		case SystemLanguage.Danish:			return "da";
		case SystemLanguage.Vietnamese:		return "vi";
		case SystemLanguage.Indonesian:		return "id";
		case SystemLanguage.Thai:			return "th";
		case SystemLanguage.Spanish: 		return "es";
		case SystemLanguage.Norwegian:      return "no";
		case SystemLanguage.Portuguese:     return "pt-PT";

		default:							return "en";
		}
	}

	public static CultureInfo CultureInfo { get { return instance._CultureInfo; } }

	public static string Format(string key, params object[] args)
	{
		// Formats with the language's culture, for example "{0} coins" with 5 gives "5 coins"; a
		// missing key formats an empty string.
		return string.Format(instance._CultureInfo, Get(key), args);
	}
}
