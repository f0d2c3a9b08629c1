// Stand-in for Unity Ads (UnityEngine.Advertisements): never initialised, no placement ever ready.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public enum PlacementState
    {
        NotAvailable,
        Waiting
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    /// <summary>Initialisation never completes, so no placement is ready and a show fails.</summary>
    public static class Advertisement
    {
        public static bool isInitialized
        {
            get { return false; }
        }

        public static void Initialize(string gameId, bool testMode)
        {
        }

        public static bool IsReady(string placementId)
        {
            return false;
        }

        public static PlacementState GetPlacementState(string placementId)
        {
            return PlacementState.NotAvailable;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(ShowResult.Failed);
        }
    }
}
