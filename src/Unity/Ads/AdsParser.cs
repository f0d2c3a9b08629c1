/*
 * Reads a JSON config and returns the rewarded-video channels it lists, each with its priority and
 * the config's top-level version string. The channels object sits at
 * placements.rewarded_video.channels, keyed by channel name. GetValue walks each level and stops
 * at the first missing key or non-object value.
 */
using System.Collections.Generic;
using Common.Nexus.MiniJSON;
using System;

namespace Unity.Ads {
    public static class AdsParser {
        /// <summary>
        /// Returns null when the path is missing, channels is not an object, or no entry survives;
        /// e.g. channels {"AdMob":{"priority":2},"foo":{"priority":5}} yield one Admob entry with
        /// priority 2.
        /// </summary>
        public static AdsProbably[] Parse(string json) {
            AdsProbably[] res = null;

            object v, rewarded, channels;
            var param = Json.Deserialize(json);
            if (GetValue(param, "placements", out v)
                && GetValue(v, "rewarded_video", out rewarded)
                && GetValue(rewarded, "channels", out channels)) {
                object versionObj;
                GetValue(param, "version", out versionObj);
                // The version is null when it is absent or not a string, and the same value goes
                // into every entry.
                var version = versionObj as string;

                var ch = channels as Dictionary<string, object>;
                if (ch != null) {
                    var list = new List<AdsProbably>();
                    foreach (var item in ch.Keys) {
                        object priorityObj;
                        var channel = StringToChannel(item);
                        if (channel != AdsChannel.None && GetValue(ch[item], "priority", out priorityObj)) {
                            int priority = Convert.ToInt32(priorityObj);
                            // Entries with zero or negative priority are dropped, as are unknown
                            // names and entries without a priority key.
                            if (priority > 0) {
                                list.Add(new AdsProbably {
                                    Channel = channel,
                                    Priority = priority,
                                    Version = version
                                });
                            }
                        }
                    }

                    if (list.Count > 0) {
                        res = list.ToArray();
                    }
                }
            }

            return res;
        }

        public static AdsChannel StringToChannel(string channelName) {
            // Matching ignores case, and any other name maps to None.
            switch (channelName.ToLowerInvariant()) {
                case "admob": return AdsChannel.Admob;
                case "adcolony": return AdsChannel.Adcolony;
                case "appodeal": return AdsChannel.Appodeal;
                case "supersonic": return AdsChannel.Supersonic;
                case "unityads": return AdsChannel.UnityAds;
            }
            return AdsChannel.None;
        }

        static bool GetValue(object fromObj, string key, out object res) {
            var dict = fromObj as Dictionary<string, object>;
            if (dict != null) {
                return dict.TryGetValue(key, out res);
            }

            res = null;
            return false;
        }
    }
}
