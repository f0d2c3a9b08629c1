/*
 * Drives a button that shows a resource cost with its icon, colors the amount red while the city
 * holds less than the cost, and runs a callback on click. The Set overloads fill in the resource,
 * a fixed or polled cost and the action. Update polls the cost function and an optional disabled
 * predicate each frame, and refreshes text and colors only when a value changes. A disabled state
 * grays the whole button and turns clicks into an optional warning. SetCost always clears the
 * disabled state, so SetDisabled has to be called after Set.
 */
using System;
using BelriNex.Model;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using Common.Nexus;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class CostButton : MonoBehaviour
    {
        /// <summary>
        /// Resource the cost is paid in; the Set overloads that take no resource reuse it.
        /// </summary>
        public ResourceId Resource;
        /// <summary>
        /// When true, clicks run the action even if the city lacks the resource.
        /// </summary>
        public bool SkipNotEnoughCheck;
        private TextMeshProUGUI _cost;
        private Image _icon;
        private Image _buttonImage;

        private UnityAction _action;

        private Color _normColor;
        private Color _normColorButton;

        private int _costVal;
        /// <summary>
        /// When set, the cost is read again every frame; the fixed-cost Set overload and FixValues
        /// clear it.
        /// </summary>
        private Func<int> _costFunc;
        /// <summary>
        /// Predicate polled every frame to switch the disabled state; it is null while the state is
        /// set directly.
        /// </summary>
        private Func<bool> _costDisabled;

        private bool _disabled;
        private string _disabledWarning;

        private int Cost { get { return _costFunc == null ? _costVal : _costFunc() ; } }

        private void FindComponents()
        {
            // Child lookups run only once, and the colors read here are the normal colors restored
            // when the button is re-enabled.
            if (_cost == null)
            {
                _cost = gameObject.FindRecursive("Cost").GetComponent<TextMeshProUGUI>();
                _icon = gameObject.FindRecursive("Icon").GetComponent<Image>();
                _buttonImage = gameObject.FindRecursive("Button").GetComponent<Image>();
                _normColor = _cost.color;
                _normColorButton = _buttonImage.color;
            }
        }

        public void Set(Cost cost, UnityAction action)
        {
            Set(cost.Resource, cost.Value, action);
        }

        public void Set(int cost, UnityAction action)
        {
            Set(Resource, cost, action);
        }

        public void Set(Func<int> cost, UnityAction action)
        {
            Set(Resource, cost, action);
        }

        public void Set(ResourceId resource, int cost, UnityAction action)
        {
            SetCost(resource, cost);
            
            _action = action;
            _costFunc = null;
        }

        public void Set(ResourceId resource, Func<int> cost, UnityAction action)
        {
            // The function is called once right away so the label shows a value before the first
            // Update.
            SetCost(resource, cost());
            
            _costFunc = cost;
            _action = action;
        }

        public void SetAction(UnityAction action)
        {
            FindComponents();
            _action = action;
        }

        public void SetCost(ResourceId resource, int cost)
        {
            FindComponents();

            Resource = resource;
            _icon.sprite = Share.PrefabLinks.GetResourceSprite(resource);
            _costVal = cost;
            _cost.text = TimeUtils.ToStringWithSpaces(_costVal);

            // Re-enables the button and drops any disabled predicate, so a later Set undoes an
            // earlier SetDisabled.
            SetDisabled(false);
        }

        /// <summary>
        /// Compares the city's stock with the current cost: 1500 gold against a cost of 1200 gives
        /// true, and against 2000 gives false.
        /// </summary>
        public bool Enough { get { return Share.City.Resources.Value[Resource] >= Cost; } }

        private void UpdateColor()
        {
            // A disabled button keeps its gray text instead of the red or normal color.
            if (_disabled)
                return;
            
            _cost.color = Enough ? _normColor : Color.red;
        }

        /// <summary>
        /// Stops polling both the cost and the disabled predicate and keeps the last shown values.
        /// </summary>
        public void FixValues()
        {
            _costFunc = null;
            _costDisabled = null;
        }

        public void Update()
        {
            UpdateColor();

            if (_costFunc != null)
            {
                var value = _costFunc();
                // Text is rewritten only when the polled cost changes.
                if (value != _costVal)
                {
                    _costVal = value;
                    _cost.text = TimeUtils.ToStringWithSpaces(value);
                }
            }
            
            if (_costDisabled != null)
            {
                var value = _costDisabled();
                if (value != _disabled)
                {
                    _setDisabled(value, _disabledWarning);
                }
            }
        }

        public void SetDisabled(Func<bool> disabled, string disabledWarning = null)
        {
            _costDisabled = disabled;
            _disabledWarning = disabledWarning;
            // Applies the predicate's current result at once, flipping the state only if it
            // differs.
            if (_costDisabled() != _disabled) _setDisabled(!_disabled, disabledWarning);
        }

        public void SetDisabled(bool disabled, string disabledWarning = null)
        {
            _costDisabled = null;
            _setDisabled(disabled, disabledWarning);
        }

        void _setDisabled(bool disabled, string disabledWarning = null)
        {
            _disabled = disabled;
            if (disabled)
            {
                // Cost text becomes a gray with the same luminance as its normal color.
                var grayscale = _normColor.grayscale;
                _icon.color = ClientUtils.ColorInactive;
                _cost.color = new Color(grayscale, grayscale, grayscale);
                _buttonImage.material = _icon.material;
                _buttonImage.color = _icon.color;
                _disabledWarning = disabledWarning;
            }
            else
            {
                _icon.color = ClientUtils.ColorNormal;
                _buttonImage.material = null;
                _buttonImage.color = _normColorButton;
                // Restores the red or normal cost color according to the current stock.
                UpdateColor();
            }
        }

        public void OnClick()
        {
            if (_disabled)
            {
                if (_disabledWarning != null) MessageBoxLayer.Warning(_disabledWarning, true);
                return;
            }

            // An unaffordable cost opens the gem dialog for gems, or for any other resource a
            // not-enough dialog that gets the cost and the action.
            if (Enough || SkipNotEnoughCheck)
            {
                if (_action != null) _action();
            }
            else
            {
                if (Resource == ResourceId.Gems)
                {
                    MessageBoxLayer.ShowMoreGems();
                }
                else
                {
                    MessageBoxLayer.ShowNotEnough(new Cost(Resource, Cost), _action, null);
                }
            }
        }
    }

}
