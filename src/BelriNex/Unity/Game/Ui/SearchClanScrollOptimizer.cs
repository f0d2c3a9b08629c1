/*
 * Fills a scroll list of clan search results with pooled copies of Prefab; Init creates the pool
 * and must run before the list is used.
 */
namespace BelriNex.Unity.Game.Ui
{
    using UnityEngine;
    using BelriNex.Model.Clan;

    public class SearchClanScrollOptimizer : ScrollOptimizer<ClanInfo>
    {
        public GameObject Prefab;

        public void Init()
        {
            Share.Pools.UiPool.CreatePool(Prefab);
            InitContent();
        }

        protected override void RemovePanelForItem(GameObject obj)
        {
            Share.Pools.UiPool.ReturnToPool(obj);
        }

        protected override GameObject GetPanelForItem(int index, GameObject obj = null)
        {
            // A panel passed in is refilled in place for a changed item; otherwise a fresh one is
            // taken from the pool.
            var panel = obj != null ? obj : Share.Pools.UiPool.GetFromPool(Prefab);
            var script = panel.GetComponent<LeaderboardMemberScript>();

            var item = Items[index];

            script.SetClan(item.Id);

            return panel;
        }
    }
}
