/*
 * An overhead icon for a quest point whose button reports the point's map cell and the icon's UI
 * position to a handler.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using global::Common.Geometry;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using PooledObject = global::Unity.Utils.PoolManager.PooledObject;

    public class PveQuestPoint : PveIconOverModel
    {
        public delegate void PveActionQuestPoint(Vector position, Vector3 screenCoords);

        private readonly PveActionQuestPoint _onCLick;

        public PveQuestPoint(GameObject model, Vector3 worldPosition, PooledObject icon, PveActionQuestPoint onCLick) :
            base(model, worldPosition, icon)
        {
            _onCLick = onCLick;
            var button = icon.Model.GetComponentInChildren<Button>();
            // Earlier listeners are cleared so only this instance's handler runs on click.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnButtonClick);
        }

        public void OnButtonClick()
        {
            if (_onCLick != null)
            {
                // The cell comes from converting WorldPosition back to model coordinates.
                _onCLick(ViewPve.View2Model(WorldPosition), UiComponent.position);
            }
        }
    }
}
