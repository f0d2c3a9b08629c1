// Stand-in for the AdColony SDK for Unity (AdColony.Ads): configures, never fills an ad request.
using System;
using System.Collections.Generic;

namespace AdColony
{
    /// <summary>Configuration completes with no zones; every interstitial request fails.</summary>
    public static class Ads
    {
        public static event Action<List<Zone>> OnConfigurationCompleted;
        public static event Action<InterstitialAd> OnRequestInterstitial;
        public static event Action OnRequestInterstitialFailed;
        public static event Action<InterstitialAd> OnOpened;
        public static event Action<InterstitialAd> OnClosed;
        public static event Action<InterstitialAd> OnExpiring;
        public static event Action<string, bool, string, int> OnRewardGranted;

        /// <summary>
        /// Calls back synchronously and ignores the app id, options and zone ids; the real SDK
        /// reports completion later, from its native callback.
        /// </summary>
        public static void Configure(string appId, AppOptions appOptions, params string[] zoneIds)
        {
            var handler = OnConfigurationCompleted;
            if (handler != null)
                handler(new List<Zone>());
        }

        public static void RequestInterstitialAd(string zoneId, AdOptions adOptions)
        {
            var handler = OnRequestInterstitialFailed;
            if (handler != null)
                handler();
        }

        public static void ShowAd(InterstitialAd ad)
        {
        }
    }

    public class AppOptions
    {
    }

    public class AdOptions
    {
        public bool ShowPrePopup;
        public bool ShowPostPopup;
    }

    public class InterstitialAd
    {
        public string Id;
        public string ZoneId;
        public bool Expired;
    }

    public class Zone
    {
    }
}
