using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Where bullets hit a building: a point on the side of its body that faces the shooter.
    /// </summary>
    public static partial class ConfigBulletsPos
    {
        /// <summary> Hit height used for buildings and levels with no recorded points. </summary>
        private const float DefaultHitHeight = 1.4f;

        private static Vector3[][][][] _points;

        /// <summary>
        /// Turns the recorded triplets into points once; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            if (_points != null)
                return;
            _points = new Vector3[Data.Length][][][];
            for (var id = 0; id < Data.Length; id++)
            {
                var slots = Data[id];
                if (slots == null)
                    continue;
                _points[id] = new Vector3[slots.Length][][];
                for (var slot = 0; slot < slots.Length; slot++)
                {
                    var sectors = slots[slot];
                    if (sectors == null)
                        continue;
                    _points[id][slot] = new Vector3[sectors.Length][];
                    for (var sector = 0; sector < sectors.Length; sector++)
                    {
                        var coords = sectors[sector];
                        if (coords == null)
                            continue;
                        var points = new Vector3[coords.Length / 3];
                        for (var i = 0; i < points.Length; i++)
                            points[i] = new Vector3(coords[i * 3], coords[i * 3 + 1], coords[i * 3 + 2]);
                        _points[id][slot][sector] = points;
                    }
                }
            }
        }

        /// <summary>
        /// A random recorded point of the sector facing startPos, in world space. Without recorded
        /// points: the building's origin raised to the default hit height.
        /// </summary>
        public static Vector3 GetBulletPos(IBuilding building, Vector3 startPos, bool pve)
        {
            var origin = View.Model2View(building.Position);
            var points = FindPoints(building, origin, startPos, pve);
            if (points == null)
                return origin + new Vector3(0, DefaultHitHeight, 0);
            return origin + points[Random.Range(0, points.Length)];
        }

        /// <summary>
        /// The highest recorded point of the sector facing startPos, in world space, with the same
        /// fallback as GetBulletPos.
        /// </summary>
        public static Vector3 GetTopBulletPos(IBuilding building, Vector3 startPos, bool pve)
        {
            var origin = View.Model2View(building.Position);
            var points = FindPoints(building, origin, startPos, pve);
            if (points == null)
                return origin + new Vector3(0, DefaultHitHeight, 0);
            var top = points[0];
            for (var i = 1; i < points.Length; i++)
            {
                if (points[i].y > top.y)
                    top = points[i];
            }
            return origin + top;
        }

        /// <summary>
        /// Sector s covers the directions from the building of angle -22..22 + 45 s degrees, angle 0
        /// being world +x and 90 world +z, as the generator cast its rays.
        /// </summary>
        private static Vector3[] FindPoints(IBuilding building, Vector3 origin, Vector3 startPos, bool pve)
        {
            if (_points == null)
                Init();
            var id = building.Description.Id;
            if (id < 0 || id >= _points.Length || _points[id] == null)
                return null;
            var slot = pve ? 1 : building.UnderConstruction ? 0 : building.Level + 1;
            var slots = _points[id];
            if (slot >= slots.Length || slots[slot] == null)
                return null;

            var angle = Mathf.RoundToInt(Mathf.Atan2(startPos.z - origin.z, startPos.x - origin.x) * Mathf.Rad2Deg);
            if (angle < -SectorAngle / 2)
                angle += 360;
            var sector = (angle + SectorAngle / 2) / SectorAngle;
            var points = sector < slots[slot].Length ? slots[slot][sector] : null;
            return points != null && points.Length > 0 ? points : null;
        }
    }
}
