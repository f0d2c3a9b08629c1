/*
 * Wraps the AdColony SDK as an IAdsProvider for rewarded video. The constructor attaches handlers
 * to the SDK's static events and configures the SDK, except in the editor. Preload sends requests
 * only after the configuration callback, and the ad the SDK delivers becomes the one Show plays. A
 * small status machine, driven by Show and the app focus and pause callbacks, judges whether the
 * video is actually on screen and raises OnWatch when it is. Closing or expiry clears the loaded
 * ad and the status, and OnDestroy detaches the handlers.
 */
using System;
using System.Collections.Generic;
using AdColony;
using UnityEngine;
using Unity.Utils;

namespace Unity.Ads
{
    public class AdColonyAdapter : IAdsProvider
    {
        /// <summary>
        /// Tracks the steps from calling Show, through focus loss, to the app being paused, which
        /// is taken as the video playing.
        /// </summary>
        enum Status
        {
            None,
            WaitDialog,
            WaitVideo,
            ShowVideo
        }

        //--------------------------------------------------------------------------
        // Events
        //--------------------------------------------------------------------------

        public event Action<IAdsProvider, string> OnWatch;

        public event Action<IAdsProvider, bool, string, float> OnReward;

        public event Action<IAdsProvider> OnLoaded;

        public event Action<IAdsProvider> OnClosed;

        public event Action<IAdsProvider> OnInit;

        //--------------------------------------------------------------------------
        // Private Fields
        //--------------------------------------------------------------------------

        private readonly string _appId;
        private readonly string[] _zoneIds;
        private Status _status;
        /// <summary>
        /// Zero means focus has not come back since WaitVideo began; otherwise it holds the time
        /// focus returned, which opens the 3-second window checked in WaitingVideo.
        /// </summary>
        private float _startWaitVideo;

        private InterstitialAd _loaded;
        private bool _configurated;
        /// <summary>
        /// Zero when no request is pending; otherwise the real time of the last Preload.
        /// </summary>
        private float _preloadTime;

        //--------------------------------------------------------------------------
        // Constructor
        //--------------------------------------------------------------------------

        public AdColonyAdapter(string appId, string[] zoneIds)
        {
            _appId = appId;
            _zoneIds = zoneIds;

            // These are static SDK events, so the handlers stay attached until OnDestroy removes
            // them.
            AdColony.Ads.OnConfigurationCompleted += OnConfigurationCompleted;
            AdColony.Ads.OnRequestInterstitial += OnRequestInterstitial;
            AdColony.Ads.OnRequestInterstitialFailed += OnRequestInterstitialFailed;
            AdColony.Ads.OnOpened += OnOpened;
            AdColony.Ads.OnClosed += OnBannerClosed;
            AdColony.Ads.OnExpiring += OnExpiring;
            AdColony.Ads.OnRewardGranted += OnRewardGranted;
            Init();
        }

        //--------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------

        public string Name
        {
            get { return "AdColony"; }
        }

        public AdsChannel Channel
        {
            get { return AdsChannel.Adcolony; }
        }
        
        public bool IsReady
        {
            // An expired ad counts as not ready even before OnExpiring clears it.
            get { return _loaded != null && !_loaded.Expired; }
        }

        public bool IsShow
        {
            get { return IsReady && (_status == Status.WaitDialog || WaitingVideo || _status == Status.ShowVideo); }
        }

        public bool Preloading
        {
            // A request counts as in progress for 60 seconds even if no callback arrives;
            // preloaded at 100s, it is still Preloading at 159s but not at 160s.
            get { return _preloadTime > 0 && Time.realtimeSinceStartup - _preloadTime < 60; }
        }

        //--------------------------------------------------------------------------
        // Public Methods
        //--------------------------------------------------------------------------

        public void Preload()
        {
            // Before configuration completes, the request is dropped silently, so the caller must
            // Preload again after OnInit.
            if(!_configurated || IsReady)
                return;

            Debug.Log("[Ads.AdColony] Request new video");
            _preloadTime = Time.realtimeSinceStartup;
            AdOptions opts = new AdOptions
            {
                ShowPrePopup = false,
                ShowPostPopup = false
            };
            // One request goes out per zone, and each delivered ad overwrites _loaded, so the last
            // one to arrive is the one shown.
            foreach (string zoneId in _zoneIds)
                AdColony.Ads.RequestInterstitialAd(zoneId, opts);
        }

        public bool Show()
        {
            if(!IsReady)
            {
                Debug.LogWarning("[Ads.AdColony] Show error: not loaded");
                return false;
            }
            // Losing focus next, in OnApplicationFocus, moves this on to WaitVideo.
            _status = Status.WaitDialog;
            AdColony.Ads.ShowAd(_loaded);
            Debug.Log("[Ads.AdColony] Show");
            return true;
        }

