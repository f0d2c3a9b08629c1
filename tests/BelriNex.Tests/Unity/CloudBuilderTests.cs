/*
 * Checks the fog mesh builder on one-row maps. Each test fills four meshes through a single
 * CombineMesh call, then reads back vertices and triangles to see where cloud cores, borders and
 * hill peaks land. The meshes are instance fields, and xUnit makes a new instance for each test,
 * so each test reads only its own call's output.
 */
using System.Linq;
using BelriNex.Unity.Game.UserScenes;
using UnityEngine;
using Xunit;
using FogState = BelriNex.Unity.Game.Ui.Pve.PveFogWar.FogState;

namespace BelriNex.Tests.Unity
{
    public class CloudBuilderTests
    {
        /// <summary>
        /// Output meshes for clouds, borders, hills and hill planes. CombineMesh fills them in
        /// place, and the tests read them afterwards.
        /// </summary>
        readonly Mesh _clouds = new Mesh(), _borders = new Mesh(), _hills = new Mesh(), _hillPlanes = new Mesh();

        /// <summary>
        /// The builders keep their shape from the first call, so every test passes the same one:
        /// cells of 1, a core of 0.3 and a hill 1 high with a top point 0.1 above it.
        /// </summary>
        void Combine(params FogState[] row)
        {
            CloudBuilder.CombineMesh(_clouds, _borders, _hills, _hillPlanes, true, row, row.Length, 1,
                FogState.Empty, FogState.Hill, 1f, 0.3f, 0.2f, 0.1f, 0.5f, 2, 2, 2, 1f, 2, 3, 0.2f, 0.2f, 0.1f,
                0.1f, 0.05f, 8, Color.grey, Color.white, Color.grey, Color.white, Color.white);
        }

        [Fact]
        public void LoneCloudCellIsItsCoreSquareOnTheCloudPlaneWithABorderAround()
        {
            Combine(FogState.Cloud);

            var corners = _clouds.vertices;
            Assert.Equal(4, corners.Length);
            Assert.All(corners, v => Assert.Equal(0f, v.y));
            // A lone cell's quad is centred on the cell and sits at ±0.3 on both axes, which is
            // the core size passed in Combine.
            Assert.All(corners, v => Assert.Equal(0.3f, Mathf.Abs(v.x), 4));
            Assert.All(corners, v => Assert.Equal(0.3f, Mathf.Abs(v.z), 4));
            Assert.Equal(6, _clouds.triangles.Length);
            Assert.NotEmpty(_borders.triangles);
            Assert.Empty(_hills.vertices);
        }

        [Fact]
        public void TwoCloudCellsSpreadTheirSharedCornersToTheCellEdge()
        {
            Combine(FogState.Cloud, FogState.Cloud);

            // Rounding to four places merges corners that differ only by float error. The distinct
            // xs are -0.3 (the first core's near side), 0.5 (the shared edge of two cells of size
            // 1) and 1.3 (the second core's far side, 1 + 0.3).
            var xs = _clouds.vertices.Select(v => (float)System.Math.Round(v.x, 4)).Distinct().OrderBy(x => x);
            Assert.Equal(new[] {-0.3f, 0.5f, 1.3f}, xs);
        }

        [Fact]
        public void HillCellStandsOnItsCoreSquareAndPeaksAboveTheHillHeight()
        {
            Combine(FogState.Hill);

            // The hill's base ring is the set of vertices at height 0 in the cloud mesh.
            var baseRing = _clouds.vertices.Where(v => v.y == 0f).ToArray();
            Assert.Equal(4, baseRing.Length);
            Assert.All(baseRing, v => Assert.Equal(0.3f, Mathf.Abs(v.x), 4));
            // The peak is the hill height of 1 plus the 0.1 top point passed in Combine, giving
            // 1.1.
            Assert.Equal(1.1f, _hills.vertices.Max(v => v.y), 4);
            Assert.NotEmpty(_hillPlanes.triangles);
        }
    }
}
