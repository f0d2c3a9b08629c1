/*
 * Builds the concrete Building subclass for a description by double dispatch. CreateBuilding hands
 * a BuildingFactory to the description's level-1 entry, and that entry's runtime class picks the
 * matching Visit. The Visit creates the subclass, stores it in Result, attaches the description
 * and calls its Init. So the class of the level-1 entry alone decides which building class is
 * created.
 */
using Common.Nexus;

using BelriNex.Model.Config;

namespace BelriNex.Model.User {
  public class BuildingFactory : IBuildingLevelVisitor {
    public BuildingFactory(BuildingDescription description) {
      _description = description;
    }

    void IBuildingLevelVisitor.Visit(GenericLevel level) {
      Init(new GenericBuilding());
    }

    void IBuildingLevelVisitor.Visit(TowerLevel level) {
      Init(new TowerBuilding());
    }

    void IBuildingLevelVisitor.Visit(ProducerLevel level) {
      Init(new ProducerBuilding());
    }

    void IBuildingLevelVisitor.Visit(StorageLevel level) {
      Init(new StorageBuilding());
    }

    void IBuildingLevelVisitor.Visit(MineLevel level) {
      Init(new MineBuilding());
    }

    void IBuildingLevelVisitor.Visit(TrapLevel level) {
      Init(new TrapBuilding());
    }

    void IBuildingLevelVisitor.Visit(WallLevel level) {
      Init(new WallBuilding());
    }

    void IBuildingLevelVisitor.Visit(BuilderLevel level) {
      Init(new BuilderBuilding());
    }

    void IBuildingLevelVisitor.Visit(LaboratoryLevel level) {
      Init(new LaboratoryBuilding());
    }

    void IBuildingLevelVisitor.Visit(CampLevel level) {
      Init(new CampBuilding());
    }

    void IBuildingLevelVisitor.Visit(ClanBunkerLevel level) {
      Init(new ClanBunkerBuilding());
    }

    void IBuildingLevelVisitor.Visit(ShipLevel level) {
      Init(new ShipBuilding());
    }

    /// <summary>
    /// Description is assigned before Init runs, so Init already sees the building's configuration.
    /// </summary>
    private void Init(Building building) {
      this.Result = building;
      this.Result.Description = this._description;
      this.Result.Init();
    }

    /// <summary>
    /// Stays null until Accept dispatches to one of the Visit methods.
    /// </summary>
    public Building Result;

    private readonly BuildingDescription _description;
  }

  public static class BuildingFactoryUtils {
    public static Building CreateBuilding(this BuildingDescription description) {
      BuildingFactory factory = new BuildingFactory(description);

      description.Level(1).Accept(factory);

      return factory.Result;
    }

    /// <summary>
    /// type indexes the config's descriptions, and the building is then built exactly as in the
    /// description overload.
    /// </summary>
    public static Building CreateBuilding(this BuildingConfig config, int type) {
      return config[type].CreateBuilding();
    }
  }
}
