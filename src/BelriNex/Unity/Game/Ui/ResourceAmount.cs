/*
 * Shows a resource icon with an amount, optionally coloring the amount red when the current city
 * holds less than it. Child objects named "Amount" and "Icon" are looked up lazily by whichever
 * entry point runs first.
 */
namespace BelriNex.Unity.Game.Ui
{
    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    using global::Unity.Localization;
    using global::Unity.Utils;

    using Model.Types;

    public class ResourceAmount : MonoBehaviour
    {
        public ResourceId Resource;
        public TextAnchor Alignment;
        public bool CheckEnough;

        private Image _icon;
        private TextMeshProUGUI _amount;
        private Color _normColor;

        /// <summary>
        /// int.MinValue marks that nothing has been shown yet, so the first SetAmount writes the
        /// text for any other value.
        /// </summary>
        private int _amountValue = int.MinValue;

        private void FindComponents()
        {
            // A null _icon marks that the lookup has not run yet; _normColor keeps the original
            // text color so the red warning can be undone.
            if (_icon == null)
            {
                _amount = gameObject.FindRecursive("Amount").GetComponent<TextMeshProUGUI>();
                _normColor = _amount.color;
                _icon = gameObject.FindRecursive("Icon").GetComponent<Image>();
            }
        }

        public void Set(Model.Types.Cost cost)
        {
            Set(cost.Resource, cost.Value);
        }

        public void Set(ResourceId resource, int amount, bool withSign = false)
        {
            FindComponents();

            Resource = resource;
            _icon.sprite = Share.PrefabLinks.GetResourceSprite(resource);
            SetAmount(amount, withSign);
        }

        public void SetAmount(int amount)
        {
            SetAmount(amount, false);
        }

        public void SetAmount(int amount, bool withSign)
        {
            FindComponents();
            // The text is rewritten only when the value changes, but the enough-check runs on
            // every call.
            if (_amountValue != amount)
            {
                _amountValue = amount;
                _amount.text = amount.ToStringWithSpaces(withSign);
            }

            DoCheckEnough();
        }

        public void OnEnable()
        {
            FindComponents();
            DoCheckEnough();
        }

        public bool DoCheckEnough()
        {
            FindComponents();

            if (CheckEnough && Share.Client != null)
            {
                // Example: 50 held against an amount of 80 turns the text red and returns false,
                // while Spice is never flagged. With CheckEnough off or no client, the method
                // returns false and leaves the color alone.
                if (Share.City.Resources.Value[Resource] < _amountValue && Resource != ResourceId.Spice)
                {
                    _amount.color = Color.red;
                    return false;
                }

                _amount.color = _normColor;
                return true;
            }

            return false;
        }
    }
}
