// Stand-in for the Unity engine's PlayerPrefs: keys and values kept in a plain text file (or in memory only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The file is BELRINEX_PLAYERPREFS when that variable is set, else playerprefs.txt under the temp folder's "belrinex"
    /// folder. <see cref="UseFile"/> switches to another file, or with null to memory only (for tests).
    /// Each change is written at once.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string s_Path;
        static bool s_Loaded;

        public static string DefaultFilePath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("BELRINEX_PLAYERPREFS");
                return string.IsNullOrEmpty(p) ? Path.Combine(Path.Combine(Path.GetTempPath(), "belrinex"), "playerprefs.txt") : p;
            }
        }

        /// <summary>The file in use; null when values are kept in memory only.</summary>
        public static string FilePath { get { EnsureLoaded(); return s_Path; } }

        /// <summary>Uses the given file from now on (loading what it holds); null keeps values in memory only, starting empty.</summary>
        public static void UseFile(string path)
        {
            lock (s_Values)
            {
                s_Path = path;
                s_Values.Clear();
                s_Loaded = true;
                Load();
            }
        }

        static void EnsureLoaded()
        {
            lock (s_Values)
            {
                if (s_Loaded) return;
                s_Loaded = true;
                s_Path = DefaultFilePath;
                Load();
            }
        }

        static void Load()
        {
            if (s_Path == null || !File.Exists(s_Path)) return;
            foreach (var line in File.ReadAllLines(s_Path, Encoding.UTF8))
            {
                // Each line holds a type letter, an escaped key and an escaped value separated by
                // tabs. Lines of another shape, unknown letters and numbers that fail to parse are
                // skipped. Unity instead keeps prefs in platform storage such as the Windows
                // registry.
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), raw = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "i": int i; if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) s_Values[key] = i; break;
                    case "f": float f; if (float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) s_Values[key] = f; break;
                    case "s": s_Values[key] = raw; break;
                }
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static void Save()
        {
            EnsureLoaded();
            lock (s_Values)
            {
                if (s_Path == null) return;
                var sb = new StringBuilder();
                foreach (var kv in s_Values)
                {
                    string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string raw = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(raw)).Append('\n');
                }
                string dir = Path.GetDirectoryName(s_Path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(s_Path, sb.ToString(), Encoding.UTF8);
            }
        }

        static void Set(string key, object value)
        {
            EnsureLoaded();
            lock (s_Values) s_Values[key] = value;
            // Each Set, DeleteKey and DeleteAll rewrites the whole file at once, unlike Unity,
            // which holds changes in memory until Save is called or the application quits.
            Save();
        }

        static T Get<T>(string key, T defaultValue)
        {
            EnsureLoaded();
            lock (s_Values)
            {
                object v;
                return s_Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }
        public static string GetString(string key) { return Get(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            lock (s_Values) return s_Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            lock (s_Values) s_Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            EnsureLoaded();
            lock (s_Values) s_Values.Clear();
            Save();
        }
    }
}
