/*
 * Core user-model contracts for the home city: placed objects and buildings, timed work that can
 * be skipped, completed or boosted, production queue inputs, clan units, and visitors over worker
 * and building kinds. ICompletable builds on ISkipable, and IWorker adds ordering through
 * IComparable so workers can be sorted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Config = BelriNex.Model.Config.Config;

namespace BelriNex.Model.User
{
	/// <summary>
	/// A building that can be boosted, with its BoostConfig, start and stop times, and the time
	/// left.
	/// </summary>
	public interface IBoostable
	{
		BoostConfig Config { get; }
		DateTime BoostStart { get; }
		DateTime BoostStop { get; }
		TimeSpan BoostLeft { get; }

		void Boost();
	}

	/// <summary>
	/// Internal to the assembly, unlike its neighbours: hooks for CreateDefault1 and
	/// CreateDefault2, construction checks that report ChangeCityReply flags, config updates,
	/// completion and time skipping.
	/// </summary>
	interface ICityItem
	{
		void CreateDefault1();
		void CreateDefault2();
		ChangeCityReply CheckConstruction(BuildingDescription description, int level);
		void ConfigUpdated(ConfigItemId id);
		void Complete();
		void SkipTime(TimeSpan duration);
	}

	public interface ISkipable
	{
		void SkipTime(TimeSpan duration);
	}

	/// <summary>
	/// Timed work with start, finish and current time, which Complete ends; it takes SkipTime from
	/// ISkipable.
	/// </summary>
	public interface ICompletable: ISkipable
	{
		bool FreeComplete { get; }
		BuildingConfig BuildingConfig { get; }
		DateTime StartTime { get; }
		DateTime FinishTime { get; }
		DateTime Now { get; }
		bool ImmediateCompleteAvailable { get; }
		void Complete(bool forced);
	}

	/// <summary>
	/// What a production queue reads from its owner: boost config, available capacity, free
	/// completion, building config, time, and weapon lookup by type id.
	/// </summary>
	public interface IProductionQueueContext
	{
		BoostConfig BoostConfig { get; }
		int CapacityAvailable { get; }
		bool FreeComplete { get; }
		BuildingConfig BuildingConfig { get; }
		DateTime Now { get; }

		IWeaponDescription DescriptionById(int type);
	}

	/// <summary>
	/// Clan units can be enumerated as Weapon values or copied into an array, and carry request
	/// times and a total Weight.
	/// </summary>
	public interface IClanUnits: IEnumerable<Weapon>
	{
		DateTime LastRequest { get; }
		DateTime NextRequest { get; }
		int Weight { get; }

		Weapon[] ToArray();
	}

	/// <summary>
	/// Placement data shared by city objects: position, rotation and size.
	/// </summary>
	public interface ICityObject
	{
		FVector Position { get; }
		Rotation Rotation { get; }
		FSize Size { get; }
	}

	/// <summary>
	/// A placed building with its description, level, fill stage and construction flag.
	/// </summary>
	public interface IBuilding: ICityObject
	{
		BuildingDescription Description { get; }
		int Level { get; }
		BuildingFill Fill { get; }
		bool UnderConstruction { get; }
	}

	/// <summary>
	/// A worker exposes its Type and owning Workers, can be cancelled, and compares with other
	/// workers for ordering.
	/// </summary>
	public interface IWorker: ICompletable, ISkipable, IComparable<IWorker>
	{
		int Type { get; }
		Workers Owner { get; }

		void Accept(IWorkerVisitor visitor);
		void Cancel();
	}

	/// <summary>
	/// A visitor over the two worker kinds: WorkerBuilding and WorkerObstacle.
	/// </summary>
	public interface IWorkerVisitor
	{
		void Visit(WorkerBuilding worker);
		void Visit(WorkerObstacle worker);
	}

	/// <summary>
	/// A visitor with one overload for each concrete building class; it covers eleven kinds.
	/// </summary>
	public interface IBuildingVisitor
	{
		void Visit(TowerBuilding building);
		void Visit(ProducerBuilding building);
		void Visit(StorageBuilding building);
		void Visit(MineBuilding building);
		void Visit(TrapBuilding trap);
		void Visit(WallBuilding building);
		void Visit(LaboratoryBuilding building);
		void Visit(BuilderBuilding building);
		void Visit(CampBuilding building);
		void Visit(ClanBunkerBuilding building);
		void Visit(ShipBuilding building);
	}

	/// <summary>
	/// The context a user model object reads: config, current time, modified blocks and statistics.
	/// </summary>
	public interface IUserContext
	{
		Config.Config Config { get; }
		DateTime Now { get; }
		IModifiedBlocks Modified { get; }
		Statistics Statistics { get; }
	}
}
