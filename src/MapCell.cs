/*
 * Models one tile of the map grid: its surface type, special flag, two tile layers, liquid decals,
 * hazards and links to neighbouring wall and door cells. Pathfinding state lives in the
 * PassConditionMask bit set. The Type and specialFlag setters, the boolean flag properties and the
 * hazard methods all write into it, and IsPassable tests a caller's tolerance mask against it.
 * Corridor detection asks the MapGrid for the four orthogonal neighbours, and
 * CalculateCorridorOnPassableChange re-evaluates them after a passability change. Cells are stored
 * either in a compact binary form or as a space-separated text value, each with its own field
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using SimpleJSON;

namespace MELLAFEN
{
    public class MapCell : IPathNode, IHighlighted, IManualSave, IManualLoad
    {
        //ugly hack because MapGrid is pretty much static and I don't feel like passing a new reference in here.
        public static Func<int, int, int, int, bool> FenceCheck;

        /// <summary>
        /// Sentinel tile index meaning no tile. Both tile layers and the liquid decal layer start
        /// at this value, and GetTileIndex and GetTilesetId return it for layers they do not
        /// handle.
        /// </summary>
        public const byte ZERO_TILE = 255;
        public const byte DEFAULT_ENVIRONMENT = 0;

        /// <summary>
        /// Grid coordinates are stored as bytes, so a cell can only address 0 to 255 on each axis;
        /// Position widens them into a CellPosition.
        /// </summary>
        public byte X;
        public byte Y;

        private MapCellType _type = MapCellType.None;

        public byte environmentIndex;

        /// <summary>
        /// Kept outside PassConditionMask, so it has no effect on IsPassable.
        /// </summary>
        public bool isObjBlockSight; // Prevents targeting an area (like grenades) among other things...
        /// <summary>
        /// Gates UpdateHazardsVisibility: while this is false, VisibleHazardMap is not refreshed
        /// from the real hazard map.
        /// </summary>
        public bool isSeen;

        private MapCellSpecialFlag _specialFlag;

        public MapCell LinkedWall;
        public MapCell LinkedWallLeft;
        public MapCell LinkedWallRight;
        public MapCell LinkedDoorUpCell;
        public MapCell LinkedDoorDownCell;
        public MapCell LinkedDoorLeftCell;
        public MapCell LinkedDoorRightCell;

        /// <summary>
        /// LiquidType only travels in the binary form while LiquidLevel is above zero.
        /// </summary>
        public LiquidType LiquidType = LiquidType.Red;
        public byte LiquidLevel;
        public byte LiquidDecalsTileId = ZERO_TILE;
        public float LiquidVisualDelayedTo = 0;

        /// <summary>
        /// Bit set of obstacles on this cell, read by pathfinding through IPathNode and tested by
        /// IsPassable. Most properties below read or write a single bit of it, so setting one of
        /// them changes this field.
        /// </summary>
        public ObstacleType PassConditionMask;

        public bool ReachableCellFlag = true;

        public short health = NO_HEALTH; // for destructable cells.

        public const short NO_HEALTH = -32768; //sbyte.MinValue*256 (fast check is mask is maskedObj, we don't check against NO_HEALTH at all)

        /// <summary>
        /// Built on each access by OR-ing every ObstacleType value found through reflection, so it
        /// covers any member added to the enum.
        /// </summary>
        public static ObstacleType AllObstacles
        {
            get
            {
                var res = ObstacleType.None;
                var values = Enum.GetValues(typeof(ObstacleType));
                foreach (ObstacleType value in values)
                {
                    res |= value;
                }

                return res;
            }
        }
        /// <summary>
        /// Same Toxic and Fire pair that IsDangerous tests.
        /// </summary>
        public static ObstacleType HazardousObstacles => ObstacleType.Toxic | ObstacleType.Fire;

        /// <summary>
        /// Setting the type recomputes the Wall and Deep bits of PassConditionMask; every other bit
        /// is left as it was.
        /// </summary>
        public MapCellType Type
        {
            get => _type;
            set
            {
                _type = value;
                CalculatePassConditionMask();
            }
        }

        /// <summary>
        /// Stored inverted as the Unexplored bit, so a cell counts as explored when that bit is
        /// clear. The constructor sets the bit, so new cells start unexplored.
        /// </summary>
        public bool IsExplored
        {
            get => (PassConditionMask & ObstacleType.Unexplored) == 0;
            set
            {
                if (value)
                {
                    PassConditionMask &= ~ObstacleType.Unexplored;
                }
                else
                {
                    PassConditionMask |= ObstacleType.Unexplored;
                }
            }
        }

        public bool IsObjBlockPass
        {
            get => (PassConditionMask & ObstacleType.Obj) != 0;
            set
            {
                if (value)
                {
                    PassConditionMask |= ObstacleType.Obj;
                }
                else
                {
                    PassConditionMask &= ~ObstacleType.Obj;
                }
            }
        }

        public bool IsMonsterBlockPass
        {
            get => (PassConditionMask & ObstacleType.Monster) != 0;
            set
            {
                if (value)
                {
                    PassConditionMask |= ObstacleType.Monster;
                }
                else
                {
                    PassConditionMask &= ~ObstacleType.Monster;
                }
            }
        }

        public bool IsPlayerAllyBlockPass
        {
            get => (PassConditionMask & ObstacleType.PlayerAlly) != 0;
            set
            {
                if (value)
                {
                    PassConditionMask |= ObstacleType.PlayerAlly;
                }
                else
                {
                    PassConditionMask &= ~ObstacleType.PlayerAlly;
                }
            }
        }

        public bool HasLandMine
        {
            get => (PassConditionMask & ObstacleType.Mine) != 0;
            set
            {
                if (value)
                {
                    PassConditionMask |= ObstacleType.Mine;
                }
                else
                {
                    PassConditionMask &= ~ObstacleType.Mine;
                }
            }
        }

        /// <summary>
        /// Writable only from inside the class; CalculateIsOneWideCorridor is what keeps this bit
        /// current.
        /// </summary>
        public bool IsOneWideCorridor
        {
            get => (PassConditionMask & ObstacleType.OneWayCorridor) != 0;
            private set
            {
                if (value)
                {
                    PassConditionMask |= ObstacleType.OneWayCorridor;
                }
                else
                {
                    PassConditionMask &= ~ObstacleType.OneWayCorridor;
                }
            }
        }

        public bool IsBlockedDoor
        {
            get => (PassConditionMask & ObstacleType.BlockedDoor) != 0;
            set
            {
                if (value)
                {
                    PassConditionMask |= ObstacleType.BlockedDoor;
                }
                else
                {
                    PassConditionMask &= ~ObstacleType.BlockedDoor;
                }
            }
        }

        public bool HasPlayer
        {
            get => (PassConditionMask & ObstacleType.Player) != 0;
            set
            {
                if (value)
                {
                    PassConditionMask |= ObstacleType.Player;
                }
                else
                {
                    PassConditionMask &= ~ObstacleType.Player;
                }
            }
        }

        /// <summary>
        /// True if any bit of type is set, not all of them. For example, with Fire | Toxic, a cell
        /// that has only fire returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool HasFlag(ObstacleType type)
        {
            return (PassConditionMask & type) != 0;
        }

        /// <summary>
        /// Sets or clears every bit in type at once, so clearing a combined mask removes all of its
        /// bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetFlag(ObstacleType type, bool value)
        {
            if (value)
            {
                PassConditionMask |= type;
            }
            else
            {
                // ReSharper disable once PossiblyMistakenUseOfFlagsEnum
                PassConditionMask &= ~type;
            }
        }

        /// <summary>
        /// Setting the flag also reruns CalculatePassConditionMask. That method reads only Type, so
        /// doors and stairs set no obstacle bits by themselves.
        /// </summary>
        public MapCellSpecialFlag specialFlag
        {
            get => _specialFlag;
            set
            {
                _specialFlag = value;
                CalculatePassConditionMask();
            }
        }

        public CellPosition Position => new CellPosition(X, Y);

        public bool IsLowGroundLadder
        {
            get
            {
                return specialFlag == MapCellSpecialFlag.StairsDown ||
                       specialFlag == MapCellSpecialFlag.StairsUp ||
                       specialFlag == MapCellSpecialFlag.StairsLeft ||
                       specialFlag == MapCellSpecialFlag.StairsRight;
            }
        }

        /// <summary>
        /// Counts plain floor, low ground, opened doors, door remains and the four stair flags as
        /// walkable. Unlike IsFloorSurfaceType, it leaves out Deep.
        /// </summary>
        public bool IsFloor
        {
            get
            {
                return Type == MapCellType.Floor || Type == MapCellType.LowGround ||
                       specialFlag == MapCellSpecialFlag.OpenedDoor ||
                       specialFlag == MapCellSpecialFlag.DoorRemains ||
                       IsLowGroundLadder;
            }
        }

        /// <summary>
        /// Opened doors and door remains are excluded here and counted as floor instead.
        /// </summary>
        public bool IsDoor =>
            specialFlag == MapCellSpecialFlag.BlockedDoor ||
            specialFlag == MapCellSpecialFlag.ClosedDoor ||
            specialFlag == MapCellSpecialFlag.ShatteredDoor;

        public bool IsFloorSurfaceType
        {
            get
            {
                return Type == MapCellType.Floor || Type == MapCellType.Deep || Type == MapCellType.LowGround ||
                       specialFlag == MapCellSpecialFlag.OpenedDoor ||
                       specialFlag == MapCellSpecialFlag.DoorRemains ||
                       IsLowGroundLadder;
            }
        }

        public bool IsWallSurfaceType => Type == MapCellType.Wall ||
                                         Type == MapCellType.FacadeWall;

        public bool IsShadowFree => Type == MapCellType.Floor ||
                                            Type == MapCellType.Deep ||
                                            Type == MapCellType.LowGround;

        private short _tile1TilesetIndex = 0;
        private short _tile2TilesetIndex = 0;

        public short Tile1TilesetIndex => _tile1TilesetIndex;

        private byte _tile1TileIndex = ZERO_TILE;
        public byte Tile1TileIndex => _tile1TileIndex;
        public short Tile2TilesetIndex => _tile2TilesetIndex;
        private byte _tile2TileIndex = ZERO_TILE;
        public byte Tile2TileIndex => _tile2TileIndex;

        public IReadOnlyList<bool> HazardMap => _hazardMap;
        /// <summary>
        /// Both hazard arrays have one slot per HazardType value. AddHazard and RemoveHazard index
        /// them by each value's integer, so those integers must lie below that count.
        /// </summary>
        public bool[] VisibleHazardMap { get; private set; } = new bool[Enum.GetValues(typeof(HazardType)).Length];
        bool[] _hazardMap = new bool[Enum.GetValues(typeof(HazardType)).Length];

        public MapCell()
        {
            IsExplored = false;
        }

        /// <summary>
        /// Derives the Wall bit from IsWallSurfaceType (Wall or FacadeWall) and the Deep bit from
        /// Type == Deep. Each bit is set or cleared, so a type change in either direction shows up
        /// in the mask.
        /// </summary>
        private void CalculatePassConditionMask()
        {
            if (IsWallSurfaceType)
            {
                PassConditionMask |= ObstacleType.Wall;
            }
            else
            {
                PassConditionMask &= ~ObstacleType.Wall;
            }

            if (Type == MapCellType.Deep)
            {
                PassConditionMask |= ObstacleType.Deep;
            }
            else
            {
                PassConditionMask &= ~ObstacleType.Deep;
            }
        }

        public bool IsDangerous()
        {
            var dangerObstacles = ObstacleType.Toxic | ObstacleType.Fire;
            return (PassConditionMask & dangerObstacles) != 0;
        }

        /// <summary>
        /// passMask lists the obstacles the caller can cross, and the cell is passable only when
        /// every bit set in PassConditionMask also appears in passMask. Example: for a cell with
        /// Wall | Fire, passMask Fire leaves Wall after masking, so the result is false; passMask
        /// Wall | Fire gives true.
        /// </summary>
        public bool IsPassable(ObstacleType passMask)
        {
            return ((int)PassConditionMask & ~(int)passMask) == 0;
        }

        /// <summary>
        /// Every cell reports the same zero weight to the pathfinder, and the explicit IPathNode
        /// member exposes the enum bits as an int.
        /// </summary>
        public float Weight => 0f;
        int IPathNode.PassConditionMask => (int)PassConditionMask;

        /// <summary>
        /// Layers 1 and 2 are the two tile layers. Any other layer, including the liquid decal
        /// layer 4, reads back as ZERO_TILE.
        /// </summary>
        public byte GetTileIndex(int layer = 1)
        {
            switch (layer)
            {
                case 1:
                    return _tile1TileIndex;

                case 2:
                    return _tile2TileIndex;

                default:
                    return ZERO_TILE;
            }
        }

        /// <summary>
        /// Layer 4 writes the liquid decal tile. Layer numbers other than 1, 2 and 4 change
        /// nothing.
        /// </summary>
        public void SetTileIndex(int layer, byte tileIndex)
        {
            switch (layer)
            {
                case 1:
                    _tile1TileIndex = tileIndex;
                    break;

                case 2:
                    _tile2TileIndex = tileIndex;
                    break;

                case 4:
                    LiquidDecalsTileId = tileIndex;
                    break;
            }
        }

        /// <summary>
        /// Unhandled layers return ZERO_TILE widened to short, which is 255, rather than the
        /// default tileset index 0.
        /// </summary>
        public short GetTilesetId(int layer = 1)
        {
            switch (layer)
            {
                case 1:
                    return _tile1TilesetIndex;

                case 2:
                    return _tile2TilesetIndex;

                default:
                    return ZERO_TILE;
            }
        }

        public void SetTilesetId(int layer, short tilesetId)
        {
            switch (layer)
            {
                case 1:
                    _tile1TilesetIndex = tilesetId;
                    break;

                case 2:
                    _tile2TilesetIndex = tilesetId;
                    break;
            }
        }

        /// <summary>
        /// Copies the hidden hazard state into a new array only while the cell is seen. An unseen
        /// cell keeps showing the hazards from its last refresh, and code that held the old array
        /// no longer sees updates.
        /// </summary>
        public void UpdateHazardsVisibility()
        {
            if (!isSeen) return;

            VisibleHazardMap = new bool[_hazardMap.Length];
            for (int i = 0; i < _hazardMap.Length; i++)
            {
                VisibleHazardMap[i] = _hazardMap[i];
            }
        }

        /// <summary>
        /// Builds an array with one slot per HazardType and copies only the first min(lengths)
        /// entries. With a 2-element input and a 3-value enum the last slot stays false; a longer
        /// input has its extra entries ignored.
        /// </summary>
        public void SetVisibleHazardMap(bool[] hazards)
        {
            VisibleHazardMap = new bool[Enum.GetValues(typeof(HazardType)).Length];

            for (int i = 0; i < UnityEngine.Mathf.Min(VisibleHazardMap.Length, hazards.Length); i++)
            {
                VisibleHazardMap[i] = hazards[i];
            }
        }

        /// <summary>
        /// Resets the cell for reuse. Assigning Type reruns the mask calculation, and IsExplored =
        /// false sets the Unexplored bit again, as the constructor does.
        /// </summary>
        public void Clear()
        {
            X = Y = 0;
            Type = MapCellType.None;
            environmentIndex = DEFAULT_ENVIRONMENT;
            ClearDecals();
            IsExplored = isSeen = false;
            LinkedWall = LinkedWallLeft = LinkedWallRight = null;
            isObjBlockSight = false;
            IsObjBlockPass = false;

            _tile1TilesetIndex = 0;
            _tile1TileIndex = ZERO_TILE;
            _tile2TilesetIndex = 0;
            _tile2TileIndex = ZERO_TILE;
        }

        /// <summary>
        /// Resets the liquid only: the decal tile goes back to ZERO_TILE, the level to 0 and the
        /// type to the default Red.
        /// </summary>
        public void ClearDecals()
        {
            LiquidDecalsTileId = ZERO_TILE;
            LiquidType = LiquidType.Red;
            LiquidLevel = 0;
        }

        /// <summary>
        /// Copies from source into this cell. Links, hazards and isSeen are not copied.
        /// </summary>
        public void Clone(MapCell source)
        {
            // Type is copied through its setter, which rewrites the Wall and Deep bits. The Obj
            // and Unexplored bits are copied next, and any other PassConditionMask bits keep this
            // cell's values.
            X = source.X;
            Y = source.Y;
            Type = source.Type;
            environmentIndex = source.environmentIndex;
            health = source.health;
            LiquidDecalsTileId = source.LiquidDecalsTileId;
            LiquidType = source.LiquidType;
            LiquidLevel = source.LiquidLevel;
            IsObjBlockPass = source.IsObjBlockPass;
            isObjBlockSight = source.isObjBlockSight;
            IsExplored = source.IsExplored;
            specialFlag = source.specialFlag;

            _tile1TilesetIndex = source._tile1TilesetIndex;
            _tile1TileIndex = source._tile1TileIndex;
            _tile2TilesetIndex = source._tile2TilesetIndex;
            _tile2TileIndex = source._tile2TileIndex;
        }

        /// <summary>
        /// Records the hazard in the hidden map. Fire and Toxic also set the matching obstacle bit
        /// so IsPassable and IsDangerous see them; other hazard kinds change only the map.
        /// VisibleHazardMap stays as it is until UpdateHazardsVisibility runs.
        /// </summary>
        public void AddHazard(HazardType hazard)
        {
            _hazardMap[(int)hazard] = true;

            switch (hazard)
            {
                case HazardType.Fire:
                    PassConditionMask |= ObstacleType.Fire;
                    break;
                case HazardType.Toxic:
                    PassConditionMask |= ObstacleType.Toxic;
                    break;
            }
        }

        /// <summary>
        /// Mirror of AddHazard for both the map entry and the Fire or Toxic bit.
        /// </summary>
        public void RemoveHazard(HazardType hazard)
        {
            _hazardMap[(int)hazard] = false;

            switch (hazard)
            {
                case HazardType.Fire:
                    PassConditionMask &= ~ObstacleType.Fire;
                    break;
                case HazardType.Toxic:
                    PassConditionMask &= ~ObstacleType.Toxic;
                    break;
            }
        }

        /// <summary>
        /// Clears every hidden hazard entry and both hazard obstacle bits.
        /// </summary>
        public void ClearHazards()
        {
            for (int i = 0; i < _hazardMap.Length; i++)
            {
                _hazardMap[i] = false;
            }

            PassConditionMask &= ~ObstacleType.Fire;
            PassConditionMask &= ~ObstacleType.Toxic;
        }

        /// <summary>
        /// Binary layout: a type byte, an explored bool, an environment byte, health as int16, a
        /// decal byte and a level byte. A liquid type byte follows only when the level is above
        /// zero, then two pairs of int16 tileset and byte tile. Deserialize must read the same
        /// order; specialFlag, hazards and links are not written.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {
            stream.Write((byte)Type);
            stream.Write(IsExplored);
            stream.Write(environmentIndex);
            stream.Write(health);
            stream.Write(LiquidDecalsTileId);
            stream.Write(LiquidLevel);
            if (LiquidLevel > 0)
            {
                stream.Write((byte)LiquidType);
            }

            stream.Write(_tile1TilesetIndex);
            stream.Write(_tile1TileIndex);
            stream.Write(_tile2TilesetIndex);
            stream.Write(_tile2TileIndex);
        }

        /// <summary>
        /// The liquid type byte exists only for a non-zero level, so a zero level leaves LiquidType
        /// at whatever this instance held before. Type goes through its setter so the Wall and Deep
        /// bits follow the loaded type.
        /// </summary>
        public void Deserialize(BinaryReader stream)
        {
            Type = (MapCellType)stream.ReadByte();
            IsExplored = stream.ReadBoolean();
            environmentIndex = stream.ReadByte();
            health = stream.ReadInt16();
            LiquidDecalsTileId = stream.ReadByte();
            LiquidLevel = stream.ReadByte();
            if (LiquidLevel > 0)
            {
                LiquidType = (LiquidType)stream.ReadByte();
            }

            _tile1TilesetIndex = stream.ReadInt16();
            _tile1TileIndex = stream.ReadByte();
            _tile2TilesetIndex = stream.ReadInt16();
            _tile2TileIndex = stream.ReadByte();
        }

        /// <summary>
        /// A neighbour counts as blocking when GetCell returns null or when it carries a Wall, Deep
        /// or Obj bit, since objectsObstacles tolerates every other obstacle. Because &amp;&amp;
        /// binds tighter than ||, the cell is a corridor when both vertical neighbours block or
        /// both horizontal ones do. For example, walls above and below with open floor on both
        /// sides gives true.
        /// </summary>
        public bool CalculateIsOneWideCorridor(MapGrid mapGrid)
        {
            var objectsObstacles = AllObstacles & 
                                   ~ObstacleType.Wall &
                                   ~ObstacleType.Deep &
                                   ~ObstacleType.Obj;
            var upCell = mapGrid.GetCell(new CellPosition(Position.X, Position.Y + 1));
            var downCell = mapGrid.GetCell(new CellPosition(Position.X, Position.Y - 1));
            var leftCell = mapGrid.GetCell(new CellPosition(Position.X + 1, Position.Y));
            var rightCell = mapGrid.GetCell(new CellPosition(Position.X - 1, Position.Y));
            
            IsOneWideCorridor = (upCell == null || !upCell.IsPassable(objectsObstacles)) &&
                                (downCell == null || !downCell.IsPassable(objectsObstacles)) ||
                                (leftCell == null || !leftCell.IsPassable(objectsObstacles)) &&
                                (rightCell == null || !rightCell.IsPassable(objectsObstacles));
            return IsOneWideCorridor;
        }

        /// <summary>
        /// A cell's corridor status depends on its neighbours' passability. After this cell
        /// changes, it and its four orthogonal neighbours are all recomputed; null neighbours are
        /// skipped.
        /// </summary>
        public void CalculateCorridorOnPassableChange(MapGrid mapGrid)
        {
            CalculateIsOneWideCorridor(mapGrid);
            var sides = new List<MapCell>
            {
                mapGrid.GetCell(new CellPosition(Position.X, Position.Y + 1)),
                mapGrid.GetCell(new CellPosition(Position.X, Position.Y - 1)),
                mapGrid.GetCell(new CellPosition(Position.X + 1, Position.Y)),
                mapGrid.GetCell(new CellPosition(Position.X - 1, Position.Y)),
            };
            foreach (var mapCell in sides)
            {
                mapCell?.CalculateIsOneWideCorridor(mapGrid);
            }
        }


        public void Highlight(bool val, bool isDestroyable)
        {
        }

        /// <summary>
        /// Text form: eleven space-separated fields with enums written by name. Unlike the binary
        /// form, LiquidType is always present and each tile index comes before its tileset index.
        /// OnManualLoad reads the fields back in this exact order.
        /// </summary>
        public JSONNode OnManualSave()
        {
            return new JSONString($"{Type} {IsExplored} {environmentIndex} {health} {LiquidDecalsTileId} " +
                                  $"{LiquidLevel} {LiquidType} " +
                                  $"{_tile1TileIndex} {_tile1TilesetIndex} " +
                                  $"{_tile2TileIndex} {_tile2TilesetIndex}");
        }

        /// <summary>
        /// Fields are read by a running index in the order OnManualSave writes them. Enum.Parse
        /// throws on an unknown name, and a value with fewer than eleven parts throws on the
        /// missing index.
        /// </summary>
        public void OnManualLoad(JSONNode node)
        {
            var parts = node.Value.Split(' ');
            var i = 0;
            Type = Enum.Parse<MapCellType>(parts[i++]);
            IsExplored = ParseHelper.ParseBool(parts[i++]);
            environmentIndex = ParseHelper.ParseByte(parts[i++]);
            health = ParseHelper.ParseShort(parts[i++]);
            LiquidDecalsTileId = ParseHelper.ParseByte(parts[i++]);
            LiquidLevel = ParseHelper.ParseByte(parts[i++]);
            LiquidType = Enum.Parse<LiquidType>(parts[i++]);
            _tile1TileIndex = ParseHelper.ParseByte(parts[i++]);
            _tile1TilesetIndex = ParseHelper.ParseShort(parts[i++]);
            _tile2TileIndex = ParseHelper.ParseByte(parts[i++]);
            _tile2TilesetIndex = ParseHelper.ParseShort(parts[i++]);
        }
    }
}
