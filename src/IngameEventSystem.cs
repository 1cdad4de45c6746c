/*
 * Picks at most one random in-game event, either for a dungeon raid or for orbit travel. Each
 * method gathers the eligible event records from Data.Events into a weighted list, draws one by
 * weight, and then checks that record's own Chance. The method returns string.Empty when nothing
 * is eligible or the chance roll fails.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
	public static class IngameEventSystem
	{
		public static string RandomizeDungeonEvent(Missions missions, Factions factions, Station station, RaidMetadata raidMetadata)
		{
			// Dungeon events are drawn only for procedural missions, and Defense missions are left
			// out.
			if (raidMetadata.RaidType != RaidType.ProcMission)
			{
				return string.Empty;
			}
			Mission mission = missions.Get(raidMetadata);
			if (mission == null || mission.ProcMissionType == ProceduralMissionType.Defense)
			{
				return string.Empty;
			}
			WeightedList<string> weightedList = new WeightedList<string>();
			foreach (IngameEventRecord ingameEventRecord in Data.Events.Records)
			{
				DungeonEventRecord dungeonEventRecord = ingameEventRecord as DungeonEventRecord;
				// An empty or null station-type or Bramfatura list matches any station or
				// Bramfatura. Events are left out when the mission's victim faction is listed in
				// SkipIfVictims.
				if (dungeonEventRecord != null && (dungeonEventRecord.StationTypes == null || dungeonEventRecord.StationTypes.Count <= 0 || dungeonEventRecord.StationTypes.Contains(station.Record.StationType)) && (dungeonEventRecord.Bramfaturas == null || dungeonEventRecord.Bramfaturas.Count <= 0 || dungeonEventRecord.Bramfaturas.Contains(raidMetadata.BramfaturaId)) && (dungeonEventRecord.SkipIfVictims == null || !dungeonEventRecord.SkipIfVictims.Contains(mission.VictimFactionId)))
				{
					MobSpawnEventRecord mobSpawnEventRecord = ingameEventRecord as MobSpawnEventRecord;
					// Mob spawns whose faction is "VICTIM" or empty skip the lock check; events
					// for a named faction that is locked are left out.
					if (mobSpawnEventRecord != null && mobSpawnEventRecord.FactionId != "VICTIM" && !string.IsNullOrEmpty(mobSpawnEventRecord.FactionId))
					{
						Faction faction = factions.Get(mobSpawnEventRecord.FactionId, true);
						if (faction != null && factions.LockedFactions.Contains(faction.Id))
						{
							continue;
						}
					}
					weightedList.Add(dungeonEventRecord.Id, dungeonEventRecord.Weight);
				}
			}
			string text;
			if (weightedList.TryRandomize(out text))
			{
				IngameEventRecord record = Data.Events.GetRecord(text, true);
				// The roll starts at 0.0001, so a record with Chance 0 never fires and one with
				// Chance 1 always does. With Chance 0.3, the drawn event fires about 30% of the
				// time.
				float num = UnityEngine.Random.Range(0.0001f, 1f);
				if (record.Chance >= num)
				{
					return text;
				}
			}
			return string.Empty;
		}

		public static string RandomizeOrbitEvent(Stations stations, Factions factions, TravelMetadata travelMetadata)
		{
			WeightedList<string> weightedList = new WeightedList<string>();
			foreach (IngameEventRecord ingameEventRecord in Data.Events.Records)
			{
				SpaceEventRecord spaceEventRecord = ingameEventRecord as SpaceEventRecord;
				if (spaceEventRecord != null)
				{
					GiftEventRecord giftEventRecord = ingameEventRecord as GiftEventRecord;
					// A gift event is eligible only when a station at the current space object
					// belongs to the gift's faction and the player's rounded reputation with that
					// faction falls within the event's range.
					if (giftEventRecord != null)
					{
						bool flag = false;
						Faction faction = factions.Get(giftEventRecord.FactionId, true);
						foreach (Station station in stations.Values)
						{
							if (station.SpaceObjectId == travelMetadata.CurrentSpaceObject && station.OwnerFactionId == giftEventRecord.FactionId)
							{
								flag = true;
								break;
							}
						}
						// The station check runs first, so the reputation is looked at only once a
						// matching station has been found.
						if (!flag || !giftEventRecord.ReputationRange.Contains(Mathf.RoundToInt(faction.PlayerReputation)))
						{
							continue;
						}
					}
					weightedList.Add(spaceEventRecord.Id, spaceEventRecord.Weight);
				}
			}
			string text;
			if (weightedList.TryRandomize(out text))
			{
				IngameEventRecord record = Data.Events.GetRecord(text, true);
				float num = UnityEngine.Random.Range(0.0001f, 1f);
				if (record.Chance >= num)
				{
					return text;
				}
			}
			return string.Empty;
		}
	}
}
