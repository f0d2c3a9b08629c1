// Stand-in for Google Play Games plugin for Unity (GooglePlayGames.BasicApi): configuration and status codes.
namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
        Success = 0,
        SignInRequired = 4
    }

    public struct PlayGamesClientConfiguration
    {
        public bool RequireGooglePlus { get; private set; }

        public class Builder
        {
            private bool _requireGooglePlus;

            public Builder RequireGooglePlus()
            {
                _requireGooglePlus = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { RequireGooglePlus = _requireGooglePlus };
            }
        }
    }
}
