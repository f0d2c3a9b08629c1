// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): initialises, never logs in, grants nothing.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST
    }

    /// <summary>
    /// Initialisation completes at once; there is never a logged-in user, so logins come back cancelled
    /// and Graph calls, payments, shares and invites come back with an error or cancelled.
    /// </summary>
    public static class FB
    {
        private const string NotLoggedIn = "Not logged in to Facebook";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static string AppId
        {
            // Always empty here, whereas the real AppId returns the app id from the Facebook
            // settings.
            get { return string.Empty; }
        }

        /// <summary>
        /// Sets IsInitialized and calls back at once, ignoring onHideUnity and authResponse; the
        /// real SDK initialises asynchronously.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, new Result(null, true));
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, new Result(null, true));
        }

        public static void LogOut()
        {
        }

        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Drops the purchase; the real SDK sends it to Facebook as an app event.
        /// </summary>
        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Answer(callback, new Result(NotLoggedIn, false));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Answer(callback, new Result(NotLoggedIn, false));
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "",
            string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Answer(callback, new Result(NotLoggedIn, false));
        }

        /// <summary>
        /// Callbacks run synchronously inside the calling method, unlike the real SDK, whose
        /// results arrive later.
        /// </summary>
        private static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
                callback(result);
        }

        public static class Canvas
        {
            /// <summary>Never pays: the callback gets a cancelled result with no payment id.</summary>
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null,
                int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null,
                FacebookDelegate<IPayResult> callback = null)
            {
                Answer(callback, new Result(null, true));
            }
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Answer(callback, new Result(NotLoggedIn, false));
            }
        }
    }
}
