namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// What the tutorial lets the player do on the sea map: Any lets everything through, None
    /// nothing, the others only that one action.
    /// </summary>
    public enum UnblockedAction
    {
        None,
        Any,
        Home,
        MakePath,
        Reveal,
        Campaign
    }
}
