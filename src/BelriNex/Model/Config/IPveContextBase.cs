/*
 * The PvE state that quests reach through IQuestContext.PveContext: name and PvP attack checks,
 * flyer, army and building counts, and actions that grant units or a shield or generate flyers.
 */
using System;
using System.Collections.Generic;

namespace BelriNex.Model.Config
{
	public interface IPveContextBase
	{
		bool HasName { get; }
		int PvpAttacks { get;  }
		int FlyersRemoved(bool withIncomplete);
		int CountArmy(bool withQueues);
		int CountBuilding(int[] descriptions, int level);
		void GiveUnits(int description, int level, int count);
		void GiveShield(TimeSpan duration);
		void GenerateFlyers(KeyValuePair<int, int>[] flyers);
	}
}
