/*
 * Enum starting at 1, so WaitForDownloadBundles is 2.
 */
namespace BelriNex.Unity.Game.Ui
{
    public enum LoadingReason
    {
        LoadingInfoFromServer = 1,
        WaitForDownloadBundles,
    }
}
