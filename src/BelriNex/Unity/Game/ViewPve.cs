/*
 * Maps the PvE grid onto world space, where each model unit spans Scale (4) world units, and
 * formats grid coordinates for display on a map 27 cells wide.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    class ViewPve
    {
        public const float Scale = 4;
        public const int MapSize = 27;

        public static Vector3 Model2View(float x, float y)
        {
            return new Vector3(x * Scale, 0, y * Scale);
        }

        public static Vector3 Model2View(FInt x, FInt y)
        {
            return Model2View(x.ToFloat(), y.ToFloat());
        }

        public static Vector3 Model2View(FVector v)
        {
            return Model2View(v.X.ToFloat(), v.Y.ToFloat());
        }

        public static Vector3 Model2View(Vector v)
        {
            return Model2View(v.X, v.Y);
        }

        public static Vector3 CellCenter2View(Vector v)
        {
            // Adds half a cell so the point lands mid-cell: cell (2, 3) gives world (10, 0, 14).
            return Model2View(v.X + 0.5f, v.Y + 0.5f);
        }

        public static Vector View2Model(Vector3 g)
        {
            // Floors rather than truncates, so negative positions fall in the cell below: x = -1
            // gives -0.25, floored to -1, while 9.5 gives cell 2.
            return new Vector(Mathf.FloorToInt(g.x / Scale), Mathf.FloorToInt(g.z / Scale));
        }

        public static string CoordXToString(int x, bool serverFormat)
        {
            // Display form uses letters: 0 is "A" and 25 is "Z"; from 26 on, a second letter
            // follows "A", so 26 is "AA" and 27 is "AB".
            return serverFormat ? x.ToString() : (x >= MapSize - 1) ? "A" + (char)('A' + x - (MapSize - 1)) : string.Empty + (char)('A' + x);
        }

        public static string CoordYToString(int y, bool serverFormat)
        {
            // Display rows count down: y = 0 shows as "27" and y = 26 as "1".
            return serverFormat ? y.ToString() : (MapSize - y).ToString();
        }
    }
}
