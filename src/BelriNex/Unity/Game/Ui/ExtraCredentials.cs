using Common.Net;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Ties a social network login to the signed-in user, through the server's auth channel.
    /// </summary>
    public static class ExtraCredentials
    {
        public static void AddCredentials(UserCredentialsType type, string socialId, string key)
        {
            if (Share.Client == null)
            {
                return;
            }
            Share.Client.Auth.ExtraCredentials(AuthData.CreateSocial(type, socialId, key));
        }
    }
}
