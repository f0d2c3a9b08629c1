/*
 * Selects and places the visual model of one building, then relays building state to the
 * components on that model. UpdateModel is the main path: it picks a prefab from the building's
 * description, level and context (home, construction, battle, PvE or ruined), assigns it to the
 * inherited Source, moves Root to the building's view position, and pushes environment and fill
 * data to the model's components. Damage state reaches IShowDestroyed components through the
 * percent, battle-preparation and neighbor-drop calls. Death is one-way: it triggers IShowDeath,
 * camera shake and sound, and tells each neighbor's container which side lost its support.
 */
using System.Collections.Generic;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using Unity.Utils;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    /// <summary>
    /// each building must have this component. 
    /// </summary>
    public class BuildingModelComponent : ShoterComponent, IComponentForCityObject, IComponentForBuilding
    {
        /// <summary>
        /// Keeps the building passed to the constructor; Building starts equal to it but has a
        /// public setter and can be replaced later.
        /// </summary>
        public readonly IBuilding OriginalBuilding;

        private bool _death;
        private bool _ruinedAtHomeBase;
        private readonly bool _forBattle;
        private readonly bool _forPve;

        private bool _fillInited;
        private IBuildingChangeFill[] _fillSwitch;

        public BuildingModelComponent(IBuilding building, bool forBattle = false, bool forPve = false)
            : base(building.ToString())
        {
            _forBattle = forBattle;
            _forPve = forPve;
            Building = OriginalBuilding = building;
        }

        public IBuilding Building { get; set; }

        public NeighborInfo Neighbors { get; set; }

        public bool Death
        {
            get { return _death; }

            set
            {
                // Only a false-to-true change does anything, so DoDeath runs at most once and a
                // later Death = false is ignored.
                if (value && !_death)
                {
                    _death = true;
                    DoDeath();
                }
            }
        }

        public bool NeedDestroyContainer { get; protected set; }

        public bool RuinedAtHomeBase
        {
            get { return _ruinedAtHomeBase; }
        }

        public void UpdateModel()
        {
            if (Building == null || Root == null)
                return;

            // Being ruined at home uses the same prefab path as battle, so a ruined home building
            // gets the War model, or WarConstruction while under construction.
            var model = GetBuildingPrefab(Building, _forBattle || RuinedAtHomeBase, _forPve);
            // A null prefab, for example when the building has no Description, leaves the current
            // source and position untouched.
            if (model == null) return;

            Source = model;
            UpdatePosition();

            if (Model != null)
            {
                // запись передаем только когда Model!=null
                var changers = Model.GetComponentsInChildren<IBuildingEnvironment>();
                foreach (var changer in changers)
                    changer.UpdateEnvironment(Building, Neighbors);

                // Clearing the flag makes UpdateFill gather IBuildingChangeFill components again
                // from the new model, not reuse the array cached for the previous one.
                _fillInited = false;
                UpdateFill();

            }
        }

        public void PrepareForBattle()
        {
            if (Model == null)
                return;

            // проверяем все модельки
            var shows = Model.GetComponents<IShowDestroyed>();
            // Only components on the model's root object are notified here, unlike
            // UpdateEnvironment and the fill lookup, which also search the children.
            foreach (var show in shows)
                show.PrepareForBattle();
        }

        public void SetDestroyedPercent(int percent)
        {
            if (Model == null)
                return;

            // проверяем все модельки
            var shows = Model.GetComponents<IShowDestroyed>();
            foreach (var show in shows)
                show.SetDestroyedPercent(percent);

            UpdateFill();
        }

        public void NeighborDropDown(NeighbourSide side)
        {
            if (Model == null)
                return;

            // проверяем все модельки
            var shows = Model.GetComponents<IShowDestroyed>();
            foreach (var show in shows)
                show.NeighborDropDown(side);
        }

        public void SetRuined(bool ruined)
        {
            // Returning on an unchanged value avoids rebuilding the model for nothing.
            if (ruined == RuinedAtHomeBase)
                return;

            _ruinedAtHomeBase = ruined;
            // The model is rebuilt first, so IHomeRestore components are found on the model chosen
            // for the new ruined state.
            UpdateModel();

            if (Model == null) return;
            var homeRestores = Model.GetComponents<IHomeRestore>();
            foreach (var homeRestore in homeRestores)
                homeRestore.SetRuined(ruined);
        }

        #pragma warning disable 114
        protected virtual void DoDeath()
        #pragma warning restore 114
        {
            if (Model != null)
            {
                var events = Model.GetComponents<IShowDeath>();
                foreach (var showDeath in events)
                    showDeath.Death = true;

                // Walls get their own sound, with no camera shake and no flag on PlayEffect.
                if (Building.Description.SpecialType != SpecialBuilding.Wall)
                {
                    Share.Graphics.Camera3D.Shake();
                    // building destroyed sound
                    AudioSoundExt.PlayEffect(AudioSounds.BldDestroyed, true);
                }
                else
                {
                    AudioSoundExt.PlayEffect(AudioSounds.WallDestroyed);
                }
            }

            // Neighbors are notified even when no model exists.
            if (Neighbors != null)
            {
                DropDownNeighborIslands();
            }
        }

        protected virtual void DropDownNeighborIslands()
        {
            List<KeyValuePair<NeighbourSide, NeighborInfo>> list = Neighbors.NeighborsData;
            for (int i = 0; i < list.Count; i++)
            {
                KeyValuePair<NeighbourSide, NeighborInfo> data = list[i];
                // Each neighbor is told the opposite side, since a building stored under one side
                // touches that neighbor on its own opposite side.
                NeighbourSide side = data.Key.OppositeSide();
                IEnumerable<IShowDestroyed> showDestroyeds = data.Value.Container.AllOf<IShowDestroyed>();
                foreach (IShowDestroyed showDestroyed in showDestroyeds)
                    showDestroyed.NeighborDropDown(side);
            }
        }

        private void UpdatePosition()
        {
            var transform = Root.transform;
            // Root has already been checked for null by UpdateModel, the only caller.
            transform.position = View.Model2View(Building.Position);
        }


        private void UpdateFill()
        {
            // The fill components are collected once per model. An empty result becomes null, so
            // later calls return at once until UpdateModel clears _fillInited again.
            if (!_fillInited && Model != null)
            {
                _fillInited = true;
                _fillSwitch = Model.GetComponentsInChildren<IBuildingChangeFill>();
                if (_fillSwitch.Length == 0)
                    _fillSwitch = null;
            }
            if (_fillSwitch == null)
                return;

            var fill = Building.Fill;
            foreach (var iFillSwitch in _fillSwitch)
            {
                // A null entry marks the cache as stale, so the next call searches the model
                // again.
                if (iFillSwitch != null)
                    iFillSwitch.SetFill(fill);
                else
                    _fillInited = false;
            }
        }

        private static UnityEngine.GameObject GetBuildingPrefab(IBuilding building, bool forBattle, bool forPve)
        {
            if (building.Description == null)
                return null;

            // PvE wins over battle, and both use WarConstruction while the building is under
            // construction. Otherwise a home building gets Construction or Home.
            return
                Share.PrefabLinks.Buildings.GetBuildingPrefab(building.Description, building.Level,
                    forPve ? building.UnderConstruction ? BuildingDestination.WarConstruction : BuildingDestination.Pve :
                        forBattle ? building.UnderConstruction ? BuildingDestination.WarConstruction : BuildingDestination.War :
                            building.UnderConstruction ? BuildingDestination.Construction : BuildingDestination.Home);
        }
    }
}
