/*
 * Sets a league badge from a clamped league index. Index 0 and the highest index each get an end
 * icon with no rank number, and every index between them picks a middle icon plus a rank sprite.
 */
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class LeagueIcon : MonoBehaviour
	{
		public Image LeagueImage;
		public Image LeagueNumber;

	    public int League;

		public void SetLeague(int leagueIndex)
		{
			PrefabLinks prefabLinks = Share.PrefabLinks ?? FindObjectOfType<PrefabLinks>();

			if (leagueIndex < 0)
			{
				Debug.LogWarning("Invalid league index: " + leagueIndex);
				leagueIndex = 0;
			}

			int ranksLength = prefabLinks.LeagueRanks.Length;
			// With 5 icons and 3 ranks, maxLeague is 10. Index 4 gives icon (3/3)+1 = 2 and rank
			// 3%3 = 0, and index 10 gives icon 4.
			int maxLeague = (prefabLinks.LeagueIcons.Length - 2) * ranksLength + 1;

			if (leagueIndex > maxLeague)
			{
				Debug.LogWarning("Invalid league index: " + leagueIndex);
				leagueIndex = maxLeague;
			}

		    League = leagueIndex;

			if (leagueIndex == 0 || leagueIndex == maxLeague)
			{
				int index = prefabLinks.LeagueIcons.Length - 1;
				LeagueImage.sprite = prefabLinks.LeagueIcons[leagueIndex == 0 ? 0 : index];
				LeagueNumber.gameObject.SetActive(false);
			}
			else
			{
				LeagueImage.sprite = prefabLinks.LeagueIcons[(leagueIndex - 1) / ranksLength + 1];
				LeagueNumber.sprite = prefabLinks.LeagueRanks[(leagueIndex - 1) % ranksLength];
				LeagueNumber.gameObject.SetActive(true);
			}
		}
	}
}
