/*
 * Displays how much of one resource the city holds against its capacity, as text and a fill bar,
 * refreshing each frame when either value changes.
 */
namespace BelriNex.Unity.Game.Ui
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    using TMPro;

    using global::Unity.Localization;
    using BelriNex.Model.Types;
    using BelriNex.Model.User;

    public class ResourceLayoutController : MonoBehaviour
    {
        public TextMeshProUGUI ResourceMax;
        public TextMeshProUGUI ResourceAmount;
        public Image FillerImage;
        public ResourceId Resource;
        /// <summary>
        /// When set, Update keeps the shown amount frozen and refreshes only the capacity.
        /// </summary>
        public bool DoNotUpdateAmount;

        private int _resource;
        private int _capacity;

        public event UnityAction Click;

        public void Update()
        {
            var resource = Share.City.Resources.Value[Resource];
            var capacity = BuildingsUtils.ResourceCapacity(Share.City.Buildings, Resource);
            if ((resource != _resource && !DoNotUpdateAmount) || capacity != _capacity)
            {
                SetValues(DoNotUpdateAmount ? _resource : resource, capacity);
            }
        }

        public void SetAmount(int amount)
        {
            // Update runs first so _capacity is current before clamping; e.g. 1200 with capacity
            // 1000 shows 1000 and a full bar. Unless DoNotUpdateAmount is set, a later Update
            // replaces the value whenever it differs from the city's amount.
            Update();
            SetValues(System.Math.Min(amount, _capacity), _capacity);
        }

        public void OnClick()
        {
            // Clicks are dropped while the tutorial is active.
            if (Click != null && !QuestsUtils.InTutorial())
            {
                Click();
            }
        }

        private void SetValues(int resource, int capacity)
        {
            _capacity = capacity;
            _resource = resource;
            if (ResourceMax != null)
            {
                ResourceMax.text = "Max".Lang(_capacity.ToStringWithSpaces());
            }

            if (ResourceAmount != null)
            {
                ResourceAmount.text = _resource.ToStringWithSpaces();
            }

            if (FillerImage != null)
            {
                // Fraction of capacity filled, e.g. 250 of 1000 gives 0.25.
                FillerImage.fillAmount = (float)_resource / _capacity;
            }
        }
    }
}
