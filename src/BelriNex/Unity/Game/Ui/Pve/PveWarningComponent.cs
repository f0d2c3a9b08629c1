using Common.Geometry;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Unity.Game.Components.Pve;

namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// The sea map's one warning sign: the text of a path error over the cell where it occurs.
    /// It stays hidden until Init gives it a key.
    /// </summary>
    public class PveWarningComponent : UiOverModel
    {
        private readonly TextMeshProUGUI _text;

        public PveWarningComponent(PoolManager.PooledObject icon) : base(null, icon)
        {
            _text = icon.Model != null ? icon.Model.GetComponentInChildren<TextMeshProUGUI>(true) : null;
            OffsetFromCamera = 0;
            ScaleIconByDistance = PveIconOverModel.PveIconsScale;
            Enabled = false;
        }

        /// <summary>
        /// A null key hides the sign.
        /// </summary>
        public void Init(string langKey, Vector pos)
        {
            if (langKey == null)
            {
                Enabled = false;
                return;
            }
            WorldPosition = ViewPve.CellCenter2View(pos);
            if (_text != null)
            {
                _text.text = LangUtils.Lang(langKey);
            }
            Enabled = true;
        }
    }
}
