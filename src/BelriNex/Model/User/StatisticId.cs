/*
 * Per-user statistic ids, numbered in sequence from zero, so SpentGems is 18 and RemovedFlyer is
 * 19.
 */
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
	public enum StatisticId
	{
		Donated = 0,
		Received,
		AttackVictories,
		AttackLooses,
		DefenceVictories,
		DefenceLooses,
		Stars,
		BestRating,
		PveStars,
		PveRevealed,
		PveMonsters,
		ReceivedGold,
		Online,
		SeasonAttacks,
		SeasonStars,
		ReceivedSteam,
		PveAttackVictories,
		PveAttackLooses,
		SpentGems,
		RemovedFlyer,
	}
}
