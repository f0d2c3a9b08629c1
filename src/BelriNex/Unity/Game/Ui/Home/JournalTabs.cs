namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// The journal's tabs; None while no tab is shown.
    /// </summary>
    public enum JournalTabs
    {
        None,
        Attack,
        Defence,
        Mail
    }
}
