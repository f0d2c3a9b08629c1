// Stand-in for the Unity engine's SystemInfo, TouchScreenKeyboard and Handheld (a desktop-like device; settings are only kept).
using System;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public enum AndroidActivityIndicatorStyle
    {
        DontShow = -1,
        Large = 0,
        InversedLarge = 1,
        Small = 2,
        InversedSmall = 3
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceUniqueIdentifier { get { return unsupportedIdentifier; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        /// <summary>
        /// Fixed at 4096 on any machine, as graphicsMemorySize below is fixed at 1024, whereas
        /// Unity reports the real amounts in megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static int maxTextureSize { get { return 4096; } }
        /// <summary>
        /// Every texture and render texture format counts as supported, whatever the argument,
        /// unlike Unity, which asks the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
        public static bool SupportsTextureFormat(TextureFormat format) { return true; }
    }

    public static class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
        public static bool isSupported { get { return false; } }
    }

    public static class Handheld
    {
        static AndroidActivityIndicatorStyle s_Style = AndroidActivityIndicatorStyle.DontShow;

        public static bool activityIndicatorShown { get; private set; }

        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { s_Style = style; }
        public static int GetActivityIndicatorStyle() { return (int)s_Style; }
        public static void StartActivityIndicator() { activityIndicatorShown = true; }
        public static void StopActivityIndicator() { activityIndicatorShown = false; }
        public static void Vibrate() { }
    }
}
