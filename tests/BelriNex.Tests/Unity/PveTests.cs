/*
 * Checks the sea map's ship animation and its path warning. The ship test moves one cell while
 * hidden and checks that the step is reported once, with the ship ending at the cell's position
 * and scaled to zero. The warning test takes a pooled icon built from a prefab with a text child,
 * then shows and hides it with and without an error key.
 */
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using Unity.Utils;
using UnityEngine;
using Xunit;

namespace BelriNex.Tests.Unity
{
    [Collection("Engine")]
    public class PveTests
    {
        public PveTests()
        {
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void ShipSailsToTheCellAndReportsTheStepOnceEvenWhileHidden()
        {
            var ship = new GameObject("Ship").AddComponent<PveShipAnimation2>();
            ship.Init(new Vector(0, 0));
            var done = 0;
            ship.OnAnimationDoneAction = () => done++;

            // Starts a move to cell (1,0) and at once hides the ship over 0.1; the move carries on
            // while the ship is hidden.
            ship.MoveTo(new Vector(1, 0), Rotation.R90, true, false);
            ship.AnimateVisible(false, 0.1f, 0f);
            UnityEngine.Engine.RunFrames(10);
            // Ten frames are not enough to finish the move, so nothing has been reported yet.
            Assert.Equal(0, done);

            UnityEngine.Engine.RunFrames(60);
            Assert.Equal(1, done);
            Assert.Equal(new Vector(1, 0), ship.Position);
            // The end position is checked in local coordinates, x 6 and z 2 for cell (1,0). The
            // scale is 0 because the ship was hidden.
            Assert.Equal(6f, ship.transform.localPosition.x, 3);
            Assert.Equal(2f, ship.transform.localPosition.z, 3);
            Assert.Equal(0f, ship.transform.localScale.x, 3);
        }

        [Fact]
        public void PathWarningShowsTheErrorTextAndHidesWithoutOne()
        {
            var prefab = new GameObject("Warning", typeof(RectTransform));
            // The text child gives Init a TextMeshProUGUI to write the error key into.
            new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(prefab.transform, false);
            var pool = new PoolManager(new GameObject("Pool").transform);
            var icon = pool.CreatePool(prefab, 1).GetPooledObject();
            var warning = new PveWarningComponent(icon);

            warning.Init("Pve.ErrorNoArmy", new Vector(3, 4));
            Assert.True(warning.Enabled);
            // The text shows the key string exactly as it was passed.
            Assert.Equal("Pve.ErrorNoArmy", icon.Model.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text);

            // A null error hides both the warning and the pooled icon's object.
            warning.Init(null, default(Vector));
            Assert.False(warning.Enabled);
            Assert.False(icon.Model.activeSelf);
        }
    }
}
