// Stand-in for Google Play Games plugin for Unity (GooglePlayGames.PlayGamesPlatform): never signs in.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    /// <summary>Authentication always fails and no server auth code is given out.</summary>
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return _instance ?? (_instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            // The configuration is not kept, unlike the plugin, which builds its client from it.
            _instance = new PlayGamesPlatform();
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public string GetUserId()
        {
            return null;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (callback != null)
                callback(false);
        }

        public void SignOut()
        {
        }

        public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
        {
            if (callback != null)
                callback(CommonStatusCodes.SignInRequired, null);
        }
    }
}
