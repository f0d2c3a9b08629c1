/*
 * Shows league members in a pooled scrolling list. Init pre-creates panels from the prefab and
 * SetItems sorts members and records the league type. The overrides take panels from the shared UI
 * pool, fill them with data, and return them.
 */
using System.Collections.Generic;
using BelriNex.Model;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class LeaderboardScrollOptimizer : ScrollOptimizer<LeagueMember>
	{
        public GameObject Prefab;

	    private LeagueType _leagueType;

	    public void Init()
	    {
	        Share.Pools.UiPool.CreatePool(Prefab, 8);
	        InitContent();
	    }

	    public void SetItems(List<LeagueMember> items, LeagueType leagueType)
	    {
	        _leagueType = leagueType;

	        if (items !=null)
	        {
	            // Sorts the caller's list in place, ascending by rating, so the highest rating
	            // ends up last.
	            items.Sort((member1, member2) => member1.Rating.CompareTo(member2.Rating));
	        }

	        SetItems(items);
	    }

	    protected override void RemovePanelForItem(GameObject obj)
	    {
	        Share.Pools.UiPool.ReturnToPool(obj);
	    }

	    protected override GameObject GetPanelForItem(int index, GameObject obj = null)
	    {
	        // Reuses a panel the caller passes in; otherwise takes one from the pool.
	        var panel = obj ?? Share.Pools.UiPool.GetFromPool(Prefab);

	        var member = panel.GetComponent<LeaderboardMemberScript>();

	        var data = Items[index];

	        // Ranks count from the end: with 10 items, index 9 shows "1." and index 0 shows "10."
	        member.Number.text = string.Format("{0}.", Items.Count - index);
	        if(_leagueType == LeagueType.ClanTop)
                member.SetClan(data.Id);
            else
                member.SetUser(data, _leagueType == LeagueType.Top);

            member.Rating.text = data.Rating.ToStringWithSpaces();

            return panel;
	    }
    }
}
