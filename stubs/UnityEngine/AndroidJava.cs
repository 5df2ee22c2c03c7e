// Stand-in for the Unity engine (UnityEngine): the Android Java bridge (AndroidJavaObject, AndroidJavaClass,
// AndroidJavaProxy, AndroidJavaRunnable, AndroidJNI). Written from the callers in src/. There is no Java VM:
// each call is answered by AndroidDevice (AndroidDevice.cs), a device with no Google Play on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        static int lastHandle;

        // The Java object is its class name and its state (fields, extras, list items); every reference handed
        // out (a return value, currentActivity, ...) is a new AndroidJavaObject over the same state, as in JNI.
        internal readonly string className;
        internal readonly Dictionary<string, object> fields;
        readonly IntPtr handle;
        bool disposed;

        public AndroidJavaObject(string className, params object[] args)
            : this(className, new Dictionary<string, object>(), IntPtr.Zero)
        {
            AndroidDevice.Construct(this, args ?? new object[] { null });
        }

        internal AndroidJavaObject(string className, Dictionary<string, object> fields, IntPtr handle)
        {
            this.className = className;
            this.fields = fields;
            // The handle is a counter value, not a JNI reference, so GetRawObject never points at
            // a Java object.
            this.handle = handle != IntPtr.Zero ? handle : new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        internal AndroidJavaObject NewReference() { return new AndroidJavaObject(className, fields, handle); }

        public void Call(string methodName, params object[] args)
        {
            AndroidDevice.Call(this, methodName, args ?? new object[] { null });
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Convert<ReturnType>(AndroidDevice.Call(this, methodName, args ?? new object[] { null }));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            AndroidDevice.Call(this, methodName, args ?? new object[] { null });
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Convert<ReturnType>(AndroidDevice.Call(this, methodName, args ?? new object[] { null }));
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            object value;
            lock (fields)
            {
                // Unity throws for a missing field, but here the miss is printed and the type's
                // default is returned.
                if (!fields.TryGetValue(fieldName, out value))
                    AndroidDevice.NotServed(className, fieldName);
            }
            return Convert<FieldType>(value);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Convert<FieldType>(AndroidDevice.GetStatic(className, fieldName));
        }

        public IntPtr GetRawObject() { return disposed ? IntPtr.Zero : handle; }

        /// <summary>
        /// Only marks the wrapper, after which GetRawObject gives IntPtr.Zero, and no Java
        /// reference is released.
        /// </summary>
        public void Dispose() { disposed = true; }

        static T Convert<T>(object value)
        {
            if (value == null)
                return default(T);
            if (value is AndroidJavaObject jo && !(value is AndroidJavaClass))
                value = jo.NewReference();
            if (value is T t)
                return t;
            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                Console.WriteLine("AndroidJavaObject: cannot convert " + value.GetType().Name + " to " + typeof(T).Name);
                return default(T);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, new Dictionary<string, object>(), IntPtr.Zero)
        {
        }
    }

    public class AndroidJavaProxy
    {
        public readonly AndroidJavaClass javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = new AndroidJavaClass(javaInterface);
        }
    }

    public static class AndroidJNI
    {
        /// <summary>
        /// Both return 0, the JNI success code, without attaching anything.
        /// </summary>
        public static int AttachCurrentThread() { return 0; }
        public static int DetachCurrentThread() { return 0; }
    }
}
