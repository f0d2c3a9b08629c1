/*
 * Collects integer grid cells, each with one color value, from points, sized areas and rectangles
 * mapped through View.Model2View, and turns the cells of one chosen color into a flat Unity mesh
 * of unit quads on the XZ plane. All cells live in one dictionary keyed by packed coordinates.
 * When two writes hit the same cell the higher color stays, so the final grid does not depend on
 * the order of the Add calls. Each Set* method picks a UV strategy: the whole texture per cell, a
 * 2×2 checker of texture halves, or border tiles chosen from a 4×4 atlas by looking at each cell's
 * eight neighbours. Add calls must come before the Set* call that should see them, and Clear
 * empties the grid.
 */
namespace BelriNex.Unity.Game.Common
{
    using System;
    using System.Collections.Generic;

    using global::Common.Geometry;

    using UnityEngine;

    public class GridForRects
    {
        /// <summary>
        /// Shape of a cell relative to its neighbours of equal or higher color. GetCornerType
        /// computes it and UvCreatorBorder maps it to an atlas tile plus a rotation; None means the
        /// cell gets no quad.
        /// </summary>
        private enum CornerType
        {
            None,

            Inside,

            HLineTop,

            HLineBottom,

            VLineLeft,

            VLineRight,

            InsideBottomLeft,

            InsideTopRight,

            InsideBottomRight,

            InsideTopLeft,

            /// <summary>
            /// Сверху 101 снизу 010
            /// </summary>
            InsideR,

            /// <summary>
            /// Сверху 010 снизу 101
            /// </summary>
            InsideL,

            LeftTop,

            RightTop,

            LeftBottom,

            RightBottom,
        }

        /// <summary>
        /// Base tiles in an atlas of 0.25 × 0.25 squares; rotated copies of these cover every drawn
        /// CornerType.
        /// </summary>
        private enum TextureCell
        {
            None,

            Fill,

            LeftTopCorner,

            TopHLine,

            InsideBottomLeft,

            InsideR,
        }

        /// <summary>
        /// One grid cell in view-space cell coordinates; Color is compared only by value, and the
        /// higher value wins.
        /// </summary>
        private struct CellOne
        {
            public int X;

            public int Y;

            public int Color;
        }

        /// <summary>
        /// Appends four UVs for the cell and returns true, or adds nothing and returns false so
        /// CreateMesh skips the cell, which keeps the UV list in step with the vertex list.
        /// </summary>
        private delegate bool UvCreator(CellOne cell, ref List<Vector2> uv);

        /// <summary>
        /// Keyed by GetHash(X, Y), so there is at most one entry per coordinate pair.
        /// </summary>
        private readonly Dictionary<int, CellOne> _cells = new Dictionary<int, CellOne>();

        public void Clear()
        {
            _cells.Clear();
        }

        public void AddCell(int x, int y, int color)
        {
            // A cell already holding an equal or higher color is left alone: writing 2 then 1
            // keeps 2, and writing 1 then 2 ends with 2.
            int hash = GetHash(x, y);
            CellOne cell;
            if (_cells.TryGetValue(hash, out cell))
            {
                if (cell.Color >= color)
                {
                    return;
                }
            }

            _cells[hash] = new CellOne() { X = x, Y = y, Color = color };
        }

        public void AddCell(FVector position, int color)
        {
            // The model position is rounded before the view mapping. View z becomes the grid Y,
            // and the ceiling picks the cell index.
            Vector3 v = View.Model2View(position.Round());
            AddCell(Mathf.CeilToInt(v.x), Mathf.CeilToInt(v.z), color);
        }

        /// <summary>
        /// Залить ячейки начиная с указанной точки, размера size
        /// </summary>
        public void Fill(FVector leftBottomCorner, FSize size, int color)
        {
            // The size goes through the same model-to-view mapping as a position. Width and height
            // are rounded up, so a fractional size still covers its last partial cell, and zero or
            // negative extents fill nothing.
            Vector3 v = View.Model2View(size);
            Vector3 left = View.Model2View(leftBottomCorner);
            int xL = Mathf.CeilToInt(left.x);
            int yL = Mathf.CeilToInt(left.z);
            int width = Mathf.CeilToInt(v.x);
            int height = Mathf.CeilToInt(v.z);
            for (int iy = 0; iy < height; iy++)
            {
                for (int ix = 0; ix < width; ix++)
                {
                    AddCell(ix + xL, iy + yL, color);
                }
            }
        }

