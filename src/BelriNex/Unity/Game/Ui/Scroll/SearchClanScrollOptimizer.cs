/*
 * Lists clan search results in a virtual vertical list using one pooled prefab. The rows keep the
 * order given, each with a 1-based position, and all share one size: RawSize, or the size read
 * from the prefab with RawSize as the fallback. Null input clears the list.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Clan;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class SearchClanScrollOptimizer : VerticalScrollOptimizer<ClanItemContent, ClanItemScript>
    {
        public GameObject Prefab;
        public bool SizeFromPrefab;

        [global::Unity.Utils.HidableField("UseRawSize")]
        public Vector2 RawSize = new Vector2(730, 60);

        public bool UseRawSize
        {
            get { return Prefab == null || !SizeFromPrefab; }
        }

        public override void Init()
        {
            if (Inited)
                return;

            base.Init();

            Share.Pools.UiPool.CreatePool(Prefab, 8);
        }

        public void SetItems(IEnumerable<ClanInfo> items)
        {
            var list = new List<ClanItemContent>();

            // With SizeFromPrefab off, or no Prefab set, the rows use RawSize directly.
            var size = UseRawSize ? RawSize : ItemSize(Prefab, RawSize);

            // No sorting is done here: positions follow the enumeration order and start at 1.
            if (items != null)
                list.AddRange(items.Select((t, i) => new ClanItemContent(t, i + 1, size)));

            SetContent(list, string.Empty);
        }

        protected override ClanItemScript GetNewEntry()
        {
            return GetNewEntry(Prefab, 1);
        }
    }
}
