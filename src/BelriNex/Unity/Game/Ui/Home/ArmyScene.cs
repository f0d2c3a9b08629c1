using System.Collections.Generic;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using Unity.GameEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ArmyScene : SceneBase
    {
        private readonly ArmyLayer _layer;

        public ArmyScene() : base("Army", BackingSceneMode.Transparent)
        {
            // The layer is created and initialised once per scene, so its tab listeners are added
            // only once.
            _layer = InstantiateLayer<ArmyLayer>(Share.UiLayerManager, LayerUiMode.Base);
            _layer.Init();
        }
        public ArmyLayer Layer { get { return _layer; } }

        protected override void Init()
        {}

        public ArmyScene Bind(ProducerBuilding producer)
        {
            _layer.Bind(producer);
            return this;
        }

        public ArmyScene Overview()
        {
            _layer.BindSummary();
            return this;
        }

        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            return null;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Refresh right away, since changes while the scene was inactive had no handler.
            AddHandlers();
            OnSomethingChanged();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            // Handlers live only while the scene is active, keeping a hidden army screen from
            // updating.
            RemoveHandlers();
        }

        private void AddHandlers()
        {
            // Subscribes to the queue of every constructed producer at activation time.
            foreach (ProducerBuilding prod in Share.City.Buildings.ConstructedBuildings<ProducerBuilding>())
            {
                prod.QueueChanged += OnSomethingChanged;
            }
            Share.City.Weapons.Changed += OnSomethingChanged;
        }

        private void RemoveHandlers()
        {
            foreach (ProducerBuilding prod in Share.City.Buildings.ConstructedBuildings<ProducerBuilding>())
            {
                prod.QueueChanged -= OnSomethingChanged;
            }
            Share.City.Weapons.Changed -= OnSomethingChanged;
        }

        private void OnSomethingChanged()
        {
            _layer.OnSomethingUpdated();
        }
    }
}
