using Common.Nexus;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// A panel's state kept on InfoAndRatingsLayer's back stack: which panel, whose object, the
    /// open tab and the search text.
    /// </summary>
    public struct WindowContext
    {
        public PanelType PanelType;
        public ObjectId ObjectId;
        public int ActiveTab;
        public string SearchText;
    }
}
