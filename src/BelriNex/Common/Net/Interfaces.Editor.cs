/*
 * Editor commands that change building and unit levels, place or move obstacles with a position
 * and rotation, and upload raw data.
 */
using Common.Geometry;
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net
{
	public interface IEditor
	{
		void ChangeLevel(int index, int level);
		void ChangeUnitLevel(WeaponType type, int id, int level);
		void AddObstacle(int id, FVector position, Rotation rotation);
		void MoveObstacle(int index, FVector position, Rotation rotation);
		void Upload(ByteView data);
	}
}
