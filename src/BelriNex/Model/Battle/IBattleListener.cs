/*
 * Receives battle notifications: objects added, removals by id only, explosions with their shooter
 * description and position, stars, and resources given from an object.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using System.Linq;
using Common.Geometry;

namespace BelriNex.Model.Battle
{
	public interface IBattleListener
	{
		void OnBattleObjectAdded(BattleObject obj);
		void OnBattleObjectRemoved(int id);
		void OnExplosion(ShooterDescription desc, FVector position);
		void OnStar();
		void OnGiveResource(BattleObject from, ResourceId res);
	}
}
