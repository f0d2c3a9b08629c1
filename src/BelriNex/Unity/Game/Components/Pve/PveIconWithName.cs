/*
 * An overhead PVE icon whose button reports a stored string and the icon's world position to a
 * handler. UpdateParam sets the exclamation mark, hides the tutorial arrow, and replaces both the
 * handler and the string. Until UpdateParam has been called, a click does nothing.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using Ui;
    using Game.Ui.Pve;
    using UnityEngine;
    using PooledObject = global::Unity.Utils.PoolManager.PooledObject;

    public class PveIconWithName : PveIconOverModel
    {
        public delegate void PveActionString(string name, Vector3 worldPosition);

        private readonly PveIcon _pveIcon;
        private string _param;
        private PveActionString _doActionString; // обработчик нажатия

        public PveIconWithName(GameObject model, Vector3 worldPosition, PooledObject icon) :
            base(model, worldPosition, icon)
        {
            _pveIcon = icon.Model.GetComponent<PveIcon>();
            if (_pveIcon != null)
            {
                _pveIcon.Init(OnClickButton);
            }
            else
            {
                // A prefab without PveIcon only logs an error; the arrow property and UpdateParam
                // then skip the icon part and keep working.
                Debug.LogError("Undefined PveIcon at " + icon.Model);
            }
        }

        public bool ShowTutorialArrow
        {
            get
            {
                return _pveIcon != null && _pveIcon.ShowTutorialArrow;
            }
            set
            {
                if (_pveIcon != null)
                {
                    _pveIcon.ShowTutorialArrow = value;
                }
            }
        }

        public void UpdateParam(bool exclamation, string onClickStringParam, PveActionString doActionString)
        {
            if (_pveIcon != null)
            {
                _pveIcon.UpdateExclamation(exclamation);
                // Every refresh hides the arrow, so a caller that wants it shown must set
                // ShowTutorialArrow after calling UpdateParam.
                _pveIcon.ShowTutorialArrow = false;
            }
            _doActionString = doActionString;
            _param = onClickStringParam;
        }

        public void OnClickButton()
        {
            if (_doActionString != null)
            {
                _doActionString(_param, WorldPosition);
            }
        }
    }
}