        public void AddRects(IEnumerable<FRect> rects, int colorFill)
        {
            if (rects != null)
            {
                foreach (FRect rect in rects)
                {
                    Vector3 left = View.Model2View(rect.X1, rect.Y1);
                    int xL = Mathf.CeilToInt(left.x);
                    int yL = Mathf.CeilToInt(left.z);
                    Vector3 right = View.Model2View(rect.X2, rect.Y2);
                    int xR = Mathf.CeilToInt(right.x);
                    int yR = Mathf.CeilToInt(right.z);
                    // Cells run half-open from the ceiled lower corner up to, but not including,
                    // the ceiled upper corner. For example, view corners (0.2, 0.2) and (2.0, 3.0)
                    // give xL=1, yL=1, xR=2, yR=3, which fills cells (1,1) and (1,2).
                    for (int iy = yL; iy < yR; iy++)
                    {
                        for (int ix = xL; ix < xR; ix++)
                        {
                            AddCell(ix, iy, colorFill);
                        }
                    }
                }
            }
        }

        public void AddRectsWithBorder(IEnumerable<FRect> rects, int colorBorder, int colorFill, bool borderOutSide)
        {
            if (rects != null)
            {
                foreach (FRect rect in rects)
                {
                    Vector3 left = View.Model2View(rect.X1, rect.Y1);
                    int xL = Mathf.CeilToInt(left.x);
                    int yL = Mathf.CeilToInt(left.z);
                    Vector3 right = View.Model2View(rect.X2, rect.Y2);
                    int xR = Mathf.CeilToInt(right.x);
                    int yR = Mathf.CeilToInt(right.z);
                    // Outside mode keeps the full fill range and rings it one cell further out.
                    // Inside mode uses the outermost row and column of the range for the border,
                    // so a rect two cells wide or high gets no fill cells.
                    if (borderOutSide)
                    {
                        for (int iy = yL; iy < yR; iy++)
                        {
                            // These are the left and right border columns just outside the fill;
                            // the row loop below adds the corners by running from xL-1 to xR.
                            AddCell(xL - 1, iy, colorBorder);
                            AddCell(xR, iy, colorBorder);
                            for (int ix = xL; ix < xR; ix++)
                            {
                                AddCell(ix, iy, colorFill);
                            }
                        }

                        // Рисуем верхнюю и нижнюю границу
                        for (int ix = xL - 1; ix < xR + 1; ix++)
                        {
                            AddCell(ix, yL - 1, colorBorder);
                            AddCell(ix, yR, colorBorder);
                        }
                    }
                    else
                    {
                        // The vertical border skips the first and last rows because the row loop
                        // below draws those rows whole, corners included.
                        for (int iy = yL + 1; iy < yR - 1; iy++)
                        {
                            AddCell(xL, iy, colorBorder);
                            AddCell(xR - 1, iy, colorBorder);
                            for (int ix = xL + 1; ix < xR - 1; ix++)
                            {
                                AddCell(ix, iy, colorFill);
                            }
                        }

                        // Рисуем верхнюю и нижнюю границу
                        for (int ix = xL; ix < xR; ix++)
                        {
                            AddCell(ix, yL, colorBorder);
                            AddCell(ix, yR - 1, colorBorder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the triangle index count, six per drawn cell, so zero means no quad was built
        /// for that color.
        /// </summary>
        public int SetSolidGrid(Mesh targetMesh, int color)
        {
            return CreateMesh(targetMesh, color, UvCreatorSimple);
        }

        public int SetChessboardGrid(Mesh targetMesh, int color)
        {
            return CreateMesh(targetMesh, color, UvCreatorChessboard);
        }

        public int SetBorder(Mesh targetMesh, int color)
        {
            return CreateMesh(targetMesh, color, UvCreatorBorder);
        }

        private int CreateMesh(Mesh targetMesh, int color, UvCreator uvCreator)
        {
            // Only cells whose color equals the requested one are meshed. Dictionary order decides
            // the quad order, which does not change the image.
            ICollection<CellOne> data = _cells.Values;
            List<Vector3> points = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            foreach (CellOne cell in data)
            {
                if (cell.Color == color)
                {
                    if (uvCreator(cell, ref uv))
                    {
                        // Quad corners go bottom-left, top-left, top-right, bottom-right on the
                        // plane y = 0, the order every UvCreator uses for its four UVs.
                        points.Add(new Vector3(cell.X, 0, cell.Y));
                        points.Add(new Vector3(cell.X, 0, cell.Y + 1));
                        points.Add(new Vector3(cell.X + 1, 0, cell.Y + 1));
                        points.Add(new Vector3(cell.X + 1, 0, cell.Y));
                    }
                }
            }

            // Each four vertices become two triangles of three indices. For example, 3 quads give
            // 12 vertices and 18 indices, and the second quad uses 4,5,6 and 4,6,7.
            int[] triangles = new int[points.Count / 4 * 6];

            int i = 0, p0 = 0;
            while (i < triangles.Length)
            {
                triangles[i++] = p0;
                triangles[i++] = p0 + 1;
                triangles[i++] = p0 + 2;
                triangles[i++] = p0;
                triangles[i++] = p0 + 2;
                triangles[i++] = p0 + 3;
                p0 += 4;
            }

            // Clearing first means the new vertex array cannot clash with triangle indices left
            // over from a larger earlier mesh; vertices must also be set before triangles.
            targetMesh.Clear();
            targetMesh.vertices = points.ToArray();
            targetMesh.uv = uv.ToArray();
            targetMesh.triangles = triangles;
            targetMesh.RecalculateNormals();

            return triangles.Length;
        }

        /// <summary>
        /// Stretches the whole texture over each cell.
        /// </summary>
        private bool UvCreatorSimple(CellOne cell, ref List<Vector2> uv)
        {
            uv.Add(new Vector2(0, 0));
            uv.Add(new Vector2(0, 1));
            uv.Add(new Vector2(1, 1));
            uv.Add(new Vector2(1, 0));
            return true;
        }

        private bool UvCreatorChessboard(CellOne cell, ref List<Vector2> uv)
        {
            // Each cell step moves half a texture, so cells alternate between the 0 and 0.5 halves
            // and a 2×2 block spans the texture once. For example, X=3, Y=4 gives u=0.5, v=0; for
            // negative odd coordinates, C# % keeps the sign and yields -0.5.
            float u = (0.5f * cell.X) % 1f;
            float v = (0.5f * cell.Y) % 1f;
            uv.Add(new Vector2(u, v));
            uv.Add(new Vector2(u, v + 0.5f));
            uv.Add(new Vector2(u + 0.5f, v + 0.5f));
            uv.Add(new Vector2(u + 0.5f, v));
            return true;
        }

        private bool UvCreatorBorder(CellOne cell, ref List<Vector2> uv)
        {
            // A cell is drawn only if its shape is not None; a rejected cell makes CreateMesh drop
            // its quad.
            CornerType corner = GetCornerType(cell);

            TextureCell tg;
            int rotate = 0;
            // Each shape maps to one of five base tiles plus a number of quarter turns; for
            // example, the bottom, left and right edges reuse TopHLine turned 2, 1 and 3 times.
            switch (corner)
            {
                case CornerType.None:
                    return false;

                case CornerType.Inside:
                    tg = TextureCell.Fill;
                    break;

                case CornerType.HLineTop:
                    tg = TextureCell.TopHLine;
                    break;

                case CornerType.HLineBottom:
                    tg = TextureCell.TopHLine;
                    rotate = 2;
                    break;

                case CornerType.VLineLeft:
                    tg = TextureCell.TopHLine;
                    rotate = 1;
                    break;

                case CornerType.VLineRight:
                    tg = TextureCell.TopHLine;
                    rotate = 3;
                    break;

                case CornerType.InsideBottomLeft:
                    tg = TextureCell.InsideBottomLeft;
                    break;

                case CornerType.InsideTopRight:
                    tg = TextureCell.InsideBottomLeft;
                    rotate = 2;
                    break;

                case CornerType.InsideBottomRight:
                    tg = TextureCell.InsideBottomLeft;
                    rotate = 1;
                    break;

                case CornerType.InsideTopLeft:
                    tg = TextureCell.InsideBottomLeft;
                    rotate = 3;
                    break;

                case CornerType.InsideR:
                    tg = TextureCell.InsideR;
                    rotate = 1;
                    break;

                case CornerType.InsideL:
                    tg = TextureCell.InsideR;
                    break;

                case CornerType.LeftTop:
                    tg = TextureCell.LeftTopCorner;
                    break;

                case CornerType.RightTop:
                    tg = TextureCell.LeftTopCorner;
                    rotate = 3;
                    break;

                case CornerType.LeftBottom:
                    tg = TextureCell.LeftTopCorner;
                    rotate = 1;
                    break;

                case CornerType.RightBottom:
                    tg = TextureCell.LeftTopCorner;
                    rotate = 2;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Wrong corner=" + corner);
            }

            // (u, v) is the lower-left corner of the chosen atlas tile.
            float u, v;
            switch (tg)
            {
                case TextureCell.LeftTopCorner:
                    u = 0.25f;
                    v = 0.75f;
                    break;

                case TextureCell.TopHLine:
                    u = 0.5f;
                    v = 0.75f;
                    break;

                case TextureCell.InsideBottomLeft:
                    u = 0.75f;
                    v = 0.25f;
                    break;

                case TextureCell.InsideR:
                    u = 0.25f;
                    v = 0.25f;
                    break;

                case TextureCell.Fill:
                    u = v = 0.5f;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Wrong tg=" + tg);
            }

            // Each step of rotation moves every quad vertex one position along the tile's corners.
            // With rotate 1 the cell's bottom-left vertex takes the tile's top-left, so the tile's
            // top edge lands on the cell's left side; rotate 2 puts it on the bottom and rotate 3
            // on the right.
            switch (rotate)
            {
                case 0:
                    uv.Add(new Vector2(u, v));
                    uv.Add(new Vector2(u, 0.25f + v));
                    uv.Add(new Vector2(0.25f + u, 0.25f + v));
                    uv.Add(new Vector2(0.25f + u, v));
                    break;

                case 1:
                    uv.Add(new Vector2(u, 0.25f + v));
                    uv.Add(new Vector2(0.25f + u, 0.25f + v));
                    uv.Add(new Vector2(0.25f + u, v));
                    uv.Add(new Vector2(u, v));
                    break;

                case 2:
                    uv.Add(new Vector2(0.25f + u, 0.25f + v));
                    uv.Add(new Vector2(0.25f + u, v));
                    uv.Add(new Vector2(u, v));
                    uv.Add(new Vector2(u, 0.25f + v));
                    break;

                case 3:
                    uv.Add(new Vector2(0.25f + u, v));
                    uv.Add(new Vector2(u, v));
                    uv.Add(new Vector2(u, 0.25f + v));
                    uv.Add(new Vector2(0.25f + u, 0.25f + v));
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Wrong rotate=" + rotate);
            }

            return true;
        }

        private int GetHash(int x, int y)
        {
            // Packs y into the upper 16 bits and x into the lower 16. Keys stay distinct while x
            // lies in 0..65535 and y fits in 16 bits; beyond that range the two parts overlap.
            return (y << 16) ^ x;
        }

        /// <summary>
        /// An absent cell reads as -1, which counts as lower than any color of 0 or more in
        /// GetCornerType.
        /// </summary>
        private int GetColor(int x, int y)
        {
            CellOne cell;
            if (_cells.TryGetValue(GetHash(x, y), out cell))
            {
                return cell.Color;
            }

            return -1;
        }

        /// <summary>
        /// A neighbour belongs to the cell's shape when its color is equal or higher, so an
        /// adjoining higher-colored region reads as a continuation. In the bitmask k, bit 1 is the
        /// cell above (y+1), 2 below, 4 to the right (x+1) and 8 to the left.
        /// </summary>
        private CornerType GetCornerType(CellOne cell)
        {
            int x = cell.X;
            int y = cell.Y;
            int k = 0;
            if (GetColor(x, y + 1) >= cell.Color)
            {
                k |= 1;
            }

            if (GetColor(x, y - 1) >= cell.Color)
            {
                k |= 2;
            }

            if (GetColor(x + 1, y) >= cell.Color)
            {
                k |= 4;
            }

            if (GetColor(x - 1, y) >= cell.Color)
            {
                k |= 8;
            }

            // A cell with no edge neighbour, or only one, is a lone spot or a line end and gets no
            // tile.
            if (k == 0 || k == 1 || k == 2 || k == 4 || k == 8)
            {
                return CornerType.None;
            }

            // In the bitmask n, the diagonal bits are 1 for up-right, 2 for down-right, 4 for
            // up-left and 8 for down-left.
            int n = 0;
            if (GetColor(x + 1, y + 1) >= cell.Color)
            {
                n |= 1;
            }

            if (GetColor(x + 1, y - 1) >= cell.Color)
            {
                n |= 2;
            }

            if (GetColor(x - 1, y + 1) >= cell.Color)
            {
                n |= 4;
            }

            if (GetColor(x - 1, y - 1) >= cell.Color)
            {
                n |= 8;
            }

            // Three edge neighbours mean a straight edge: 13 lacks the one below, 14 the one
            // above, 7 the left and 11 the right. A missing diagonal on one side turns the edge
            // into a corner tile. For example, in a 3×3 block the top middle cell has k=14 and
            // n=10, neither corner test matches, and it becomes HLineTop.
            if (k == 13)
            {
                return (n & 3) == 2 ? CornerType.RightBottom : (n & 12) == 8 ? CornerType.RightTop : CornerType.HLineBottom;
            }

            if (k == 14)
            {
                return (n & 12) == 4 ? CornerType.LeftBottom : (n & 3) == 1 ? CornerType.LeftTop : CornerType.HLineTop;
            }

            if (k == 7)
            {
                return (n & 10) == 8 ? CornerType.RightTop : (n & 5) == 4 ? CornerType.LeftBottom : CornerType.VLineLeft;
            }

            if (k == 11)
            {
                return (n & 5) == 1 ? CornerType.LeftTop : (n & 10) == 2 ? CornerType.RightBottom : CornerType.VLineRight;
            }

            // With all four edge neighbours, a full set of diagonals means an interior cell and
            // one missing diagonal means an inner corner. Two opposite missing diagonals give
            // InsideR (n=6) or InsideL (n=9); any other pattern is logged and not drawn.
            if (k == 15)
            {
                switch (n)
                {
                    case 15:
                        return CornerType.Inside;

                    case 6:
                        return CornerType.InsideR;

                    case 9:
                        return CornerType.InsideL;

                    case 7:
                        return CornerType.InsideBottomLeft;

                    case 14:
                        return CornerType.InsideTopRight;

                    case 13:
                        return CornerType.InsideBottomRight;

                    case 11:
                        return CornerType.InsideTopLeft;

                    default:
                        Debug.LogError("Wrong corners for cell " + x + ":" + y + " k=" + k + " n=" + n);
                        return CornerType.None;
                }
            }
            
            // Two edge neighbours at a right angle form an outer corner only if the diagonal
            // between them is present too. For example, the top-left cell of a 3×3 block has k=6
            // (below and right) and the down-right bit set.
            if (k == 6 && (n & 2) == 2)
            {
                // 0110 0010/1010-левый нижний
                return CornerType.LeftTop;
            }

            if (k == 10 && (n & 8) == 8)
            {
                // 1010 1000/1010-правый нижний
                return CornerType.RightTop;
            }

            if (k == 5 && (n & 1) == 1)
            {
                // 0101 0101/0001- левый верхний
                return CornerType.LeftBottom;
            }

            if (k == 9 && (n & 4) == 4)
            {
                // 1001 0100/1001-правый вверхний
                return CornerType.RightBottom;
            }

            // Opposite pairs (k=3 or 12) and right-angle pairs without their diagonal end here,
            // logged and not drawn.
            Debug.LogError("Wrong corners for cell " + x + ":" + y + " k=" + k + " n=" + n);
            return CornerType.None;
        }
    }
}
