using BelriNex.Model.Config;

namespace BelriNex.Unity.Game.Ui.OPve
{
    /// <summary>
    /// A screen that lists campaign levels: it tracks which level is selected and starts its battle.
    /// </summary>
    public interface IPveLevelContainer
    {
        /// <summary>
        /// Selects the level; true if it was selected already.
        /// </summary>
        bool Select(OPveLevel panel);

        void PveBattle(CampaignLevel level);
    }
}
