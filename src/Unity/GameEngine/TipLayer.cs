/*
 * A layer that hides itself when it loses selection. Becoming active selects its own game object,
 * and a deselect event hides it unless the event comes from that activation. It starts hidden
 * whenever its scene is activated.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Unity.GameEngine
{
	public abstract class TipLayer : UiLayerBase, IDeselectHandler
	{
		bool _inSelection;
		protected TipLayer()
		{
		}

		void IDeselectHandler.OnDeselect(BaseEventData eventData)
		{
			if(!_inSelection)
				Active = false;
		}

		public override void OnSceneActivated()
		{
			Active = false;
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			if(value)
			{
				_inSelection = true;
				// The finally block clears the flag even if selection throws.
				try
				{
					Scene.UiEngine.EventSystem.SetSelectedGameObject(gameObject);
				}
				finally
				{
					_inSelection = false;
				}
			}
		}
	}
}
