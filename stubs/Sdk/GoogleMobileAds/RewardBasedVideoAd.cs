// Stand-in for Google Mobile Ads for Unity (GoogleMobileAds.Api): no ad is ever loaded.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    /// <summary>Every load request fails with no fill; nothing is shown and nothing is rewarded.</summary>
    public class RewardBasedVideoAd
    {
        private static readonly RewardBasedVideoAd _instance = new RewardBasedVideoAd();

        public static RewardBasedVideoAd Instance
        {
            get { return _instance; }
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// Raises OnAdFailedToLoad synchronously, ignoring the request and ad unit id; the real SDK
        /// loads asynchronously and reports later.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            var handler = OnAdFailedToLoad;
            if (handler != null)
                handler(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {
        }
    }

    public class AdRequest
    {
        public List<string> TestDevices { get; private set; }

        public class Builder
        {
            private readonly List<string> _testDevices = new List<string>();

            public Builder AddTestDevice(string deviceId)
            {
                _testDevices.Add(deviceId);
                return this;
            }

            /// <summary>
            /// Only test devices are kept; the real builder also takes keywords, extras and
            /// targeting.
            /// </summary>
            public AdRequest Build()
            {
                return new AdRequest { TestDevices = new List<string>(_testDevices) };
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }

        public double Amount { get; set; }
    }
}
