/*
 * Shows a moving-island prefab for a building. Given an original island object, it also shrinks
 * that object to zero while enabled and grows it back to full size when disabled. Update must be
 * called every frame to run the scale animation. The model is switched on as soon as Enabled
 * changes, and is set to match Enabled once the animation finishes. The constructor enables the
 * component, so an animation starts right away.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Islands
{
    public class IslandMovingComponent : ObjectComponent, IComponentForCityObject, IComponentForBuilding, IUpdatableComponent
    {
        /// <summary>
        /// The step is 1/0.15 ≈ 6.7 units per second along the scale vector. Going from one to zero
        /// covers about 1.73 units, so it takes about 0.26 s.
        /// </summary>
        private const float ScaleDuration = 0.15f;
        private readonly GameObject _originalIsland;
        private bool _doChangeScale;
        private Vector3 _resultScale;
        private bool _enabled;

        public IslandMovingComponent(IBuilding building, GameObject originalIsland = null) : base("Moving island for " + building, null)
        {
            _originalIsland = originalIsland;
            Building = building;
            UpdateModel();
            // _enabled starts false, so this assignment always runs the setter and starts the
            // shrink.
            Enabled = true;
        }

        public IBuilding Building { get; set; }
        public bool Animating { get { return _doChangeScale; } }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if(value != _enabled)
                {
                    _enabled = value;
                    if(Model != null)
                    {
                        // The model stays visible for the whole animation, both when enabling and
                        // when disabling.
                        Model.SetActive(true);
                    }
                    if(_originalIsland != null)
                    {
                        _doChangeScale = true;
                        // Enabling shrinks the original island away and disabling restores it.
                        _resultScale = value ? Vector3.zero : Vector3.one;
                    }
                }
            }
        }

        public NeighborInfo Neighbors { get; set; }

        public void UpdateModel()
        {
            if(Building == null) return;
            Source = GetIslandPrefab(Building);
            Root.transform.position = View.Model2View(Building.Position);
        }

        public void Update()
        {
            if(_doChangeScale)
            {
                bool complete;
                if(_originalIsland == null)
                {
                    // With no original island there is nothing to animate, so the animation
                    // finishes on the next Update.
                    complete = true;
                }
                else
                {
                    var s = _originalIsland.transform.localScale;
                    s = Vector3.MoveTowards(s, _resultScale, Time.deltaTime / ScaleDuration);
                    _originalIsland.transform.localScale = s;
                    // MoveTowards lands exactly on the target, so this comparison becomes true on
                    // the final step.
                    complete = s == _resultScale;
                }
                if(complete)
                {
                    _doChangeScale = false;
                    if(Model != null)
                    {
                        // Hides the model once the restore animation finishes after disabling.
                        Model.SetActive(Enabled);
                    }
                }
            }
        }

        private static GameObject GetIslandPrefab(IBuilding building)
        {
            var size = building.Description.Width.IntValue;
            // Buildings one cell wide or less get no moving island.
            if(size <= 1) return null;
            return Share.PrefabLinks.GetMovingIslandBySize(size);
        }
    }
}
