using System;
using System.Collections.Generic;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.User {
  /// <summary>
  /// Extension helpers for buildings: worker lookup, boost checks, resource spreading across depots
  /// and fill levels.
  /// </summary>
  public static class BuildingUtils {
    public static IWorker Worker(this Building building) {
      return building.Parent.Workers.Find(building);
    }

    /// <summary>
    /// Zero when no worker is attached to the building.
    /// </summary>
    public static TimeSpan BuildTimeLeft(this Building building) {
      IWorker worker = building.Worker();

      return worker != null ? WorkerUtils.DurationLeft(worker) : default(TimeSpan);
    }

    /// <summary>
    /// Same as the overload below, with the boost config thrown away.
    /// </summary>
    public static ChangeCityReply BoostAvailable(this Building building) {
      BoostConfig _config;
      return building.BoostAvailable(out _config);
    }

    /// <summary>
    /// NotAvailable for a building that is not IBoostable, with config left at its default. LowHq
    /// when the boost costs nothing, so a zero or negative configured cost blocks the boost.
    /// </summary>
    public static ChangeCityReply BoostAvailable(this Building building, out BoostConfig config) {
      IBoostable boostable = building as IBoostable;

      if (boostable == null) {
        config = default(BoostConfig);

        return ChangeCityReply.NotAvailable;
      }

      config = boostable.Config;

      if (config.Cost.Value <= 0) {
        return ChangeCityReply.LowHq;
      }

      return ChangeCityReply.Success;
    }

    public static KeyValuePair<Cost, TimeSpan> BoostInfo(this Building building) {
      // The cast throws InvalidCastException for a building that is not IBoostable.
      IBoostable boostable = (IBoostable)building;

      // A reusable boost is free and lasts only for the time it has left.
      if (BoostableUtils.Reuse(boostable)) {
        return new KeyValuePair<Cost, TimeSpan>(
          new Cost(),
          boostable.BoostLeft
        );
      }

      BoostConfig config = BoostableUtils.BoostConfig(building);

      return new KeyValuePair<Cost, TimeSpan>(config.Cost, config.Duration);
    }

    /// <summary>
    /// Spreads the city's whole stock of one resource over its depots for that resource.
    /// </summary>
    public static IEnumerable<KeyValuePair<int, int>> FillStorages(this City city, ResourceId resource) {
      int total = city.Resources.Value[resource];

      return FillStorages(city.Buildings.Depositories(resource), total);
    }

    /// <summary>
    /// Each pair goes in as (Key, capacity) and comes out as (Key, amount stored), sorted by
    /// capacity ascending. The smallest depots are filled to the brim first and the rest share the
    /// remainder evenly. Capacities 10, 30, 30 with total 50 give 10, 20, 20. An empty input gives
    /// an empty result.
    /// </summary>
    public static IEnumerable<KeyValuePair<int, int>> FillStorages(this IEnumerable<KeyValuePair<int, int>> storages, int total) {
      List<KeyValuePair<int, int>> result = new List<KeyValuePair<int, int>>(storages);

      result.Sort((l, r) => { return l.Value - r.Value; });

      // Распределяем ресурсы
      int prevAmount = 0;
      // If total exceeds all capacity, the loop ends with every depot at capacity and the excess
      // is not placed.
      for (int i = 0; i != result.Count; ++i) {
        // Предыдущие хранилища уже заполнены по полной
        int currCount = result.Count - i;

        // Разница заполнения текущего хранилища и предыдущего
        int currTotalFreeSpace = result[i].Value - prevAmount;

        // Хватит ли ресурсов, чтобы заполнить хранилища до текущего
        if (total <= (currTotalFreeSpace * currCount)) {
          // Расчет округленного вниз кол-ва распределения для каждого хранилища
          int amountPerStorage = total / currCount; // >= 0

          // Остаточные ресурсы от распределения
          int resLeft = total - (amountPerStorage * currCount);

          // Распределяем для всех хранилищ выше текущего
          for (int j = 0; j != currCount; ++j) {
            // Распределение начинается с текущего хранилища
            result[i + j] = new KeyValuePair<int, int>(
              result[i + j].Key,
              // Прибавляем кол-во ресурсов, что уже были в предыдущих хранилищ
              prevAmount +
              // Кол-во ресурсов для заполнения текущего
              amountPerStorage +
              // Распределяем невостающие ресурсы
              (j < resLeft ? 1 : 0)
            );
          }

          // Заполнение хранилищ закончены
          break;
        }

        // Недостаточно ресурсов для заполнения до следующего хранилища
        total -= (currTotalFreeSpace * currCount);

        // Запоминаем кол-во в текущем хранилище
        prevAmount = result[i].Value;
      }

      // Можно и не отслеживать сумму, т.к. если ресурсов больше чем нужно для 
      // заполнения хранилищ, то цикл завершится на последнем

      return result;
    }

    /// <summary>
    /// Maps a fill ratio to a level: below 0.01 Empty, below 0.5 Few, below 0.9 Many, below 1.0
    /// Full, and 1.0 or more Filled.
    /// </summary>
    public static BuildingFill PercentToFill(float percent) {
      if (percent < 0.01f) {
        return BuildingFill.Empty;
      }

      if (percent < 0.5f) {
        return BuildingFill.Few;
      }

      if (percent < 0.9f) {
        return BuildingFill.Many;
      }

      if (percent < 1.0f) {
        return BuildingFill.Full;
      }

      // Ресурсов больше 100%
      return BuildingFill.Filled;
    }

    /// <summary>
    /// Buildings that cannot be upgraded show level 0.
    /// </summary>
    public static int DisplayLevel(this Building bld) {
      return bld.LevelDescription.Upgradable ? bld.Level : 0;
    }
  }
}
