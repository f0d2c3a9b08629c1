/*
 * Button in the clan icon chooser that calls the action given by its owner with its Index value;
 * with no action set, a click does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ClanIconChooserButtonScript : MonoBehaviour
    {
        #pragma warning disable 169

        public Image Back;
        public Image Icon;

        #pragma warning restore 169

        Action<int> _action;
        internal int Index { get; set; }

        public void SetAction(Action<int> a)
        {
            _action = a;
        }

        public void OnClick()
        {
            if (_action != null)
            {
                _action(Index);
            }
        }
    }
}
