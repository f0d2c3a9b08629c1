/*
 * Builds flat ring or ring-sector meshes in the XZ plane (y = 0) and writes them into a
 * caller-supplied Unity Mesh, replacing its contents. Both methods convert degree angles to
 * radians, choose a segment count from the outer arc length, step the angle evenly and emit a
 * separate quad per step, then index each quad as a triangle pair. CreateRing makes one band;
 * CreateRing3Layer splits it into inner border, middle band and outer border with matching V
 * coordinates. Vertices are not shared between segments, so each segment spans U from 0 to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Common
{
    public class MeshRing
    {
        public static void CreateRing(Mesh targetMesh, float radiusOuter, float radiusInner, float maxSegmentLength, float startAngle = 0f, float endAngle = 360f)
        {
            startAngle *= Mathf.PI / 180.0f;
            endAngle *= Mathf.PI / 180.0f;

            // Segment count is twice the outer arc length over maxSegmentLength, rounded up, with
            // a floor of 8; e.g. a full circle (2π), radiusOuter 1 and maxSegmentLength 0.5 give
            // ceil(25.13) = 26 segments.
            int segments = Mathf.Max(8, Mathf.CeilToInt((2f * (endAngle - startAngle) * radiusOuter) / maxSegmentLength));

            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            float deltaAngle = (endAngle - startAngle) / (float)segments;
            Vector3 lastPointInner = new Vector3();
            Vector3 lastPointOuter = new Vector3();
            // Step 0 only records the first edge; every later step emits one quad from the
            // previous edge to the current one, so there are exactly segments quads.
            for (int i = 0; i <= segments; i++)
            {
                float angle = startAngle + i * deltaAngle;
                float sina = Mathf.Sin(angle);
                float cosa = Mathf.Cos(angle);

                Vector3 pointInner = new Vector3(cosa * radiusInner, 0, sina * radiusInner);
                Vector3 pointOuter = new Vector3(cosa * radiusOuter, 0, sina * radiusOuter);

                if (i > 0)
                {
                    // V runs from inner (0) to outer (1), so the texture is stretched once over
                    // every segment.
                    uvs.Add(new Vector2(0f, 0f));
                    uvs.Add(new Vector2(0f, 1f));
                    uvs.Add(new Vector2(1f, 0f));
                    uvs.Add(new Vector2(1f, 1f));

                    vertices.Add(lastPointInner);
                    vertices.Add(lastPointOuter);
                    vertices.Add(pointInner);
                    vertices.Add(pointOuter);
                }

                lastPointInner = pointInner;
                lastPointOuter = pointOuter;
            }

            // Each quad (previous inner, previous outer, current inner, current outer) becomes
            // triangles 0-2-1 and 1-2-3 relative to its first vertex.
            var triangles = new int[vertices.Count / 4 * 6];
            int tri = 0;
            int vert = 0;
            while (tri < triangles.Length)
            {
                triangles[tri++] = vert;
                triangles[tri++] = vert + 2;
                triangles[tri++] = vert + 1;
                triangles[tri++] = vert + 1;
                triangles[tri++] = vert + 2;
                triangles[tri++] = vert + 3;
                vert += 4;
            }

            // Clearing first keeps the old triangle indices from conflicting with a vertex array
            // of a different size; triangles go last because they index the new vertices.
            targetMesh.Clear();
            targetMesh.vertices = vertices.ToArray();
            targetMesh.uv = uvs.ToArray();
            targetMesh.triangles = triangles;
        }

        public static void CreateRing3Layer(Mesh targetMesh, float radiusOuter, float radiusInner, float borderRadius, float borderVOffset, float maxSegmentLength, float startAngle = 0f, float endAngle = 360f)
        {
            startAngle *= Mathf.PI / 180.0f;
            endAngle *= Mathf.PI / 180.0f;

            int segments = Mathf.Max(8, Mathf.CeilToInt((2f * (endAngle - startAngle) * radiusOuter) / maxSegmentLength));

            // If two borders do not fit, each shrinks to just under half the band; e.g. radii 1
            // and 1.2 with borderRadius 0.15 give 0.2 / 2.0001 ≈ 0.099995, leaving the middle band
            // a tiny positive width.
            if (radiusOuter - radiusInner < borderRadius * 2f)
            {
                borderRadius = (radiusOuter - radiusInner) / 2.0001f;
            }

            float radiusInner2 = radiusInner + borderRadius;
            float radiusOuter2 = radiusOuter - borderRadius;

            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            float deltaAngle = (endAngle - startAngle) / (float)segments;
            Vector3 lastPointInner = new Vector3();
            Vector3 lastPointInner2 = new Vector3();
            Vector3 lastPointOuter2 = new Vector3();
            Vector3 lastPointOuter = new Vector3();
            for (int i = 0; i <= segments; i++)
            {
                float angle = startAngle + i * deltaAngle;
                float sina = Mathf.Sin(angle);
                float cosa = Mathf.Cos(angle);

                Vector3 pointInner = new Vector3(cosa * radiusInner, 0, sina * radiusInner);
                Vector3 pointInner2 = new Vector3(cosa * radiusInner2, 0, sina * radiusInner2);
                Vector3 pointOuter2 = new Vector3(cosa * radiusOuter2, 0, sina * radiusOuter2);
                Vector3 pointOuter = new Vector3(cosa * radiusOuter, 0, sina * radiusOuter);

                if (i > 0)
                {
                    // V marks the four rings: 0 inner edge, borderVOffset and 1 - borderVOffset at
                    // the border boundaries, 1 outer edge.
                    uvs.Add(new Vector2(0f, 0f));
                    uvs.Add(new Vector2(0f, borderVOffset));
                    uvs.Add(new Vector2(0f, 1f - borderVOffset));
                    uvs.Add(new Vector2(0f, 1f));

                    uvs.Add(new Vector2(1f, 0f));
                    uvs.Add(new Vector2(1f, borderVOffset));
                    uvs.Add(new Vector2(1f, 1f - borderVOffset));
                    uvs.Add(new Vector2(1f, 1f));

                    // Vertices 0-3 are the previous edge's rings from inner to outer and 4-7 the
                    // current edge's, the layout the index loop relies on.
                    vertices.Add(lastPointInner);
                    vertices.Add(lastPointInner2);
                    vertices.Add(lastPointOuter2);
                    vertices.Add(lastPointOuter);

                    vertices.Add(pointInner);
                    vertices.Add(pointInner2);
                    vertices.Add(pointOuter2);
                    vertices.Add(pointOuter);
                }

                lastPointInner = pointInner;
                lastPointInner2 = pointInner2;
                lastPointOuter2 = pointOuter2;
                lastPointOuter = pointOuter;
            }

            // Each 8-vertex segment yields three strips of two triangles, 18 indices; strip i
            // joins rings i and i + 1 of the previous edge (vert + i) with the same rings of the
            // current edge (vert + i + 4).
            var triangles = new int[vertices.Count / 8 * 18];
            int tri = 0;
            int vert = 0;
            while (tri < triangles.Length)
            {
                for (int i = 0; i < 3; i++)
                {
                    triangles[tri++] = vert + i;
                    triangles[tri++] = vert + i + 4;
                    triangles[tri++] = vert + i + 1;
                    triangles[tri++] = vert + i + 1;
                    triangles[tri++] = vert + i + 4;
                    triangles[tri++] = vert + i + 5;
                }
                vert += 8;
            }

            targetMesh.Clear();
            targetMesh.vertices = vertices.ToArray();
            targetMesh.uv = uvs.ToArray();
            targetMesh.triangles = triangles;
        }
    }
}
