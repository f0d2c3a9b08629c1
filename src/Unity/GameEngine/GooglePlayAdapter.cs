/*
 * Wraps Google Play Games sign-in behind static calls. Init runs once, turning SDK debug logging
 * on in debug builds and setting up the platform with a configuration that requires Google+. Login
 * and Logout run that Init synchronously before calling the platform. Sign-in and server auth code
 * requests report through stored callbacks, and their outcomes update a PlayerPrefs flag that
 * records whether the last sign-in succeeded.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace Unity.GameEngine
{
    public static class GooglePlayAdapter
    {
        /// <summary>
        /// PlayerPrefs key for the 1/0 flag behind LastAuthenticate.
        /// </summary>
        private const string GoogleplusKey = "GooglePlayAuth";

        private static bool _inited;
        private static Action<bool> _onLoginHandler;
        private static Action<string> _onGetToken;

        public static bool Authenticated
        {
            get
            {
                if (!_inited)
                    Init();

                return PlayGamesPlatform.Instance.IsAuthenticated();
            }
        }

        public static string UserId
        {
            get { return PlayGamesPlatform.Instance.GetUserId(); }
        }

        public static bool LastAuthenticate
        {
            get { return PlayerPrefs.GetInt(GoogleplusKey) != 0; }
            private set { PlayerPrefs.SetInt(GoogleplusKey, value ? 1 : 0); }
        }

        public static void Init()
        {
            if (_inited)
                return;

            _inited = true;
            // SDK debug logging follows Unity's debug-build setting.
            PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
            var config = new PlayGamesClientConfiguration.Builder()
                .RequireGooglePlus()
                .Build();

            // This must run before any use of PlayGamesPlatform.Instance, which is why Login and
            // Logout call Init first.
            PlayGamesPlatform.InitializeInstance(config);
        }

        public static void Login(Action<bool> resultHandler, bool silent)
        {
            Debug.Log("[Googleplay] Login" + (silent ? " silent" : string.Empty));
            if (!_inited)
            {
                Init();
            }
            // The handler is not cleared after use, so every later OnAuthenticate callback calls
            // it again.
            _onLoginHandler = resultHandler;
            PlayGamesPlatform.Instance.Authenticate(OnAuthenticate, silent);
        }

        public static void Logout()
        {
            Debug.Log("[Googleplay] Logout");
            // The stored flag is cleared before sign-out and stays cleared whatever the platform
            // does next.
            LastAuthenticate = false;
            if (!_inited)
            {
                Init();
            }
            PlayGamesPlatform.Instance.SignOut();
        }
        
        /// <summary>
        /// The code comes back through OnToken, and the caller gets null when the request does not
        /// succeed.
        /// </summary>
        public static void GetServerAuthCode(Action<string> result)
        {
            _onGetToken = result;
            PlayGamesPlatform.Instance.GetServerAuthCode(OnToken);
        }

        private static void OnAuthenticate(bool success)
        {
            Debug.Log("[Googleplay] OnAuthenticate=" + success);
            LastAuthenticate = success;
            if (_onLoginHandler != null)
            {
                _onLoginHandler(success);
            }
        }

        private static void OnToken(CommonStatusCodes status, string token)
        {
            Debug.Log("[GooglePlus.ServerAuthCode] status=" + status);

            // Any status other than Success is a failure: the token is replaced with null and
            // LastAuthenticate is cleared.
            var success = status == CommonStatusCodes.Success;
            if (!success)
            {
                LastAuthenticate = false;
            }
            if (_onGetToken != null)
            {
                _onGetToken(success ? token : null);
            }
        }
    }
}
