/*
 * Shows a two-layer grid (empty cells and border) under battle buildings: it animates in on
 * request and later animates out by itself. ShowGrid sets a hide time, and Update, called each
 * frame, starts the reverse animation once the forward one has finished and that time has passed.
 */
using Common.Geometry;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Battle {
    public class BattleGridUnderBuildings : GridUnderBuildings {
        private const String LayerNameEmpty = "empty";
        private const String LayerNameBorder = "border";

        private const Single EnableGridDuration = 0.3f;
        private const Single HideGridDuration = 1.0f;
        private const Single DisplayGridDuration = 5f;

        private Single _animTimeStartHide;
        //
        // Ctor
        //
        public BattleGridUnderBuildings(Transform parent) : base(parent, emptyAsChessboard: false, yPos: -.3f) {
            CreateNewLayer(LayerNameEmpty, Share.PrefabLinks.GridEnemyEmpty);
            CreateNewLayer(LayerNameBorder, Share.PrefabLinks.GridEnemyBorder);
        }
        //
        // Public
        //
        public void RecreateFullBase(FSize baseSize, IEnumerable<FRect> buildingRects) {
            RecreateLayersForBase(buildingRects, baseSize, 0, LayerNameEmpty, null, LayerNameBorder);
            StartAnim(inverse: false, duration: 0);
            // Zero means no hide is pending, so this cancels any scheduled hide.
            _animTimeStartHide = 0;
        }
        public void ShowGrid() {
            StartAnim(inverse: false, duration: EnableGridDuration);
            // From hidden at time 10 the hide time is 10+5+0.3=15.3, which adds the enable
            // animation's length; if the grid is already fully shown it is 15.
            _animTimeStartHide = Time.time + DisplayGridDuration + (Anim.Value < 1f ? EnableGridDuration : 0f);
        }
        public override void Update() {
            base.Update();
            if (Anim.Finished && _animTimeStartHide > 0 && _animTimeStartHide <= Time.time) {
                // Cleared first so the hide animation starts only once.
                _animTimeStartHide = 0;
                StartAnim(true, duration: 1);
            }
        }
    }
}
