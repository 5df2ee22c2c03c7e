/*
 * Thin C# wrappers over Android Java classes, built on Unity's AndroidJavaClass/AndroidJavaObject
 * bridge. Most wrappers hold a Java reference in a public jo field or cache a class handle in a
 * static, and forward each call by Java method name. Parcel, Bundle and IBinder let C# write and
 * read binder transactions. Binder and ServiceConnection are AndroidJavaProxy subclasses that Java
 * calls back into by method name. ServiceConnection.Bind hands the proxy to bindService, and
 * onServiceConnected then delivers an IBinder that callers drive with transact, using Parcels from
 * Parcel.obtain.
 */
using UnityEngine;
using System.Collections;

namespace android {
	namespace os {
		// Environment:
		public static class Environment {
			/// <summary>
			/// Created on the first getClass call and then reused by both static methods below.
			/// </summary>
			private static AndroidJavaClass clazz;
			public static AndroidJavaClass getClass() {
				if(clazz == null) {
					clazz = new AndroidJavaClass("android.os.Environment");
				}
				return clazz;
			}
			
			public static string getExternalStorageState() {
				return getClass().CallStatic<string>("getExternalStorageState");
			}
			
			public static AndroidJavaObject getExternalStorageDirectory() {
				// Returns the Java File object itself, not a path string, and the caller holds
				// that reference.
				return getClass().CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
			}
		}
		
		public static class Build {
			/// <summary>
			/// -1 means SDK_INT has not been read yet, so the Java field is read once and the
			/// cached value is returned after that.
			/// </summary>
			private static int sdkVersion = -1;
            public static int GetSdkVersion()
            {
				if(sdkVersion < 0) {
					using(AndroidJavaClass clazz = new AndroidJavaClass("android.os.Build$VERSION")) {
		            	sdkVersion = clazz.GetStatic<int>("SDK_INT");
					}
				}
				return sdkVersion;
            }
		}
		
		public class IBinder {
			public const int FIRST_CALL_TRANSACTION		= 0x00000001;
		    public const int LAST_CALL_TRANSACTION		= 0x00ffffff;
			/// <summary>
			/// Packs four characters into one int, one character per byte from the high byte to the
			/// low byte.
			/// </summary>
			public const int INTERFACE_TRANSACTION		= ('_'<<24)|('N'<<16)|('T'<<8)|'F';
			public const int FLAG_ONEWAY				= 0x00000001;
		
		    public AndroidJavaObject jo;
		    
		    public IBinder(AndroidJavaObject obj) {
		        jo = obj;
		    }

			public bool transact(int code, Parcel data, Parcel reply, int flags) {
				return jo.Call<bool>("transact", code, data.jo, reply.jo, flags);
			}
		}
		
		/// <summary>
		/// Java sees this proxy as an android.os.IBinder, and calls that arrive by name (hashCode,
		/// transact) reach the private methods below through the proxy's name-based dispatch.
		/// </summary>
		public class Binder : AndroidJavaProxy {
		    public const int DUMP_TRANSACTION = ('_'<<24)|('D'<<16)|('M'<<8)|'P';
		
		    public Binder() : base("android.os.IBinder") {
		        // token is a real android.os.Binder that supplies identity through hashCode and
		        // handles every transaction this proxy does not.
		        token = new AndroidJavaObject("android.os.Binder");
		    }

		    public AndroidJavaObject token;

		    private int hashCode() {
		        return token.Call<int>("hashCode");
		    }

		    private bool transact(int code, AndroidJavaObject _data, AndroidJavaObject _reply, int flags) {
		        // Codes in the user range 1..0x00ffffff are wrapped in Parcels and sent to
		        // onTransact. Other codes, such as INTERFACE_TRANSACTION or DUMP_TRANSACTION, go
		        // straight to the token.
		        if (code >= IBinder.FIRST_CALL_TRANSACTION && code <= IBinder.LAST_CALL_TRANSACTION) {
	                return onTransact(code, new Parcel(_data), new Parcel(_reply), flags);
		        } else {
		            return token.Call<bool>("transact", code, _data, _reply, flags);
		        }
		    }
		    
