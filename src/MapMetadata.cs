/*
 * Stores what has been placed on a map: monster and item spawns by id, indexed level entries and
 * exits, and obstacle, light and trigger objects, plus a counter that hands out object ids.
 * Editing calls add, look up and remove entries by cell or by unique id. ShiftContent and
 * RemoveContentOutsideMap keep positions consistent when the map is moved or resized, and Clone
 * builds an independent copy. Serialize and Deserialize share one fixed binary layout, so they
 * must change together. Deserialize assigns new list instances rather than refilling the old ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class MapMetadata : IWrapTypeOnSave
    {
        /// <summary>
        /// Entries and exits are keyed by Index; AddLevelEntry and AddLevelExit replace an existing
        /// index instead of adding a second one.
        /// </summary>
        [Save] private List<IndexAndPositionMetadata> _levelEntries = new();

        [Save] private List<IndexAndPositionMetadata> _levelExits = new();

        /// <summary>
        /// Monsters and items are stored as id plus cell, and nothing here stops several from
        /// sharing a cell.
        /// </summary>
        [Save] private List<IdAndPositionMetadata> _monsters = new();

        [Save] private List<IdAndPositionMetadata> _items = new();

        [Save] private List<MapObjectMetadata> _obstacles = new();
        [Save] private List<MapLightMetadata> _lights = new();
        [Save] private List<MapTriggerMetadata> _triggers = new();
        /// <summary>
        /// Next value returned by GetNextObjIdAndIncreaseCounter; it is serialized and cloned so
        /// the sequence continues after a load or copy instead of restarting.
        /// </summary>
        [Save] private int _objIdEncounter;

        /// <summary>
        /// These properties return the live lists, so callers that add or remove through them
        /// change this metadata directly. A reference taken before Deserialize keeps pointing at
        /// the old list, because Deserialize assigns new ones.
        /// </summary>
        public List<IdAndPositionMetadata> Monsters => _monsters;
        public List<IdAndPositionMetadata> Items => _items;

        /// <summary>
        /// Exposed as IEnumerable rather than List, so membership changes go through the Add and
        /// Remove methods below.
        /// </summary>
        public IEnumerable<MapObjectMetadata> MapObstacles => _obstacles;
        public IEnumerable<MapLightMetadata> MapLights => _lights;
        public IEnumerable<MapTriggerMetadata> MapTriggers => _triggers;

        public List<IndexAndPositionMetadata> LevelExits => _levelExits;
        public List<IndexAndPositionMetadata> LevelEntries => _levelEntries;

        /// <summary>
        /// Clears each list and refills it with newly built entries; obstacles, lights and triggers
        /// become new instances filled through their own Clone, so later edits to one side's
        /// objects do not reach the other. The id counter is copied too, so ids handed out
        /// afterwards continue from the source's value.
        /// </summary>
        public void Clone(MapMetadata mapMetadata)
        {
            _levelEntries.Clear();
            for (var i = 0; i < mapMetadata._levelEntries.Count; i++)
            {
                var v = mapMetadata._levelEntries[i];
                _levelEntries.Add(new IndexAndPositionMetadata(v.Index, v.Position));
            }

            _levelExits.Clear();
            for (var i = 0; i < mapMetadata._levelExits.Count; i++)
            {
                var v = mapMetadata._levelExits[i];
                _levelExits.Add(new IndexAndPositionMetadata(v.Index, v.Position));
            }

            _monsters.Clear();
            for (var i = 0; i < mapMetadata._monsters.Count; i++)
            {
                var v = mapMetadata._monsters[i];
                _monsters.Add(new IdAndPositionMetadata(v.Id, v.Position));
            }

            _items.Clear();
            for (var i = 0; i < mapMetadata._items.Count; i++)
            {
                var v = mapMetadata._items[i];
                _items.Add(new IdAndPositionMetadata(v.Id, v.Position));
            }

            _obstacles.Clear();
            for (var i = 0; i < mapMetadata._obstacles.Count; i++)
            {
                var v = mapMetadata._obstacles[i];
                var m = new MapObjectMetadata();
                m.Clone(v);
                _obstacles.Add(m);
            }

            _lights.Clear();
            for (var i = 0; i < mapMetadata._lights.Count; i++)
            {
                var v = mapMetadata._lights[i];
                var m = new MapLightMetadata();
                m.Clone(v);
                _lights.Add(m);
            }

            _triggers.Clear();
            for (var i = 0; i < mapMetadata._triggers.Count; i++)
            {
                var v = mapMetadata._triggers[i];
                var m = new MapTriggerMetadata();
                m.Clone(v);
                _triggers.Add(m);
            }

            _objIdEncounter = mapMetadata._objIdEncounter;
        }

        public void AddMonster(string id, int x, int y)
        {
            _monsters.Add(new IdAndPositionMetadata(id, new CellPosition(x, y)));
        }

        public void AddItem(string id, int x, int y)
        {
            _items.Add(new IdAndPositionMetadata(id, new CellPosition(x, y)));
        }

        /// <summary>
        /// Replaces an existing exit with the same index in place, keeping its list position, and
        /// appends otherwise. Example: with exit 1 at (2,3), AddLevelExit(1, 5, 6) leaves a single
        /// exit 1 at (5,6).
        /// </summary>
        public void AddLevelExit(int index, int x, int y)
        {
            for (var i = 0; i < _levelExits.Count; i++)
            {
                if (_levelExits[i].Index == index)
                {
                    _levelExits[i] = new IndexAndPositionMetadata(index, new CellPosition(x, y));
                    return;
                }
            }

            _levelExits.Add(new IndexAndPositionMetadata(index, new CellPosition(x, y)));
        }

        /// <summary>
        /// Same replace-or-append rule as AddLevelExit, applied to level entries.
        /// </summary>
        public void AddLevelEntry(int index, int x, int y)
        {
            for (var i = 0; i < _levelEntries.Count; i++)
            {
                if (_levelEntries[i].Index == index)
                {
                    _levelEntries[i] = new IndexAndPositionMetadata(index, new CellPosition(x, y));
                    return;
                }
            }

            _levelEntries.Add(new IndexAndPositionMetadata(index, new CellPosition(x, y)));
        }

        /// <summary>
        /// Checks both lists: the first entry at the cell is removed, then the first exit at the
        /// cell, so a cell holding one of each loses both. Only X and Y are compared.
        /// </summary>
        public void RemoveSpawn(CellPosition position)
        {
            for (var i = 0; i < _levelEntries.Count; i++)
            {
                if (_levelEntries[i].Position.X == position.X && _levelEntries[i].Position.Y == position.Y)
                {
                    _levelEntries.RemoveAt(i);
                    break;
                }
            }

            for (var i = 0; i < _levelExits.Count; i++)
            {
                if (_levelExits[i].Position.X == position.X && _levelExits[i].Position.Y == position.Y)
                {
                    _levelExits.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Reports whether any level entry or exit sits on the cell; monsters, items and objects
        /// are not checked.
        /// </summary>
        public bool IsSpawnOccupied(CellPosition position)
        {
            foreach (var levelEntry in _levelEntries)
            {
                if (levelEntry.Position.X == position.X && levelEntry.Position.Y == position.Y)
                {
                    return true;
                }
            }

            foreach (var levelExit in _levelExits)
            {
                if (levelExit.Position.X == position.X && levelExit.Position.Y == position.Y)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the current counter and then increments it, so on a fresh instance successive
        /// calls return 0, 1, 2 and so on.
        /// </summary>
        public int GetNextObjIdAndIncreaseCounter()
        {
            return _objIdEncounter++;
        }

        /// <summary>
        /// Appends without checking for an existing UniqueId or position; the caller supplies the
        /// UniqueId, and GetNextObjIdAndIncreaseCounter provides increasing values for it.
        /// </summary>
        public void AddObject(MapObjectMetadata obj)
        {
            _obstacles.Add(obj);
        }

        public void AddLight(MapLightMetadata obj)
        {
            _lights.Add(obj);
        }

        public void AddTrigger(MapTriggerMetadata obj)
        {
            _triggers.Add(obj);
        }

        /// <summary>
        /// Linear search that returns the first obstacle with the id, or null when none matches.
        /// The result is the stored instance, so editing it edits this metadata.
        /// </summary>
        public MapObjectMetadata GetObjMetadata(int uniqueId)
        {
            for (var i = 0; i < _obstacles.Count; i++)
            {
                if (_obstacles[i].UniqueId == uniqueId)
                {
                    return _obstacles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetObjMetadata, over lights.
        /// </summary>
        public MapLightMetadata GetLightMetadata(int uniqueId)
        {
            for (var i = 0; i < _lights.Count; i++)
            {
                if (_lights[i].UniqueId == uniqueId)
                {
                    return _lights[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetObjMetadata, over triggers.
        /// </summary>
        public MapTriggerMetadata GetTriggerMetadata(int uniqueId)
        {
            for (var i = 0; i < _triggers.Count; i++)
            {
                if (_triggers[i].UniqueId == uniqueId)
                {
                    return _triggers[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the stored obstacle with this UniqueId; an unknown id leaves the list unchanged.
        /// </summary>
        public void RemoveObject(int uniqueId)
        {
            for (var i = 0; i < _obstacles.Count; i++)
            {
                if (_obstacles[i].UniqueId == uniqueId)
                {
                    _obstacles.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Same removal as RemoveObject, over lights.
        /// </summary>
        public void RemoveLight(int uniqueId)
        {
            for (var i = 0; i < _lights.Count; i++)
            {
                if (_lights[i].UniqueId == uniqueId)
                {
                    _lights.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Same removal as RemoveObject, over triggers.
        /// </summary>
        public void RemoveTrigger(int uniqueId)
        {
            for (var i = 0; i < _triggers.Count; i++)
            {
                if (_triggers[i].UniqueId == uniqueId)
                {
                    _triggers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Moves every placed element by the offset with no bounds check, so a shift can push
        /// content off the grid; RemoveContentOutsideMap can then drop it. Example: offset (2, -1)
        /// moves a monster at (3,4) to (5,3).
        /// </summary>
        public void ShiftContent(int offsetX, int offsetY)
        {
            // Monsters, items, exits and entries are rebuilt as new records in a temporary list
            // and swapped in, keeping their order.
            var list = new List<IdAndPositionMetadata>();
            for (var i = 0; i < _monsters.Count; i++)
            {
                var position = new CellPosition(_monsters[i].Position.X + offsetX, _monsters[i].Position.Y + offsetY);

                list.Add(new IdAndPositionMetadata(_monsters[i].Id, position));
            }

            _monsters.Clear();
            _monsters.AddRange(list);

            var list2 = new List<IdAndPositionMetadata>();
            for (var i = 0; i < _items.Count; i++)
            {
                var position = new CellPosition(_items[i].Position.X + offsetX, _items[i].Position.Y + offsetY);

                list2.Add(new IdAndPositionMetadata(_items[i].Id, position));
            }

            _items.Clear();
            _items.AddRange(list2);

            var list3 = new List<IndexAndPositionMetadata>();
            for (var i = 0; i < _levelExits.Count; i++)
            {
                var position = new CellPosition(_levelExits[i].Position.X + offsetX, _levelExits[i].Position.Y + offsetY);

                list3.Add(new IndexAndPositionMetadata(_levelExits[i].Index, position));
            }

            _levelExits.Clear();
            _levelExits.AddRange(list3);

            var list4 = new List<IndexAndPositionMetadata>();
            for (var i = 0; i < _levelEntries.Count; i++)
            {
                var position = new CellPosition(_levelEntries[i].Position.X + offsetX, _levelEntries[i].Position.Y + offsetY);

                list4.Add(new IndexAndPositionMetadata(_levelEntries[i].Index, position));
            }

            _levelEntries.Clear();
            _levelEntries.AddRange(list4);

            // Obstacles, lights and triggers are reference types whose Pos is assigned in place,
            // so the same instances, including any a caller holds, see the new position.
            for (var i = 0; i < _obstacles.Count; i++)
            {
                _obstacles[i].Pos = new CellPosition(_obstacles[i].Pos.X + offsetX, _obstacles[i].Pos.Y + offsetY);
            }
            
            for (var i = 0; i < _lights.Count; i++)
            {
                _lights[i].Pos = new CellPosition(_lights[i].Pos.X + offsetX, _lights[i].Pos.Y + offsetY);
            }
            
            for (var i = 0; i < _triggers.Count; i++)
            {
                _triggers[i].Pos = new CellPosition(_triggers[i].Pos.X + offsetX, _triggers[i].Pos.Y + offsetY);
            }
        }

        /// <summary>
        /// Drops every element whose position falls outside 0 &lt;= X &lt; width and 0 &lt;= Y &lt;
        /// height. Example with width 10: X = 9 stays, while X = 10 and X = -1 are removed. Each
        /// list is handled the same way: matching indices are gathered in ascending order, then
        /// removed from last to first so earlier removals do not shift the indices still waiting.
        /// </summary>
        public void RemoveContentOutsideMap(int width, int height)
        {
            var idsToRemove = new List<int>();
            for (var i = 0; i < _monsters.Count; i++)
            {
                if (_monsters[i].Position.X >= width ||
                    _monsters[i].Position.Y >= height ||
                    _monsters[i].Position.X < 0 ||
                    _monsters[i].Position.Y < 0)
                {
                    idsToRemove.Add(i);
                }
            }

            for (var i = idsToRemove.Count - 1; i >= 0; i--)
            {
                _monsters.RemoveAt(idsToRemove[i]);
            }

            // Cleared before the next list so indices gathered from monsters are not applied to
            // obstacles.
            idsToRemove.Clear();

            for (var i = 0; i < _obstacles.Count; i++)
            {
                if (_obstacles[i].Pos.X >= width ||
                    _obstacles[i].Pos.Y >= height ||
                    _obstacles[i].Pos.X < 0 ||
                    _obstacles[i].Pos.Y < 0)
                {
                    idsToRemove.Add(i);
                }
            }

            for (var i = idsToRemove.Count - 1; i >= 0; i--)
            {
                _obstacles.RemoveAt(idsToRemove[i]);
            }

            idsToRemove.Clear();
            
            for (var i = 0; i < _lights.Count; i++)
            {
                if (_lights[i].Pos.X >= width ||
                    _lights[i].Pos.Y >= height ||
                    _lights[i].Pos.X < 0 ||
                    _lights[i].Pos.Y < 0)
                {
                    idsToRemove.Add(i);
                }
            }

            for (var i = idsToRemove.Count - 1; i >= 0; i--)
            {
                _lights.RemoveAt(idsToRemove[i]);
            }

            idsToRemove.Clear();
            
            for (var i = 0; i < _triggers.Count; i++)
            {
                if (_triggers[i].Pos.X >= width ||
                    _triggers[i].Pos.Y >= height ||
                    _triggers[i].Pos.X < 0 ||
                    _triggers[i].Pos.Y < 0)
                {
                    idsToRemove.Add(i);
                }
            }

            for (var i = idsToRemove.Count - 1; i >= 0; i--)
            {
                _triggers.RemoveAt(idsToRemove[i]);
            }

            idsToRemove.Clear();
            
            for (var i = 0; i < _items.Count; i++)
            {
                if (_items[i].Position.X >= width ||
                    _items[i].Position.Y >= height ||
                    _items[i].Position.X < 0 ||
                    _items[i].Position.Y < 0)
                {
                    idsToRemove.Add(i);
                }
            }

            for (var i = idsToRemove.Count - 1; i >= 0; i--)
            {
                _items.RemoveAt(idsToRemove[i]);
            }

            idsToRemove.Clear();

            for (var i = 0; i < _levelEntries.Count; i++)
            {
                if (_levelEntries[i].Position.X >= width ||
                    _levelEntries[i].Position.Y >= height ||
                    _levelEntries[i].Position.X < 0 ||
                    _levelEntries[i].Position.Y < 0)
                {
                    idsToRemove.Add(i);
                }
            }

            for (var i = idsToRemove.Count - 1; i >= 0; i--)
            {
                _levelEntries.RemoveAt(idsToRemove[i]);
            }

            idsToRemove.Clear();

            for (var i = 0; i < _levelExits.Count; i++)
            {
                if (_levelExits[i].Position.X >= width ||
                    _levelExits[i].Position.Y >= height ||
                    _levelExits[i].Position.X < 0 ||
                    _levelExits[i].Position.Y < 0)
                {
                    idsToRemove.Add(i);
                }
            }

            for (var i = idsToRemove.Count - 1; i >= 0; i--)
            {
                _levelExits.RemoveAt(idsToRemove[i]);
            }

            idsToRemove.Clear();
        }

        /// <summary>
        /// Removes only the first monster on the cell; any others on the same cell remain.
        /// </summary>
        public void RemoveMonster(int x, int y)
        {
            for (var i = 0; i < _monsters.Count; i++)
            {
                if (_monsters[i].Position.X == x && _monsters[i].Position.Y == y)
                {
                    _monsters.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Unlike RemoveMonster, this removes all items on the cell. Indices are collected in
        /// ascending order and reversed, so removing from the end keeps the remaining indices
        /// valid.
        /// </summary>
        public void RemoveItem(int x, int y)
        {
            var indexesToDelete = new List<int>();
            for (var i = 0; i < _items.Count; i++)
            {
                if (_items[i].Position.X == x && _items[i].Position.Y == y)
                {
                    indexesToDelete.Add(i);
                }
            }

            indexesToDelete.Reverse();
            foreach (var i in indexesToDelete)
            {
                _items.RemoveAt(i);
            }
        }

        /// <summary>
        /// Writes the layout Deserialize reads back: an Int32 id counter, then for each list an
        /// Int16 count followed by its entries. The list order is monsters, items, obstacles,
        /// lights, triggers, exits, entries. Adding or reordering a field means changing both
        /// methods.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {
            stream.Write(_objIdEncounter);
            
            // Counts are stored as Int16, so a list round-trips only with up to 32767 entries.
            var count = (short)_monsters.Count;
            stream.Write(count);
            for (var i = 0; i < _monsters.Count; i++)
            {
                var monster = _monsters[i];
                stream.Write(monster.Id);
                // Monster and item coordinates are stored as single bytes, so only values from 0
                // to 255 round-trip; the cast keeps the low eight bits, turning 300 into 44.
                stream.Write((byte)monster.Position.X);
                stream.Write((byte)monster.Position.Y);
            }

            count = (short)_items.Count;
            stream.Write(count);
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                stream.Write(item.Id);
                stream.Write((byte)item.Position.X);
                stream.Write((byte)item.Position.Y);
            }

            count = (short)_obstacles.Count;
            stream.Write(count);
            for (var i = 0; i < _obstacles.Count; i++)
            {
                // The count written just before tells Deserialize how many objects to read back.
                _obstacles[i].Serialize(stream);
            }

            count = (short)_lights.Count;
            stream.Write(count);
            for (var i = 0; i < _lights.Count; i++)
            {
                _lights[i].Serialize(stream);
            }

            count = (short)_triggers.Count;
            stream.Write(count);
            for (var i = 0; i < _triggers.Count; i++)
            {
                _triggers[i].Serialize(stream);
            }

            count = (short)_levelExits.Count;
            stream.Write(count);
            for (var i = 0; i < _levelExits.Count; i++)
            {
                // Deserialize reads the index and both coordinates back as Int32, so exits and
                // entries keep full-width values rather than the bytes used for monsters and
                // items.
                stream.Write(_levelExits[i].Index);
                stream.Write(_levelExits[i].Position.X);
                stream.Write(_levelExits[i].Position.Y);
            }

            count = (short)_levelEntries.Count;
            stream.Write(count);
            for (var i = 0; i < _levelEntries.Count; i++)
            {
                stream.Write(_levelEntries[i].Index);
                stream.Write(_levelEntries[i].Position.X);
                stream.Write(_levelEntries[i].Position.Y);
            }
        }

        public void Deserialize(BinaryReader stream)
        {
            // Reads fields in exactly the order Serialize writes them. Each list is replaced by a
            // new instance sized to the stored count, so earlier references to the old lists do
            // not see the loaded content.
            _objIdEncounter = stream.ReadInt32();
            
            var count = stream.ReadInt16();
            _monsters = new List<IdAndPositionMetadata>(count);
            for (var i = 0; i < count; i++)
            {
                var id = stream.ReadString();
                // Monster and item coordinates are read as bytes, so they arrive in the range 0 to
                // 255 and widen to the position values.
                var x = stream.ReadByte();
                var y = stream.ReadByte();
                _monsters.Add(new IdAndPositionMetadata(id, new CellPosition(x, y)));
            }

            count = stream.ReadInt16();
            _items = new List<IdAndPositionMetadata>(count);
            for (var i = 0; i < count; i++)
            {
                var id = stream.ReadString();
                var x = stream.ReadByte();
                var y = stream.ReadByte();
                _items.Add(new IdAndPositionMetadata(id, new CellPosition(x, y)));
            }

            count = stream.ReadInt16();
            _obstacles = new List<MapObjectMetadata>(count);
            for (var i = 0; i < count; i++)
            {
                var obj = new MapObjectMetadata();
                // MapObjectMetadata.Deserialize consumes exactly the fields its Serialize wrote,
                // leaving the stream at the next obstacle.
                obj.Deserialize(stream);
                _obstacles.Add(obj);
            }

            count = stream.ReadInt16();
            _lights = new List<MapLightMetadata>(count);
            for (var i = 0; i < count; i++)
            {
                var obj = new MapLightMetadata();
                obj.Deserialize(stream);
                _lights.Add(obj);
            }

            count = stream.ReadInt16();
            _triggers = new List<MapTriggerMetadata>(count);
            for (var i = 0; i < count; i++)
            {
                var obj = new MapTriggerMetadata();
                obj.Deserialize(stream);
                _triggers.Add(obj);
            }

            count = stream.ReadInt16();
            _levelExits = new List<IndexAndPositionMetadata>(count);
            for (var i = 0; i < count; i++)
            {
                // C# evaluates the constructor argument before the object initializer, and
                // initializer members in written order, so the reads consume index, X and Y in the
                // order Serialize wrote them.
                _levelExits.Add(new IndexAndPositionMetadata(stream.ReadInt32(),
                    new CellPosition
                    {
                        X = stream.ReadInt32(),
                        Y = stream.ReadInt32()
                    }));
            }

            count = stream.ReadInt16();
            _levelEntries = new List<IndexAndPositionMetadata>(count);
            for (var i = 0; i < count; i++)
            {
                _levelEntries.Add(new IndexAndPositionMetadata(stream.ReadInt32(),
                    new CellPosition
                    {
                        X = stream.ReadInt32(),
                        Y = stream.ReadInt32()
                    }));
            }
        }
    }
}
