#if UNITY_ANDROID || UNITY_IPHONE
using System;
using UnityEngine;
using GoogleMobileAds.Api;
using Unity.Utils;

namespace Unity.Ads
{
    public class AdmobAdapter : IAdsProvider
    {
        //--------------------------------------------------------------------------
        // Events
        //--------------------------------------------------------------------------

        public event Action<IAdsProvider, bool, string, float> OnReward;

        public event Action<IAdsProvider, string> OnWatch;

        public event Action<IAdsProvider> OnLoaded;

        public event Action<IAdsProvider> OnClosed;

        public event Action<IAdsProvider> OnInit;

        //--------------------------------------------------------------------------
        // Private Fields
        //--------------------------------------------------------------------------

        private readonly string _adUnitId;
        private readonly bool _debugVideo;

        private RewardBasedVideoAd _banner;
        private bool _inited;
        private bool _waitLoading;
        private float _preloadTime;

        //--------------------------------------------------------------------------
        // Constructor
        //--------------------------------------------------------------------------

        public AdmobAdapter(string adUnitId, bool debugVideo = false)
        {
            _adUnitId = adUnitId;
            _debugVideo = debugVideo;
        }

        //--------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------

        public string Name
        {
            get { return "Admob"; }
        }

        public AdsChannel Channel
        {
            get { return AdsChannel.Admob; }
        }

        public bool IsReady
        {
            get
            {
                if(!_inited)
                {
                    _inited = true;
                    if(OnInit != null)
                        OnInit(this);
                }
                return Platform.Editor ? false : _banner != null && _banner.IsLoaded();
            }
        }

        public bool IsShow
        {
            get;
            private set;
        }

        public bool Preloading
        {
            get { return _preloadTime > 0 && Time.realtimeSinceStartup - _preloadTime < 60; }
        }

        //--------------------------------------------------------------------------
        // Public Methods
        //--------------------------------------------------------------------------

        public void Preload()
        {
            if(IsReady || Platform.Editor)
                return;

            if(_banner == null)
            {
                _banner = RewardBasedVideoAd.Instance;
                _banner.OnAdLoaded += HandleAdLoaded;
                _banner.OnAdFailedToLoad += HandleAdFailedToLoad;
                _banner.OnAdOpening += HandleAdOpened;
                _banner.OnAdStarted += HandleRewardBasedVideoStarted;
                _banner.OnAdRewarded += HandleRewardBasedVideoRewarded;
                _banner.OnAdClosed += HandleAdClosed;
                _banner.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
            }

            Debug.Log("[Ads.Admob] Request new video");
            _preloadTime = Time.realtimeSinceStartup;
            AdRequest.Builder builder = new AdRequest.Builder();
            if (_debugVideo) builder.AddTestDevice("SIMULATOR");

            _banner.LoadAd(builder.Build(), _adUnitId);
        }

        public bool Show()
        {
            if(!IsReady)
            {
                Debug.LogWarning("[Ads.Admob] Show error: not loaded");
                return false;
            }
            IsShow = true;
            _waitLoading = true;
            _banner.Show();
            Debug.Log("[Ads.Admob] Show");
            return true;
        }

        public void OnDestroy()
        {
            IsShow = false;
            _waitLoading = false;
            if(_banner != null)
            {
                _banner.OnAdLoaded -= HandleAdLoaded;
                _banner.OnAdFailedToLoad -= HandleAdFailedToLoad;
                _banner.OnAdOpening -= HandleAdOpened;
                _banner.OnAdStarted -= HandleRewardBasedVideoStarted;
                _banner.OnAdRewarded -= HandleRewardBasedVideoRewarded;
                _banner.OnAdClosed -= HandleAdClosed;
                _banner.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;
                _banner = null;
            }
        }

        public void OnApplicationPause(bool pauseStatus)
        {
        }

        public void OnApplicationFocus(bool focus)
        {
        }

        //--------------------------------------------------------------------------
        // Private Methods
        //--------------------------------------------------------------------------

        private void HandleAdLoaded(object sender, EventArgs e) 
        {
            _preloadTime = 0;
            Debug.Log("[Ads.Admob] Loaded");
            if(OnLoaded != null)
                OnLoaded(this);
        }
        
        private void HandleAdOpened(object sender, EventArgs e)
        {
            IsShow = true;
            Debug.Log("[Ads.Admob] Opened");
        }
        
        private void HandleRewardBasedVideoStarted(object sender, EventArgs e)
        {
            Debug.Log("[Ads.Admob] Started playing");
            if(OnWatch != null)
                OnWatch(this, null);
        }
        
        private void HandleRewardBasedVideoLeftApplication(object sender, EventArgs e)
        {
            Debug.Log("[Ads.Admob] Leaving the application");
        }
        
        private void HandleAdClosed(object sender, EventArgs e) 
        {
            IsShow = false;
            Debug.Log("[Ads.Admob] Closed");
            if(_waitLoading)
            {
                _waitLoading = false;
                if(OnReward != null)
                    OnReward(this, false, null, 0);
            }
            if(OnClosed != null)
                OnClosed(this);
        }
        
        private void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            _preloadTime = 0;
            Debug.LogWarning("[Ads.Admob] FailedToLoad: " + e.Message); 
        }
        
        private void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            _waitLoading = false;
            string type = args.Type;
            double amount = args.Amount;
            Debug.LogWarning("[Ads.Admob] Reward: " + amount + " " + type);
            if(OnReward != null)
                OnReward(this, true, type, (float)amount);
        }
    }
}
#endif