		    /// <summary>
		    /// Subclasses override this to handle their own codes, and the base version forwards to
		    /// the token's transact.
		    /// </summary>
		    protected virtual bool onTransact(int code, Parcel data, Parcel reply, int flags) {
                return token.Call<bool>("transact", code, data.jo, reply.jo, flags);
		    }
		}

		public class Parcel {
			/// <summary>
			/// Shared android.os.Parcel class handle, created on the first obtain call.
			/// </summary>
			public static AndroidJavaClass clazz;

			public AndroidJavaObject jo;

			public Parcel(AndroidJavaObject obj) {
				jo = obj;
			}

			public static Parcel obtain() {
				if(clazz == null) {
                	clazz = new AndroidJavaClass("android.os.Parcel");
				}
				// Parcels come from Android's pool, so pair each obtain with recycle once the
				// transaction is done.
				return new Parcel(clazz.CallStatic<AndroidJavaObject>("obtain"));
			}

			public void recycle() {
				jo.Call("recycle");
			}

			public void writeInterfaceToken(string interfaceName) {
				jo.Call("writeInterfaceToken", interfaceName);
			}

			public void writeInt(int val) {
				jo.Call("writeInt", val);
			}

			public void writeLong(long val) {
				jo.Call("writeLong", val);
			}

			public void writeString(string val) {
				jo.Call("writeString", val);
			}

			public void writeStrongBinder(AndroidJavaObject val) {
				jo.Call("writeStrongBinder", val);
			}

			/// <summary>
			/// Passes the C# proxy itself, so Java receives the AndroidJavaProxy as the binder.
			/// </summary>
			public void writeStrongBinder(Binder val) {
				jo.Call("writeStrongBinder", val);
			}

			/// <summary>
			/// Call this on a reply Parcel before reading any results, because Android rethrows
			/// here any exception the remote side wrote into the reply.
			/// </summary>
			public void readException() {
				jo.Call("readException");
			}

			public int readInt() {
				return jo.Call<int>("readInt");
			}

			public string readString() {
				return jo.Call<string>("readString");
			}

			public void enforceInterface(string interfaceName) {
				jo.Call("enforceInterface", interfaceName);
			}
		}

		public class Bundle {
			public AndroidJavaObject jo;

			public Bundle() {
				jo = new AndroidJavaObject("android.os.Bundle");
			}

			public Bundle(AndroidJavaObject obj) {
				jo = obj;
			}

			public bool containsKey(string key) {
				return jo.Call<bool>("containsKey", key);
			}

			public void putStringArrayList(string key, string[] value) {
				// The ArrayList is created with capacity value.Length and the strings are appended
				// in order. A null array throws on value.Length before the list is stored.
				AndroidJavaObject jstrlist = new AndroidJavaObject("java.util.ArrayList", value.Length);
				foreach(string str in value) {
					jstrlist.Call<bool>("add", str);
				}
				jo.Call("putStringArrayList", key, jstrlist);
			}

			public AndroidJavaObject get(string key) {
				return jo.Call<AndroidJavaObject>("get", key);
			}

			public AndroidJavaObject getParcelable(string key) {
				return jo.Call<AndroidJavaObject>("getParcelable", key);
			}

			public int getInt(string key) {
				return jo.Call<int>("getInt", key);
			}

			public float getFloat(string key) {
				return jo.Call<float>("getFloat", key);
			}

			public string getString(string key) {
				return jo.Call<string>("getString", key);
			}

			/// <summary>
			/// Copies the Java list into a C# array one element at a time, which costs one bridge
			/// call per element and keeps the order.
			/// </summary>
			public string[] getStringArrayList(string key) {
				AndroidJavaObject jstrlist = jo.Call<AndroidJavaObject>("getStringArrayList", key);
				int listLength = jstrlist.Call<int>("size");
				string[] strArr = new string[listLength];
				for(int i = 0; i < listLength; i += 1) {
					strArr[i] = jstrlist.Call<string>("get", i);
				}
				return strArr;
			}

