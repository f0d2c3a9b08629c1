/*
 * Mirrors a SelectionState onto the IBuildingHighlight of an ObjectComponent's model. It reapplies
 * the state when the state changes and whenever the model is replaced, through the ModelUpdated
 * event.
 */
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Home
{
	class SelectionComponent : IComponent, IDestroyableComponent
	{
		private readonly ObjectComponent _object;
		private SelectionState _state;

		public SelectionState State
		{
			get { return _state; }
			set
			{
				if (_state != value)
				{
					_state = value;
					OnModelUpdated();
				}
			}
		}

		public SelectionComponent(ObjectComponent highlightComponent, SelectionState state)
		{
			_object = highlightComponent;
			// The subscription keeps the highlight correct when the ObjectComponent swaps its
			// model; Destroy removes it.
			_object.ModelUpdated += OnModelUpdated;
			_state = state;
			OnModelUpdated();
		}

		/// <summary>
		/// Returns null when the container or its ObjectComponent is missing; otherwise the
		/// selection starts as Ok.
		/// </summary>
		public static SelectionComponent Create(Container<IComponent> container)
		{
			if (container != null)
			{
				var c = container.Get<ObjectComponent>();
				if (c != null)
				{
					return new SelectionComponent(c, SelectionState.Ok);
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing when there is no model or the model has no IBuildingHighlight.
		/// </summary>
		private void OnModelUpdated()
		{
			if (_object.Model != null)
			{
				var bh = _object.Model.GetComponent<IBuildingHighlight>();
				if (bh != null)
				{
					bh.State = State;
				}
			}
		}

		public void Destroy()
		{
			_object.ModelUpdated -= OnModelUpdated;
			// The setter still pushes None to the current model after unsubscribing, since it
			// calls OnModelUpdated directly.
			State = SelectionState.None;
		}
	}
}
