/*
 * Computes collision rectangles for city objects in map coordinates, plus small geometric helpers
 * around them. GetCityObjectCollider picks a local rectangle by object kind and then shifts it by
 * the object's position. That rectangle is a fixed size for some special building types, otherwise
 * the union of the level's colliders. Finished buildings and fake buildings go through a cache
 * keyed by description id and level. FakeCityObj and FakeBuilding wrap configuration entries as
 * city objects, so layouts from config can be measured the same way.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes
{
    public static class NavigationUtils
    {
        /// <summary>
        /// Cache of local rectangles keyed by description id, then level; real and fake buildings
        /// share it and it is never cleared.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<int, FRect>> BuildingsColliders =
            new Dictionary<int, Dictionary<int, FRect>>();
        /// <summary>
        /// Margin added when pushing a point out of a rectangle, so the point ends up strictly
        /// outside.
        /// </summary>
        private static readonly FInt BoundsReserve = 0.05f;

        public static FRect GetCityObjectCollider(BelriNex.Model.User.ICityObject cityObj)
        {
            if (cityObj == null) return new FRect();

            FRect collider;
            if (cityObj is BelriNex.Model.User.Building)
            {
                var building = (BelriNex.Model.User.Building) cityObj;
                int lvl = building.Level;
                int descriptionId = building.DescriptionId;

                // Description id 14 always uses its level-1 colliders, whatever its current level.
                if (descriptionId == 14)
                {
                    lvl = 1;
                }

                // Buildings under construction bypass the cache and use their construction
                // colliders.
                collider = building.UnderConstruction
                    ? GetConstructionCollider(building.Description.SpecialType,
                        building.Description.Level(lvl).GetColliders(true))
                    : GetBuildingCollider(descriptionId, lvl,
                        building.Description.SpecialType,
                        building.Description.Level(lvl).GetColliders(building.UnderConstruction));
            }
            else if (cityObj is FakeBuilding)
            {
                var fbuilding = (FakeBuilding) cityObj;
                collider = GetBuildingCollider(fbuilding.DescriptionId, fbuilding.Level, fbuilding.SpecialType,
                    fbuilding.Colliders);
            }
            else if (cityObj is BelriNex.Model.User.Obstacle)
            {
                // Obstacles get an empty local rectangle.
                collider = new FRect();
            }
            else
            {
                Debug.LogWarningFormat("Unexpected type of city object {0}", cityObj);
                collider = new FRect();
            }

            // Colliders are local to the object, so adding the position places them on the map.
            return collider.Add(cityObj.Position);
        }

        public static FVector GetNearestOutOfBounds(FRect rect, FVector point)
        {
            // Points outside the rectangle are returned unchanged.
            if (!rect.Contains(point)) return point;

            FInt left = point.X - rect.X1,
                right = rect.X2 - point.X,
                up = point.Y - rect.Y1,
                down = rect.Y2 - point.Y;

            // The point crosses the nearest edge plus the reserve, and ties fall through to later
            // checks. With a rectangle of 0..4 on both axes, (1, 2) gives distances 1, 3, 2 and 2,
            // so X becomes -0.05; at (2, 2) all four are 2, so Y becomes 4.05.
            if (left < right && left < up && left < down) point.X = rect.X1 - BoundsReserve;
            else if (right < up && right < down) point.X = rect.X2 + BoundsReserve;
            else if (up < down) point.Y = rect.Y1 - BoundsReserve;
            else point.Y = rect.Y2 + BoundsReserve;

            return point;
        }

        public static bool CityObjContainsPos(BelriNex.Model.User.ICityObject cityObj, Vector pos)
        {
            var rect = cityObj.Rect();
            // Both bounds are inclusive, so points on the edge count as inside.
            return rect.X1 <= pos.X && pos.X <= rect.X2 && rect.Y1 <= pos.Y && pos.Y <= rect.Y2;
        }

        private static FRect ColliderRect(Vector3 center, Vector3 size)
        {
            FRect collider = new FRect();
            // Map Y comes from the world z axis; the rectangle extends half the size on each side
            // of the center.
            float tx = size.x*0.5f, tz = size.z*0.5f;
            collider.X1 = center.x - tx;
            collider.X2 = center.x + tx;
            collider.Y1 = center.z - tz;
            collider.Y2 = center.z + tz;
            return collider;
        }

        private static bool GetSpecificCityObjectCollider(SpecialBuilding b, ref FRect rect)
        {
            // Fixed footprints override configured colliders for these types: Hq spans -1.75..1.75
            // by -1.4..1.4, Camp is 4.6 square and each turret 2.4 square. Other types return
            // false and leave rect as it was.
            switch (b)
            {
                case SpecialBuilding.Hq:
                    rect = ColliderRect(Vector3.zero, new Vector3(3.5f, 1f, 2.8f));
                    return true;

                case SpecialBuilding.Camp:
                    rect = ColliderRect(Vector3.zero, new Vector3(4.6f, 1f, 4.6f));
                    return true;

                case SpecialBuilding.TurretCannon:
                case SpecialBuilding.TurretMortar:
                case SpecialBuilding.TurretSungun:
                case SpecialBuilding.TurretSniper:
                case SpecialBuilding.TurretAir:
                    rect = ColliderRect(Vector3.zero, new Vector3(2.4f, 0.4f, 2.4f));
                    return true;
            }
            return false;
        }

        private static FRect GetConstructionCollider(SpecialBuilding type, IEnumerable<FRect> colliders)
        {
            FRect rect = new FRect();
            // Unless the type has a fixed footprint, the colliders are merged into one rectangle
            // with Union.
            if (!GetSpecificCityObjectCollider(type, ref rect) && colliders != null)
            {
                foreach (FRect c in colliders)
                    rect.Union(c);
            }
            return rect;
        }

        private static FRect GetBuildingCollider(int descId, int lvl, SpecialBuilding type, IEnumerable<FRect> colliders)
        {
            // A cached entry wins regardless of the type or colliders passed in.
            if (BuildingsColliders.ContainsKey(descId) && BuildingsColliders[descId].ContainsKey(lvl))
                return BuildingsColliders[descId][lvl];

            FRect rect = new FRect();

            // Only configured colliders are cached, so fixed-footprint types are rebuilt on each
            // call; null colliders log a warning and cache the default rectangle.
            if (!GetSpecificCityObjectCollider(type, ref rect))
            {
                if (colliders != null)
                {
                    foreach (FRect c in colliders)
                        rect.Union(c);
                }
                else
                {
                    Debug.LogWarning("Null colliders for building id=" + descId + " level=" + lvl);
                }
                if (!BuildingsColliders.ContainsKey(descId))
                    BuildingsColliders.Add(descId, new Dictionary<int, FRect>());
                BuildingsColliders[descId][lvl] = rect;
            }

            return rect;
        }

        internal class FakeCityObj : BelriNex.Model.User.ICityObject
        {
            /// <summary>
            /// Base constructor for subclasses that set Size themselves.
            /// </summary>
            protected FakeCityObj(FVector position, Common.Geometry.Rotation rotation)
            {
                Position = position;
                Rotation = rotation;
            }

            public FakeCityObj(BelriNex.Model.Config.DefenderObstacle obstacle, BelriNex.Model.Config.ObstacleConfig config)
                : this(obstacle.Position, obstacle.Rotation)
            {
                // Size is taken from the obstacle configuration.
                Size = obstacle.Size(config);
            }

            public FVector Position { get; private set; }

            public Common.Geometry.Rotation Rotation { get; private set; }

            public FSize Size { get; protected set; }

            public override string ToString()
            {
                return string.Format("{{Position: {0}, Rotations: {1}, Size: {2}}}", Position, Rotation, Size);
            }
        }

        internal class FakeBuilding : FakeCityObj
        {
            public FakeBuilding(BelriNex.Model.Config.DefenderBuilding building, BelriNex.Model.Config.BuildingConfig config)
                : base(building.Position, building.Rotation)
            {
                Size = building.Size(config);

                DescriptionId = building.DescriptionId;
                Level = building.Level;
                // The special type and colliders come from the config entry for this description
                // id at this level.
                SpecialType = config[building.DescriptionId].SpecialType;
                Colliders = config[building.DescriptionId].Level(building.Level).Colliders;
            }

            public int DescriptionId { get; private set; }
            public int Level { get; private set; }
            public BelriNex.Model.Config.SpecialBuilding SpecialType { get; private set; }
            public FRect[] Colliders { get; private set; }

            public bool IsWall
            {
                get { return SpecialType == BelriNex.Model.Config.SpecialBuilding.Wall; }
            }

            public override string ToString()
            {
                return string.Format("{{DescriptionId: {0}, SpecialType: {1}, Level: {2}, Position: {3}, Rotation {4}}}",
                    DescriptionId, SpecialType, Level, Position, Rotation);
            }
        }
    }
}
