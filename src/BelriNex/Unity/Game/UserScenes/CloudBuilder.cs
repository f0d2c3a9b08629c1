/*
 * Builds Unity meshes from a grid of cell states. Each non-empty cell becomes a flat square or a
 * stepped hill, and open edges get a rounded falling wall plus a flat outer fringe. CombineMesh
 * scans the grid three times. FirstPass links each Cell to its neighbours and registers corner
 * vertices in two static builders. SecondPass moves corners toward neighbours and creates the
 * shared border joints, and ThirdPass stitches the remaining open sides. OpaqueMeshBuilder then
 * uploads the plane and hill meshes, and TransparentMeshBuilder the wall, fringe and contour-plane
 * meshes; builders, the cell map and Cell's static offsets persist between calls and are reset
 * rather than recreated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BelriNex.Unity.Game.Ui.Pve;

namespace BelriNex.Unity.Game.UserScenes
{
    public static partial class CloudBuilder
    {
        #region Constants

        /// <summary>
        /// Reciprocal of √2 (about 0.7071). Multiplying a radius by it gives the x and z distance
        /// of an octagon's diagonal vertex, so that vertex lies at the same radius from the centre
        /// as the axis vertices.
        /// </summary>
        private static readonly float Sqrt2Inv = 1f / Mathf.Sqrt(2f);

        /// <summary>
        /// Identifies which cell side a falling wall faces; UvOffset turns it into the direction in
        /// which a vertex's height shifts its texture coordinate.
        /// </summary>
        private enum Side { Left = 1, Top = 2, Right = 3, Bottom = 4 }

        #endregion

        #region Nested Classes -> MeshComponents

        /// <summary>
        /// Growable vertex, colour and index lists for one mesh part. Coords and Colors are
        /// parallel, so the same index is the same vertex. Triangles holds indices local to this
        /// part, starting at zero, so several parts can be merged later by adding an offset.
        /// </summary>
        private class MeshComponents
        {
            public readonly List<Vector3> Coords;
            public readonly List<int> Triangles;
            public readonly List<Color> Colors;

            /// <summary>
            /// The capacities only pre-size the lists; nothing limits how many vertices or indices
            /// are added later.
            /// </summary>
            public MeshComponents(int verticesCapacity, int trianglesCapacity)
            {
                Coords = new List<Vector3>(verticesCapacity);
                Triangles = new List<int>(trianglesCapacity);
                Colors = new List<Color>(verticesCapacity);
            }

            /// <summary>
            /// Empties the lists but keeps their allocated capacity, so builders reused across
            /// rebuilds do not reallocate.
            /// </summary>
            public virtual void Reset()
            {
                Coords.Clear();
                Triangles.Clear();
                Colors.Clear();
            }

            /// <summary>
            /// Appends one triangle in the given winding order; the ids must be local to this part.
            /// </summary>
            public void AddTriangle(int p1Id, int p2Id, int p3Id)
            {
                Triangles.Add(p1Id);
                Triangles.Add(p2Id);
                Triangles.Add(p3Id);
            }

            /// <summary>
            /// Splits the quad along the p1–p3 diagonal into (p1,p2,p3) and (p1,p3,p4), both
            /// keeping the winding of the argument order, so the four ids must go round the quad
            /// rather than criss-cross it.
            /// </summary>
            public void AddQuadTriangles(int p1, int p2, int p3, int p4)
            {
                Triangles.Add(p1);
                Triangles.Add(p2);
                Triangles.Add(p3);
                Triangles.Add(p1);
                Triangles.Add(p3);
                Triangles.Add(p4);
            }

            /// <summary>
            /// Copies this part into shared output arrays at the current write positions and
            /// advances both positions, so several parts can be merged into one mesh. sizeX and
            /// sizeY are multipliers; callers pass inverse spans, which gives planar UVs from x and
            /// z.
            /// </summary>
            public void AddElements(Vector3[] vtcs, Color[] colors, Vector2[] uvs, int[] tris,
                float sizeX, float sizeY, ref int pidOffset, ref int trOffset)
            {
                // Triangles are written before pidOffset advances, because each local index must
                // be shifted by where this part's vertices start. Example: with pidOffset 10,
                // local index 2 becomes 12.
                var trCnt = Triangles.Count;
                for (int i = 0; i < trCnt; i++)
                    tris[i + trOffset] = Triangles[i] + pidOffset;
                trOffset += trCnt;

                Vector3 coord;
                var pCnt = Coords.Count;
                for (int i = 0; i < pCnt; i++)
                {
                    coord = Coords[i];
                    vtcs[i + pidOffset] = coord;
                    colors[i + pidOffset] = Colors[i];
                    // Planar mapping uses only x and z, so vertices that differ only in height
                    // share the same UV.
                    uvs[i + pidOffset] = new Vector2(coord.x * sizeX, coord.z * sizeY);
                }
                pidOffset += pCnt;
            }
        }

        /// <summary>
        /// Part that stores an explicit UV per vertex instead of deriving it from x and z;
        /// TransparentMeshBuilder uses it for the downturn, whose UVs are shifted by height per
        /// side. Uvs must stay the same length as Coords; every add path into the downturn appends
        /// to all three lists.
        /// </summary>
        private class MeshComponentsWithUvs : MeshComponents
        {
            public readonly List<Vector2> Uvs;

            public MeshComponentsWithUvs(int verticesCapacity, int trianglesCapacity)
                : base (verticesCapacity, trianglesCapacity)
            {
                Uvs = new List<Vector2>(verticesCapacity);
            }

            public override void Reset()
            {
                base.Reset();
                Uvs.Clear();
            }

            /// <summary>
            /// Same merge as the base AddElements, but it copies the stored Uvs instead of
            /// computing them. Because the signature differs, the base method stays callable:
            /// callers choose it by passing size multipliers and this one by leaving them out.
            /// </summary>
            public void AddElements(Vector3[] vtcs, Color[] colors, Vector2[] uvs, int[] tris,
                ref int pidOffset, ref int trOffset)
            {
                var trCnt = Triangles.Count;
                for (int i = 0; i < trCnt; i++)
                    tris[i + trOffset] = Triangles[i] + pidOffset;
                trOffset += trCnt;

                Vector3 coord;
                var pCnt = Coords.Count;
                for (int i = 0; i < pCnt; i++)
                {
                    coord = Coords[i];
                    vtcs[i + pidOffset] = coord;
                    colors[i + pidOffset] = Colors[i];
                    uvs[i + pidOffset] = Uvs[i];
                }
                pidOffset += pCnt;
            }
        }

        #endregion

        #region Nested Classes -> MeshBuilders

        /// <summary>
        /// Shared helpers for both builders: angle tables, a Gaussian height profile, and upload to
        /// a Unity Mesh. SizeXInv and SizeYInv are reciprocal UV spans set by each subclass's
        /// Reset, and planar UV = (x·SizeXInv, z·SizeYInv).
        /// </summary>
        private abstract class MeshBuilderBase
        {
            /// <summary>
            /// Colour of vertices inside the covered area; the border colours are blended from it.
            /// </summary>
            protected static readonly Color FillColor = Color.white;

            protected float SizeXInv;
            protected float SizeYInv;

            protected MeshBuilderBase() { }

            /// <summary>
            /// Fills sin/cos tables with cnt angles. In quarter mode the step is π/(2(cnt+1)) and
            /// both 0 and π/2 are left out, so the tables hold only interior points of a quarter
            /// arc: cnt 3 gives 22.5°, 45° and 67.5°. In full-circle mode the step is 2π/cnt,
            /// starting one step after startAngle, so the last angle equals startAngle + 2π: cnt 4
            /// with π/4 gives 135°, 225°, 315° and 405°. A cnt of 0 yields empty tables.
            /// </summary>
            protected static void CalcTrigonometry(int cnt, out float[] sin, out float[] cos,
                float startAngle = 0f, bool fullCircle = false)
            {
                sin = new float[cnt];
                cos = new float[cnt];

                float step = fullCircle ? 2f * Mathf.PI / cnt : Mathf.PI / (2f * (cnt + 1));
                float angle = step + startAngle;
                for (int i = 0; i < cnt; i++)
                {
                    sin[i] = Mathf.Sin(angle);
                    cos[i] = Mathf.Cos(angle);
                    angle += step;
                }
            }

            /// <summary>
            /// Returns cnt+2 heights falling from a peak. Index 0 is height, indices 1..cnt sample
            /// height·exp(-(3x)²/(2σ²)) at x = i/(cnt+1), and the last index keeps its default 0.
            /// Example with cnt 2, height 1 and σ 1: x 1/3 gives 0.607 and x 2/3 gives 0.135, so
            /// the result is [1, 0.607, 0.135, 0].
            /// </summary>
            protected static void CalcGauss(int cnt, out float[] values, float height, float sigma = 1f)
            {
                values = new float[cnt + 2];
                values[0] = height;

                float x, dd = 2f * Mathf.Pow(sigma, 2f);
                for (int i = 1; i <= cnt; i++)
                {
                    x = Mathf.Lerp(0f, 1f, (float)i / (cnt + 1));
                    values[i] = height * Mathf.Exp((-Mathf.Pow(x * 3f, 2f) / dd));
                }
            }

            /// <summary>
            /// Clear comes first so the old triangle list cannot reference vertices past the end of
            /// a new, shorter vertex array; vertices are assigned before triangles for the same
            /// reason. Normals are then rebuilt from the new triangles.
            /// </summary>
            protected static void SetMesh(Mesh mesh, Vector3[] vtcs, Color[] colors, Vector2[] uvs, int[] tris)
            {
                mesh.Clear();
                mesh.vertices = vtcs;
                mesh.triangles = tris;
                mesh.colors = colors;
                mesh.uv = uvs;
                mesh.RecalculateNormals();
            }

            /// <summary>
            /// Uploads a part with planar UVs: each vertex gets (x·sizeX, z·sizeY), where sizeX and
            /// sizeY are the inverse spans.
            /// </summary>
            protected static void SetMesh(Mesh mesh, MeshComponents comps, float sizeX, float sizeY)
            {
                var pCnt = comps.Coords.Count;
                var uvs = new Vector2[pCnt];
                Vector3 coord;
                for (var i = 0; i < pCnt; i++)
                {
                    coord = comps.Coords[i];
                    uvs[i] = new Vector2(coord.x * sizeX, coord.z * sizeY);
                }

                SetMesh(mesh, comps.Coords.ToArray(), comps.Colors.ToArray(), uvs, comps.Triangles.ToArray());
            }
        }

        private partial class OpaqueMeshBuilder : MeshBuilderBase
        {
            /// <summary>
            /// The flat plane plus the lower rings of each hill; Cell.SecondPass adds the flat
            /// quads here and moves core vertices here through SetCoord.
            /// </summary>
            private readonly MeshComponents _meshComponents;
            /// <summary>
            /// Upper hill rings and the top caps, uploaded to a separate mesh.
            /// </summary>
            private readonly MeshComponents _hillComponents;

            /// <summary>
            /// Ring heights from CalcGauss: index 0 is the top and the last index is 0, the base.
            /// The array is shared with the transparent builder through Heights.
            /// </summary>
            private float[] _heights;
            /// <summary>
            /// Per-ring vertex colours, aligned with _heights.
            /// </summary>
            private Color[] _hillColors;

            private Color _topColor;
            /// <summary>
            /// Extra lift of the single apex vertex above the top ring; _topColor is that vertex's
            /// colour.
            /// </summary>
            private float _topPointExtraHeight;

            /// <summary>
            /// Set once the shape arrays exist. Nothing in this class clears it, so later Reset
            /// calls keep the first shape.
            /// </summary>
            private bool _inited;

            #region Construction and Initialization

            /// <summary>
            /// Creates the two parts with generous starting capacity and builds the shape arrays
            /// through Reset.
            /// </summary>
            public OpaqueMeshBuilder(float sizeX, float sizeY, float hillHeight, int hillSteps,
                float coreSize, float plateauSize, float topPointExtraHeight, Color hillBottomColor, Color hillTopColor)
            {
                _meshComponents = new MeshComponents(2048, 1024);
                _hillComponents = new MeshComponents(2048, 1024);

                Reset(sizeX, sizeY, hillHeight, hillSteps, coreSize, plateauSize,
                    topPointExtraHeight, hillBottomColor, hillTopColor);
            }

            /// <summary>
            /// Returns the internal array itself; the transparent builder reads it to size its
            /// contour planes.
            /// </summary>
            public float[] Heights { get { return _heights; } }
            /// <summary>
            /// Half-width of each ring, index-aligned with Heights: index 0 is plateauSize and the
            /// last index is coreSize.
            /// </summary>
            public float[] Offsets { get; private set; }

            /// <summary>
            /// Colour of the top ring. CombineMesh passes it on to the transparent builder as the
            /// colour its inner plane colours blend toward.
            /// </summary>
            public Color HillTopBorderColor { get { return _hillColors[0]; } }

            /// <summary>
            /// Clears both parts and refreshes the UV span on every call; ring geometry and colours
            /// are computed only on the first call.
            /// </summary>
            public void Reset(float sizeX, float sizeY, float hillHeight, int hillSteps,
                float coreSize, float plateauSize, float topPointExtraHeight, Color hillBottomColor, Color hillTopColor)
            {
                _meshComponents.Reset();
                _hillComponents.Reset();
                SizeXInv = 1f / sizeX;
                SizeYInv = 1f / sizeY;

                if (_inited) return;

                _topPointExtraHeight = topPointExtraHeight;

                // Offsets grow linearly from plateauSize to coreSize over hillSteps+2 entries.
                // Example with hillSteps 2, plateauSize 0.2 and coreSize 0.5: the step is 0.1,
                // giving [0.2, 0.3, 0.4, 0.5]. The final entry is set exactly to coreSize.
                Offsets = new float[hillSteps + 2];
                var sizeStep = (coreSize - plateauSize) / (hillSteps + 1);
                int i;
                for (i = 0; i <= hillSteps; i++)
                    Offsets[i] = plateauSize + sizeStep * i;
                Offsets[hillSteps + 1] = coreSize;

                // Heights gets the same hillSteps+2 length as Offsets, so ring i uses Offsets[i]
                // and Heights[i].
                CalcGauss(hillSteps, out _heights, hillHeight);

                _topColor = hillTopColor;
                var cnt = _heights.Length;
                _hillColors = new Color[cnt];
                float step;
                for (i = 0; i < cnt - 2; i++)
                {
                    // Because the last height is 0, the blend factor is the ring's height over
                    // (top height + plateauSize). With heights [1, 0.607, 0.135, 0] and
                    // plateauSize 0.2, ring 0 gets 0.833 and ring 1 gets 0.506. With a positive
                    // plateauSize, even the top ring therefore stays short of hillTopColor, which
                    // the apex receives in full.
                    step = (_heights[i] - _heights[cnt - 1]) / (_heights[0] - _heights[cnt - 1] + plateauSize);
                    _hillColors[i] = Color.Lerp(hillBottomColor, hillTopColor, step);
                }
                // The last two rings get FillColor, the colour of interior vertices.
                _hillColors[cnt - 2] = FillColor;
                _hillColors[cnt - 1] = FillColor;

                _inited = true;
            }

            #endregion

            #region Add Elements

            /// <summary>
            /// Appends a vertex and returns its index local to the given part.
            /// </summary>
            private static int AddPoint(MeshComponents components, Vector3 pos, Color color)
            {
                components.Coords.Add(pos);
                components.Colors.Add(color);
                return components.Coords.Count - 1;
            }

            /// <summary>
            /// Overwrites a vertex of the plane part. pointId must come from AddHillPoints or
            /// AddCorePoint, whose ids index that part.
            /// </summary>
            public void SetCoord(int pointId, Vector3 coord)
            {
                _meshComponents.Coords[pointId] = coord;
            }

            /// <summary>
            /// Adds a quad to the plane part; Cell uses it for the square of a flat cell.
            /// </summary>
            public void AddQuadTriangles(int p1, int p2, int p3, int p4)
            {
                _meshComponents.AddQuadTriangles(p1, p2, p3, p4);
            }

            /// <summary>
            /// Adds one square ring of four consecutive vertices with half-width Offsets[stepId] at
            /// height Heights[stepId]. The order is (-x,-z), (-x,+z), (+x,+z), (+x,-z) around the
            /// centre, and AddHillStep and AddHillTop rely on both that order and the ids being
            /// consecutive. Returns the first id.
            /// </summary>
            private int AddNewHillStep(MeshComponents comp, float x0, float z0, int stepId)
            {
                var y = _heights[stepId];
                var offset = Offsets[stepId];
                var color = _hillColors[stepId];

                var p1Id = AddPoint(comp, new Vector3(x0 - offset, y, z0 - offset), color);
                AddPoint(comp, new Vector3(x0 - offset, y, z0 + offset), color);
                AddPoint(comp, new Vector3(x0 + offset, y, z0 + offset), color);
                AddPoint(comp, new Vector3(x0 + offset, y, z0 - offset), color);

                return p1Id;
            }

            /// <summary>
            /// Adds the next ring and joins it to the ring starting at prevPid with four quads, one
            /// per side. Both rings must be in the same part because indices are local. prevPid
            /// then points at the new ring for the next call.
            /// </summary>
            private void AddHillStep(MeshComponents comp, float x0, float z0, int stepId, ref int prevPid)
            {
                var p1Id = AddNewHillStep(comp, x0, z0, stepId);
                comp.AddQuadTriangles(prevPid, prevPid + 1, p1Id + 1, p1Id);
                comp.AddQuadTriangles(prevPid + 1, prevPid + 2, p1Id + 2, p1Id + 1);
                comp.AddQuadTriangles(prevPid + 2, prevPid + 3, p1Id + 3, p1Id + 2);
                comp.AddQuadTriangles(prevPid + 3, prevPid, p1Id, p1Id + 3);

                prevPid = p1Id;
            }

            /// <summary>
            /// Closes the hill with an apex raised by the extra height and eight rim vertices on an
            /// octagon of radius Offsets[0] at Heights[0]. The rim starts at the (-x,-z) diagonal
            /// and goes round through (-x,0), (-x,+z), (0,+z) and so on. The apex is fanned to the
            /// rim, and the octagon is joined to the square ring at prevPid: 20 triangles in all.
            /// </summary>
            private void AddHillTop(MeshComponents comp, float x0, float z0, int prevPid)
            {
                var y = _heights[0];
                var offset = Offsets[0];
                var bordColor = _hillColors[0];

                // Diagonal rim vertices use offset/√2 on both axes, so every rim vertex lies at
                // distance offset from the centre.
                var start = offset * Sqrt2Inv;
                var tPid = AddPoint(comp, new Vector3(x0, y + _topPointExtraHeight, z0), _topColor);
                AddPoint(comp, new Vector3(x0 - start, y, z0 - start), bordColor);
                AddPoint(comp, new Vector3(x0 - offset, y, z0), bordColor);
                AddPoint(comp, new Vector3(x0 - start, y, z0 + start), bordColor);
                AddPoint(comp, new Vector3(x0, y, z0 + offset), bordColor);
                AddPoint(comp, new Vector3(x0 + start, y, z0 + start), bordColor);
                AddPoint(comp, new Vector3(x0 + offset, y, z0), bordColor);
                AddPoint(comp, new Vector3(x0 + start, y, z0 - start), bordColor);
                AddPoint(comp, new Vector3(x0, y, z0 - offset), bordColor);

                for (int i = 0; i < 7; i++)
                    comp.AddTriangle(tPid, tPid + i + 1, tPid + i + 2);
                // Closing fan triangle from the last rim vertex back to the first.
                comp.AddTriangle(tPid, tPid + 8, tPid + 1);

                // Square corner prevPid+k lies outside diagonal rim vertex tPid+2k+1; each quad
                // spans that diagonal vertex, its two axis neighbours and the corner.
                comp.AddQuadTriangles(tPid + 1, tPid + 8, prevPid, tPid + 2);
                comp.AddQuadTriangles(tPid + 3, tPid + 2, prevPid + 1, tPid + 4);
                comp.AddQuadTriangles(tPid + 5, tPid + 4, prevPid + 2, tPid + 6);
                comp.AddQuadTriangles(tPid + 7, tPid + 6, prevPid + 3, tPid + 8);

                // Each square side gets one triangle to the axis rim vertex facing it, for example
                // the (-x,0) vertex and the side between corners (-x,-z) and (-x,+z).
                comp.AddTriangle(tPid + 2, prevPid, prevPid + 1);
                comp.AddTriangle(tPid + 4, prevPid + 1, prevPid + 2);
                comp.AddTriangle(tPid + 6, prevPid + 2, prevPid + 3);
                comp.AddTriangle(tPid + 8, prevPid + 3, prevPid);
            }

            /// <summary>
            /// Builds a hill centred at (x0, z0) over two parts, with hCnt = hillSteps+2.
            /// AddHillBase supplies ring hCnt-1 and the outputs, with p1Id starting four
            /// consecutive ring vertices. Rings hCnt-2 and hCnt-3 join it in the plane part. Ring
            /// hCnt-3 is added again to the hill part, since quads cannot span parts, followed by
            /// rings hCnt-4 down to 1 and the cap. Example, hillSteps 3: plane part gets rings 4,
            /// 3, 2; hill part gets 2, 1 and the cap. hillSteps must be at least 1.
            /// </summary>
            public void AddHillPoints(float x0, float z0,
                out int p1Id, out Vector3 p1Coord, out int p2Id, out Vector3 p2Coord,
                out int p3Id, out Vector3 p3Coord, out int p4Id, out Vector3 p4Coord)
            {
                var hCnt = _heights.Length;
                AddHillBase(_meshComponents, x0, z0, hCnt - 1, out p1Id, out p1Coord,
                    out p2Id, out p2Coord, out p3Id, out p3Coord, out p4Id, out p4Coord);

                var pId = p1Id;
                AddHillStep(_meshComponents, x0, z0, hCnt - 2, ref pId);
                AddHillStep(_meshComponents, x0, z0, hCnt - 3, ref pId);
                pId = AddNewHillStep(_hillComponents, x0, z0, hCnt - 3);
                for (int i = hCnt - 4; i >= 1; i--)
                    AddHillStep(_hillComponents, x0, z0, i, ref pId);
                AddHillTop(_hillComponents, x0, z0, pId);
            }

            #endregion

            #region Mesh Update

            /// <summary>
            /// Uploads both parts. A disabled part is cleared first, so its mesh is uploaded empty.
            /// Call this only after every cell's SecondPass, because that pass still writes quads
            /// and moved coordinates into the plane part.
            /// </summary>
            public void UpdateMesh(Mesh planeMesh, Mesh hillsMesh, bool enableClouds, bool enableHills)
            {
                if (!enableClouds)
                    _meshComponents.Reset();
                if (!enableHills)
                    _hillComponents.Reset();

                SetMesh(planeMesh, _meshComponents, SizeXInv, SizeYInv);
                SetMesh(hillsMesh, _hillComponents, SizeXInv, SizeYInv);
            }

            #endregion
        }

        /// <summary>
        /// Builds the see-through parts: the downturn (rounded walls falling from open edges, with
        /// height-shifted UVs), the extension (a flat fringe around those edges at the top) and one
        /// contour plane per height step around each hill. Cells add points and triangles through
        /// its public methods during SecondPass and ThirdPass, and UpdateMesh merges the parts into
        /// two meshes.
        /// </summary>
        private class TransparentMeshBuilder : MeshBuilderBase
        {
            private readonly MeshComponentsWithUvs _downturn;
            private readonly MeshComponents _cloudsExtension;
            /// <summary>
            /// One part per contour plane, planesNum+1 in all; the last is the plateau ring at the
            /// hill top.
            /// </summary>
            private MeshComponents[] _hillsPlanes;

            /// <summary>
            /// Quarter-arc tables from CalcTrigonometry. LowerHor is for the columns of a lower
            /// corner, Hor for the fan of a fringe corner and Ver for the profile of a falling
            /// wall; the Plane tables hold the full-circle polygon of a contour plane.
            /// </summary>
            private float[] _sinLowerHor;
            private float[] _sinVer;
            private float[] _cosLowerHor;
            private float[] _cosVer;
            private float[] _sinHor;
            private float[] _cosHor;
            private float[] _sinPlane;
            private float[] _cosPlane;

            private Color _lowerBorderColor;
            private Color _upperBorderColor;
            /// <summary>
            /// Downturn colour per profile level: index 0 is white, the interior levels blend
            /// toward the lower border colour, and the last level is exactly that colour.
            /// </summary>
            private Color[] _precalcColors;
            /// <summary>
            /// Outer and inner colour of each contour plane.
            /// </summary>
            private Color[] _hillColors;
            private Color[] _hillCoreColors;

            private int _roundingPointsHor;
            private int _roundingPointsLowerHor;
            private int _roundingPointsVer;

            /// <summary>
            /// Profile height per level, aligned with _precalcColors: index 0 is minHeight and the
            /// last is maxHeight.
            /// </summary>
            private float[] _heights;
            /// <summary>
            /// Height of each contour plane, evenly spaced from the lowest plane up to the hill
            /// height.
            /// </summary>
            private float[] _planeHeights;

            /// <summary>
            /// Scratch grid of vertex ids indexed [lower corner column][profile level]; it is sized
            /// in Reset and reused by every AddLowerRounding call.
            /// </summary>
            private int[][] _tmpPointIds;
            private float _planeSize;
            private float _planeRamp;
            private int _planeCorners;
            /// <summary>
            /// Half-width of each plane's inner square, read off the hill profile at that plane's
            /// height by CalcCoreSizes.
            /// </summary>
            private float[] _coreSizes;

            private bool _inited;

            #region Construction and Initialization

            /// <summary>
            /// Creates the downturn and extension parts. The plane parts are created in Reset
            /// because their count depends on planesNum.
            /// </summary>
            public TransparentMeshBuilder(float sizeX, float sizeY, int roundingPointsHor, int roundingPointsLowerHor,
                int roundingPointsVer, float minHeight, float maxHeight, int planesNum, float hillHeight,
                float lowestPlaneHeight, float[] hillHeights, float[] hillOffsets, float planeSize, float planeRamp,
                int planeCorners, Color lowerBorderColor, Color upperBorderColor, Color hillBottomColor,
                Color hillTopColor, Color hillTopBorderColor)
            {
                _downturn = new MeshComponentsWithUvs(1024, 1024);
                _cloudsExtension = new MeshComponents(1024, 1024);

                Reset(sizeX, sizeY, roundingPointsHor, roundingPointsLowerHor, roundingPointsVer, minHeight, maxHeight,
                    planesNum, hillHeight, lowestPlaneHeight, hillHeights, hillOffsets, planeSize, planeRamp,
                    planeCorners, lowerBorderColor, upperBorderColor, hillBottomColor, hillTopColor, hillTopBorderColor);
            }

            /// <summary>
            /// As in the opaque builder, the shape parameters are read only on the first call, and
            /// again whenever planesNum changes.
            /// </summary>
            public void Reset(float sizeX, float sizeY, int roundingPointsHor, int roundingPointsLowerHor,
                int roundingPointsVer, float minHeight, float maxHeight, int planesNum, float hillHeight,
                float lowestPlaneHeight, float[] hillHeights, float[] hillOffsets, float planeSize, float planeRamp,
                int planeCorners, Color lowerBorderColor, Color upperBorderColor, Color hillBottomColor,
                Color hillTopColor, Color hillTopBorderColor)
            {
                SizeXInv = 1f / sizeX;
                SizeYInv = 1f / sizeY;

                _downturn.Reset();
                _cloudsExtension.Reset();

                // Rebuilding the plane array is what clears _inited, so this check must come
                // before the early return below.
                if (_hillsPlanes == null || _hillsPlanes.Length != (planesNum + 1))
                {
                    _hillsPlanes = new MeshComponents[planesNum + 1];
                    _inited = false;
                    for (int i = 0; i <= planesNum; i++)
                        _hillsPlanes[i] = new MeshComponents(256, 256);
                }
                else
                {
                    foreach (var comp in _hillsPlanes)
                        comp.Reset();
                }

                if (_inited) return;

                _roundingPointsHor = roundingPointsHor;
                _roundingPointsLowerHor = roundingPointsLowerHor;
                _roundingPointsVer = roundingPointsVer;
                _lowerBorderColor = lowerBorderColor;
                _upperBorderColor = upperBorderColor;

                _planeHeights = new float[planesNum + 1];
                _hillColors = new Color[planesNum + 1];
                _hillCoreColors = new Color[planesNum + 1];

                _planeSize = planeSize;
                _planeRamp = planeRamp;
                _planeCorners = planeCorners;

                var lowest = lowestPlaneHeight;
                // Planes are evenly spaced from lowestPlaneHeight to hillHeight, and planesNum is
                // the divisor of the step. Example with lowest 0.2, hillHeight 1 and planesNum 4:
                // heights are 0.2, 0.4, 0.6, 0.8 and 1.0. The colour factor (i+1)/(planesNum+1)
                // runs from 0.2 to 1.0, so the top plane gets the end colours exactly.
                var step = (hillHeight - lowest) / planesNum;
                for (var i = 0; i <= planesNum; i++)
                {
                    _planeHeights[i] = lowest + step * i;
                    _hillColors[i] = Color.Lerp(upperBorderColor, hillTopBorderColor, (float)(i + 1) / (float)(planesNum + 1));
                    // The inner colour blends from hillBottomColor to the hillTopColor argument,
                    // which CombineMesh fills with the opaque builder's top ring colour.
                    _hillCoreColors[i] = Color.Lerp(hillBottomColor, hillTopColor, (float)(i + 1) / (float)(planesNum + 1));
                }

                _coreSizes = CalcCoreSizes(_planeHeights, hillHeights, hillOffsets);

                // The scratch ids need one column per lower-corner point and one entry per profile
                // level, including the border level.
                _tmpPointIds = new int[roundingPointsLowerHor][];
                for (int i = 0; i < roundingPointsLowerHor; i++)
                    _tmpPointIds[i] = new int[roundingPointsVer + 1];

                CalcTrigonometry(roundingPointsLowerHor, out _sinLowerHor, out _cosLowerHor);
                CalcTrigonometry(roundingPointsHor, out _sinHor, out _cosHor);
                CalcTrigonometry(roundingPointsVer, out _sinVer, out _cosVer);
                // Sets the start angle of the plane polygon: π/2 for an odd corner count,
                // π/planeCorners for an even one. Example with 4 corners: angles 135°, 225°, 315°
                // and 45°, an axis-aligned square. With 3 corners: 210°, 330° and 90°, a vertex
                // pointing to +z.
                var coef = planeCorners % 2 != 0 ? Mathf.PI / 2f : Mathf.PI / planeCorners;
                CalcTrigonometry(planeCorners, out _sinPlane, out _cosPlane, coef, true);

                _precalcColors = new Color[roundingPointsVer + 2];
                _heights = new float[roundingPointsVer + 2];
                // Levels 1..roundingPointsVer use 1 − cos from the vertical table, the same factor
                // AddRoundingDownPoints applies to a wall's drop, so level i+1 matches wall point
                // i. Example with roundingPointsVer 1: the angle is 45° and the factor 0.293, so
                // that level sits 29.3% of the way from minHeight to maxHeight.
                _heights[0] = minHeight;
                _precalcColors[0] = Color.white;
                for (var i = 1; i <= roundingPointsVer; i++)
                {
                    _precalcColors[i] = Color.Lerp(FillColor, lowerBorderColor, 1f - _cosVer[i - 1]);
                    _heights[i] = Mathf.Lerp(minHeight, maxHeight, 1f - _cosVer[i - 1]);
                }
                _heights[roundingPointsVer + 1] = maxHeight;
                _precalcColors[roundingPointsVer + 1] = lowerBorderColor;

                _inited = true;
            }

            /// <summary>
            /// For each plane height, finds the first ring j below it (hillHeights fall with the
            /// index) and interpolates offsets between rings j-1 and j. Example with heights [1,
            /// 0.607, 0.135, 0], offsets [0.2, 0.3, 0.4, 0.5] and plane 0.4: j is 2, val =
            /// (0.4−0.135)/(0.607−0.135) = 0.561, and the size is Lerp(0.4, 0.3, 0.561) = 0.344.
            /// With no ring below, the bracket is the whole range. The last plane always gets
            /// hillOffsets[0]; with one plane, only that assignment runs.
            /// </summary>
            private static float[] CalcCoreSizes(float[] planeHeights, float[] hillHeights, float[] hillOffsets)
            {
                var res = new float[planeHeights.Length];
                if (planeHeights.Length > 1)
                {
                    for (var i = 0; i < planeHeights.Length; i++)
                    {
                        var height = planeHeights[i];

                        var lowerId = 0;
                        var upperId = hillHeights.Length - 1;
                        for (var j = 1; j < hillHeights.Length; j++)
                        {
                            if (hillHeights[j] < height)
                            {
                                lowerId = j - 1;
                                upperId = j;
                                break;
                            }
                        }

                        var val = (height - hillHeights[upperId]) / (hillHeights[lowerId] - hillHeights[upperId]);
                        res[i] = Mathf.Lerp(hillOffsets[upperId], hillOffsets[lowerId], val);
                    }
                }
                res[planeHeights.Length - 1] = hillOffsets[0];

                return res;
            }

            #endregion

            #region Mesh Common

            /// <summary>
            /// Shifts a vertex's UV by its height toward the side it faces. For a negative height,
            /// Left gives a negative du (toward −x), Top a positive dv (toward +z), Right a
            /// positive du and Bottom a negative dv. A point 0.3 down is therefore mapped as if it
            /// lay 0.3 further outward. Any other value throws.
            /// </summary>
            private static void UvOffset(Side side, float y, out float du, out float dv)
            {
                switch (side)
                {
                    case Side.Left: du = y; dv = 0f; break;
                    case Side.Top: du = 0f; dv = -y; break;
                    case Side.Right: du = -y; dv = 0f; break;
                    case Side.Bottom: du = 0f; dv = y; break;
                    default: throw new ArgumentOutOfRangeException("side", side, null);
                }
            }

            /// <summary>
            /// UV of a wall vertex: its planar position pushed outward by its height on the given
            /// side.
            /// </summary>
            private Vector2 CalcUv(Vector3 coord, Side side)
            {
                float du, dv;
                UvOffset(side, coord.y, out du, out dv);
                return new Vector2((coord.x + du) * SizeXInv, (coord.z + dv) * SizeYInv);
            }

            /// <summary>
            /// Plain planar UV, for vertices on the top surface.
            /// </summary>
            private Vector2 CalcUv(Vector3 coord)
            {
                return new Vector2(coord.x * SizeXInv, coord.z * SizeYInv);
            }

            /// <summary>
            /// Planar UV with an already blended offset, used in lower corners where the offset
            /// sweeps from one side's direction to the other's.
            /// </summary>
            private Vector2 CalcUv(float xCoord, float yCoord, float du, float dv)
            {
                return new Vector2((xCoord + du) * SizeXInv, (yCoord + dv) * SizeYInv);
            }
            
            /// <summary>
            /// Appends to a part without stored UVs and returns the local index.
            /// </summary>
            private static int AddPoint(MeshComponents comp, Vector3 coord, Color color)
            {
                comp.Coords.Add(coord);
                comp.Colors.Add(color);
                return comp.Coords.Count - 1;
            }

            /// <summary>
            /// Appends to a part with stored UVs, keeping Coords, Colors and Uvs the same length.
            /// </summary>
            private static int AddPoint(MeshComponentsWithUvs comp, Vector3 coord, Vector2 uv, Color color)
            {
                comp.Coords.Add(coord);
                comp.Colors.Add(color);
                comp.Uvs.Add(uv);
                return comp.Coords.Count - 1;
            }

            #endregion

            #region Cell Preparation

            /// <summary>
            /// Registers a corner vertex in both the downturn and the extension part. The two
            /// returned ids index different parts and generally differ, so each must be used only
            /// with its own part.
            /// </summary>
            public void AddCorePoint(Vector3 pos, out int idDownturn, out int idExtension)
            {
                idDownturn = _downturn.Coords.Count;
                _downturn.Coords.Add(pos);
                _downturn.Colors.Add(FillColor);
                _downturn.Uvs.Add(CalcUv(pos));

                idExtension = _cloudsExtension.Coords.Count;
                _cloudsExtension.Coords.Add(pos);
                _cloudsExtension.Colors.Add(FillColor);
            }

            /// <summary>
            /// Adds an outer fringe vertex in the upper border colour and returns its extension id.
            /// </summary>
            public int AddExtensionBorderPoint(Vector3 coord)
            {
                _cloudsExtension.Coords.Add(coord);
                _cloudsExtension.Colors.Add(_upperBorderColor);
                return _cloudsExtension.Coords.Count - 1;
            }

            public void AddExtensionTriangle(int p1, int p2, int p3)
            {
                _cloudsExtension.AddTriangle(p1, p2, p3);
            }

            public void AddDownturnTriangle(int p1, int p2, int p3)
            {
                _downturn.AddTriangle(p1, p2, p3);
            }

            /// <summary>
            /// Builds one falling wall profile from coreCoord to borderCoord: point i moves sin(aᵢ)
            /// of the horizontal distance and (1 − cos aᵢ) of the vertical one, so the profile
            /// leaves the core almost horizontally. Returns roundingPointsVer+1 downturn ids, the
            /// last being borderCoord itself. The core point is not included, so callers join index
            /// 0 to the core separately. UVs are shifted for the given side.
            /// </summary>
            public int[] AddRoundingDownPoints(Vector3 coreCoord, Vector3 borderCoord, Side side)
            {
                int cnt = _roundingPointsVer;
                var res = new int[cnt + 1];
                var dist = borderCoord - coreCoord;
                Vector3 coord;
                for (int i = 0; i < cnt; i++)
                {
                    coord = coreCoord + new Vector3(dist.x * _sinVer[i], dist.y * (1f - _cosVer[i]), dist.z * _sinVer[i]);
                    res[i] = AddPoint(_downturn, coord, CalcUv(coord, side), _precalcColors[i + 1]);
                }
                res[cnt] = AddPoint(_downturn, borderCoord, CalcUv(borderCoord, side), _lowerBorderColor);

                return res;
            }

            /// <summary>
            /// Builds a rounded corner of the fringe: two border points at the given offsets, then
            /// roundingPointsHor points on a quarter ellipse between them, fanned from the core for
            /// roundingPointsHor+1 triangles. With the axis-aligned offsets Cell passes, mainDiag
            /// picks which offset supplies the x end and which the z end, so the arc starts beside
            /// bound1 and ends beside bound2. Arc points lie at height 0.
            /// </summary>
            public void AddRounding(int corePointId, Vector3 corePointPos, out int bound1Id, Vector3 bound1Offset,
                out int bound2Id, Vector3 bound2Offset, bool mainDiag)
            {
                var b1Pos = corePointPos + bound1Offset;
                var b2Pos = corePointPos + bound2Offset;
                bound1Id = AddPoint(_cloudsExtension, b1Pos, _upperBorderColor);
                bound2Id = AddPoint(_cloudsExtension, b2Pos, _upperBorderColor);
                float xStart, xEnd, zStart, zEnd;
                if (mainDiag)
                {
                    xStart = corePointPos.x;
                    zStart = corePointPos.z;
                    xEnd = b2Pos.x;
                    zEnd = b1Pos.z;
                }
                else
                {
                    xStart = corePointPos.x;
                    zStart = corePointPos.z;
                    xEnd = b1Pos.x;
                    zEnd = b2Pos.z;
                }

                var prevId = bound1Id;
                for (int i = 0; i < _roundingPointsHor; i++)
                {
                    float x, z;
                    if (mainDiag)
                    {
                        x = Mathf.Lerp(xStart, xEnd, _sinHor[i]);
                        z = Mathf.Lerp(zStart, zEnd, _cosHor[i]);
                    }
                    else
                    {
                        x = Mathf.Lerp(xStart, xEnd, _cosHor[i]);
                        z = Mathf.Lerp(zStart, zEnd, _sinHor[i]);
                    }
                    var nextId = AddPoint(_cloudsExtension, new Vector3(x, 0f, z), _upperBorderColor);
                    _cloudsExtension.AddTriangle(corePointId, prevId, nextId);
                    prevId = nextId;
                }
                _cloudsExtension.AddTriangle(corePointId, prevId, bound2Id);
            }

            /// <summary>
            /// Fills an outer corner of the downturn between two wall profiles that start from the
            /// same core point.
            /// </summary>
            public void AddLowerRounding(int corePointId, int[] boundIds1, int[] boundIds2, bool mainDiag,
                Side side1, Side side2)
            {
                int i;

                #region Optimized Version for 0 Rounding Points

                // With no extra columns, the two profiles are joined directly: one top triangle at
                // the core and one quad per level.
                if (_roundingPointsLowerHor == 0)
                {
                    _downturn.AddTriangle(boundIds1[0], corePointId, boundIds2[0]);
                    for (i = 0; i < _roundingPointsVer; i++)
                        _downturn.AddQuadTriangles(boundIds1[i + 1], boundIds1[i], boundIds2[i], boundIds2[i + 1]);

                    return;
                }

                #endregion

                var pCnt = _roundingPointsLowerHor;

                #region Prepare Points

                Vector3 b1Coord, b2Coord;
                float y, uO1, vO1, uO2, vO2, x, z, du, dv;
                // Builds roundingPointsLowerHor intermediate profiles. Level j takes the height
                // and colour of profile point j from _heights[j+1] and _precalcColors[j+1]. Its x
                // and z follow a quarter ellipse from profile 1's point to profile 2's at that
                // level. The UV offset blends the same way, so the texture direction turns from
                // side1 to side2 around the corner. Ids go into _tmpPointIds[column][level].
                for (var j = 0; j <= _roundingPointsVer; j++)
                {
                    b1Coord = _downturn.Coords[boundIds1[j]];
                    b2Coord = _downturn.Coords[boundIds2[j]];
                    y = _heights[j + 1];
                    UvOffset(side1, y, out uO1, out vO1);
                    UvOffset(side2, y, out uO2, out vO2);
                    for (i = 0; i < pCnt; i++)
                    {
                        if (mainDiag)
                        {
                            x = Mathf.Lerp(b2Coord.x, b1Coord.x, _cosLowerHor[i]);
                            z = Mathf.Lerp(b1Coord.z, b2Coord.z, _sinLowerHor[i]);
                            du = Mathf.Lerp(uO1, uO2, _cosLowerHor[i]);
                            dv = Mathf.Lerp(vO2, vO1, _sinLowerHor[i]);
                        }
                        else
                        {
                            x = Mathf.Lerp(b1Coord.x, b2Coord.x, _sinLowerHor[i]);
                            z = Mathf.Lerp(b2Coord.z, b1Coord.z, _cosLowerHor[i]);
                            du = Mathf.Lerp(uO2, uO1, _sinLowerHor[i]);
                            dv = Mathf.Lerp(vO1, vO2, _cosLowerHor[i]);
                        }
                        _tmpPointIds[i][j] = AddPoint(_downturn, new Vector3(x, y, z),
                            CalcUv(x, z, du, dv), _precalcColors[j + 1]);
                    }
                }

                #endregion

                #region Add Triangles

                // Triangles run column by column, from profile 1 through each intermediate column
                // to profile 2: a fan triangle at the core on top, then one quad per level between
                // neighbouring columns.
                _downturn.AddTriangle(boundIds1[0], corePointId, _tmpPointIds[0][0]);
                for (i = 0; i < _roundingPointsVer; i++)
                {
                    _downturn.AddQuadTriangles(boundIds1[i + 1], boundIds1[i], _tmpPointIds[0][i], _tmpPointIds[0][i + 1]);
                    _downturn.AddQuadTriangles(_tmpPointIds[pCnt - 1][i + 1], _tmpPointIds[pCnt - 1][i],
                        boundIds2[i], boundIds2[i + 1]);
                }

                for (var j = 1; j < pCnt; j++)
                {
                    _downturn.AddTriangle(_tmpPointIds[j - 1][0], corePointId, _tmpPointIds[j][0]);
                    for (i = 0; i < _roundingPointsVer; i++)
                    {
                        _downturn.AddQuadTriangles(_tmpPointIds[j - 1][i + 1], _tmpPointIds[j - 1][i],
                            _tmpPointIds[j][i], _tmpPointIds[j][i + 1]);
                    }
                }
                _downturn.AddTriangle(_tmpPointIds[pCnt - 1][0], corePointId, boundIds2[0]);

                #endregion
            }

            /// <summary>
            /// Joins two parallel wall profiles along a straight open side. The first quad links
            /// their top points to the two core points, then one quad per level reaches down to the
            /// border.
            /// </summary>
            public void AddRoundingQuadTriangles(int corePoint1Id, int corePoint2Id, int[] pp1, int[] pp2)
            {
                _downturn.AddQuadTriangles(pp1[0], corePoint1Id, corePoint2Id, pp2[0]);
                for (int i = 0; i < _roundingPointsVer; i++)
                    _downturn.AddQuadTriangles(pp1[i + 1], pp1[i], pp2[i], pp2[i + 1]);
            }

            /// <summary>
            /// Fringe quad along a straight open side; the ids must be extension ids.
            /// </summary>
            public void AddPlaneQuadTriangles(int p1, int p2, int p3, int p4)
            {
                _cloudsExtension.AddQuadTriangles(p1, p2, p3, p4);
            }

            /// <summary>
            /// Maps a direction to the inner-square corner in the same quadrant, using the corner
            /// order of AddHillPlanes: (-x,-z)=0, (-x,+z)=1, (+x,+z)=2, (+x,-z)=3. A zero sine or
            /// cosine counts as positive.
            /// </summary>
            private static int GetCoreId(float sin, float cos)
            {
                return sin < 0f ? (cos < 0f ? 0 : 3) : (cos < 0f ? 1 : 2);
            }

            /// <summary>
            /// Adds one ring per contour plane around a hill centred at (x, z). Each lower plane is
            /// an inner square of half-width _coreSizes[i] at the plane height, joined to an outer
            /// planeCorners-gon of radius _coreSizes[i] + _planeSize placed _planeRamp lower. The
            /// top plane is an octagon ring instead. Each plane goes into its own part, so
            /// UpdateMesh can choose their order.
            /// </summary>
            public void AddHillPlanes(float x, float z)
            {
                var cnt = _hillsPlanes.Length;
                MeshComponents comp;

                for (int i = 0; i < (cnt - 1); i++)
                {
                    var y = _planeHeights[i];
                    var cSize = _coreSizes[i];
                    var eSize = cSize + _planeSize;
                    var color1 = _hillCoreColors[i];
                    var color2 = _hillColors[i];

                    comp = _hillsPlanes[i];
                    // Inner square in GetCoreId's corner order, so pCoreId + GetCoreId(...)
                    // addresses the matching corner.
                    var pCoreId = AddPoint(comp, new Vector3(x - cSize, y, z - cSize), color1);
                    AddPoint(comp, new Vector3(x - cSize, y, z + cSize), color1);
                    AddPoint(comp, new Vector3(x + cSize, y, z + cSize), color1);
                    AddPoint(comp, new Vector3(x + cSize, y, z - cSize), color1);

                    var sin1 = _sinPlane[0];
                    var cos1 = _cosPlane[0];
                    var posY = y - _planeRamp;
                    var pFirst = AddPoint(comp, new Vector3(x + eSize * cos1, posY, z + eSize * sin1), color2);
                    var pCore = GetCoreId(sin1, cos1);
                    var prevCore = pCore;
                    // Each polygon edge is fanned to the square corner of its earlier vertex's
                    // quadrant. When the new vertex lies in another quadrant, a triangle between
                    // the two square corners and that vertex fills the gap. Example with 4 corners
                    // (135°, 225°, 315°, 45°): the corners used are 1, 0, 3, 2 in turn, and with
                    // the closing steps below that makes 8 triangles.
                    for (int j = 1; j < _planeCorners; j++)
                    {
                        cos1 = _cosPlane[j];
                        sin1 = _sinPlane[j];
                        AddPoint(comp, new Vector3(x + eSize * cos1, posY, z + eSize * sin1), color2);
                        comp.AddTriangle(pCoreId + prevCore, pFirst + j, pFirst + j - 1);

                        var nextCore = GetCoreId(sin1, cos1);
                        if (prevCore != nextCore)
                        {
                            comp.AddTriangle(pCoreId + prevCore, pCoreId + nextCore, pFirst + j);
                            prevCore = nextCore;
                        }
                    }
                    // Closes the last edge back to the first vertex, and the last quadrant change
                    // back to the starting corner.
                    comp.AddTriangle(pCoreId + prevCore, pFirst, pFirst + _planeCorners - 1);
                    if (prevCore != pCore)
                        comp.AddTriangle(pCoreId + prevCore, pCoreId + pCore, pFirst);
                }

                // Plateau

                var height = _planeHeights[cnt - 1];
                // The plateau uses _coreSizes' last entry, which CalcCoreSizes sets to
                // hillOffsets[0], at height hillHeight. Since CombineMesh passes the opaque
                // builder's arrays, this inner octagon matches the opaque hill's top rim in
                // radius, height and vertex order.
                var innSize = _coreSizes[cnt - 1];
                var innSizeCen = innSize * Sqrt2Inv;
                var outSize = innSize + _planeSize;
                var outSizeCen = outSize * Sqrt2Inv;
                var pColor1 = _hillCoreColors[cnt - 1];
                var pColor2 = _hillColors[cnt - 1];
                comp = _hillsPlanes[cnt - 1];
                var yy = height - _planeRamp;
                var tpi = AddPoint(comp, new Vector3(x - innSizeCen, height, z - innSizeCen), pColor1);
                AddPoint(comp, new Vector3(x - innSize, height, z), pColor1);
                AddPoint(comp, new Vector3(x - innSizeCen, height, z + innSizeCen), pColor1);
                AddPoint(comp, new Vector3(x, height, z + innSize), pColor1);
                AddPoint(comp, new Vector3(x + innSizeCen, height, z + innSizeCen), pColor1);
                AddPoint(comp, new Vector3(x + innSize, height, z), pColor1);
                AddPoint(comp, new Vector3(x + innSizeCen, height, z - innSizeCen), pColor1);
                AddPoint(comp, new Vector3(x, height, z - innSize), pColor1);
                AddPoint(comp, new Vector3(x - outSizeCen, yy, z - outSizeCen), pColor2);
                AddPoint(comp, new Vector3(x - outSize, yy, z), pColor2);
                AddPoint(comp, new Vector3(x - outSizeCen, yy, z + outSizeCen), pColor2);
                AddPoint(comp, new Vector3(x, yy, z + outSize), pColor2);
                AddPoint(comp, new Vector3(x + outSizeCen, yy, z + outSizeCen), pColor2);
                AddPoint(comp, new Vector3(x + outSize, yy, z), pColor2);
                AddPoint(comp, new Vector3(x + outSizeCen, yy, z - outSizeCen), pColor2);
                AddPoint(comp, new Vector3(x, yy, z - outSize), pColor2);

                // Eight quads join inner vertex k to outer vertex k+8, and the last one wraps back
                // to the first; the centre stays open.
                for (int i = 0; i < 7; i++)
                    comp.AddQuadTriangles(tpi + i, tpi + i + 8, tpi + i + 9, tpi + i + 1);
                comp.AddQuadTriangles(tpi + 7, tpi + 15, tpi + 8, tpi);
            }

            #endregion

            #region Mesh Update

            /// <summary>
            /// Allocates output arrays sized for all the given parts together; the parts'
            /// AddElements then fills them.
            /// </summary>
            private static void SetMeshCompArrays(out Vector3[] vtcs, out Color[] colors, out Vector2[] uvs,
                out int[] tris, params MeshComponents[] comps)
            {
                int pCnt = 0;
                int tCnt = 0;
                foreach (var comp in comps)
                {
                    pCnt += comp.Coords.Count;
                    tCnt += comp.Triangles.Count;
                }

                vtcs = new Vector3[pCnt];
                colors = new Color[pCnt];
                uvs = new Vector2[pCnt];
                tris = new int[tCnt];
            }

            /// <summary>
            /// Merges downturn and extension into one mesh and all contour planes into another.
            /// straightDraw sets the order in which parts are written, and so their triangle order
            /// in the index buffer: downturn then extension and lowest plane to top, or the
            /// reverse.
            /// </summary>
            public void UpdateMesh(Mesh mesh, Mesh hillPlanesMesh, bool straightDraw,
                bool enableDownturn = true, bool enableExtension = true, bool enablePlanes = true)
            {
                // A disabled part is cleared before sizing, so it adds nothing to the merged
                // arrays.
                if (!enableDownturn)
                    _downturn.Reset();
                if (!enableExtension)
                    _cloudsExtension.Reset();
                if (!enablePlanes)
                    foreach (var comp in _hillsPlanes)
                        comp.Reset();

                Vector3[] vtcs;
                Color[] colors;
                Vector2[] uvs;
                int[] tris;
                SetMeshCompArrays(out vtcs, out colors, out uvs, out tris, _downturn, _cloudsExtension);

                var pCnt = 0;
                var tCnt = 0;
                if (straightDraw)
                {
                    // pCnt and tCnt carry the write positions from one part to the next, so the
                    // second part's indices are shifted past the first part's vertices.
                    _downturn.AddElements(vtcs, colors, uvs, tris, ref pCnt, ref tCnt);
                    // The extension stores no UVs, so it receives the inverse spans for planar
                    // mapping.
                    _cloudsExtension.AddElements(vtcs, colors, uvs, tris, SizeXInv, SizeYInv, ref pCnt, ref tCnt);
                }
                else
                {
                    _cloudsExtension.AddElements(vtcs, colors, uvs, tris, SizeXInv, SizeYInv, ref pCnt, ref tCnt);
                    _downturn.AddElements(vtcs, colors, uvs, tris, ref pCnt, ref tCnt);
                }

                SetMesh(mesh, vtcs, colors, uvs, tris);

                SetMeshCompArrays(out vtcs, out colors, out uvs, out tris, _hillsPlanes);
                // Write positions restart for the second mesh.
                pCnt = tCnt = 0;
                if (straightDraw)
                {
                    for (int i = 0; i < _hillsPlanes.Length; i++)
                        _hillsPlanes[i].AddElements(vtcs, colors, uvs, tris, SizeXInv, SizeYInv, ref pCnt, ref tCnt);
                }
                else
                {
                    for (int i = _hillsPlanes.Length - 1; i >= 0; i--)
                        _hillsPlanes[i].AddElements(vtcs, colors, uvs, tris, SizeXInv, SizeYInv, ref pCnt, ref tCnt);
                }

                SetMesh(hillPlanesMesh, vtcs, colors, uvs, tris);
            }

            #endregion
        }

        /// <summary>
        /// One non-empty grid cell. Init sets static offsets shared by all cells. Each cell keeps
        /// its corner vertex ids in every builder part, the fringe point and wall profile ids of
        /// its open sides, and links to its eight neighbours. For a flat cell, FirstPass places
        /// corner p1 at (-x,-z), p2 at (-x,+z), p3 at (+x,+z) and p4 at (+x,-z) from the cell
        /// centre, with grid y running along z.
        /// </summary>
        private class Cell
        {
            #region PublicMembers -> Static

            /// <summary>
            /// Must run before the first Cell is constructed. CombineMesh calls it on every build,
            /// so new sizes take effect each time.
            /// </summary>
            public static void Init(float cellSize, float coreSize, float borderSideOffset, float lowerBorderSideOffset,
                float borderHeightOffset)
            {
                _cellSize = cellSize;
                _coreSize = coreSize;

                // Lower offsets point from a core corner to where its wall ends:
                // lowerBorderSideOffset outward and borderHeightOffset down. The diagonal ones
                // move outward on both axes.
                var d = -lowerBorderSideOffset;
                _lowerLeftBorderOffset = new Vector3(d, -borderHeightOffset, 0f);
                _lowerTopLeftBorderOffset = new Vector3(d, -borderHeightOffset, lowerBorderSideOffset);
                _lowerTopBorderOffset = new Vector3(0f, -borderHeightOffset, lowerBorderSideOffset);
                _lowerTopRightBorderOffset = new Vector3(lowerBorderSideOffset, -borderHeightOffset, lowerBorderSideOffset);
                _lowerRightBorderOffset = new Vector3(lowerBorderSideOffset, -borderHeightOffset, 0f);
                _lowerBottomRightBorderOffset = new Vector3(lowerBorderSideOffset, -borderHeightOffset, d);
                _lowerBottomBorderOffset = new Vector3(0f, -borderHeightOffset, d);
                _lowerBottomLeftBorderOffset = new Vector3(d, -borderHeightOffset, d);

                // Upper offsets place fringe points borderSideOffset outward at the same height.
                d = -borderSideOffset;
                _leftBorderOffset = new Vector3(d, 0f, 0f);
                _topLeftBorderOffset = new Vector3(d, 0f, borderSideOffset);
                _topBorderOffset = new Vector3(0f, 0f, borderSideOffset);
                _topRightBorderOffset = new Vector3(borderSideOffset, 0f, borderSideOffset);
                _rightBorderOffset = new Vector3(borderSideOffset, 0f, 0f);
                _bottomRightBorderOffset = new Vector3(borderSideOffset, 0f, d);
                _bottomBorderOffset = new Vector3(0f, 0f, d);
                _bottomLeftBorderOffset = new Vector3(d, 0f, d);

                // Core offsets move a core corner toward a neighbour. Example with cellSize 1 and
                // coreSize 0.3: the offset is 0.2, so a corner at x −0.3 moves to −0.5 on the
                // shared cell edge, or with the doubled offset to −0.7, the neighbour's own
                // corner.
                var offset = cellSize * 0.5f - coreSize;
                _leftCoreOffset = new Vector3(-offset, 0f, 0f);
                _topLeftCoreOffset = new Vector3(-offset, 0f, offset);
                _topCoreOffset = new Vector3(0f, 0f, offset);
                _topRightCoreOffset = new Vector3(offset, 0f, offset);
                _rightCoreOffset = new Vector3(offset, 0f, 0f);
                _bottomRightCoreOffset = new Vector3(offset, 0f, -offset);
                _bottomCoreOffset = new Vector3(0f, 0f, -offset);
                _bottomLeftCoreOffset = new Vector3(-offset, 0f, -offset);

                _inited = true;
            }

            #endregion

            #region Constants

            /// <summary>
            /// Grid spacing: cell (x, y) is centred at (x·_cellSize, y·_cellSize) in x and z.
            /// </summary>
            private static float _cellSize;
            /// <summary>
            /// Half-width of a cell's core square.
            /// </summary>
            private static float _coreSize;

            private static Vector3 _lowerLeftBorderOffset;
            private static Vector3 _lowerTopLeftBorderOffset;
            private static Vector3 _lowerTopBorderOffset;
            private static Vector3 _lowerTopRightBorderOffset;
            private static Vector3 _lowerRightBorderOffset;
            private static Vector3 _lowerBottomRightBorderOffset;
            private static Vector3 _lowerBottomBorderOffset;
            private static Vector3 _lowerBottomLeftBorderOffset;

            private static Vector3 _leftBorderOffset;
            private static Vector3 _topLeftBorderOffset;
            private static Vector3 _topBorderOffset;
            private static Vector3 _topRightBorderOffset;
            private static Vector3 _rightBorderOffset;
            private static Vector3 _bottomRightBorderOffset;
            private static Vector3 _bottomBorderOffset;
            private static Vector3 _bottomLeftBorderOffset;

            private static Vector3 _leftCoreOffset;
            private static Vector3 _topLeftCoreOffset;
            private static Vector3 _topCoreOffset;
            private static Vector3 _topRightCoreOffset;
            private static Vector3 _rightCoreOffset;
            private static Vector3 _bottomRightCoreOffset;
            private static Vector3 _bottomCoreOffset;
            private static Vector3 _bottomLeftCoreOffset;

            /// <summary>
            /// _inited is set by Init, and _checked makes the constructor test it only once.
            /// </summary>
            private static bool _inited;
            private static bool _checked;

            #endregion

            #region Fields

            /// <summary>
            /// Ids of the four corners in the opaque builder's plane part.
            /// </summary>
            private int _p1OpId;
            private int _p2OpId;
            private int _p3OpId;
            private int _p4OpId;

            /// <summary>
            /// Ids of the corners in the extension part, assigned only for corners that touch a
            /// missing neighbour.
            /// </summary>
            private int _p1TrPlId;
            private int _p2TrPlId;
            private int _p3TrPlId;
            private int _p4TrPlId;

            /// <summary>
            /// Ids of the same corners in the downturn part.
            /// </summary>
            private int _p1TrDtId;
            private int _p2TrDtId;
            private int _p3TrDtId;
            private int _p4TrDtId;

            /// <summary>
            /// Corner positions before SecondPass moves their opaque copies; the transparent parts
            /// are built from these.
            /// </summary>
            private Vector3 _p1Coord;
            private Vector3 _p2Coord;
            private Vector3 _p3Coord;
            private Vector3 _p4Coord;
            
            /// <summary>
            /// Extension ids of the fringe points at each side's ends: 5 and 6 for the left side
            /// (p1, p2), 7 and 8 top, 9 and 10 right, 11 and 12 bottom. They are −1 until
            /// SecondPass of this cell or a neighbour sets them.
            /// </summary>
            private int _p5Id;
            private int _p6Id;
            private int _p7Id;
            private int _p8Id;
            private int _p9Id;
            private int _p10Id;
            private int _p11Id;
            private int _p12Id;

            /// <summary>
            /// Downturn wall profiles for the same eight slots; null until set.
            /// </summary>
            private int[] _pp5;
            private int[] _pp6;
            private int[] _pp7;
            private int[] _pp8;
            private int[] _pp9;
            private int[] _pp10;
            private int[] _pp11;
            private int[] _pp12;

            /// <summary>
            /// Neighbour links. FirstPass fills the four earlier neighbours itself, and the four
            /// later ones are filled when those neighbours run FirstPass.
            /// </summary>
            private Cell _left;
            private Cell _bottomRight;
            private Cell _bottom;
            private Cell _bottomLeft;
            private Cell _topLeft;
            private Cell _top;
            private Cell _topRight;
            private Cell _right;

            /// <summary>
            /// Hill cells take their geometry from the builders' hill methods and get no flat quad.
            /// </summary>
            private bool _hill;

            #endregion

            #region Reset

            /// <summary>
            /// Clears the per-build slots so a cell reused from an earlier build keeps no old
            /// joints or links; FirstPass overwrites the opaque corner ids.
            /// </summary>
            public void Reset()
            {
                _p5Id = _p6Id = _p7Id = _p8Id = _p9Id = _p10Id = _p11Id = _p12Id = -1;

                _pp5 = _pp6 = _pp7 = _pp8 = _pp9 = _pp10 = _pp11 = _pp12 = null;

                _left = _bottomRight = _bottom = _bottomLeft = _topLeft = _top = _topRight = _right = null;
            }

            #endregion

            #region FirstPass

            /// <summary>
            /// Logs an error if a cell is built before Cell.Init; the check runs only for the first
            /// cell constructed.
            /// </summary>
            public Cell()
            {
                if (!_checked)
                {
                    if (!_inited)
                        Debug.LogErrorFormat("Creating cell before init");
                    _checked = true;
                }
            }

            /// <summary>
            /// Records the cell at grid (x, y). Cells are visited row by row with x rising, so
            /// left, bottom-left, bottom and bottom-right are already processed: this cell links
            /// them and sets their back links, and the other four neighbours link to it when
            /// visited. Those later neighbours are known here only as empty or not, read from the
            /// grid.
            /// </summary>
            public void FirstPass(int x, int y, bool isHill, Cell left, Cell bottomLeft, Cell bottom, Cell borromRight,
                bool rightEmpty, bool topRightEmpty, bool topEmpty, bool topLeftEmpty,
                OpaqueMeshBuilder opaqueMeshBuilder, TransparentMeshBuilder transpMeshBuilder)
            {
                _hill = isHill;

                _left = left;
                if (left != null) left._right = this;
                _bottom = bottom;
                if (bottom != null) bottom._top = this;
                _bottomLeft = bottomLeft;
                if (bottomLeft != null) bottomLeft._topRight = this;
                _bottomRight = borromRight;
                if (borromRight != null) borromRight._topLeft = this;

                // Cell centre and core corner positions; grid y is used as the z coordinate.
                var xPos = x * _cellSize;
                var xSStProm = xPos - _coreSize;
                var xSFnProm = xPos + _coreSize;
                var yPos = y * _cellSize;
                var ySStProm = yPos - _coreSize;
                var ySFnProm = yPos + _coreSize;

                // A hill gets its corners from the hill base and adds contour planes; a flat cell
                // gets four plain core corners.
                if (isHill)
                {
                    opaqueMeshBuilder.AddHillPoints(xPos, yPos, out _p1OpId, out _p1Coord,
                        out _p2OpId, out _p2Coord, out _p3OpId, out _p3Coord, out _p4OpId, out _p4Coord);
                    transpMeshBuilder.AddHillPlanes(xPos, yPos);
                }
                else
                {
                    opaqueMeshBuilder.AddCorePoint(xSStProm, ySStProm, out _p1OpId, out _p1Coord);
                    opaqueMeshBuilder.AddCorePoint(xSStProm, ySFnProm, out _p2OpId, out _p2Coord);
                    opaqueMeshBuilder.AddCorePoint(xSFnProm, ySFnProm, out _p3OpId, out _p3Coord);
                    opaqueMeshBuilder.AddCorePoint(xSFnProm, ySStProm, out _p4OpId, out _p4Coord);
                }

                // A corner needs transparent vertices only when one of the three cells around it
                // is missing. A corner surrounded by cells gets none, and its extension and
                // downturn ids are not set in this pass.
                if (_bottom == null || _bottomLeft == null || _left == null)
                    transpMeshBuilder.AddCorePoint(_p1Coord, out _p1TrDtId, out _p1TrPlId);
                if (_left == null || topLeftEmpty || topEmpty)
                    transpMeshBuilder.AddCorePoint(_p2Coord, out _p2TrDtId, out _p2TrPlId);
                if (topEmpty || topRightEmpty || rightEmpty)
                    transpMeshBuilder.AddCorePoint(_p3Coord, out _p3TrDtId, out _p3TrPlId);
                if (rightEmpty || _bottomRight == null || _bottom == null)
                    transpMeshBuilder.AddCorePoint(_p4Coord, out _p4TrDtId, out _p4TrPlId);
            }

            #endregion

            #region SecondPass

            /// <summary>
            /// Moves this corner's opaque vertex, never _pNCoord. With both side neighbours and the
            /// diagonal one, it moves by cornerOffset. With one side and the diagonal, it moves by
            /// twice that side's offset onto the neighbour's corner. With one side alone, it moves
            /// onto the shared edge. With none, or both sides without the diagonal, it stays.
            /// </summary>
            private void MoveCoreCoords(Cell side1, Cell side2, Cell corner, int pid,
                Vector3 coreCoord, Vector3 side1Offset, Vector3 side2Offset, Vector3 cornerOffset,
                OpaqueMeshBuilder meshBuilder)
            {
                if (side1 != null)
                {
                    if (side2 != null)
                    {
                        if (corner != null)
                            meshBuilder.SetCoord(pid, coreCoord + cornerOffset);
                    }
                    else if (corner != null) meshBuilder.SetCoord(pid, coreCoord + side1Offset * 2f);
                    else meshBuilder.SetCoord(pid, coreCoord + side1Offset);
                }
                else if (side2 != null)
                {
                    if (corner != null)
                        meshBuilder.SetCoord(pid, coreCoord + side2Offset * 2f);
                    else meshBuilder.SetCoord(pid, coreCoord + side2Offset);
                }
            }

            /// <summary>
            /// Handles a straight gap: two cells side by side, with both cells beyond that edge
            /// empty. A single wall profile and fringe point at jointCoord, the midpoint of their
            /// facing corners, are created and given to both cells' slots. Top triangles link the
            /// two corners to the profile and to the fringe point.
            /// </summary>
            private static void PrepareSideJoint(Vector3 jointCoord, Vector3 bottomBorderOffset, Vector3 borderOffset,
                int corePointId, out int borderPointId, out int[] pts, int neighborCorePointId,
                out int neighborBorderPointId, out int[] neighborPts, Side side, TransparentMeshBuilder meshBuilder)
            {
                pts = neighborPts = meshBuilder.AddRoundingDownPoints(jointCoord, jointCoord + bottomBorderOffset, side);
                borderPointId = neighborBorderPointId = meshBuilder.AddExtensionBorderPoint(jointCoord + borderOffset);
                meshBuilder.AddDownturnTriangle(pts[0], corePointId, neighborCorePointId);
                meshBuilder.AddExtensionTriangle(borderPointId, corePointId, neighborCorePointId);
            }

            /// <summary>
            /// Handles an inner corner: this cell has both side neighbours but the diagonal cell is
            /// empty. One fringe point at the diagonal offset fills all four slots. Two wall
            /// profiles run from the same core point to the same end, differing only in UV side;
            /// each goes to this cell and one neighbour, and triangles fill the wedge between this
            /// corner and each neighbour's.
            /// </summary>
            private static void PrepareCornerJoint(Vector3 coreCoord, Vector3 lowerBorderOffset, Vector3 borderOffset,
                int corePointDtId, int corePointPlId, out int borderPoint1Id, out int borderPoint2Id,
                out int[] pts1, out int[] pts2,
                int neighbor1CorePointDtId, int neighbor1CorePointPlId,
                out int neighbor1BorderPointId, out int[] neighbor1Pts,
                int neighbor2CorePointDtId, int neighbor2CorePointPlId,
                out int neighbor2BorderPointId, out int[] neighbor2Pts,
                Side side1, Side side2, TransparentMeshBuilder meshBuilder)
            {
                var borderPointId = meshBuilder.AddExtensionBorderPoint(coreCoord + borderOffset);
                neighbor1Pts = pts1 = meshBuilder.AddRoundingDownPoints(coreCoord, coreCoord + lowerBorderOffset, side2);
                neighbor2Pts = pts2 = meshBuilder.AddRoundingDownPoints(coreCoord, coreCoord + lowerBorderOffset, side1);
                neighbor1BorderPointId = neighbor2BorderPointId = borderPoint1Id = borderPoint2Id = borderPointId;

                meshBuilder.AddDownturnTriangle(neighbor1Pts[0], corePointDtId, neighbor1CorePointDtId);
                meshBuilder.AddExtensionTriangle(borderPointId, corePointPlId, neighbor1CorePointPlId);
                meshBuilder.AddDownturnTriangle(corePointDtId, neighbor2Pts[0], neighbor2CorePointDtId);
                meshBuilder.AddExtensionTriangle(corePointPlId, borderPointId, neighbor2CorePointPlId);
            }

            /// <summary>
            /// Handles an outer corner with neither side neighbour: a wall profile out along each
            /// side, the lower rounding between them, and the rounded fringe corner.
            /// </summary>
            private static void PrepareFreeCorner(Vector3 coreCoord, Vector3 lowerBorderSide1Offset,
                Vector3 lowerBorderSide2Offset, Vector3 upperBorderSide1Offset, Vector3 upperBorderSide2Offset,
                int corePointTrDtId, int corePointTrPlId, out int borderPoint1Id, out int borderPoint2Id,
                out int[] pts1, out int[] pts2, bool mainDiag, Side side1, Side side2, TransparentMeshBuilder meshBuilder)
            {
                pts1 = meshBuilder.AddRoundingDownPoints(coreCoord, coreCoord + lowerBorderSide1Offset, side1);
                pts2 = meshBuilder.AddRoundingDownPoints(coreCoord, coreCoord + lowerBorderSide2Offset, side2);
                meshBuilder.AddLowerRounding(corePointTrDtId, pts2, pts1, mainDiag, side1, side2);
                meshBuilder.AddRounding(corePointTrPlId, coreCoord, out borderPoint1Id, upperBorderSide1Offset,
                    out borderPoint2Id, upperBorderSide2Offset, mainDiag);
            }

            /// <summary>
            /// Builds the joints at p1 and p2, and, when the top is open but the top-left cell is
            /// not, the inner corner at the left neighbour's p3. It writes neighbours' slots
            /// directly through out parameters.
            /// </summary>
            private void PrepareLeftBorders(TransparentMeshBuilder meshBuilder)
            {
                if (_left != null)
                {
                    if (_bottom != null)
                    {
                        if (_bottomLeft == null)
                        {
                            PrepareCornerJoint(_p1Coord, _lowerBottomLeftBorderOffset, _bottomLeftBorderOffset,
                                _p1TrDtId, _p1TrPlId, out _p12Id, out _p5Id, out _pp12, out _pp5,
                                _bottom._p2TrDtId, _bottom._p2TrPlId, out _bottom._p6Id, out _bottom._pp6,
                                _left._p4TrDtId, _left._p4TrPlId, out _left._p11Id, out _left._pp11,
                                Side.Bottom, Side.Left, meshBuilder);
                        }
                    }
                    else if (_bottomLeft == null)
                    {
                        // The left neighbour is present but both cells below are missing, so the
                        // bottom edge gap between them is bridged at the midpoint of its p4 and
                        // this p1.
                        PrepareSideJoint((_left._p4Coord + _p1Coord) * 0.5f, _lowerBottomBorderOffset, _bottomBorderOffset,
                            _left._p4TrPlId, out _left._p11Id, out _left._pp11, _p1TrPlId, out _p12Id, out _pp12,
                            Side.Bottom, meshBuilder);
                    }

                    if (_top != null)
                    {
                        if (_topLeft == null)
                        {
                            PrepareCornerJoint(_p2Coord, _lowerTopLeftBorderOffset, _topLeftBorderOffset,
                                _p2TrDtId, _p2TrPlId, out _p6Id, out _p7Id, out _pp6, out _pp7,
                                _left._p3TrDtId, _left._p3TrPlId, out _left._p8Id, out _left._pp8,
                                _top._p1TrDtId, _top._p1TrPlId, out _top._p5Id, out _top._pp5,
                                Side.Left, Side.Top, meshBuilder);
                        }
                    }
                    else
                    {
                        if (_topLeft != null)
                        {
                            // The top is open while the top-left exists, which makes the left
                            // neighbour's p3 an inner corner between it and its own top neighbour.
                            PrepareCornerJoint(_left._p3Coord, _lowerTopRightBorderOffset, _topRightBorderOffset,
                                _left._p3TrDtId, _left._p3TrPlId, out _left._p8Id, out _left._p9Id, out _left._pp8, out _left._pp9,
                                _topLeft._p4TrDtId, _topLeft._p4TrPlId, out _topLeft._p10Id, out _topLeft._pp10,
                                _p2TrDtId, _p2TrPlId, out _p7Id, out _pp7, Side.Top, Side.Right, meshBuilder);
                        }
                        else
                        {
                            PrepareSideJoint((_left._p3Coord + _p2Coord) * 0.5f, _lowerTopBorderOffset, _topBorderOffset,
                                _p2TrPlId, out _p7Id, out _pp7, _left._p3TrPlId, out _left._p8Id, out _left._pp8,
                                Side.Top, meshBuilder);
                        }
                    }
                }
                else
                {
                    if (_bottom != null)
                    {
                        if (_bottomLeft == null)
                        {
                            PrepareSideJoint((_p1Coord + _bottom._p2Coord) * 0.5f, _lowerLeftBorderOffset, _leftBorderOffset,
                                _p1TrPlId, out _p5Id, out _pp5, _bottom._p2TrPlId, out _bottom._p6Id,
                                out _bottom._pp6, Side.Left, meshBuilder);
                        }
                    }
                    else
                    {
                        PrepareFreeCorner(_p1Coord, _lowerBottomBorderOffset, _lowerLeftBorderOffset, _bottomBorderOffset,
                            _leftBorderOffset, _p1TrDtId, _p1TrPlId, out _p12Id, out _p5Id, out _pp12, out _pp5,
                            true, Side.Bottom, Side.Left, meshBuilder);
                    }

                    if (_top == null)
                    {
                        PrepareFreeCorner(_p2Coord, _lowerLeftBorderOffset, _lowerTopBorderOffset, _leftBorderOffset,
                            _topBorderOffset, _p2TrDtId, _p2TrPlId, out _p6Id, out _p7Id, out _pp6, out _pp7,
                            false, Side.Left, Side.Top, meshBuilder);
                    }
                }
            }

            /// <summary>
            /// Counterpart of PrepareLeftBorders for p4 and p3. With a right neighbour, it only
            /// builds the inner corner at p4.
            /// </summary>
            private void PrepareRightBorders(TransparentMeshBuilder meshBuilder)
            {
                if (_right != null)
                {
                    if (_bottom != null && _bottomRight == null)
                    {
                        PrepareCornerJoint(_p4Coord, _lowerBottomRightBorderOffset, _bottomRightBorderOffset,
                            _p4TrDtId, _p4TrPlId, out _p10Id, out _p11Id, out _pp10, out _pp11,
                            _right._p1TrDtId, _right._p1TrPlId, out _right._p12Id, out _right._pp12,
                            _bottom._p3TrDtId, _bottom._p3TrPlId, out _bottom._p9Id, out _bottom._pp9,
                            Side.Right, Side.Bottom, meshBuilder);
                    }
                }
                else
                {
                    if (_bottom != null)
                    {
                        if (_bottomRight == null)
                        {
                            PrepareSideJoint((_p4Coord + _bottom._p3Coord) * 0.5f, _lowerRightBorderOffset, _rightBorderOffset,
                                _bottom._p3TrPlId, out _bottom._p9Id, out _bottom._pp9, _p4TrPlId, out _p10Id, out _pp10,
                                Side.Right, meshBuilder);
                        }
                    }
                    else
                    {
                        PrepareFreeCorner(_p4Coord, _lowerRightBorderOffset, _lowerBottomBorderOffset, _rightBorderOffset,
                            _bottomBorderOffset, _p4TrDtId, _p4TrPlId, out _p10Id, out _p11Id, out _pp10, out _pp11,
                            false, Side.Right, Side.Bottom, meshBuilder);
                    }

                    if (_top == null)
                    {
                        PrepareFreeCorner(_p3Coord, _lowerTopBorderOffset, _lowerRightBorderOffset, _topBorderOffset,
                            _rightBorderOffset, _p3TrDtId, _p3TrPlId, out _p8Id, out _p9Id, out _pp8, out _pp9,
                            true, Side.Top, Side.Right, meshBuilder);
                    }
                }
            }

            /// <summary>
            /// Needs every cell's FirstPass finished, because it reads all eight links and the
            /// neighbours' transparent ids.
            /// </summary>
            public void SecondPass(OpaqueMeshBuilder opaqueMeshBuilder, TransparentMeshBuilder meshBuilder)
            {
                // Flat cells add their square; hills already added their own triangles.
                if (!_hill)
                    opaqueMeshBuilder.AddQuadTriangles(_p1OpId, _p2OpId, _p3OpId, _p4OpId);

                MoveCoreCoords(_left, _bottom, _bottomLeft, _p1OpId, _p1Coord,
                    _leftCoreOffset, _bottomCoreOffset, _bottomLeftCoreOffset, opaqueMeshBuilder);
                MoveCoreCoords(_top, _left, _topLeft, _p2OpId, _p2Coord,
                    _topCoreOffset, _leftCoreOffset, _topLeftCoreOffset, opaqueMeshBuilder);
                MoveCoreCoords(_right, _top, _topRight, _p3OpId, _p3Coord,
                    _rightCoreOffset, _topCoreOffset, _topRightCoreOffset, opaqueMeshBuilder);
                MoveCoreCoords(_bottom, _right, _bottomRight, _p4OpId, _p4Coord,
                    _bottomCoreOffset, _rightCoreOffset, _bottomRightCoreOffset, opaqueMeshBuilder);

                // All joints must exist before any ThirdPass, because a side is stitched using
                // slots that a neighbour's SecondPass may fill.
                PrepareLeftBorders(meshBuilder);
                PrepareRightBorders(meshBuilder);
            }

            #endregion

            #region ThirdPass

            /// <summary>
            /// Stitches one side only when that neighbour is missing: a fringe quad between the
            /// side's two fringe points and its core points, and a downturn strip between its two
            /// wall profiles.
            /// </summary>
            private static void ThirdPass(Cell side, int corePoint1DtId, int corePoint2DtId,
                int corePoint1PlId, int corePoint2PlId, int sidePoint1, int sidePoint2, int[] sidePoints1, int[] sidePoints2,
                TransparentMeshBuilder meshBuilder)
            {
                if (side == null)
                {
                    meshBuilder.AddPlaneQuadTriangles(sidePoint1, sidePoint2, corePoint2PlId, corePoint1PlId);
                    meshBuilder.AddRoundingQuadTriangles(corePoint2DtId, corePoint1DtId, sidePoints2, sidePoints1);
                }
            }

            /// <summary>
            /// Sides in the order left, top, right, bottom, each with its two corners and the slot
            /// pair for that side.
            /// </summary>
            public void ThirdPass(TransparentMeshBuilder meshBuilder)
            {
                ThirdPass(_left, _p1TrDtId, _p2TrDtId, _p1TrPlId, _p2TrPlId, _p5Id, _p6Id, _pp5, _pp6, meshBuilder);
                ThirdPass(_top, _p2TrDtId, _p3TrDtId, _p2TrPlId, _p3TrPlId, _p7Id, _p8Id, _pp7, _pp8, meshBuilder);
                ThirdPass(_right, _p3TrDtId, _p4TrDtId, _p3TrPlId, _p4TrPlId, _p9Id, _p10Id, _pp9, _pp10, meshBuilder);
                ThirdPass(_bottom, _p4TrDtId, _p1TrDtId, _p4TrPlId, _p1TrPlId, _p11Id, _p12Id, _pp11, _pp12, meshBuilder);
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Kept between calls: CombineMesh creates both builders once and resets them on later
        /// calls.
        /// </summary>
        private static OpaqueMeshBuilder _opaqueMeshBuilder;
        private static TransparentMeshBuilder _transparentMeshBuilder;
        /// <summary>
        /// Grid of cells indexed y·sizeX + x, reused while the cell count is unchanged; empty
        /// positions hold null.
        /// </summary>
        private static Cell[] _map;

        /// <summary>
        /// Cell at (x, y), or null outside the grid or at an empty position.
        /// </summary>
        private static Cell MapCell(Cell[] map, int sizeX, int sizeY, int x, int y)
        {
            if (x < 0 || y < 0 || x >= sizeX || y >= sizeY) return null;

            return map[y * sizeX + x];
        }

        /// <summary>
        /// Positions outside the grid count as empty.
        /// </summary>
        private static bool IsEmptyCell(PveFogWar.FogState[] field, PveFogWar.FogState empty,
            int sizeX, int sizeY, int x, int y)
        {
            if (x < 0 || y < 0 || x >= sizeX || y >= sizeY) return true;

            return field[y * sizeX + x] == empty;
        }

        /// <summary>
        /// Rebuilds the four meshes from field, indexed y·sizeX + x, whose length must be at least
        /// sizeX·sizeY. A position equal to empty produces nothing, one equal to hill becomes a
        /// hill, and any other state a flat cell. The three passes are separate loops because each
        /// one needs the previous pass finished for all cells.
        /// </summary>
        public static void CombineMesh(Mesh opaqueMesh, Mesh upperTranspMesh, Mesh hillsMesh, Mesh hillPlanesMesh,
            bool straightDraw, PveFogWar.FogState[] field, int sizeX, int sizeY, PveFogWar.FogState empty, PveFogWar.FogState hill, 
            float cellSize, float coreSize, float borderSideSize, float lowerBorderSideSize, float borderHeightSize, 
            int roundPointsHor, int roundPointsVer, int roundPointsLowerHor, float hillHeight, int hillSteps,
            int horizontalPlanesNum, float lowestPlaneHeight, float plateauSize, float topPointExtraHeight,
            float planeSize, float planeRamp, int planeCorners,
            Color lowerBorderColor, Color upperBorderColor, Color hillBottomColor, Color hillTopColor, Color hillTopBorderColor,
            bool enableDownturn = true, bool enableExtension = true, bool enablePlanes = true, bool enableClouds = true, bool enableHills = true)
        {
            // UV span added to the grid size on each axis: twice the core size plus the wider
            // border. Example with coreSize 0.3 and borders 0.5 and 0.4: 2·(0.3 + 0.5) = 1.6.
            var extendSize2 = 2f * (coreSize + Mathf.Max(lowerBorderSideSize, borderSideSize));
            // The builders are kept between calls. On reuse, only the UV span and the cleared
            // lists refresh; the other shape arguments are read only when the builders are first
            // initialised, or, for the transparent builder, when the plane count changes.
            if (_opaqueMeshBuilder == null || _transparentMeshBuilder == null)
            {
                // The opaque builder is created first, because the transparent one reads its ring
                // heights, offsets and top ring colour.
                _opaqueMeshBuilder = new OpaqueMeshBuilder(sizeX + extendSize2, sizeY + extendSize2,
                    hillHeight, hillSteps, coreSize, plateauSize, topPointExtraHeight, hillBottomColor, hillTopColor);
                _transparentMeshBuilder = new TransparentMeshBuilder(sizeX + extendSize2, sizeY + extendSize2,
                    roundPointsHor, roundPointsLowerHor, roundPointsVer, 0f, -borderHeightSize, horizontalPlanesNum,
                    hillHeight, lowestPlaneHeight, _opaqueMeshBuilder.Heights, _opaqueMeshBuilder.Offsets,
                    planeSize, planeRamp, planeCorners, lowerBorderColor, upperBorderColor, hillBottomColor,
                    _opaqueMeshBuilder.HillTopBorderColor, hillTopBorderColor);
            }
            else
            {
                _opaqueMeshBuilder.Reset(sizeX + extendSize2, sizeY + extendSize2,
                    hillHeight, hillSteps, coreSize, plateauSize, topPointExtraHeight, hillBottomColor, hillTopColor);
                _transparentMeshBuilder.Reset(sizeX + extendSize2, sizeY + extendSize2,
                    roundPointsHor, roundPointsLowerHor, roundPointsVer, 0f, -borderHeightSize, horizontalPlanesNum,
                    hillHeight, lowestPlaneHeight, _opaqueMeshBuilder.Heights, _opaqueMeshBuilder.Offsets,
                    planeSize, planeRamp, planeCorners, lowerBorderColor, upperBorderColor, hillBottomColor,
                    _opaqueMeshBuilder.HillTopBorderColor, hillTopBorderColor);
            }

            var cnt = sizeX * sizeY;
            // The cell array is replaced only when the cell count changes; otherwise its cells are
            // reused and reset.
            if (_map == null || _map.Length != cnt)
                _map = new Cell[sizeY * sizeX];

            // Runs before any cell is constructed below, as the Cell constructor expects.
            Cell.Init(cellSize, coreSize, borderSideSize, lowerBorderSideSize, borderHeightSize);

            var x = 0;
            var y = 0;
            for (var i = 0; i < cnt; i++)
            {
                var state = field[i];
                var intCell = _map[i];
                if (state != empty)
                {
                    if (intCell == null) _map[i] = intCell = new Cell();
                    else intCell.Reset();

                    // Earlier neighbours are read from _map, which is already current for this
                    // build because their indices are lower. Later ones are tested in field
                    // directly, because their map entries may still date from the previous build.
                    intCell.FirstPass(x, y, state == hill, MapCell(_map, sizeX, sizeY, x - 1, y),
                        MapCell(_map, sizeX, sizeY, x - 1, y - 1), MapCell(_map, sizeX, sizeY, x, y - 1),
                        MapCell(_map, sizeX, sizeY, x + 1, y - 1),
                        IsEmptyCell(field, empty, sizeX, sizeY, x + 1, y),
                        IsEmptyCell(field, empty, sizeX, sizeY, x + 1, y + 1),
                        IsEmptyCell(field, empty, sizeX, sizeY, x, y + 1),
                        IsEmptyCell(field, empty, sizeX, sizeY, x - 1, y + 1),
                        _opaqueMeshBuilder, _transparentMeshBuilder);
                }
                else if (intCell != null) _map[i] = null;

                // Keeps the grid coordinates in step with the flat index.
                if (++x >= sizeX)
                {
                    y++;
                    x = 0;
                }
            }

            for (var i = 0; i < cnt; i++)
            {
                var intCell = _map[i];
                if (intCell != null) intCell.SecondPass(_opaqueMeshBuilder, _transparentMeshBuilder);
            }
            for (var i = 0; i < cnt; i++)
            {
                var intCell = _map[i];
                if (intCell != null) intCell.ThirdPass(_transparentMeshBuilder);
            }

            // Uploads last, after all passes have added and moved vertices.
            _opaqueMeshBuilder.UpdateMesh(opaqueMesh, hillsMesh, enableClouds, enableHills);
            _transparentMeshBuilder.UpdateMesh(upperTranspMesh, hillPlanesMesh, straightDraw,
                enableDownturn, enableExtension, enablePlanes);
        }
    }
}
