/*
 * Marks a scene object as a map element with its kind, a display name, an object shown above it
 * and the grid cells it covers. Each cell converts implicitly to a geometry vector, and ToString
 * joins the cells as X:Y pairs for logs.
 */
using System.Text;
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    public class PveMapElement : MonoBehaviour
    {
        public MapElementType Type;

        [Header("Показывать название когда открыт")]
        public string DisplayName;

        public GameObject NameAboveObject;

        [Header("Какие клетки занимает")]
        public string DesignCellName;

        public MapElementCoord[] Position;

        public enum MapElementType
        {
            Undefined = 0,
            IslandUnder = 1,
            ObjectAbove = 2
        }

        [System.Serializable]
        public struct MapElementCoord
        {
            public int X, Y;

            public MapElementCoord(int x, int y)
            {
                X = x;
                Y = y;
            }

            /// <summary>
            /// Implicit, so a cell passes wherever the map takes a geometry vector.
            /// </summary>
            public static implicit operator Vector(MapElementCoord src)
                => new Vector(src.X, src.Y);

        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Position != null)
            {
                foreach (var p in Position)
                {
                    sb.Append(p.X + ":" + p.Y).Append(",");
                }
                if (sb.Length > 0)
                {
                    // Trims the trailing comma, so cells (1,2) and (3,4) give "1:2,3:4"; an empty
                    // array appends nothing, and the length check keeps Length from going
                    // negative.
                    sb.Length--;
                }
            }
            else
            {
                sb.Append("null");
            }
            return $"[PveMapElement {Type}, Positions: {sb}]";
        }
    }
}
