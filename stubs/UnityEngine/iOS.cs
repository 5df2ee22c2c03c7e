// Stand-in for the Unity engine (UnityEngine.iOS): Device.generation and DeviceGeneration, the names the
// UNITY_IOS branch of Cache.cs uses. Plain holders; this build is for Android, where generation is Unknown.
namespace UnityEngine.iOS
{
    public enum DeviceGeneration
    {
        Unknown = 0,
        iPhoneUnknown = 10001
    }

    public static class Device
    {
        public static DeviceGeneration generation { get { return DeviceGeneration.Unknown; } }
    }
}
