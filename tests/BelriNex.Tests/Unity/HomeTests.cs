/*
 * Checks three home-screen helpers: the name filter's masking, the tab toggle's touch handling,
 * and the placing of child objects along a Bezier spline at fixed distances. Engine.Reset before
 * each test clears the objects that earlier tests left in the engine.
 */
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;
using Xunit;

namespace BelriNex.Tests.Unity
{
    [Collection("Engine")]
    public class HomeTests
    {
        public HomeTests()
        {
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void NameFilterMasksTheSwearRootOrTheWholeWord()
        {
            // With false, only the matched root is masked and the rest of the word is kept; with
            // true, the whole word is replaced. The match ignores case, since the upper-case root
            // inside a lower-case word is found. Names with no match come back unchanged.
            Assert.Equal("Big <вц> boss", RenameUserLayer.Antimat.RemoveMat("Big fuck boss", false));
            Assert.Equal("Big su<вц>er", RenameUserLayer.Antimat.RemoveMat("Big suFUCKer", false));
            Assert.Equal("Big <вц>", RenameUserLayer.Antimat.RemoveMat("Big suFUCKer", true));
            Assert.Equal("Captain Nemo", RenameUserLayer.Antimat.RemoveMat("Captain Nemo", false));
        }

        [Fact]
        public void TabToggleSwitchesOnTouchAndIgnoresTheClick()
        {
            var toggle = new GameObject("Tab").AddComponent<TouchToggle>();
            var changes = 0;
            toggle.onValueChanged.AddListener(on => changes++);

            // Pointer down switches the toggle on, and the click that follows must not switch it
            // back, so only one change is recorded.
            toggle.OnPointerDown(null);
            toggle.OnPointerClick(null);

            Assert.True(toggle.isOn);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void SplinePointsAreSpacedByDistanceAlongTheCurve()
        {
            var go = new GameObject("Path");
            var spline = go.AddComponent<BezierSpline>();
            // Control points lie on a straight line along x, 30 units long.
            spline.Points = new[] { Vector3.zero, new Vector3(10, 0, 0), new Vector3(20, 0, 0), new Vector3(30, 0, 0) };
            var points = go.AddComponent<SplinePoints>();
            points.Distance = 12;

            points.RecreateImages();

            // With a spacing of 12, the children after the first fall at 12 and 24, and the
            // curve's 30-unit length leaves room for no more, giving three children.
            Assert.Equal(3, go.transform.childCount);
            Assert.Equal(12f, go.transform.GetChild(1).localPosition.x, 1);
            Assert.Equal(24f, go.transform.GetChild(2).localPosition.x, 1);
        }
    }
}
