/*
 * Drives three scene components through the engine's frame loop: the storage switcher's submesh
 * sets, the gun's flash and kick-back, and the ship fading back in. Each test starts from
 * Engine.Reset so objects and frames from earlier tests don't carry over. The Engine collection
 * keeps these classes from running in parallel on the shared engine.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Pve;
using UnityEngine;
using Xunit;

namespace BelriNex.Tests.Unity
{
    [Collection("Engine")]
    public class ComponentsTests
    {
        public ComponentsTests()
        {
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void FilledStorageShowsTheFullSet()
        {
            var switcher = new GameObject("Storage").AddComponent<StorageBuildingSwitcher>();
            var empty = new GameObject("Empty");
            var full = new GameObject("Full");
            switcher.EmptyEnableSubmesh = new[] { empty };
            switcher.FewEnableSubmesh = new GameObject[0];
            switcher.ManyEnableSubmesh = new GameObject[0];
            switcher.FullEnableSubmesh = new[] { full };

            // All four submesh sets are assigned before SetFill. The Filled level must activate
            // the full set and deactivate the empty set.
            switcher.SetFill(BuildingFill.Filled);

            Assert.True(full.activeSelf);
            Assert.False(empty.activeSelf);
        }

        [Fact]
        public void GunFlashAndKickBackEndAfterTheirTimes()
        {
            var gun = new GameObject("Gun").AddComponent<ShoterFlashUnityWithKickBack>();
            gun.Flash = new GameObject("Flash");
            gun.FlashTime = 0.1f;
            gun.KickBackTime = 0.2f;
            gun.KickBackDistance = 0.5f;

            gun.ShowFlash();
            Assert.True(gun.Flash.activeSelf);
            // Right after ShowFlash, the gun sits the full kick-back distance back along local z.
            Assert.Equal(-0.5f, gun.transform.localPosition.z, 3);

            // Nine frames are past the 0.1 flash time but not the 0.2 kick-back time. So the flash
            // is off while the gun is still returning with z below zero.
            UnityEngine.Engine.RunFrames(9);
            Assert.False(gun.Flash.activeSelf);
            Assert.True(gun.transform.localPosition.z < 0f);

            UnityEngine.Engine.RunFrames(9);
            Assert.Equal(0f, gun.transform.localPosition.z, 3);
        }

        [Fact]
        public void HiddenShipReappearsAndGrowsAfterThePause()
        {
            var propellers = new GameObject("Ship").AddComponent<PveShipPropellers>();

            // Hiding with zero delay and zero duration deactivates the object at once.
            propellers.AnimateVisible(false, 0f, 0f);
            Assert.False(propellers.gameObject.activeSelf);

            propellers.AnimateVisible(true, 0.5f, 0.5f);
            Assert.True(propellers.gameObject.activeSelf);
            // After 15 frames the ship is active again, but its scale is still 0 inside the 0.5
            // pause. After 60 more frames it has grown to full scale.
            UnityEngine.Engine.RunFrames(15);
            Assert.Equal(0f, propellers.transform.localScale.x, 3);

            UnityEngine.Engine.RunFrames(60);
            Assert.Equal(1f, propellers.transform.localScale.x, 3);
        }
    }
}
