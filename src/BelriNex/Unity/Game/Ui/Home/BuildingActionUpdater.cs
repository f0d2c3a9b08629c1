/*
 * Visits a selected building and adds the action buttons that fit its type to a SelectionLayer.
 * Producers and mines get their action plus boost buttons once built; laboratories always get
 * research; disarmed traps get reload and, when more than one reload is due in the same resource,
 * reload-all. Clan bunkers and ships need a level above zero, and towers, storages, walls,
 * builders and camps add nothing here.
 */
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Home
{
    class BuildingActionUpdater : IBuildingVisitor
    {
        readonly SelectionLayer _actionButtons;

        public BuildingActionUpdater(SelectionLayer actionButtons)
        {
            _actionButtons = actionButtons;
        }

        void IBuildingVisitor.Visit(ProducerBuilding building)
        {
            if (!building.UnderConstruction)
            {
                // The sprite index is ProduceType minus one, so type value 1 picks the first
                // sprite.
                var btn = _actionButtons.ShowAction(BuildingActionType.Produce, Share.PrefabLinks.UiProduceActionSprite[(int)building.ProducerLevel.ProduceType - 1]);
                // The tutorial arrow is shown only while the tutorial is running and needs a
                // produce step.
                btn.TutorialArrow.SetActive(QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedProduce());

                ShowBoostable(building);
            }
        }

        void IBuildingVisitor.Visit(MineBuilding building)
        {
            if (!building.UnderConstruction)
            {
                _actionButtons.ShowCollect(Share.PrefabLinks.UiResourceSprite[(int)building.MineLevel.ProductionResource], building.CanCollectNow);
                ShowBoostable(building);
            }
        }

        void IBuildingVisitor.Visit(LaboratoryBuilding building)
        {
            _actionButtons.ShowAction(BuildingActionType.Research);
        }

        void IBuildingVisitor.Visit(TrapBuilding trap)
        {
            if (trap.Disarmed)
            {
                var cost = trap.TrapLevelDescription.ReloadCost;
                _actionButtons.ShowAction(BuildingActionType.Reload, cost);

                // Sums the reload costs of the disarmed traps in the same city that pay the
                // resource this trap uses. Example: this trap costs 100, another disarmed trap 50
                // of the same resource and a third 30 of another resource; all is 150, above 100,
                // so ReloadAll is shown for 150. With one counted trap, all equals its cost and no
                // button appears.
                int all = 0;
                foreach (var t in trap.Parent.ConstructedBuildings<TrapBuilding>())
                {
                    if (t.Disarmed && t.TrapLevelDescription.ReloadCost.Resource == cost.Resource)
                    {
                        all += t.TrapLevelDescription.ReloadCost.Value;
                    }
                }

                if (all > cost.Value)
                {
                    _actionButtons.ShowAction(BuildingActionType.ReloadAll, new Cost(cost.Resource, all));
                }
            }
        }

        void IBuildingVisitor.Visit(TowerBuilding building)
        {
        }

        void IBuildingVisitor.Visit(StorageBuilding building)
        {
        }

        void IBuildingVisitor.Visit(WallBuilding building)
        {
        }

        void IBuildingVisitor.Visit(BuilderBuilding building)
        {
        }

        void IBuildingVisitor.Visit(CampBuilding building)
        {
        }

        void IBuildingVisitor.Visit(ClanBunkerBuilding building)
        {
            // Below level 1 the bunker shows no buttons.
            if (building.Level < 1)
            {
                return;
            }

            _actionButtons.ShowAction(BuildingActionType.MyClan);
            // The request button gets the immediate help cost and the time of the next request.
            var cost = Share.City.Weapons.ImmediateRequestHelpCost();
            _actionButtons.ShowRequest(cost.Value, Share.City.Weapons.ClanUnits.NextRequest);
        }

        void IBuildingVisitor.Visit(ShipBuilding building)
        {
            if (building.Level > 0)
            {
                _actionButtons.ShowAction(BuildingActionType.GotoPve);
            }
        }

        /// <summary>
        /// Adds boost buttons only when BoostAvailable returns Success, then casts to IBoostable. A
        /// boost still running shows its end time; otherwise info.Key holds the single boost cost
        /// and info.Value is passed on as the boost time. BoostAll is offered only when it succeeds
        /// and its total differs from the single cost, so with one boostable building no extra
        /// button appears.
        /// </summary>
        void ShowBoostable(Building building)
        {
            if (building.BoostAvailable() == ChangeCityReply.Success)
            {
                var boostable = (IBoostable)building;

                if (boostable.BoostStop > building.Now)
                {
                    _actionButtons.ShowBoosted(boostable.BoostStop);
                }
                else
                {
                    var info = BuildingUtils.BoostInfo(building);
                    _actionButtons.ShowBoost(info.Value, info.Key.Value);

                    Cost allBoost;
                    if (BuildingActions.BoostAll(Share.User, building.Description, out allBoost, false) == ChangeCityReply.Success)
                    {
                        if (allBoost.Value != info.Key.Value)
                        {
                            _actionButtons.ShowAction(BuildingActionType.BoostAll, allBoost).SetBoostTime(info.Value);
                        }
                    }
                }
            }
        }
    }
}
