/*
 * City object built from an obstacle, adding a model speed and a radius. Description, index,
 * parent, position and rotation are read once at construction. Size and TargetPoint are left for
 * callers to set.
 */
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Components
{
	public class UnitObstacleAtHome : ICityObject
	{
		public int Index;
		
		public UnitObstacleAtHome(Obstacle obstacle, FInt modelSpeed, FInt radius) {
			Owner = obstacle;
			ModelSpeed = modelSpeed;
			Description = obstacle.Description;
			Index = obstacle.Index;
			Parent = obstacle.Parent;
			Position = obstacle.Position;
			Rotation = obstacle.Rotation;
			Radius = radius;
		}
		
		public Obstacles Parent { get; internal set; }
		public Obstacle Owner { get; internal set; }
		public ObstacleDescription Description { get; internal set; }
		public FVector Position { get; set; }
		public Rotation Rotation { get; set; }
		public FSize Size { get; set; }
		public FVector TargetPoint { get; set; }
		public FInt ModelSpeed { get; internal set; }
		public FInt Radius { get; internal set; }
	}
}
