/*
 * Adapts the Unity Advertisement API for a single placement to IAdsProvider. The constructor
 * starts SDK initialization, and IsReady and Preloading query the placement's state. Show starts
 * playback, and HandleShowResult ends it by clearing IsShow and raising OnClosed, then OnReward.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Unity.Ads {
    public class UnityAdsAdapter : IAdsProvider {
        bool _inited;
        readonly string _placementId;

        #region Events
        public event Action<IAdsProvider, string> OnWatch;
        public event Action<IAdsProvider, bool, string, float> OnReward;
        public event Action<IAdsProvider> OnLoaded;
        public event Action<IAdsProvider> OnClosed;
        public event Action<IAdsProvider> OnInit;
        #endregion

        #region Properties
        public string Name {
            get { return "UnityAds"; }
        }

        public AdsChannel Channel {
            get { return AdsChannel.UnityAds; }
        }

        public bool IsReady {
            get {
                // OnInit fires once, on the first IsReady read after the SDK reports it is
                // initialized, not at the moment initialization completes.
                if (!_inited && Advertisement.isInitialized) {
                    _inited = true;
                    if (OnInit != null) {
                        OnInit(this);
                    }
                }
                return Advertisement.IsReady(_placementId);
            }
        }
        public bool IsShow { get; private set; }

        public bool Preloading {
            get {
                var state = Advertisement.GetPlacementState(_placementId);
                // Only the Waiting state counts as loading.
                return state == PlacementState.Waiting;
            }
        }

        #endregion

        #region Constructor
        public UnityAdsAdapter(string gameId, string placementId, bool testMode) {
            _placementId = placementId;
            Debug.Log("[Ads.Unity] Init. gameId=" + gameId + ",placementId=" + placementId + ", testMode=" + testMode);
            Advertisement.Initialize(gameId, testMode);
        }
        #endregion

        #region Methods
        public void Preload() {
            // Reads and logs the placement state; no load request is made here.
            var state = Advertisement.GetPlacementState(_placementId);
            Debug.Log("[Ads.Unity] Preload. PlacementState=" + state);
        }

        public bool Show() {
            // Returns false without showing when the placement is not ready.
            if (!IsReady) {
                Debug.LogWarning("[Ads.Unity] Show error: not loaded");
                return false;
            }

            // Set before playback so the controller's ShowNow reports this channel until the
            // result callback clears it.
            IsShow = true;
            Advertisement.Show(_placementId, new ShowOptions {
                resultCallback = HandleShowResult
            });

            Debug.Log("[Ads.Unity] Show");

            if (OnWatch != null) {
                // OnWatch fires right after the show request, before any result comes back.
                OnWatch(this, _placementId);
            }

            return true;
        }

        public void OnDestroy() {
        }

        public void OnApplicationPause(bool paused) {
        }

        public void OnApplicationFocus(bool focus) {
        }

        void HandleShowResult(ShowResult result) {
            IsShow = false;
            bool rewarded = false;
            switch (result) {
                case ShowResult.Finished:
                    Debug.LogWarning("[Ads.Unity] Successfully shown.");
                    rewarded = true;
                    break;
                case ShowResult.Skipped:
                    Debug.LogWarning("[Ads.Unity] Was skipped before reaching the end.");
                    break;
                case ShowResult.Failed:
                    Debug.LogWarning("[Ads.Unity] Failed to be shown.");
                    break;
            }

            // Closed is raised before the reward, so a reward listener already sees the
            // controller's close time updated.
            if (OnClosed != null) {
                OnClosed(this);
            }

            if (OnReward != null) {
                // Only a Finished result reports success; skipped or failed views send false with
                // the same id and an amount of 1.
                OnReward(this, rewarded, "coins", 1f);
            }
        }
        #endregion
    }
}
