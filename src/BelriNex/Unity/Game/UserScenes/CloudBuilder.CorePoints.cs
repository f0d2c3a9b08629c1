using UnityEngine;

namespace BelriNex.Unity.Game.UserScenes
{
    public static partial class CloudBuilder
    {
        private partial class OpaqueMeshBuilder
        {
            /// <summary>
            /// One core corner of a plain cloud cell: a white point on the cloud plane (y 0).
            /// </summary>
            public void AddCorePoint(float x, float z, out int pointId, out Vector3 coord)
            {
                coord = new Vector3(x, 0f, z);
                pointId = AddPoint(_meshComponents, coord, FillColor);
            }

            /// <summary>
            /// The hill's lowest ring stands in for a hill cell's four core corners, in the same
            /// order: 1 (-,-), 2 (-,+), 3 (+,+), 4 (+,-).
            /// </summary>
            private void AddHillBase(MeshComponents comp, float x0, float z0, int stepId,
                out int p1Id, out Vector3 p1Coord, out int p2Id, out Vector3 p2Coord,
                out int p3Id, out Vector3 p3Coord, out int p4Id, out Vector3 p4Coord)
            {
                p1Id = AddNewHillStep(comp, x0, z0, stepId);
                p2Id = p1Id + 1;
                p3Id = p1Id + 2;
                p4Id = p1Id + 3;
                p1Coord = comp.Coords[p1Id];
                p2Coord = comp.Coords[p2Id];
                p3Coord = comp.Coords[p3Id];
                p4Coord = comp.Coords[p4Id];
            }
        }
    }
}
