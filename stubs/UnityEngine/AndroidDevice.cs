// Stand-in for the Unity engine (UnityEngine): the Android device behind the Java bridge, a device with no Google
// Play on it. Written from the Java calls that src/ makes: UnityPlayer.currentActivity, package name, files and
// cache folders (folders on this machine), Build$VERSION, the locale, the launch intent and its deep link, toasts
// and started activities (printed), runOnUiThread (runs at once), UnitySendMessage (queued for the next frame).
// queryIntentServices finds nothing and bindService refuses, so billing and licensing never bind.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class AndroidDevice
    {
        /// <summary>
        /// A real device reports its own Android version, but this stub always reports API level
        /// 30, which is Android 11 and matches Release below.
        /// </summary>
        public const int SdkInt = 30;
        public const string Release = "11";

        static string intentData;
        static AndroidJavaObject launchIntent;
        static readonly AndroidJavaObject activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity", new Dictionary<string, object>(), IntPtr.Zero);
        static readonly Queue<string[]> messages = new Queue<string[]>();

        // The deep link (intent data) the app was started or resumed with; null when started from the launcher.
        public static string IntentData
        {
            get { return intentData; }
            set { lock (activity.fields) { intentData = value; launchIntent = null; } }
        }

        // UnitySendMessage calls are delivered on the main thread at the start of the next frame, as in Unity.
        public static void DeliverMessages()
        {
            while (true)
            {
                string[] m;
                lock (messages)
                {
                    if (messages.Count == 0)
                        return;
                    m = messages.Dequeue();
                }
                GameObject go = GameObject.Find(m[0]);
                if (go == null)
                    Console.WriteLine("UnitySendMessage: GameObject " + m[0] + " not found, " + m[1] + " dropped");
                else
                    go.SendMessage(m[1], m[2]);
            }
        }

        internal static void NotServed(string className, string member)
        {
            Console.WriteLine("Android: " + className + "." + member + " is not served on this device");
        }

        static AndroidJavaObject New(string className)
        {
            return new AndroidJavaObject(className, new Dictionary<string, object>(), IntPtr.Zero);
        }

        static AndroidJavaObject Folder(string path)
        {
            Directory.CreateDirectory(path);
            AndroidJavaObject file = New("java.io.File");
            file.fields["path"] = path;
            return file;
        }

        static AndroidJavaObject Locale()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string language = "en", country = "US";
            if (!string.IsNullOrEmpty(culture.Name))
            {
                language = culture.TwoLetterISOLanguageName;
                country = culture.IsNeutralCulture ? "" : new RegionInfo(culture.Name).TwoLetterISORegionName;
            }
            AndroidJavaObject locale = New("java.util.Locale");
            locale.fields["language"] = language;
            locale.fields["country"] = country;
            return locale;
        }

        static AndroidJavaObject LaunchIntent()
        {
            lock (activity.fields)
            {
                if (launchIntent == null)
                {
                    launchIntent = New("android.content.Intent");
                    launchIntent.fields["action"] = intentData == null ? "android.intent.action.MAIN" : "android.intent.action.VIEW";
                    launchIntent.fields["data"] = intentData;
                }
                return launchIntent;
            }
        }

        static Dictionary<string, object> Extras(AndroidJavaObject intent)
        {
            object extras;
            if (!intent.fields.TryGetValue("extras", out extras))
                intent.fields["extras"] = extras = new Dictionary<string, object>();
            return (Dictionary<string, object>)extras;
        }

        static string Describe(AndroidJavaObject intent)
        {
            var parts = new List<string>();
            foreach (string key in new[] { "action", "type", "data", "package" })
                if (intent.fields.TryGetValue(key, out object v) && v != null)
                    parts.Add(key + "=" + v);
            if (intent.fields.TryGetValue("categories", out object c))
                parts.Add("categories=" + string.Join(",", (List<string>)c));
            foreach (var e in Extras(intent))
                parts.Add(e.Key + "=" + (e.Value is AndroidJavaObject jo ? ToJavaString(jo) : e.Value));
            return string.Join(" ", parts);
        }

        static string ToJavaString(AndroidJavaObject jo)
        {
            if (jo.className == "android.content.Intent")
                return "Intent { " + Describe(jo) + " }";
            object s;
            if (jo.fields.TryGetValue("path", out s) || jo.fields.TryGetValue("uri", out s))
                return (string)s;
            return jo.className;
        }

        internal static void Construct(AndroidJavaObject self, object[] args)
        {
            switch (self.className)
            {
                case "android.content.Intent":
                    if (args.Length > 0 && args[0] is string action)
                        self.fields["action"] = action;
                    break;
                case "java.io.File":
                    self.fields["path"] = args[0] as string;
                    break;
                case "java.util.ArrayList":
                    self.fields["items"] = new List<object>();
                    break;
                case "android.os.Bundle":
                case "android.os.Binder":
                    break;
                default:
                    // Unity's bridge throws when it cannot find the Java class, but here an
                    // unknown class only prints a line and keeps an object with empty state.
                    NotServed(self.className, "<init>");
                    break;
            }
        }

        internal static object GetStatic(string className, string fieldName)
        {
            switch (className + "." + fieldName)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return activity;
                case "android.os.Build$VERSION.SDK_INT": return SdkInt;
                case "android.os.Build$VERSION.RELEASE": return Release;
            }
            // Unity throws for a static field it cannot find, but here the miss is printed and
            // null is returned, which the caller's Convert turns into the type's default.
            NotServed(className, fieldName);
            return null;
        }

        internal static object Call(AndroidJavaObject self, string method, object[] args)
        {
            object arg0 = args.Length > 0 ? args[0] : null;
            // Android's runOnUiThread posts the runnable to the UI thread unless the caller is
            // already on it, but here it runs at once on whatever thread calls, before the fields
            // lock is taken.
            if (self.className == "com.unity3d.player.UnityPlayerActivity" && method == "runOnUiThread")
            {
                ((AndroidJavaRunnable)arg0)();
                return null;
            }
            var f = self.fields;
            lock (f)
            {
                switch (self.className + "." + method)
                {
                    // UnityPlayer
                    case "com.unity3d.player.UnityPlayer.UnitySendMessage":
                        lock (messages) messages.Enqueue(new[] { (string)args[0], (string)args[1], (string)args[2] });
                        return null;

                    // the activity
                    case "com.unity3d.player.UnityPlayerActivity.getPackageName":
                        return Application.identifier;
                    // On Android the internal and external files folders are different places, but
                    // here both names give the same persistentDataPath folder, just as the two
                    // cache calls below share temporaryCachePath.
                    case "com.unity3d.player.UnityPlayerActivity.getFilesDir":
                    case "com.unity3d.player.UnityPlayerActivity.getExternalFilesDir":
                        return Folder(Application.persistentDataPath);
                    case "com.unity3d.player.UnityPlayerActivity.getCacheDir":
                    case "com.unity3d.player.UnityPlayerActivity.getExternalCacheDir":
                        return Folder(Application.temporaryCachePath);
                    case "com.unity3d.player.UnityPlayerActivity.getIntent":
                        return LaunchIntent();
                    case "com.unity3d.player.UnityPlayerActivity.getPackageManager":
                        return New("android.content.pm.PackageManager");
                    case "com.unity3d.player.UnityPlayerActivity.getResources":
                        return New("android.content.res.Resources");
                    case "com.unity3d.player.UnityPlayerActivity.getCurrentFocus":
                        return New("android.view.View");
                    case "com.unity3d.player.UnityPlayerActivity.startActivity":
                        Console.WriteLine("Android: startActivity " + ToJavaString((AndroidJavaObject)arg0));
                        return null;
                    case "com.unity3d.player.UnityPlayerActivity.bindService":
                        Console.WriteLine("Android: bindService " + ToJavaString((AndroidJavaObject)arg0) + " refused: no such service on this device");
                        return false;
                    case "com.unity3d.player.UnityPlayerActivity.unbindService":
                        return null;

                    // android.content.pm.PackageManager: no Google Play, so no service answers an intent
                    case "android.content.pm.PackageManager.queryIntentServices":
                        AndroidJavaObject list = New("java.util.ArrayList");
                        list.fields["items"] = new List<object>();
                        return list;

                    // java.util.ArrayList
                    case "java.util.ArrayList.isEmpty": return ((List<object>)f["items"]).Count == 0;
                    case "java.util.ArrayList.size": return ((List<object>)f["items"]).Count;
                    case "java.util.ArrayList.get": return ((List<object>)f["items"])[System.Convert.ToInt32(arg0)];
                    case "java.util.ArrayList.add": ((List<object>)f["items"]).Add(arg0); return true;

                    // java.io.File, android.net.Uri
                    case "java.io.File.getAbsolutePath":
                        return Path.GetFullPath((string)f["path"]);
                    case "java.io.File.getPath":
                    case "java.io.File.toString":
                        return f["path"];
                    case "android.net.Uri.parse":
                        AndroidJavaObject uri = New("android.net.Uri");
                        uri.fields["uri"] = arg0 as string;
                        return uri;
                    case "android.net.Uri.toString":
                        return f["uri"];

                    // locale: getResources().getConfiguration().locale
                    case "android.content.res.Resources.getConfiguration":
                        AndroidJavaObject configuration = New("android.content.res.Configuration");
                        configuration.fields["locale"] = Locale();
                        return configuration;
                    case "java.util.Locale.getDefault": return Locale();
                    case "java.util.Locale.getLanguage": return f["language"];
                    case "java.util.Locale.getCountry": return f["country"];
                    case "java.util.Locale.toString":
                        return (string)f["country"] == "" ? f["language"] : f["language"] + "_" + f["country"];

                    // android.content.Intent
                    case "android.content.Intent.setAction": f["action"] = arg0; return self;
                    // Android's setType clears any data set earlier and setData clears the type,
                    // but here the two fields are kept side by side.
                    case "android.content.Intent.setType": f["type"] = arg0; return self;
                    case "android.content.Intent.setPackage": f["package"] = arg0; return self;
                    case "android.content.Intent.setData": f["data"] = arg0 is AndroidJavaObject d ? ToJavaString(d) : arg0; return self;
                    case "android.content.Intent.addFlags":
                        f["flags"] = (f.TryGetValue("flags", out object flags) ? (int)flags : 0) | System.Convert.ToInt32(arg0);
                        return self;
                    case "android.content.Intent.addCategory":
                        if (!f.ContainsKey("categories")) f["categories"] = new List<string>();
                        ((List<string>)f["categories"]).Add((string)arg0);
                        return self;
                    case "android.content.Intent.putExtra": Extras(self)[(string)arg0] = args[1]; return self;
                    case "android.content.Intent.getAction": return f.TryGetValue("action", out object a) ? a : null;
                    case "android.content.Intent.getDataString": return f.TryGetValue("data", out object data) ? data : null;
                    case "android.content.Intent.getExtras":
                        if (!f.ContainsKey("extras")) return null;
                        AndroidJavaObject bundle = New("android.os.Bundle");
                        foreach (var e in Extras(self)) bundle.fields[e.Key] = e.Value;
                        return bundle;
                    case "android.content.Intent.createChooser":
                        AndroidJavaObject chooser = New("android.content.Intent");
                        chooser.fields["action"] = "android.intent.action.CHOOSER";
                        Extras(chooser)["android.intent.extra.INTENT"] = arg0;
                        if (args.Length > 1 && args[1] != null) Extras(chooser)["android.intent.extra.TITLE"] = args[1];
                        return chooser;

                    // android.os.Bundle: its fields are its entries
                    case "android.os.Bundle.containsKey": return f.ContainsKey((string)arg0);
                    case "android.os.Bundle.get":
                    case "android.os.Bundle.getParcelable":
                    case "android.os.Bundle.getString":
                    case "android.os.Bundle.getStringArrayList":
                        return f.TryGetValue((string)arg0, out object v) ? v : null;
                    case "android.os.Bundle.getInt":
                        // Android's Bundle.getInt gives the default when the stored value is not
                        // an int, but here any value Convert.ToInt32 accepts is converted, and
                        // getFloat below does the same with Convert.ToSingle.
                        return f.TryGetValue((string)arg0, out object i) ? System.Convert.ToInt32(i) : 0;
                    case "android.os.Bundle.getFloat":
                        return f.TryGetValue((string)arg0, out object x) ? System.Convert.ToSingle(x) : 0f;
                    case "android.os.Bundle.putStringArrayList": f[(string)arg0] = args[1]; return null;

                    // toasts and haptics
                    case "android.widget.Toast.makeText":
                        AndroidJavaObject toast = New("android.widget.Toast");
                        toast.fields["text"] = args.Length > 1 ? args[1] : null;
                        return toast;
                    case "android.widget.Toast.show":
                        Console.WriteLine("Android toast: " + f["text"]);
                        return null;
                    case "android.view.View.performHapticFeedback":
                        Console.WriteLine("Android: haptic feedback " + arg0);
                        return true;
                }
            }
            // Any method not listed above, on any class, is printed and answered with null instead
            // of reaching Java code or throwing, so callers get default values.
            NotServed(self.className, method);
            return null;
        }
    }
}
