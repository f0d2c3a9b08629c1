/*
 * Chooses and shows ads from registered providers, one per channel, and forwards their reward
 * events to OnReward. AddProvider subscribes to each provider's load, close and reward events.
 * Show with a priority list shows the best ready channel. If none is ready, it preloads the
 * candidates and keeps them in _waitPreload, so OnLoaded shows the first one that loads.
 * _preloadStartTime is indexed like _providers and throttles PreloadAll, and Show resets the shown
 * provider's slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Ads {
    public class AdsController {
        /// <summary>
        /// Seconds of realtimeSinceStartup that must pass after a provider's last preload start
        /// before PreloadAll starts another for it.
        /// </summary>
        const float PreloadRestartPeriod = 60f;

        #region Events
        public event Action<IAdsProvider, bool, string, float> OnReward;
        #endregion

        #region Timers
        /// <summary>
        /// Both times are in UTC: the open time is set when a provider is asked to show, and the
        /// close time when any provider reports closing.
        /// </summary>
        public DateTime LastBannerCloseTime;
        public DateTime LastBannerOpenTime;
        #endregion

        #region Fields
        readonly List<IAdsProvider> _providers;
        /// <summary>
        /// Kept at the same indexes as _providers and padded with zeros by PreloadAll, so it can be
        /// shorter than _providers right after AddProvider.
        /// </summary>
        readonly List<float> _preloadStartTime;
        /// <summary>
        /// Providers from the latest priority-list Show; when null or empty, no show is waiting on
        /// a load.
        /// </summary>
        List<IAdsProvider> _waitPreload;
        IAdsProvider _current;
        #endregion

        #region Properties
        public AdsChannel ShowNow {
            get { return _current != null && _current.IsShow ? _current.Channel : AdsChannel.None; }
        }

        public bool IsReady {
            get {
                for (int i = 0; i < _providers.Count; ++i) {
                    if (_providers[i].IsReady) {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region Constructor
        public AdsController() {
            _providers = new List<IAdsProvider>(4);
            _preloadStartTime = new List<float>(4);
        }
        #endregion

        #region Methods public
        /// <summary>
        /// A provider already in the list is ignored, so its handlers are never subscribed twice.
        /// </summary>
        public void AddProvider(IAdsProvider provider) {
            if (_providers.Contains(provider)) {
                return;
            }

            _providers.Add(provider);
            provider.OnReward += HandleReward;
            provider.OnLoaded += OnLoaded;
            provider.OnClosed += OnClosed;
        }

        /// <summary>
        ///   Предзагрузить рекламу для всех каналов. Может вызываться не чаще чем +PreloadRestartPeriod
        /// </summary>
        public void PreloadAll() {
            if (ShowNow != AdsChannel.None) {
                return;
            }

            // Adds timing slots for providers added since the last call; a zero slot counts as a
            // preload never started.
            while (_preloadStartTime.Count < _providers.Count) {
                _preloadStartTime.Add(0f);
            }

            for (int i = 0; i < _providers.Count; ++i) {
                var provider = _providers[i];
                // Because slots start at 0, every provider is skipped until 60 seconds after
                // startup. After that, one that is neither ready nor loading is restarted at most
                // once per 60 seconds.
                if (provider.IsReady || provider.Preloading || Time.realtimeSinceStartup - _preloadStartTime[i] < PreloadRestartPeriod) {
                    continue;
                }

                _preloadStartTime[i] = Time.realtimeSinceStartup;
                _providers[i].Preload();
            }
        }

        public void Show(AdsChannel channel) {
            var provider = Find(channel);
            if (provider != null) {
                Show(provider);
            }
            else {
                Debug.LogError("[Ads] Undefined channel=" + channel);
            }
        }

        public void Show(AdsProbably[] channels) {
            if (channels == null) {
                return;
            }

            // Reusing the list drops candidates from any earlier call, so only this call's
            // channels can start a show on load.
            if (_waitPreload == null) {
                _waitPreload = new List<IAdsProvider>();
            }
            else {
                _waitPreload.Clear();
            }

            var msg = new System.Text.StringBuilder();
            msg.Append("[Ads] Find ready to show");

            AdsChannel found = AdsChannel.None;
            int p = 0;
            for (int i = 0; i < channels.Length; ++i) {
                var item = channels[i];
                if (item == null) {
                    msg.Append("\n  null Channel");
                    Debug.LogError("null AdsProbably in channels=" + msg);
                    continue;
                }

                msg.Append("\n  Channel=" + item.Channel);
                var provider = Find(item.Channel);
                if (provider != null) {
                    msg.Append(" provider=" + provider.Name);
                    _waitPreload.Add(provider);
                    if (provider.IsReady) {
                        msg.Append(" ready with priority=" + item.Priority);
                        // p starts at 0, so a ready channel needs a priority above 0, and on a tie
                        // the earlier entry wins; e.g. ready Admob 3 and ready UnityAds 5 select
                        // UnityAds.
                        if (item.Priority > p) {
                            p = item.Priority;
                            found = item.Channel;
                        }
                    }
                    else {
                        msg.Append(" not ready");
                        if (!provider.Preloading) {
                            // A channel that is not ready is asked to preload unless it is already
                            // loading; it stays in _waitPreload for OnLoaded.
                            provider.Preload();
                            msg.Append(", call preload");
                        }
                        else {
                            msg.Append(" is preloading");
                        }
                    }
                }
                else {
                    msg.Append(" undefined provider");
                }
            }
            Debug.Log(msg.ToString());

            if (found != AdsChannel.None) {
                Show(found);
                // Clearing the list keeps a later load event from starting a second ad.
                _waitPreload.Clear();
            }
            else if (_waitPreload.Count == 0) {
                // Reached only when no channel matched a registered provider; if some matched but
                // none was ready, the call waits silently for OnLoaded.
                Debug.LogError("[Ads] Undefined channels=" + string.Join(",", channels.Select(x => x != null ? x.ToString() : "null").ToArray()));
            }
        }

        public void Hide() {
            // Cancels a pending show, because OnLoaded does nothing while the list is null.
            _waitPreload = null;
        }

        public void OnDestroy() {
            for (int i = 0; i < _providers.Count; ++i) {
                var provider = _providers[i];
                provider.OnReward -= HandleReward;
                provider.OnDestroy();
            }
            _providers.Clear();
        }

        /// <summary>
        ///   Called when the app gains or loses focus. 
        /// </summary>
        public void OnApplicationFocus(bool focus) {
            for (int i = 0; i < _providers.Count; ++i) {
                _providers[i].OnApplicationFocus(focus);
            }
        }

        /// <summary>
        ///   Sent to all objects when the player pauses.
        /// </summary>
        public void OnApplicationPause(bool paused) {
            for (int i = 0; i < _providers.Count; ++i) {
                _providers[i].OnApplicationPause(paused);
            }
        }
        #endregion


        #region Methods private
        void Show(IAdsProvider provider) {
            // If another provider is still on screen, the request is dropped without a log; asking
            // the same provider again goes through.
            if (_current != null && provider != _current && _current.IsShow) {
                return;
            }

            // Bounded by both counts because the timing list may be shorter. Setting the slot to 0
            // lets PreloadAll start a new preload for this provider at once, once 60 seconds have
            // passed since startup.
            for (int i = 0; i < _providers.Count && i < _preloadStartTime.Count; ++i) {
                if (provider == _providers[i]) {
                    _preloadStartTime[i] = 0f;
                    break;
                }
            }

            _current = provider;
            if (_current != null) {
                _current.Show();
                LastBannerOpenTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Returns the first registered provider for the channel, or null; later providers with the
        /// same channel are never used.
        /// </summary>
        IAdsProvider Find(AdsChannel channel) {
            for (int i = 0; i < _providers.Count; ++i) {
                if (_providers[i].Channel == channel) {
                    return _providers[i];
                }
            }
            return null;
        }

        void OnLoaded(IAdsProvider provider) {
            // Only the first candidate to finish loading is shown, because the list is dropped
            // before Show is called.
            if (_waitPreload != null && _waitPreload.Contains(provider)) {
                _waitPreload = null;
                Show(provider);
            }
        }

        void OnClosed(IAdsProvider provider) {
            LastBannerCloseTime = DateTime.UtcNow;
        }

        void HandleReward(IAdsProvider provider, bool success, string id, float amount) {
            // Copying to a local keeps the null check and the call on the same delegate value.
            var handler = OnReward;
            if (handler != null) {
                handler(provider, success, id, amount);
            }
        }
        #endregion
    }
}
