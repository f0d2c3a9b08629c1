/*
 * Tracks at most one selected building and keeps the visuals in step. Selecting adds a selection
 * marker and a damage-radius component to the building's component container, found through the
 * injected delegate. Deselecting removes them. Each change refreshes the action buttons and the
 * name label.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
	public class SelectedBuildingSimple
	{
		private readonly Home.SelectionLayer _actionButtons;
		private readonly GetBuildingContainer _getBuildingContainer;
		private readonly Home.SelectedBuildingNameIcon _selectedBuildingNameIcon;
		private readonly Transform _root;
		private Container<IComponent> _selectedBuildingContainer;

		public SelectedBuildingSimple(Home.SelectedBuildingNameIcon selectedBuildingNameIcon,
			Home.SelectionLayer actionButtons, GetBuildingContainer getBuildingContainer, Transform root)
		{
			_actionButtons = actionButtons;
			_getBuildingContainer = getBuildingContainer;
			_selectedBuildingNameIcon = selectedBuildingNameIcon;
			_root = root;

			// The label stays hidden until a building is selected.
			selectedBuildingNameIcon.Hide();
		}

		public Building SelectedBuilding { get; private set; }

		public void SelectNone()
		{
			if (SelectedBuilding != null)
			{
				RemoveSelectionFromContainer(_selectedBuildingContainer);
				SelectedBuilding = null;
			}
			UpdateActions();
		}

		public void SelectBuilding(Building building)
		{
			// Selecting the current building again clears it, so a second tap deselects.
			if (SelectedBuilding == building)
			{
				building = null;
			}
			// Clears the old container's components before adding to the new one. SelectNone also
			// calls UpdateActions, which runs again below with the new state.
			SelectNone();

			if (building != null)
			{
				SelectedBuilding = building;
				_selectedBuildingContainer = _getBuildingContainer(building);
				AddSelectionToContainer(_selectedBuildingContainer);
			}
			UpdateActions();
		}

		public void CenterCameraToSelected()
		{
			if (SelectedBuilding != null)
				Share.Graphics.Camera3D.MoveTo(SelectedBuilding.Position);
		}

		public void UpdateActions()
		{
			// Only the Info action is shown. A null or empty display name hides the label.
			string buildingName = null;
			int level = 0;

			_actionButtons.HideAllActions();
			if (SelectedBuilding != null)
			{
				buildingName = SelectedBuilding.Description.DisplayName();
				level = SelectedBuilding.Level;
				_actionButtons.UpdateTitle(SelectedBuilding.Description, SelectedBuilding.Level);
				_actionButtons.ShowAction(Home.BuildingActionType.Info);
			}

			if (string.IsNullOrEmpty(buildingName))
				_selectedBuildingNameIcon.Hide();
			else
				_selectedBuildingNameIcon.ShowBuildingName(SelectedRootModel, buildingName, level, false);
		}

		/// <summary>
		/// Returns the component container for a building. A null result makes the add and remove
		/// steps skip it.
		/// </summary>
		public delegate Container<IComponent> GetBuildingContainer(Building building);

		private GameObject SelectedRootModel
		{
			get
			{
				if (_selectedBuildingContainer != null)
				{
					// Returns null when there is no container or it has no 3D model component.
					var model = _selectedBuildingContainer.Get<I3DModelComponent>();
					if (model != null)
						return model.Root;
				}
				return null;
			}
		}

		private void AddSelectionToContainer(Container<IComponent> container)
		{
			if (container != null)
			{
				container.CheckedAdd(SelectionComponent.Create(container));
				container.CheckedAdd(DamageRadiusComponent.Create(SelectedBuilding, _root));
			}
		}

		private void RemoveSelectionFromContainer(Container<IComponent> container)
		{
			if (container != null)
			{
				container.RemoveAllOf<SelectionComponent>(true);
				container.RemoveAllOf<DamageRadiusComponent>(true);
			}
		}
	}
}
