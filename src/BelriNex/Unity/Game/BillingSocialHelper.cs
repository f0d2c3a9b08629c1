// Stand-in for the social network's payment helper: it loads no prices, so the shop shows the configured ones.
using BelriNex.Model.Config;

namespace BelriNex.Unity.Game
{
    public static class BillingSocialHelper
    {
        public static void Init()
        {
        }

        /// <summary>
        /// The network's price text for the good; none while no prices are loaded.
        /// </summary>
        public static string GetCost(RealGood good)
        {
            return null;
        }
    }
}
