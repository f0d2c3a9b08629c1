/*
 * Scene around BuildingInfoLayer that forwards its bind calls to the layer. Each frame it also
 * updates UiModelRendererSimple and disables that renderer when the scene is deactivated; the back
 * button closes the scene, and the scene supplies no touch input state of its own.
 */
using Unity.GameEngine;
using BelriNex.Model.User;
using UnityEngine.Events;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BuildingInfoScene : SceneBase
    {
        BuildingInfoLayer _layer;

        public BuildingInfoScene()
            : base("BuildingInfo", BackingSceneMode.Transparent)
        {
            _layer = InstantiateLayer<BuildingInfoLayer>(Share.UiLayerManager, LayerUiMode.Base);
        }

        public void BindInfo(Building bld)
        {
            BindInfo(bld, Share.City);
        }

        public void BindInfo(Building bld, City city)
        {
            _layer.BindInfo(bld, city);
        }

        public void BindUpg(Building bld, UnityAction upgrade, int amount = 1)
        {
            _layer.BindUpg(bld, upgrade, amount);
        }

        public override void Update () 
        {
            base.Update();
            UiModelRendererSimple.Update();
        }

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(System.Collections.Generic.IList<Touch> touches)
        {
            return null;
        }

        protected override void BackButtonPressed()
        {
            Close();
        }

        protected override void OnDeactivated()
        {
            // The renderer is disabled before the base deactivation runs.
            UiModelRendererSimple.Enabled = false;
            base.OnDeactivated();
        }
    }
}