			public void writeToParcel(Parcel parcel, int flags) {
				jo.Call("writeToParcel", parcel.jo, flags);
			}

    		public static Bundle createFromParcel(Parcel source) {
				// Bundle.CREATOR is the Parcelable creator that rebuilds a Bundle from the
				// parcel's current read position.
				AndroidJavaClass clazz = new AndroidJavaClass("android.os.Bundle");
				AndroidJavaObject creator = clazz.GetStatic<AndroidJavaObject>("CREATOR");
                return new Bundle(creator.Call<AndroidJavaObject>("createFromParcel", source.jo));
            }

			/// <summary>
			/// Returns 0 when the lookup throws, when nothing is stored, or when the Java reference
			/// is null. Otherwise it unboxes the stored number through intValue, so a stored 7
			/// gives 7.
			/// </summary>
			public int getResponseCode() {
				AndroidJavaObject ajo;
				try {
					ajo = get("RESPONSE_CODE");
				} catch {
					return 0;
				}

				if(ajo == null || ajo.GetRawObject() == System.IntPtr.Zero) {
					return 0;
				}
				return ajo.Call<int>("intValue");
			}
		}
	}

	namespace content {
		public class Context {
			public AndroidJavaObject jo;

			public Context(AndroidJavaObject obj) {
				jo = obj;
			}

			public string getPackageName() {
				return jo.Call<string>("getPackageName");
			}

			public string getFilesDir() {
				// The using block releases the Java File reference once its absolute path has been
				// read, and the two cache-directory methods below follow the same pattern.
				using(AndroidJavaObject file = jo.Call<AndroidJavaObject>("getFilesDir")) {
					return file.Call<string>("getAbsolutePath");
				}
			}

			public string getCacheDir() {
				using(AndroidJavaObject file = jo.Call<AndroidJavaObject>("getCacheDir")) {
					return file.Call<string>("getAbsolutePath");
				}
			}

			public string getExternalCacheDir() {
				using(AndroidJavaObject file = jo.Call<AndroidJavaObject>("getExternalCacheDir")) {
					return file.Call<string>("getAbsolutePath");
				}
			}

			public void startActivity(AndroidJavaObject intent) {
				jo.Call("startActivity", intent);
			}
		}

		/// <summary>
		/// bindService receives this proxy as its ServiceConnection. bound records whether the last
		/// bind succeeded, so Unbind calls unbindService only after a successful bind.
		/// </summary>
		public class ServiceConnection : AndroidJavaProxy {
            bool bound = false;
            
            /// <summary>
            /// Static, so every instance shares it: hashCode sets it and equals reads it.
            /// </summary>
            static bool thatWasMe = false;
			
			const int BIND_AUTO_CREATE = 0x0001;

            public ServiceConnection() : base("android.content.ServiceConnection") {
            }
			
			public event System.Action onDisconnected;
			public event System.Action<android.os.IBinder> onConnected;

			void onServiceDisconnected(AndroidJavaObject name) {
				if(onDisconnected != null)
					onDisconnected();
			}

			void onServiceConnected(AndroidJavaObject name, AndroidJavaObject binder) {
				// Wraps the raw binder so callers can transact with Parcels.
				if(onConnected != null)
					onConnected(new android.os.IBinder(binder));
			}

			string toString() {
				return ToString ();
			}

			// NOTE: this must be present for intent selection to work
			int hashCode() {
				thatWasMe = true;
				return GetHashCode();
			}

			// NOTE: this must be present for intent selection to work
			bool equals(AndroidJavaObject o) {
				// Clears the shared flag and then asks o for its hashCode. The flag turns true
				// only when that call lands back in a ServiceConnection proxy's hashCode, so
				// equals returns true for such proxies and false for other Java objects.
				thatWasMe = false;
                o.Call<int>("hashCode");
                return thatWasMe;
			}
			
