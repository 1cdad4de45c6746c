/*
 * Holds the settings and results of a level layout: switches and chance values for corridors,
 * passes, doors and subrooms, rooms grouped by a short group id, and lists of corridors, crossroad
 * cells and door cells. TotalRoomsToInsertCount sums the room lists in RoomsByGroups, and
 * CurrentInsertedRoomsCount sums those in InsertedRoomsByGroups. InsertRoom, GetRooms and
 * HasInsertedRoom work only on the inserted map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Serializable]
    public class LevelStructure
    {
        public bool UseCorridors;
        public bool UseWidePasses;

        public bool NoDoors;

        public bool UseAdditionalDoors;
        public float AdditionalDoorsChance = 20f;

        public bool UseLongPasses;
        public float LongPassesChance;

        public bool UseShortPasses;
        public float ShortPassesChance = 10f;

        public int SubroomsChance = 45;

        public Dictionary<short, List<CommonRoom>> InsertedRoomsByGroups = new();
        public Dictionary<short, List<CommonRoom>> RoomsByGroups = new();
        public Dictionary<short, int> FreeSpaceByGroups = new();
        /// <summary>
        /// Returns the backing list itself, so callers that add or remove corridors change this
        /// structure directly.
        /// </summary>
        public List<Corridor> Corridors => _corridors;


        public List<CellPosition> CorridorCrossroads { get; set; }
        public List<CellPosition> DoorCells { get; set; }

        private List<Corridor> _corridors = new();

        public LevelStructure()
        {
            // The capacity of 20 only pre-sizes the list and does not limit how many door cells it
            // can hold.
            DoorCells = new List<CellPosition>(20);
            CorridorCrossroads = new List<CellPosition>();
        }

        public int TotalRoomsToInsertCount
        {
            get
            {
                int count = 0;

                foreach (KeyValuePair<short, List<CommonRoom>> roomsByGroup in RoomsByGroups)
                {
                    count += roomsByGroup.Value.Count;
                }

                return count;
            }
        }

        public int CurrentInsertedRoomsCount
        {
            get
            {
                int count = 0;

                foreach (KeyValuePair<short, List<CommonRoom>> roomsByGroup in InsertedRoomsByGroups)
                {
                    count += roomsByGroup.Value.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// The group's list is created on its first insert, so a group key appears only after at
        /// least one room has been inserted for it, which is what HasInsertedRoom checks.
        /// </summary>
        public void InsertRoom(CommonRoom room, short groupId)
        {
            if (InsertedRoomsByGroups.TryGetValue(groupId, out List<CommonRoom> rooms))
            {
                rooms.Add(room);
            }
            else
            {
                InsertedRoomsByGroups.Add(groupId, new List<CommonRoom> { room });
            }
        }

        public List<CommonRoom> GetRooms(short groupId)
        {
            if (InsertedRoomsByGroups.TryGetValue(groupId, out List<CommonRoom> rooms))
            {
                return rooms;
            }

            // Returns null, not an empty list, for a group with no inserted rooms, so callers must
            // check for null or call HasInsertedRoom first.
            return null;
        }

        public bool HasInsertedRoom(short groupId)
        {
            return InsertedRoomsByGroups.ContainsKey(groupId);
        }
    }
}