        public void OnDestroy()
        {
            AdColony.Ads.OnConfigurationCompleted -= OnConfigurationCompleted;
            AdColony.Ads.OnRequestInterstitial -= OnRequestInterstitial;
            AdColony.Ads.OnRequestInterstitialFailed -= OnRequestInterstitialFailed;
            AdColony.Ads.OnOpened -= OnOpened;
            AdColony.Ads.OnClosed -= OnBannerClosed;
            AdColony.Ads.OnExpiring -= OnExpiring;
            AdColony.Ads.OnRewardGranted -= OnRewardGranted;
            // Preload stays inert until a new configuration callback sets this again.
            _configurated = false;
        }

        public void OnApplicationPause(bool paused)
        {
            if(_status == Status.WaitVideo)
            {
                // Only a pause that arrives while the wait window is open promotes to ShowVideo;
                // any other pause or resume event in WaitVideo drops back to None. Example: focus
                // is lost, so the status is WaitVideo with a start of 0, then pause(true) gives
                // ShowVideo and OnWatch fires with the ad's id.
                _status = paused && IsReady && WaitingVideo ? Status.ShowVideo : Status.None;
                if(_status == Status.ShowVideo && OnWatch != null)
                    OnWatch(this, _loaded.Id);
            }
        }

        public void OnApplicationFocus(bool focus)
        {
            if(!IsReady)
                return;

            // Losing focus right after Show is taken as the video taking over the screen.
            if(!focus && _status == Status.WaitDialog)
            {
                _status = Status.WaitVideo;
                _startWaitVideo = 0;
            }
            else if(focus && _status == Status.WaitVideo)
            {
                // Regaining focus starts the 3-second window; with focus back at 50s, a pause at
                // 52s still counts, but one at 53s does not.
                _startWaitVideo = Time.realtimeSinceStartup;
            }
        }

        //--------------------------------------------------------------------------
        // Private Methods
        //--------------------------------------------------------------------------

        private void Reset()
        {
            _loaded = null;
            _status = Status.None;
        }

        private bool WaitingVideo
        {
            // A zero start time means no deadline applies yet.
            get { return _status == Status.WaitVideo && (_startWaitVideo <= 0 || Time.realtimeSinceStartup - _startWaitVideo < 3); }
        }

        private void Init()
        {
            // In the editor Configure is never called, so _configurated stays false and Preload
            // never sends a request.
            if(Platform.Editor)
                return;

            AppOptions opts = new AppOptions();
            AdColony.Ads.Configure(_appId, opts, _zoneIds);
        }

        private void OnConfigurationCompleted(List<Zone> zones)
        {
            _configurated = true;
            Debug.Log("[Ads.AdColony] OnConfigurationCompleted zones count=" + (zones != null ? zones.Count.ToString() : "<null>"));
            if(OnInit != null)
                OnInit(this);
        }

        private void OnRequestInterstitial(InterstitialAd ad)
        {
            // Clearing the timestamp ends Preloading at once.
            _preloadTime = 0;
            _loaded = ad;
            Debug.LogWarning("[Ads.AdColony] OnRequestInterstitial. " + InterstitialAdToString(ad));
            if(OnLoaded != null)
                OnLoaded(this);
        }

        private void OnRewardGranted(string zoneId, bool success, string name, int amount)
        {
            Debug.LogWarning("[Ads.AdColony] OnRewardGranted. " + "zoneId=" + zoneId + ", success=" + success + ", name=" + name + ", amount=" + amount);
            // The SDK's int amount widens to float to fit the shared event signature.
            if(OnReward != null)
                OnReward(this, success, name, amount);
        }

        private void OnExpiring(InterstitialAd ad)
        {
            _preloadTime = 0;
            Debug.Log("[Ads.AdColony] OnExpiring. " + InterstitialAdToString(ad) + ", loaded=" + InterstitialAdToString(_loaded));
            // Clearing _loaded makes IsReady false until another Preload delivers an ad.
            Reset();
        }

        private void OnBannerClosed(InterstitialAd ad)
        {
            Debug.Log("[Ads.AdColony] OnClosed. " + InterstitialAdToString(ad));
            // Reset runs before OnClosed, so listeners already see IsReady false and can Preload
            // again.
            Reset();
            if(OnClosed != null)
                OnClosed(this);
        }

        private void OnOpened(InterstitialAd ad)
        {
            Debug.Log("[Ads.AdColony] OnOpened. " + InterstitialAdToString(ad));
        }

        private void OnRequestInterstitialFailed()
        {
            // A failure only stops the preload timer; nothing retries here.
            _preloadTime = 0;
            Debug.LogWarning("[Ads.AdColony] OnRequestInterstitialFailed");
        }

        private string InterstitialAdToString(InterstitialAd ad)
        {
            // Accepts null so the log lines can also print a missing _loaded.
            return ad != null ? "{ZoneId=" + ad.ZoneId + ", Expired=" + ad.Expired + "}" : "<null>";
        }
    }
}
