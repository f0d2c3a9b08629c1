/*
 * Describes asset bundles and the base URLs they are fetched from, in a form JsonUtility can write
 * and read. It builds download URLs for the config file and for each bundle from every base URL.
 * It finds bundles by exact name or by short name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Bundles {
    [Serializable]
    public class BundleConfig {
        [Serializable]
        public class Bundle {
            public string Name;
            public bool External;
            public uint Crc;
            public string Hash;

            public string[] Dependencies;

            /// <summary>
            /// Caches for Hash128 and ShortName, computed on first read and not refreshed if Hash
            /// or Name change later.
            /// </summary>
            Hash128? _hash128;

            string _shortName;

            public Bundle() {
            }

            public string ShortName {
                get { return _shortName ?? (_shortName = BundleUtils.ShortBundleName(Name)); }
            }

            public Hash128 Hash128 {
                get { return _hash128 ?? (_hash128 = Hash128.Parse(Hash)).Value; }
            }

            public bool IsVariation {
                // True when the name differs from its short form as computed by BundleUtils.
                get { return Name != ShortName; }
            }

            public string GetExternalFileName() {
                // E.g. Name "ui", Hash "abc" and Crc 42 give "ui.abc-42".
                return Name + "." + Hash + "-" + Crc;
            }
        }

        public string AppVersion;
        public string[] BaseUrls;

        public List<Bundle> Bundles = new List<Bundle>();

        public BundleConfig() {
        }

        public bool IsBundleExternal(string bundle) {
            var conf = FindConfig(bundle);
            return conf != null && conf.External;
        }

        public string[] GetConfigUrls() {
            if (BaseUrls == null) {
                return null;
            }

            string subfolder = BundleUtils.GetPlatformSubfolder();
            string name = BundleUtils.GetExternalBundleConfigFilename(AppVersion);
            var res = new string[BaseUrls.Length];
            for (int i = 0; i < BaseUrls.Length; ++i) {
                // One URL per base URL, in the same order, built as base/platform subfolder/file
                // name.
                res[i] = BaseUrls[i] + "/" + subfolder + "/" + name;
            }

            return res;
        }

        /// <summary>
        /// Returns null when there are no base URLs or no config matches; the External flag is not
        /// checked.
        /// </summary>
        public string[] GetExternalBundleUrls(string bundle) {
            var conf = FindConfig(bundle);
            if (BaseUrls == null || conf == null) {
                return null;
            }

            string subfolder = BundleUtils.GetPlatformSubfolder();
            string name = conf.GetExternalFileName();
            var res = new string[BaseUrls.Length];
            for (int i = 0; i < BaseUrls.Length; ++i) {
                res[i] = BaseUrls[i] + "/" + subfolder + "/" + name;
            }

            return res;
        }

        public bool HasExternalBundles() {
            for (int i = 0; i < Bundles.Count; ++i) {
                if (Bundles[i].External) {
                    return true;
                }
            }
            return false;
        }

        public bool HasInternalBundles() {
            for (int i = 0; i < Bundles.Count; ++i) {
                if (!Bundles[i].External) {
                    return true;
                }
            }
            return false;
        }

        public Bundle FindConfig(string bundle) {
            // Searches from the end, so the last added matching entry wins; an exact name match is
            // tried first, then names are compared in short form.
            int i = Bundles.Count;
            while (i-- > 0) {
                if (Bundles[i].Name == bundle) {
                    return Bundles[i];
                }
            }

            bundle = BundleUtils.ShortBundleName(bundle);
            i = Bundles.Count;
            while (i-- > 0) {
                if (BundleUtils.ShortBundleName(Bundles[i].Name) == bundle) {
                    return Bundles[i];
                }
            }

            return null;
        }

        public void ClearBundles() {
            Bundles.Clear();
        }

        public void AddBundleConfig(Bundle bundle) {
            Bundles.Add(bundle);
        }

        public string ToJson() {
            return JsonUtility.ToJson(this, true);
        }

        public static bool CorrectJson(string json) {
            // A shallow check only: the text must start with '{', with no leading whitespace, and
            // contain '}' somewhere.
            return !string.IsNullOrEmpty(json) && json.StartsWith("{") && json.Contains("}");
        }

        public static BundleConfig FromJson(string json) {
            var res = new BundleConfig();
            // On failing input the result is an empty config with no bundles and with null URLs
            // and version; otherwise, fields present in the JSON overwrite the defaults.
            if (CorrectJson(json)) {
                JsonUtility.FromJsonOverwrite(json, res);
            }
            return res;
        }
    }
}
