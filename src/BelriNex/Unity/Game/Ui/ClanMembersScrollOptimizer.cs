/*
 * Scrolling list of clan member rows built from pooled prefab instances. Init pre-creates five
 * instances, and SetItems sorts members before passing them to the base list. The base list then
 * calls GetPanelForItem to take a row from the pool and fill it, and RemovePanelForItem to return
 * it. Clan should be set before rows are filled, because each row checks it against the user's
 * cached clan.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Clan;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
	public class ClanMembersScrollOptimizer : ScrollOptimizer<ClanMember>
	{
		public ObjectId Clan { get; set; }
		
		public GameObject Prefab; 

		public void Init()
		{
			Share.Pools.UiPool.CreatePool(Prefab, 5);
			
			InitContent(null);
		}

		public void SetItems(List<ClanMember> items)
		{
			// Sorts the caller's list in place by ascending rating.
			items.Sort(delegate(ClanMember member1, ClanMember member2)
			{
				return member1.Rating.CompareTo(member2.Rating);
			});
			
			base.SetItems(items);
		}

		protected override void RemovePanelForItem(GameObject obj)
		{
			Share.Pools.UiPool.ReturnToPool(obj);
		}
		
		protected override GameObject GetPanelForItem(int index, GameObject obj = null)
		{
			// A panel passed in is refilled as it is; otherwise a new one is taken from the pool.
			GameObject panelObj = obj ?? Share.Pools.UiPool.GetFromPool(Prefab);
			
			ClanMemberScript clanMemberScript = panelObj.gameObject.GetComponent<ClanMemberScript>();
			
			clanMemberScript.SetMember(Clan, Items[index]);
			
			// The numbering counts down, so the last (highest-rated) item is first. With 3 items,
			// index 2 shows "1." and index 0 shows "3.".
			clanMemberScript.Number.text = string.Format("{0}.", Items.Count - index);
			
			return panelObj;
		}
	}
}
