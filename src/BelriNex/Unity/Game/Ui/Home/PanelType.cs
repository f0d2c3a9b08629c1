namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// The panels InfoAndRatingsLayer switches between; None has no panel.
    /// </summary>
    public enum PanelType
    {
        None,
        UserInfoAndSearch,
        ClanInfo,
        Leaderboard
    }
}
