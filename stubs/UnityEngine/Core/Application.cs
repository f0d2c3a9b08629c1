// Stand-in for the Unity engine's Application (platform facts, paths, log event, Quit).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Turkish = 37,
        Ukrainian = 38,
        Chinese = 6,
        Unknown = 43
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every message given to Debug.</summary>
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h != null) h(condition, stackTrace, type);
        }

        /// <summary>
        /// These fixed values stand in for build settings; unlike Unity, where platform, version,
        /// productName, companyName, systemLanguage and internetReachability are read-only, they
        /// all have setters here.
        /// </summary>
        static Application()
        {
            targetFrameRate = -1;
            platform = RuntimePlatform.LinuxPlayer;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            absoluteURL = string.Empty;
            bundleIdentifier = "com.belrinex.client";
            version = "1.0";
            productName = "BelriNex";
            companyName = "BelriNex";
            systemLanguage = SystemLanguage.English;
        }

        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static RuntimePlatform platform { get; set; }
        public static NetworkReachability internetReachability { get; set; }
        public static string absoluteURL { get; set; }
        public static string bundleIdentifier { get; set; }
        public static string identifier { get { return bundleIdentifier; } }
        public static string version { get; set; }
        public static string productName { get; set; }
        public static string companyName { get; set; }
        public static SystemLanguage systemLanguage { get; set; }
        /// <summary>
        /// isPlaying, isEditor and isFocused are fixed: there is no editor and focus never changes.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isFocused { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static string unityVersion { get { return "5.6.0f3"; } }

        /// <summary>The folder the host runs from.</summary>
        public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>BELRINEX_DATA_DIR, or a folder under the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("BELRINEX_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "belrinex");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string temporaryCachePath { get { return Path.Combine(Path.GetTempPath(), "belrinex-cache"); } }

        /// <summary>Nothing opens a browser here; the address is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        /// <summary>Sends OnApplicationQuit to the scripts and stops the frame loop.</summary>
        public static void Quit() { Engine.Quit(); }

        /// <summary>
        /// Does nothing; in a Unity web build it calls a function of the page's script.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args) { }

        public static float GetStreamProgressForLevel(int levelIndex) { return 1f; }
        public static float GetStreamProgressForLevel(string levelName) { return 1f; }
        public static bool CanStreamedLevelBeLoaded(int levelIndex) { return true; }
        public static bool CanStreamedLevelBeLoaded(string levelName) { return true; }
    }
}
