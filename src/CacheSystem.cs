/*
 * Rebuilds lookup tables in a FactionCachedData from the current factions, stations and missions.
 * Each method clears its own table before filling it, except CacheStationOwners, which empties
 * each faction's list but keeps its key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class CacheSystem
    {
        /// <summary>
        /// A faction never lists itself. Trade partners come from the first faction's alliance
        /// trade list. Friends share its current alliance, and only when that alliance disallows
        /// strife. Each faction gets both lists, possibly empty.
        /// </summary>
        public static void CacheFactionRelations(FactionCachedData cache, Factions factions)
        {
           cache.factionFriends.Clear();
           cache.factionsTradePartners.Clear();
            foreach (var faction1 in factions.Values)
            {
                AllianceRecord allianceRecord = Data.Alliances.GetRecord(faction1.CurrentAlliance);
                cache.factionFriends.Add(faction1.Id, new List<string>());
                cache.factionsTradePartners.Add(faction1.Id, new List<string>());
                foreach (var faction2 in factions.Values)
                {
                       if (!faction2.Id.Equals(faction1.Id))
                       {
                           if (allianceRecord.TradeFactionLists.Contains(faction2.Id))
                           {
                               cache.factionsTradePartners[faction1.Id].Add(faction2.Id);
                           }
                           
                           if (faction2.CurrentAlliance.Equals(faction1.CurrentAlliance) && allianceRecord.AllowStrife == false)
                           {
                               cache.factionFriends[faction1.Id].Add(faction2.Id);
                           }
                       }
                }
            }
        }

        /// <summary>
        /// Two stations are neighbours when they share a space object, when their objects are
        /// siblings under one parent or parent and child, or when their root objects'
        /// RootNeighbourIndex values differ by at most 1: indexes 3 and 4 match, 3 and 5 do not. A
        /// station with no space object gets an empty list and is never a candidate.
        /// </summary>
        public static void CacheStationNeighbours(FactionCachedData cache, Stations stations)
        {
            cache.stationNeighbours.Clear();
            foreach (var station1 in stations.Values)
            {
                if (string.IsNullOrEmpty(station1.SpaceObjectId))
                {
                    cache.stationNeighbours.Add(station1.Id, new List<Station>());
                    continue;
                }
                SpaceObjectRecord location = Data.SpaceObjects.GetRecord(station1.SpaceObjectId);
                cache.stationNeighbours.Add(station1.Id, new List<Station>());
                foreach (var station2 in stations.Values)
                {
                    if (station2.Id.Equals(station1.Id) || string.IsNullOrEmpty(station2.SpaceObjectId)) continue;
                    if (station2.SpaceObjectId.Equals(location.Id))
                    {
                        // IndexOf keeps each neighbour listed once.
                        if (cache.stationNeighbours[station1.Id].IndexOf(station2) == -1)
                        {
                            cache.stationNeighbours[station1.Id].Add(station2);
                        }
                        continue;
                    }

                    SpaceObjectRecord targetLocation = Data.SpaceObjects.GetRecord(station2.SpaceObjectId);
                    if ((!string.IsNullOrEmpty(location.ParentId) && location.ParentId.Equals(targetLocation.ParentId)) ||
                        (location.Id.Equals(targetLocation.ParentId) || targetLocation.Id.Equals(location.ParentId)))
                    {
                        if (cache.stationNeighbours[station1.Id].IndexOf(station2) == -1)
                        {
                            cache.stationNeighbours[station1.Id].Add(station2);
                        }

                        continue;
                    }
                    
                    // The root is the object's parent, or the object itself when it has none.
                    string rootId1 = string.IsNullOrEmpty(location.ParentId) ? location.Id : location.ParentId;
                    string rootId2 = string.IsNullOrEmpty(targetLocation.ParentId) ? targetLocation.Id : targetLocation.ParentId;
                    int orderInRoot = Data.SpaceObjects.GetRecord(rootId1).RootNeighbourIndex;
                    int orderInRootTarget = Data.SpaceObjects.GetRecord(rootId2).RootNeighbourIndex;
                    if (Mathf.Abs(orderInRoot - orderInRootTarget) <= 1 &&
                        cache.stationNeighbours[station1.Id].IndexOf(station2) == -1)
                    {
                        cache.stationNeighbours[station1.Id].Add(station2);
                    }
                }
            }
        }

        /// <summary>
        /// Factions that no longer own stations keep their key with an empty list.
        /// </summary>
        public static void CacheStationOwners(FactionCachedData cache, Stations stations)
        {
            foreach (KeyValuePair<string, List<Station>> factionOwners in cache.factionsOwnedStations)
            {
                factionOwners.Value.Clear();
            }
            
            foreach (Station station in stations.Values)
            {
                if (cache.factionsOwnedStations.ContainsKey(station.OwnerFactionId))
                {
                    cache.factionsOwnedStations[station.OwnerFactionId].Add(station);
                    continue;
                }
                
                cache.factionsOwnedStations.Add(station.OwnerFactionId, new List<Station> { station });
            }
        }

        /// <summary>
        /// TryAdd keeps the first mission seen for a station; later ones for the same station are
        /// logged and left out.
        /// </summary>
        public static void CacheStationMissions(FactionCachedData cache, Missions missions)
        {
            cache.stationMissions.Clear();
            foreach (Mission mission in missions.Values)
            {
                if (!cache.stationMissions.TryAdd(mission.StationId, mission))
                {
                    Debug.LogError("Error, station " + mission.StationId + " has multiple missions!");
                }
            }
        }
    }
}
