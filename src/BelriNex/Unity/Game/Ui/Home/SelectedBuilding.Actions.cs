/*
 * Rebuilds the selected object's action panel from scratch on each call. UpdateActions clears
 * every button, then passes control to exactly one of three helpers, chosen by the shared
 * selection state (First, _isRealBuilding, FirstWorker, SelectedCount). Each helper only adds
 * buttons and a title to _actionButtons. The name label is refreshed last, once the helper has
 * finished.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Home
{
    public partial class SelectedBuilding
    {
        /// <summary>
        /// Rebuilds the action buttons, the title and the name label for the current selection:
        /// Build and Cancel for an object being placed; removal or finish-now for an obstacle; for
        /// buildings Info, Upgrade (of the lowest selected level), finish-now and Cancel while
        /// building, line tools for walls, and for a single building the actions of its kind.
        /// </summary>
        public void UpdateActions()
        {
            // Clearing first lets the helpers only add buttons; without it, buttons left from the
            // previous selection would stay on screen.
            _actionButtons.HideAllActions();
            UpdateArrow();

            // With nothing selected, only the name label is hidden; the arrow has already been
            // updated for the empty selection.
            if (First == null)
            {
                _selectedBuildingNameIcon.Hide();
                return;
            }

            // Unplaced objects are checked first, so a preview is never treated as an obstacle or
            // a building.
            if (!_isRealBuilding)
                UpdateNewObjectActions();
            else if (First.Obstacle != null)
                UpdateObstacleActions(First.Obstacle);
            else
                UpdateBuildingActions();

            _selectedBuildingNameIcon.ShowBuildingName(First.RootModel, ShareUtils.DisplayName(Description), First.Level, _lastSelectionWrongPos);
        }

        private void UpdateNewObjectActions()
        {
            var building = BuildingDescription;
            _actionButtons.UpdateTitle(Description, 0);
            // The Build price is the level-1 cost when there is a building description; other
            // objects get Build with no price.
            if (building != null)
                _actionButtons.ShowAction(BuildingActionType.Build, Share.City.Buildings.Cost(building, 1));
            else
                _actionButtons.ShowAction(BuildingActionType.Build);
            _actionButtons.ShowAction(BuildingActionType.Cancel);
        }

        private void UpdateObstacleActions(Obstacle obstacle)
        {
            _actionButtons.UpdateTitle(obstacle.Description);
            var worker = FirstWorker;
            // A worker on the obstacle means its removal is under way, so the only possible button
            // is finish-now, and removal is not offered again.
            if (worker != null)
            {
                if (worker.ImmediateCompleteAvailable)
                    _actionButtons.ShowImmediate(GetImmediateCost);
                return;
            }
            var remove = obstacle.IsFlyingObstacle() ? BuildingActionType.RemoveFlyingObstacle : BuildingActionType.RemoveObstacle;
            _actionButtons.ShowAction(remove, obstacle.Description.CollectCost);
        }

        private void UpdateBuildingActions()
        {
            var building = FirstBuilding;
            _actionButtons.UpdateTitle(building.Description, First.Level, SelectedCount);
            _actionButtons.ShowAction(BuildingActionType.Info);

            Cost upgradeCost;
            // Upgrade or Repair appears only when MakeUpgradeList returns true, with the cost it
            // puts out.
            if (MakeUpgradeList(null, out upgradeCost))
                _actionButtons.ShowUpgradeOrRepair(upgradeCost, building);

            var worker = FirstWorker;
            // Cancel and finish-now need a worker on a building under construction; a construction
            // with no worker gets neither.
            if (building.UnderConstruction && worker != null)
            {
                if (worker.ImmediateCompleteAvailable)
                    _actionButtons.ShowImmediate(GetImmediateCost);
                _actionButtons.ShowAction(BuildingActionType.Cancel);
            }

            if (CanSelectLine())
                _actionButtons.ShowAction(BuildingActionType.SelectLine);
            if (SelectedCount > 1)
                _actionButtons.ShowAction(BuildingActionType.RotateLine);
            if (Share.IsEditor && CanDowngradeAllSelectedBuildings())
                _actionButtons.ShowAction(BuildingActionType.Downgrade);

            // Kind-specific buttons are added through the visitor only for a single selection; a
            // multi-selection keeps the shared buttons.
            if (SelectedCount == 1)
                building.Accept(_buildingDefaultActionUpdater);
        }
    }
}
