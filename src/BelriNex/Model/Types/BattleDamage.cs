/*
 * Battle damage: building ids and damage values in two arrays, plus mine damage and grave
 * positions.
 */
using Common.Geometry;

namespace BelriNex.Model.Types
{
	public struct BattleDamage
	{
		public int[] BuildingId;
		public int[] BuildingDamage;
		public MineDamage[] Mines;
		public FVector[] Graves;
	}
}
