/*
 * Monster generation for IronBroom dungeons, which splits the rooms between the CResistance and
 * UnchainedBelt factions. Rooms holding a pre-placed pirate commander or colnode go to that
 * creature's faction, and the remaining rooms are divided by index. Each faction then gets units
 * worth half the location's point budget, spawned in random rooms of its own list. CResistance
 * monsters are finally marked as the beneficiary faction before the base spawn runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("IronBroom", "any")]
    public class IronBroom_MonsterGenerator_any : BaseDungeonScenario
    {
        private const string CIV_RES_UNITS_ID = "IronBroom_CR";
        private const string UNCHAINED_BELT_UNITS_ID = "IronBroom_UB";

        public override void SpawnMonstersOnCreate(DungeonGenerationPlan plan,
            DungeonGenerator dungeonGenerator)
        {
            // Only ExordiumDungeonGenerator exposes the room groups used here; any other generator
            // just logs an error.
            if (dungeonGenerator is not ExordiumDungeonGenerator dungeon)
            {
                Debug.LogError("Cannot spawn mobs for IronBroom!");
                return;
            }

            // The pool starts from group -1 and adds group 2 only when that group exists.
            var rooms = new List<CommonRoom>(dungeon.LevelStructure.RoomsByGroups[-1]);
            if (dungeon.LevelStructure.RoomsByGroups.TryGetValue(2, out var roomsA))
            {
                rooms.AddRange(roomsA);
            }

            List<CommonRoom> civResRooms = new List<CommonRoom>();
            List<CommonRoom> unchainedRooms = new List<CommonRoom>();
            foreach (var creature in _creatures.Monsters)
            {
                string mobClassId = creature.CreatureData.MobClassId;
                switch (mobClassId)
                {
                    case "quest_pirate_commander":
                        // A room holding a key creature leaves the shared pool, so no room ends up
                        // in both lists.
                        var roomByPos = GetRoomByPos(creature.CreatureData.Position, rooms);
                        if (roomByPos != null)
                        {
                            rooms.Remove(roomByPos);
                            unchainedRooms.Add(roomByPos);
                        }

                        // Key creatures are given their faction even when no room contains them.
                        creature.CreatureData.FactionId = FactionIdCodes.UnchainedBelt;
                        break;
                    case "elite_civ_colnode":
                        var roomByPos2 = GetRoomByPos(creature.CreatureData.Position, rooms);
                        if (roomByPos2 != null)
                        {
                            rooms.Remove(roomByPos2);
                            civResRooms.Add(roomByPos2);
                        }

                        creature.CreatureData.FactionId = FactionIdCodes.CResistance;
                        break;
                }
            }

            for (int i = 0; i < rooms.Count; i++)
            {
                var commonRoom = rooms[i];
                // The first indices up to and including Count / 2 go to UnchainedBelt. For
                // example, 5 rooms split 3 to UnchainedBelt and 2 to CResistance, and 4 rooms
                // split 3 to 1.
                if (i > (rooms.Count / 2))
                {
                    civResRooms.Add(commonRoom);
                }
                else
                {
                    unchainedRooms.Add(commonRoom);
                }
            }

            var mission = _missions.Get(_raidMetadata.StationId);
            float monstersPointsLimit =
                mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit;
            var civResFaction = _factions.Get(FactionIdCodes.CResistance);
            // The tech level is the higher of the mission minimum and the faction's current tech
            // level.
            var civResMinTech = Mathf.Max(mission.MinTechLevel, civResFaction.CurrentTechLevel);
            // Each faction receives half the location's point budget.
            var civResUnits = UnitGenerationSystem.GenerateUnitsByPoints(_statistics, _difficulty,
                new List<string> { CIV_RES_UNITS_ID }, civResFaction.Id, monstersPointsLimit * 0.5f,
                civResMinTech);
            for (int i = 0; i < civResUnits.Count; i++)
            {
                // Single-member or leaderless units get group -1; all other units use their list
                // index as the group.
                if (civResUnits[i].GetMembersCount() == 1 || string.IsNullOrEmpty(civResUnits[i].LeaderMobClassId))
                {
                    civResUnits[i].GroupIndex = -1;
                }
                else
                {
                    civResUnits[i].GroupIndex = i;
                }
            }

            foreach (var unit in civResUnits)
            {
                dungeon.SpawnUnitInRandomRoom(civResRooms, unit);
            }

            var unchainedFaction = _factions.Get(FactionIdCodes.UnchainedBelt);
            var unchainedMinTech = Mathf.Max(mission.MinTechLevel, unchainedFaction.CurrentTechLevel);
            var unchainedUnits = UnitGenerationSystem.GenerateUnitsByPoints(_statistics, _difficulty,
                new List<string> { UNCHAINED_BELT_UNITS_ID }, unchainedFaction.Id, monstersPointsLimit * 0.5f,
                unchainedMinTech);
            for (int i = 0; i < unchainedUnits.Count; i++)
            {
                if (unchainedUnits[i].GetMembersCount() == 1 || string.IsNullOrEmpty(unchainedUnits[i].LeaderMobClassId))
                {
                    unchainedUnits[i].GroupIndex = -1;
                }
                else
                {
                    // Offset by the CResistance unit count so that group indices of the two
                    // factions do not collide. For example, with 3 CResistance units, the second
                    // UnchainedBelt unit gets group 4.
                    unchainedUnits[i].GroupIndex = i + civResUnits.Count;
                }
            }

            foreach (var unit in unchainedUnits)
            {
                dungeon.SpawnUnitInRandomRoom(unchainedRooms, unit);
            }

            // Runs after both spawns, so pre-placed colnodes and the newly generated CResistance
            // units are all marked.
            foreach (var creature in _creatures.Monsters)
            {
                if (creature.CreatureData.FactionId == FactionIdCodes.CResistance)
                {
                    creature.CreatureData.CreatureAlliance = CreatureAlliance.BeneficiaryFaction;
                }
            }

            // The base spawn runs last, after the faction rooms are filled.
            base.SpawnMonstersOnCreate(plan, dungeonGenerator);
        }

        private CommonRoom GetRoomByPos(CellPosition cellPosition, List<CommonRoom> rooms)
        {
            foreach (var room in rooms)
            {
                // Corner bounds are inclusive, and the first room containing the cell wins; null
                // means no room in the list contains it.
                if (cellPosition.X >= room.LeftLowerCorner.X && cellPosition.X <= room.RightUpperCorner.X &&
                    cellPosition.Y >= room.LeftLowerCorner.Y && cellPosition.Y <= room.RightUpperCorner.Y)
                {
                    return room;
                }
            }

            return null;
        }
    }
}