			public bool Bind(AndroidJavaObject activity, string intentName, string intentPackageName) {
				AndroidJavaObject serviceIntent = new AndroidJavaObject("android.content.Intent", intentName);
				serviceIntent.Call<AndroidJavaObject>("setPackage", intentPackageName);

				AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
				// Resolves the intent first. When no service in that package matches, the method
				// disposes the intent and returns false without binding.
				AndroidJavaObject queryIntentServicesResultInfo = packageManager.Call<AndroidJavaObject>("queryIntentServices", serviceIntent, 0);
				if(queryIntentServicesResultInfo.Call<bool>("isEmpty")) {
					serviceIntent.Dispose();
                    return false;
				}

				// BIND_AUTO_CREATE == 0x0001
                bound = activity.Call<bool>("bindService", serviceIntent, this, BIND_AUTO_CREATE);
				
				// This overload disposes the intent it built, whether or not bindService
				// succeeded.
				serviceIntent.Dispose();

				return bound;
			}

			/// <summary>
			/// Binds with caller-supplied flags, and the intent stays owned by the caller.
			/// </summary>
			public bool Bind(AndroidJavaObject activity, AndroidJavaObject serviceIntent, int flags) {
				bound = activity.Call<bool>("bindService", serviceIntent, this, flags);

				return bound;
			}
			
			public void Unbind(AndroidJavaObject activity) {
			    if(!bound) return;
			    
			    activity.Call("unbindService", this);
			    bound = false;
			}
		}
	}

	namespace app {
		public class Activity : android.content.Context {
			public Activity(AndroidJavaObject obj) : base(obj) {
			}

			/// <summary>
			/// Set from UnityPlayer.currentActivity on the first access of current and never
			/// replaced afterwards.
			/// </summary>
			static Activity _current = null;
			public static Activity current {
				get {
					if(_current == null) {
	                	using(AndroidJavaClass clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
	                       AndroidJavaObject jo = clazz.GetStatic<AndroidJavaObject>("currentActivity");
						_current = new Activity(jo);
					}}
					
					return _current;
				}
			}
			
			public void runOnUiThread(System.Action runnable) {
				// Wraps the Action in a Java Runnable, which runs later on the Android UI thread
				// and not on the calling thread.
				jo.Call("runOnUiThread", new AndroidJavaRunnable(runnable));
			}

			public AndroidJavaObject getIntent() {
				return jo.Call<AndroidJavaObject>("getIntent");
			}

			public void exitToHome() {
				// The MAIN action plus the HOME category targets the home screen, and the using
				// block releases the intent after startActivity.
				using(AndroidJavaObject homeIntent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN")) {
					homeIntent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
					startActivity(homeIntent);
				}
			}
		}
	}

	namespace widget {
		/// <summary>
		/// Thin wrapper around android Toast class.
		/// http://developer.android.com/reference/android/widget/Toast.html
		/// </summary>
		public class Toast
		{
			public const int LENGTH_SHORT = 0;
			public const int LENGTH_LONG = 1;

			private const string CLASS_NAME = "android.widget.Toast";

			private static AndroidJavaClass clazz;

			/// <summary>
			/// Gets the UnityEngine.AndroidJavaClass object for android Toast class.
			/// </summary>
			public static AndroidJavaClass getClass()
			{
				if (clazz == null) {
					clazz = new AndroidJavaClass (CLASS_NAME);
				}
				return clazz;
			}

			public static void showText(string text, int duration = LENGTH_SHORT)
			{
				// makeText and show run inside the UI-thread callback, which takes its context
				// from UnityPlayer.currentActivity again. duration expects LENGTH_SHORT or
				// LENGTH_LONG.
				android.app.Activity.current.runOnUiThread(delegate() {
				using(AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
					AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

					AndroidJavaObject toast = getClass().CallStatic<AndroidJavaObject>(
						"makeText", 
						currentActivity,
						text, 
						duration);
					toast.Call("show");
				}
				});
			}
		}
	}
}
