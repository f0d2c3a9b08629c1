using System.Collections.Generic;
using Firebase.Analytics;

namespace Unity.GameEngine
{
    /// <summary>
    /// Static wrapper that reports game events to Firebase Analytics.
    /// </summary>
    public static class FirebaseAdapter
    {
        public static void OnLevelUp(int level)
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp, new Parameter(FirebaseAnalytics.ParameterLevel, level));
        }

        /// <summary>
        /// amount is what the purchase gave (gems), not its price.
        /// </summary>
        public static void OnPayment(int amount)
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase, new Parameter(FirebaseAnalytics.ParameterValue, amount));
        }

        public static void OnEvent(string name, Dictionary<string, string> data)
        {
            var parameters = new Parameter[data.Count];
            var i = 0;
            foreach (var pair in data)
                parameters[i++] = new Parameter(pair.Key, pair.Value);
            FirebaseAnalytics.LogEvent(name, parameters);
        }
    }
}
