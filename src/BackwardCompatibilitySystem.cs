/*
 * Brings a loaded game state in line with current data. It adds factions, stations and reverse
 * missions that the state lacks, refunds and resets projects whose modifications no longer match,
 * and moves stations on a fixed list of space objects from one bramfatura id to another. Each
 * method changes the collections passed to it and does not depend on the others.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#nullable enable
namespace MELLAFEN
{
  public static class BackwardCompatibilitySystem
  {
    public static void PopulateWithNewFactions(Factions factions)
    {
      foreach (FactionRecord record in (IEnumerable<FactionRecord>) Data.Factions.Records)
      {
        if (factions.Get(record.Id) == null)
        {
          Faction faction = Faction.Create(record.Id);
          factions.Values.Add(faction);
          // A faction whose record is disabled starts out locked.
          if (!faction.Record.Enabled)
            factions.LockedFactions.Add(faction.Id);
        }
      }
    }

    public static void PopulateWithNewStations(
      StationFactory stationFactory,
      Stations stations,
      Factions factions,
      ItemsPrices itemsPrices,
      MagnumProgression magnumProgression,
      SpaceTime spaceTime)
    {
      List<string> stringList = new List<string>(20);
      foreach (StationRecord record in (IEnumerable<StationRecord>) Data.Stations.Records)
      {
        // Stations that were deliberately deleted are not recreated, and stations that already
        // exist are left alone.
        if (!stations.DeletedStationsIds.Contains(record.Id) && stations.Get(record.Id) == null)
        {
          Station station1 = stationFactory.Create(record.Id);
          StationSystem.RefreshConsumableItems(itemsPrices, magnumProgression, factions, station1);
          stations.Values.Add(station1);
          stringList.Clear();
          stringList.AddRange((IEnumerable<string>) station1.ConsumableItems.Keys);
          if (stringList.Count > 0)
          {
            // The new station's storage is seeded with `StationStartItemsCount` items drawn at
            // random, with repeats possible, from its consumable item ids. A station with no
            // consumables gets no items.
            for (int index = 0; index < Data.Global.StationStartItemsCount; ++index)
            {
              int num = UnityEngine.Random.Range(0, station1.ConsumableItems.Count);
              BasePickupItem basePickupItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(stringList[num]);
              StationSystem.AddItemToStationStorage(spaceTime, factions, station1, basePickupItem);
            }
          }
        }
      }
    }

    public static void RefundAndResetMagnumProjects(
      MagnumProjects magnumProjects,
      MagnumProgression progression,
      MagnumCargo cargo,
      SpaceTime spaceTime)
    {
      foreach (MagnumProject magnumProject in magnumProjects.Values)
      {
        if (magnumProject.IsModificationMismatch())
        {
          int modificationsCount = magnumProject.ModificationsCount;
          // A mismatched project with no modifications is skipped; later projects are still
          // processed.
          if (modificationsCount <= 0)
            continue;
          // The full price of modifications 0 through `ModificationsCount` is refunded, with one
          // cargo item created per unit of each price entry. For example, a price of 3 for one id
          // adds three items.
          foreach (KeyValuePair<string, int> price in MagnumDevelopmentSystem.GetPrices(progression, magnumProject, 0, modificationsCount))
          {
            string key = price.Key;
            int num = price.Value;
            for (int index = 0; index < num; ++index)
            {
              BasePickupItem basePickupItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(key);
              MagnumCargoSystem.AddCargo(cargo, spaceTime, basePickupItem, (ItemStorage) null, false);
            }
          }
          // After the refund, the project is reset to zero modifications, taken out of
          // development, and its record is injected again.
          magnumProject.ModificationsCount = 0;
          magnumProject.AppliedModifications.Clear();
          magnumProject.UpcomingModifications.Clear();
          magnumProject.CachedItems.Clear();
          magnumProject.IsInDevelopment = false;
          MagnumDevelopmentSystem.InjectProjectRecord(magnumProject);
        }
      }
    }

    public static void FixJupiterBramfatura(
      Stations stations,
      Missions missions,
      RaidMetadata raidMetadata)
    {
      List<string> stringList = new List<string>();
      List<string> list = new List<string>()
      {
        "jupiter",
        "io",
        "europa",
        "ganymede",
        "callisto"
      };
      // Moves matching stations to the new bramfatura id and remembers their ids, so that missions
      // in both lists and the raid metadata tied to those stations can be moved as well.
      foreach (Station station in stations.Values)
      {
        if (station.BramfaturaId == "Earth" && list.Contains(station.SpaceObjectId))
        {
          station.BramfaturaId = "Flauros";
          stringList.Add(station.Id);
        }
      }
      foreach (Mission mission in missions.Values)
      {
        if (stringList.Contains(mission.StationId))
          mission.BramfaturaId = "Flauros";
      }
      foreach (Mission mission in missions.Reversed)
      {
        if (stringList.Contains(mission.StationId))
          mission.BramfaturaId = "Flauros";
      }
      if (!stringList.Contains(raidMetadata.StationId))
        return;
      raidMetadata.BramfaturaId = "Flauros";
    }

    public static void PopulateWithReverseMissions(
      MissionFactory missionFactory,
      Missions missions)
    {
      foreach (Mission mission1 in missions.Values)
      {
        Mission mission2 = missions.Get(mission1.StationId, true);
        // A reverse mission is created for a station when the lookup with the flag set finds none
        // for it, except for CEO elimination and bramfatura invasion missions. New missions go
        // into `Reversed`, so the `Values` loop is not affected.
        if (mission2 == null && mission1.ProcMissionType != ProceduralMissionType.CEOElimination && mission1.ProcMissionType != ProceduralMissionType.BramfaturaInvasion)
        {
          Mission proceduralReverseMission = missionFactory.CreateProceduralReverseMission(mission1);
          missions.Reversed.Add(proceduralReverseMission);
        }
      }
    }
  }
}
