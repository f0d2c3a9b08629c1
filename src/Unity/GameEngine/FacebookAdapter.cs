/*
 * Wraps the Facebook SDK behind static calls for login, logout, app invites and friend lists, and
 * holds a request back until SDK initialization finishes. Each public operation stores its
 * callback in a static field. If the SDK has not been started, the operation records a single
 * pending action in _doAfterInit, starts Init and returns, and OnInitComplete then calls the
 * matching method again. There is only one pending slot, so a second deferred call made before
 * init completes replaces the first. The login outcome is also kept in PlayerPrefs through
 * LastAuthenticate.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

namespace Unity.GameEngine
{
    public static class FacebookAdapter
    {
        /// <summary>
        /// The one operation to run again once FB.Init reports completion; None means nothing is
        /// waiting.
        /// </summary>
        private enum ActionAfterInit
        {
            None, 
            Login,
            Logout,
            Invite,
            Friends
        }

        /// <summary>
        /// PlayerPrefs key under which the last login outcome is stored as 1 or 0.
        /// </summary>
        private const string FacebookKey = "FacebookAuth";
        private const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";
        private const string FacebookInviteImg = "https://images.example/invite_friends.jpg";

        /// <summary>
        /// True once FB.Init has been called, not once it has completed.
        /// </summary>
        private static bool _inited;
        private static Action<bool> _onLoginHandler;
        /// <summary>
        /// Holds at most one action: a later deferred call overwrites an earlier one before
        /// OnInitComplete runs.
        /// </summary>
        private static ActionAfterInit _doAfterInit = ActionAfterInit.None;
        private static Action<UserShortInfo[]> _onGetFriends;
        /// <summary>
        /// Invite arguments saved while the invite waits for init, then passed back by
        /// OnInitComplete.
        /// </summary>
        private static string _appId;
        private static string _inviteImage;
        private static Action<bool> _onInviteResult;

        public static bool Authenticated
        {
            get
            {
                // Reading this starts initialization as a side effect, and it can still read false
                // while init is in progress.
                if (!_inited)
                    Init();

                return FB.IsLoggedIn;
            }
        }

        public static bool Enabled
        {
            get { return true; }
        }

        public static string UserId { get; private set; }

        /// <summary>
        /// Holds the access token string from the last successful login; it is cleared on failed
        /// login and on logout.
        /// </summary>
        public static string ServerAuthCode { get; private set; }

        public static bool LastAuthenticate
        {
            // PlayerPrefs.GetInt returns 0 for a missing key, so this reads false until a login
            // has been recorded.
            get { return PlayerPrefs.GetInt(FacebookKey) != 0; }
            private set { PlayerPrefs.SetInt(FacebookKey, value ? 1 : 0); }
        }

        public static void Init()
        {
            if (_inited)
                return;

            // Set before FB.Init so any later call, including the replay from OnInitComplete, does
            // not start a second init.
            _inited = true;
            FB.Init(OnInitComplete, null, null);
        }

        public static void Login(Action<bool> resultHandler)
        {
            // Stored before the init check because the deferred path relies on OnInitComplete
            // passing this field back into Login.
            _onLoginHandler = resultHandler;
            if (!_inited)
            {
                _doAfterInit = ActionAfterInit.Login;
                Init();
                return;
            }
            var perms = new List<string> { "public_profile", "email", "user_friends" };
            FB.LogInWithReadPermissions(perms, OnAuthenticate);
        }

        public static void Logout()
        {
            // Local state is cleared at once, even when the SDK logout itself waits for init.
            LastAuthenticate = false;
            ServerAuthCode = null;
            UserId = null;
            if (!_inited)
            {
                _doAfterInit = ActionAfterInit.Logout;
                Init();
                return;
            }
            FB.LogOut();
        }

        public static void InviteFriend(Action<bool> onInviteResult)
        {
            InviteFriend(FacebookAppId, FacebookInviteImg, onInviteResult);
        }

        public static void InviteFriend(string appId, string inviteImage, Action<bool> onInviteResult)
        {
            Debug.Log("[FB] InviteFriend");

            if (!_inited)
            {
                _doAfterInit = ActionAfterInit.Invite;
                _appId = appId;
                _inviteImage = inviteImage;
                _onInviteResult = onInviteResult;
                Init();
                return;
            }
            _onInviteResult = onInviteResult;
            // The outcome arrives in AppInviteCallback, which passes it on to _onInviteResult.
            FB.Mobile.AppInvite(new Uri("https://fb.me/" + appId), new Uri(inviteImage), AppInviteCallback);
        }

        public static void GetMyFriends(Action<UserShortInfo[]> responseHandler)
        {
            _onGetFriends = responseHandler;

            if (!_inited)
            {
                _doAfterInit = ActionAfterInit.Friends;
                Init();
                return;
            }
            FB.API("me/friends?fields=id,name", HttpMethod.GET, OnFriends);
        }

        /// <summary>
        /// The deferred Friends action comes back through this method, which forwards to
        /// GetMyFriends.
        /// </summary>
        public static void GetFriendsInApp(Action<UserShortInfo[]> responseHandler)
        {
            Debug.Log("[FB] GetFriendsInApp");
            GetMyFriends(responseHandler);
        }

        private static void OnAuthenticate(ILoginResult result)
        {
            // Any result that carries an access token counts as success; everything else takes the
            // failure branch and clears the stored identity.
            if (result != null && result.AccessToken != null)
            {
                LastAuthenticate = true;
                ServerAuthCode = result.AccessToken.TokenString;
                UserId = result.AccessToken.UserId;
                Debug.Log("[FB] Authenticate success UserId=" + UserId);
            }
            else
            {
                LastAuthenticate = false;
                ServerAuthCode = null;
                UserId = null;
                Debug.LogWarning("[FB] Authenticate failed. " + result);
            }

            // The handler gets true only if a token was stored, and it is cleared afterwards so it
            // fires once per Login call.
            if (_onLoginHandler != null)
            {
                _onLoginHandler(ServerAuthCode != null);
                _onLoginHandler = null;
            }
        }

        private static void AppInviteCallback(IAppInviteResult result)
        {
            Debug.Log("AppInviteCallback.result=" + result);
            // Reports true only when there is no error and the user did not cancel.
            _onInviteResult(result.Error == null && !result.Cancelled);
        }

        private static void OnInitComplete()
        {
            Debug.LogFormat("[FB] OnInitComplete IsLoggedIn='{0}' IsInitialized='{1}' CurrentAccessToken='{2}'", FB.IsLoggedIn, FB.IsInitialized, AccessToken.CurrentAccessToken);
            // The action is copied and reset before dispatch, so the slot is already empty while
            // the replayed call runs.
            var action = _doAfterInit;
            _doAfterInit = ActionAfterInit.None;
            switch (action)
            {
                case ActionAfterInit.Login:
                    Login(_onLoginHandler);
                    break;
                case ActionAfterInit.Logout:
                    Logout();
                    break;
                case ActionAfterInit.Invite:
                    InviteFriend(_appId, _inviteImage, _onInviteResult);
                    break;
                case ActionAfterInit.Friends:
                    GetFriendsInApp(_onGetFriends);
                    break;
            }
        }

        /// <summary>
        /// The handler is notified even on error, which makes it the single completion point for a
        /// friends request.
        /// </summary>
        private static void OnFriends(IGraphResult result)
        {
            // On error the handler receives null.
            if (result.Error != null)
            {
                Debug.LogError("[FB] OnFriends error " + result.Error);
                if (_onGetFriends != null)
                    _onGetFriends(null);
                return;
            }
            
            // Logs the size of ResultList, or "[null]" when the SDK returned no list.
            Debug.Log("[FB] result.ResultList=" + (result.ResultList == null ? "[null]" : "[" + result.ResultList.Count + "]"));

            UserShortInfo[] arr = null;

            if (_onGetFriends != null)
            {
                _onGetFriends(arr);
            }
        }

        /// <summary>
        /// Id and display name for one entry in a friends list.
        /// </summary>
        public struct UserShortInfo
        {
            public string Id;
            public string Name;
        }
    }
}
