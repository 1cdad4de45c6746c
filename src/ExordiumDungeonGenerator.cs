/*
 * Builds a procedural dungeon on the inherited canvas and then fills it with monsters and items.
 * Generate turns plan rules into room presets queued by group id in a LevelStructure. It then
 * either carves preset corridors and hangs rooms off them, or places a starter room and chains
 * each group off the previous one. Every placement goes through GenerateRoom and TryConnectRoom,
 * which test a fit on a snapshot of the canvas before writing the room and carving a door or wide
 * pass; extra doors, passes, border fills and per-group free-space totals follow. Spawning reads
 * per-room caches of usable cells, which SpawnMonsters and ExecuteAsStaticLocation fill through
 * FillAvailableCells and which DeleteAvailableCell shrinks as monsters and items are placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public class ExordiumDungeonGenerator : DungeonGenerator
    {
        /// <summary>
        /// Group id for ordinary rooms. RoomsGroup rules queue here, additional rooms end up here,
        /// the starter room falls back to it when no 200 or 100 group is queued, and room spawning
        /// of monsters and items draws from it. SpawnMonsters also reuses the value as the
        /// ungrouped GroupIndex for units.
        /// </summary>
        public const short NoneGroupId = -1;
        /// <summary>
        /// Group id for corridors. ExecuteCorridors registers each corridor under it both as queued
        /// and as already inserted. BuildCorridorRooms skips it, so corridors are never placed
        /// through GenerateRoom.
        /// </summary>
        public const short CorridorsGroupId = -4;
        /// <summary>
        /// Group id for AdditionalRooms. In the vertebra path these rooms are built straight into
        /// NoneGroupId; in the corridor path they are inserted under this key, and Generate later
        /// merges them into NoneGroupId.
        /// </summary>
        public const short AdditionalGroupId = 2;

        /// <summary>
        /// Lift groups are 100 plus the lift index, so this key holds the second lift.
        /// BuildCorridorRooms processes it last, and BuildRoomsFromCorridors hangs its rooms off
        /// inserted NoneGroupId rooms whenever any exist, never off a freshly picked corridor.
        /// </summary>
        public const short SubElevatorsGroup = 101;

        /// <summary>
        /// Per-run layout state, replaced by Generate and by ExecuteAsStaticLocation; the
        /// placement, door and spawn methods read or update it.
        /// </summary>
        private LevelStructure _levelStructure;

        /// <summary>
        /// Adds random extra connections after layout. A door candidate is taken when
        /// Random.Range(1, 101), an integer 1..100, is at most additionalDoorsPercent, so 0 adds
        /// none and 100 adds all. A pass is kept when Random.Range(0, 100), which gives 0..99, is
        /// below its percent: with 30, rolls 0..29 keep it, a 30% chance.
        /// </summary>
        protected void SeekAdditionalDoors(float additionalDoorsPercent, float smallPassesPercent, float longPassesPercent)
        {
            _doorSeeker.SeekDoors();

            var horDoors = _doorSeeker.HorizontalDoors;
            for (var i = 0; i < horDoors.Count; i++)
            {
                CellPosition cell = horDoors[i];
                if (Random.Range(1, 101) <= additionalDoorsPercent)
                {
                    // A door from the horizontal list takes a single cell: it is set to 3, drawn
                    // as surface, given a door unless NoDoors is set, and recorded in DoorCells so
                    // CanPlaceDoorAt rejects later doors on that cell.
                    Canvas[cell.X, cell.Y] = 3;
                    DrawSurface(cell.X, cell.Y);
                    if (_levelStructure.NoDoors == false)
                    {
                        DrawDoor(VD(0), cell);
                    }

                    _levelStructure.DoorCells.Add(new CellPosition(cell.X, cell.Y));
                }
            }

            var verDoors = _doorSeeker.VerticalDoors;
            for (var i = 0; i < verDoors.Count; i++)
            {
                CellPosition cell = verDoors[i];
                if (Random.Range(1, 101) <= additionalDoorsPercent)
                {
                    // A door from the vertical list spans the candidate cell and the one below it
                    // (Y - 1). Both cells become 3 and both are recorded, and the door graphic is
                    // anchored on the lower cell.
                    Canvas[cell.X, cell.Y] = 3;
                    Canvas[cell.X, cell.Y - 1] = 3;

                    DrawSurface(cell.X, cell.Y);
                    DrawSurface(cell.X, cell.Y - 1);

                    if (_levelStructure.NoDoors == false)
                    {
                        DrawDoor(HD(0), new CellPosition(cell.X, cell.Y - 1));
                    }

                    _levelStructure.DoorCells.Add(new CellPosition(cell.X, cell.Y));
                    _levelStructure.DoorCells.Add(new CellPosition(cell.X, cell.Y - 1));
                }
            }

            _doorSeeker.SeekPasses();
            var horPasses = _doorSeeker.HorizontalPasses;

            for (var i = 0; i < horPasses.Count; i++)
            {
                FloorPass pass = horPasses[i];

                // Each pass gets one roll against the percent for its length: a length of 2 or
                // less counts as short, 3 or more as long.
                if (pass.length <= 2 && Random.Range(0, 100) >= smallPassesPercent)
                {
                    continue;
                }

                if (pass.length > 2 && Random.Range(0, 100) >= longPassesPercent)
                {
                    continue;
                }

                // A horizontal pass runs from start.X to end.X along row end.Y. Each column gets 4
                // on the row below, 1 on the row itself and 2 on the two rows above. Only the row
                // itself is drawn as surface, and only the row just above it is reserved.
                for (var x = pass.start.X; x <= pass.end.X; x++)
                {
                    Canvas[x, pass.end.Y + 1] = 2;
                    Canvas[x, pass.end.Y] = 1;
                    Canvas[x, pass.end.Y - 1] = 4;
                    Canvas[x, pass.end.Y + 2] = 2;
                    DrawSurface(x, pass.end.Y);
                    ReservedCells[x, pass.end.Y + 1] = true;
                }

                ReservedCells[pass.floorBeforeStart.X, pass.floorBeforeStart.Y] = true;
                ReservedCells[pass.floorAfterEnd.X, pass.floorAfterEnd.Y] = true;
            }

            var verPasses = _doorSeeker.VerticalPasses;
            for (var i = 0; i < verPasses.Count; i++)
            {
                FloorPass pass = verPasses[i];

                if (pass.length <= 2 && Random.Range(0, 100) >= smallPassesPercent)
                {
                    continue;
                }

                if (pass.length > 2 && Random.Range(0, 100) >= longPassesPercent)
                {
                    continue;
                }

                // A vertical pass walks y downward from start.Y to end.Y, so start is the upper
                // end. Each row gets 1 in column end.X with 2 on either side, and all three cells
                // are reserved, unlike the horizontal pass, which reserves a single row.
                for (var y = pass.start.Y; y >= pass.end.Y; y--)
                {
                    Canvas[pass.end.X - 1, y] = 2;
                    Canvas[pass.end.X, y] = 1;
                    Canvas[pass.end.X + 1, y] = 2;
                    DrawSurface(pass.end.X, y);
                    ReservedCells[pass.end.X + 1, y] = true;
                    ReservedCells[pass.end.X, y] = true;
                    ReservedCells[pass.end.X - 1, y] = true;
                }

                ReservedCells[pass.floorBeforeStart.X, pass.floorBeforeStart.Y] = true;
                ReservedCells[pass.floorAfterEnd.X, pass.floorAfterEnd.Y] = true;
            }
        }

        /// <summary>
        /// Scratch list shared by Generate's vertebra loop and GetSpawnCellInRoomGroup. Each clears
        /// it on entry and on exit, so the two must not run interleaved.
        /// </summary>
        private List<CommonRoom> _roomCache = new List<CommonRoom>(15);

        /// <summary>
        /// Hangs every queued non-corridor group off the corridor network. Each group's list is
        /// copied, so placement removes rooms only from the copy. BuildRoomsFromCorridors gets up
        /// to 10 rounds per group and stops early once the copy is empty.
        /// </summary>
        private void BuildCorridorRooms()
        {
            var roomsToInsert = new List<CommonRoom>();
            // OrderBy(x => x == SubElevatorsGroup) sorts false before true, so group 101 comes
            // last. Because OrderBy is stable, the other groups keep dictionary order; ToArray
            // fixes the key set before the loop starts.
            foreach (var groupId in _levelStructure.RoomsByGroups.Keys.OrderBy(x => x == SubElevatorsGroup).ToArray())
            {
                if (groupId == CorridorsGroupId)
                {
                    continue;
                }

                roomsToInsert.Clear();
                roomsToInsert.AddRange(_levelStructure.RoomsByGroups[groupId]);

                for (var i = 10;
                     roomsToInsert.Count > 0 && i > 0;
                     i--)
                {
                    BuildRoomsFromCorridors(roomsToInsert, groupId);
                }
            }
        }

        /// <summary>
        /// Makes up to 500 placement attempts for one group. An attempt picks a random inserted
        /// NoneGroupId room as parent after a 1..100 roll at most SubroomsChance, for
        /// SubElevatorsGroup, or after any earlier failure; otherwise it picks a random corridor.
        /// Once GenerateRoom fails, lastIteration stays set for the rest of the call, so later
        /// attempts branch only off rooms. If no NoneGroupId room has been inserted yet, the
        /// corridor branch is used anyway.
        /// </summary>
        private void BuildRoomsFromCorridors(List<CommonRoom> roomsToInsert, short roomsGroup)
        {
            var maxCounter = 500; // for looping prevents (don't want to see stack overflow in release build)
            var lastIteration = false;
            while (maxCounter > 0 && roomsToInsert.Count > 0)
            {
                // With SubroomsChance 25, rolls 1..25 out of 1..100 choose a room parent, a 25%
                // chance.
                var usePrevGeneratedRoom =
                    Random.Range(1, 101) <= _levelStructure.SubroomsChance || lastIteration ||
                    roomsGroup == SubElevatorsGroup;

                CommonRoom parentCorridorRoom;
                if (usePrevGeneratedRoom && _levelStructure.InsertedRoomsByGroups.TryGetValue(NoneGroupId,
                    out var generatedRooms))
                {
                    var parentRoomIndex = Random.Range(0, generatedRooms.Count);
                    parentCorridorRoom = generatedRooms[parentRoomIndex];
                }
                else
                {
                    parentCorridorRoom = _levelStructure.Corridors[Random.Range(0, _levelStructure.Corridors.Count)];
                }

                if (GenerateRoom(roomsToInsert, roomsGroup, parentCorridorRoom) == false)
                {
                    lastIteration = true;
                }

                maxCounter--;
            }
        }

        /// <summary>
        /// Stamps the corridor presets over the carved corridors. Start and End are reordered into
        /// a minimum and maximum per axis, so a corridor stored in either direction gets the same
        /// origin.
        /// </summary>
        private void ApplyCorridorPresets()
        {
            List<Corridor> corridors = _levelStructure.Corridors;
            for (var i = 0; i < corridors.Count; i++)
            {
                Corridor corridor = corridors[i];
                var corMinX = corridor.Start.X;
                var corMinY = corridor.Start.Y;
                var corMaxX = corridor.End.X;
                var corMaxY = corridor.End.Y;
                if (corMaxX < corMinX)
                {
                    var temp = corMaxX;
                    corMaxX = corMinX;
                    corMinX = temp;
                }

                if (corMaxY < corMinY)
                {
                    var temp = corMaxY;
                    corMaxY = corMinY;
                    corMinY = temp;
                }

                // The preset origin sits one cell left of and below the corridor floor, the same
                // offset BuildCorridors uses for its wall rectangle. For example, a corridor from
                // (12, 30) to (20, 30) is stamped from (11, 29).
                corMinX--;
                corMinY--;

                // The order matches the starter room and TryConnectRoom: topology first, then
                // joints, sys tiles, map objects and content, all at the same origin.
                ApplyCorridorTopology(corMinX, corMinY, corridor.header, true, corridor.Hor);
                InitNoConnectionJoints(corridor.header, corMinX, corMinY);
                ProcessSys(corMinX, corMinY, corridor.header);
                ProcessMapObjects(corMinX, corMinY, corridor.header);
                ProcessContent(corMinX, corMinY, corridor.header);
            }
        }

        /// <summary>
        /// Copies a preset's cells onto the canvas at (startX, startY) and reports whether the
        /// whole preset fit. Unlike a plain overlay, it keeps floor already on the canvas near the
        /// corridor ends. It also keeps facade walls unless the preset continues a facade from the
        /// row below. With putTiles false nothing is written, and the call only checks the bounds.
        /// </summary>
        protected bool ApplyCorridorTopology(int startX, int startY, PresetHeader presetHeader, bool putTiles = true,
            bool horCorridor = false)
        {
            int width = presetHeader.MapGrid.MaxWidth;
            int height = presetHeader.MapGrid.MaxHeight;
            var outOfCanvas = false;
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    var globalX = startX + x;
                    var globalY = startY + y;

                    // A cell outside the canvas stops only the inner y loop for that column and
                    // marks the result false. Later columns are still processed, so with putTiles
                    // true a preset that is partly outside is still partly written.
                    if (!ValidCell(globalX, globalY))
                    {
                        outOfCanvas = true;
                        break;
                    }

                    if (globalX == -1 && globalY == -1)
                    {
                        continue;
                    }

                    MapCell cell = presetHeader.MapGrid.GetCell(x, y);
                    MapCell nextCell = _mapGridCanvas.GetCell(globalX, globalY);

                    // Existing floor-surface cells are not overwritten by non-floor preset cells
                    // near the corridor ends, so floor laid earlier survives there. In the
                    // interior the preset wins: horizontal corridors override for x from 2 to
                    // width - 2 inclusive. With width 10, columns 2..8 override, while 0, 1 and 9
                    // keep existing floor.
                    if (nextCell.IsFloorSurfaceType && cell.Type != MapCellType.Floor)
                    {
                        var ignoreRule = false;
                        if (horCorridor && (x >= 2 && x <= width - 2))
                        {
                            ignoreRule = true;
                        }

                        // The vertical test uses strict bounds: with height 10 only rows 3..7
                        // override, and rows 0..2 and 8..9 keep existing floor.
                        if (!horCorridor && (y > 2 && y < height - 2))
                        {
                            ignoreRule = true;
                        }

                        if (!ignoreRule)
                        {
                            continue;
                        }
                    }

                    // A preset Wall over an existing FacadeWall is written only when the preset
                    // cell below it (y - 1) is itself a FacadeWall. Otherwise, and also when that
                    // lower cell is null, the facade stays.
                    if (nextCell.Type == MapCellType.FacadeWall && cell.Type == MapCellType.Wall)
                    {
                        MapCell upperCell = presetHeader.MapGrid.GetCell(x, y - 1);
                        if (upperCell == null || upperCell.Type != MapCellType.FacadeWall)
                        {
                            continue;
                        }
                    }

                    // Preset cells of type None leave the canvas untouched.
                    if (putTiles && cell.Type != MapCellType.None)
                    {
                        ApplyCellToCanvas(globalX, globalY, presetHeader.MapGrid.GetCell(x, y));
                    }
                }
            }

            return !outOfCanvas;
        }

        /// <summary>
        /// Carves every corridor and crossroad as FillRect rectangles whose first two arguments
        /// follow fillFloor and fillWalls. A horizontal corridor gets a wall box from (minX - 1,
        /// minY - 1) to (maxX, maxY + 3) and a floor box from (minX, minY) to (maxX - 1, maxY + 1).
        /// A vertical corridor uses the same idea turned, widening in x instead of y.
        /// </summary>
        private void BuildCorridors(bool fillFloor, bool fillWalls)
        {
            List<Corridor> corridors = _levelStructure.Corridors;
            for (var i = 0; i < corridors.Count; i++)
            {
                Corridor corridor = corridors[i];
                var corMinX = corridor.Start.X;
                var corMinY = corridor.Start.Y;
                var corMaxX = corridor.End.X;
                var corMaxY = corridor.End.Y;
                if (corMaxX < corMinX)
                {
                    var temp = corMaxX;
                    corMaxX = corMinX;
                    corMinX = temp;
                }

                if (corMaxY < corMinY)
                {
                    var temp = corMaxY;
                    corMaxY = corMinY;
                    corMinY = temp;
                }

                if (corridor.Hor)
                {
                    if (fillWalls)
                    {
                        FillRect(false, true, corMinX - 1, corMinY - 1, corMaxX, corMaxY + 3);
                    }

                    if (fillFloor)
                    {
                        FillRect(true, false, corMinX, corMinY, corMaxX - 1, corMaxY + 1);
                    }
                }
                else
                {
                    if (fillWalls)
                    {
                        FillRect(false, true, corMinX - 1, corMinY - 1, corMaxX + 2, corMaxY + 1);
                    }

                    if (fillFloor)
                    {
                        FillRect(true, false, corMinX, corMinY, corMaxX + 1, corMaxY - 1);
                    }
                }
            }

            // Each crossroad is a floor box from (x, y) to (x + 1, y + 1) inside a wall box from
            // (x - 1, y - 1) to (x + 2, y + 3). For example, a crossroad at (40, 40) floors (40,
            // 40)-(41, 41) and walls (39, 39)-(42, 43).
            for (var i = 0; i < _levelStructure.CorridorCrossroads.Count; i++)
            {
                CellPosition crossroad = _levelStructure.CorridorCrossroads[i];
                var startConnectorX = crossroad.X;
                var startConnectorY = crossroad.Y;

                if (fillFloor)
                {
                    FillRect(true, false, startConnectorX, startConnectorY,
                        startConnectorX + 1, startConnectorY + 1);
                }

                if (fillWalls)
                {
                    FillRect(false, true, startConnectorX - 1, startConnectorY - 1,
                        startConnectorX + 2, startConnectorY + 3);
                }
            }
        }

        /// <summary>
        /// Finds junctions that are not in the crossroad list. Generate calls it after only the
        /// floors are carved. It looks for cells equal to 0 whose neighbours match one of four L
        /// shapes and registers a crossroad placed so that its block covers the junction.
        /// </summary>
        private void SearchUnregisteredConnections()
        {
            // The 3-cell margin keeps every probe in range, since the patterns read up to 3 rows
            // and 1 column away.
            for (var x = 3; x < CanvasWidth - 3; x++)
            {
                for (var y = 3; y < CanvasHeight - 3; y++)
                {
                    if (Canvas[x, y] != 0)
                    {
                        continue;
                    }

                    var wall = 1;
                    // For a cell at (10, 20), the first shape needs (9, 20), (10, 19) and (10, 17)
                    // to equal wall and the diagonal (9, 19) to be 0; the crossroad is then
                    // registered at (10, 20) itself. The other three shapes mirror this one and
                    // shift the crossroad by one cell in x, y or both, so its 2 x 2 floor still
                    // includes the cell.
                    if (Canvas[x - 1, y] == wall && Canvas[x, y - 1] == wall && Canvas[x, y - 3] == wall &&
                        Canvas[x - 1, y - 1] == 0)
                    {
                        AddCorridorCrossroad(x, y);
                    }

                    if (Canvas[x - 1, y] == wall && Canvas[x, y + 1] == wall && Canvas[x, y + 3] == wall &&
                        Canvas[x - 1, y + 1] == 0)
                    {
                        AddCorridorCrossroad(x, y - 1);
                    }

                    if (Canvas[x + 1, y] == wall && Canvas[x, y + 1] == wall && Canvas[x, y + 3] == wall &&
                        Canvas[x + 1, y + 1] == 0)
                    {
                        AddCorridorCrossroad(x - 1, y - 1);
                    }

                    if (Canvas[x + 1, y] == wall && Canvas[x, y - 1] == wall && Canvas[x, y - 3] == wall &&
                        Canvas[x + 1, y - 1] == 0)
                    {
                        AddCorridorCrossroad(x - 1, y);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a crossroad unless one already exists at the same cell. The linear scan makes
        /// duplicates from several matching shapes harmless.
        /// </summary>
        private void AddCorridorCrossroad(int x, int y)
        {
            for (var i = 0; i < _levelStructure.CorridorCrossroads.Count; i++)
            {
                if (_levelStructure.CorridorCrossroads[i].X == x && _levelStructure.CorridorCrossroads[i].Y == y)
                {
                    return;
                }
            }

            _levelStructure.CorridorCrossroads.Add(new CellPosition(x, y));
        }

        public LevelStructure LevelStructure => _levelStructure;

        /// <summary>
        /// Exponent applied to a room's monster-free percentage in GetRandomRoom. Because it is
        /// above 1, it favours emptier rooms more than linearly: 80% gives about 298 and 20% about
        /// 49, a ratio near 6 instead of 4.
        /// </summary>
        const float CHANCE_POWER = 1.3f;

        /// <summary>
        /// Candidate placements from GenerateRoom's dry runs, split by whether the door faces
        /// sideways or up and down; both lists are cleared at the start and end of each call.
        /// </summary>
        private List<RoomPresetToInsert> _horizontalPresets = new List<RoomPresetToInsert>();
        private List<RoomPresetToInsert> _verticalPresets = new List<RoomPresetToInsert>();
        private DoorSeeker _doorSeeker = new DoorSeeker();
        /// <summary>
        /// Shared buffer of door or pass coordinates, x or y depending on the caller, filled by
        /// AddDoorCandidate. Entries stay valid only until the next door or pass method rebuilds
        /// the buffer, which is why the apply call rebuilds the same list before reading doorIndex.
        /// </summary>
        private int[] _doorCandidates = new int[20];
        /// <summary>
        /// Snapshots for TryConnectRoom's trial connection: the map grid, Canvas and
        /// NoConnectionCells are saved before a room is written provisionally and restored
        /// afterwards.
        /// </summary>
        private MapGridStash _mapGridStash = new MapGridStash();

        private CanvasStash<bool> _noConnectionStash = new CanvasStash<bool>();
        private CanvasStash<int> _canvasStash = new CanvasStash<int>();

        /// <summary>
        /// Cells where something may be spawned: floor or low ground that is reachable, not blocked
        /// by an object and without a special flag.
        /// </summary>
        private HashSet<CellPosition> _availableCells = new HashSet<CellPosition>();
        /// <summary>
        /// Subset of _availableCells with no monster on it. Monster placement reads this set, and
        /// spawning a monster removes its cell only from here.
        /// </summary>
        private HashSet<CellPosition> _availableCellsCheckMonsters = new HashSet<CellPosition>();
        /// <summary>
        /// Maps every interior cell of a cached room to that room, floor or not;
        /// DeleteAvailableCell depends on it. When rooms overlap, the room filled last owns the
        /// shared cell.
        /// </summary>
        private Dictionary<CellPosition, CommonRoom> _cellToRoom = new Dictionary<CellPosition, CommonRoom>();

        /// <summary>
        /// Per-room version of _availableCells. An entry is created only when the room has at least
        /// one usable cell, so a missing entry means an empty room, and callers log an error for
        /// it.
        /// </summary>
        private Dictionary<CommonRoom, HashSet<CellPosition>> _roomToAvailableCells =
            new Dictionary<CommonRoom, HashSet<CellPosition>>();

        /// <summary>
        /// Per-room version of _availableCellsCheckMonsters, created lazily in the same way. Its
        /// key exists only if _roomToAvailableCells has that room too.
        /// </summary>
        private Dictionary<CommonRoom, HashSet<CellPosition>> _roomToAvailableCellsCheckMonsters =
            new Dictionary<CommonRoom, HashSet<CellPosition>>();

        /// <summary>
        /// Scratch list that SpawnMonsterGroup passes to GetFreeCellsAroundPoint.
        /// </summary>
        private List<CellPosition> _cellCache = new List<CellPosition>();
        /// <summary>
        /// Rooms marked by ExcludeMonstersFromRoomAt; SpawnUnitInRandomRoom drops them from its
        /// candidates.
        /// </summary>
        private HashSet<CommonRoom> _excludedRooms = new HashSet<CommonRoom>();

        public ExordiumDungeonGenerator(ISysTilesDrawer drawer, int width, int height) : base(drawer, width, height)
        {
        }

        /// <summary>
        /// Runs one full layout pass and returns false when some queued room could not be placed.
        /// Rule values are read first, presets are queued per rule, and rooms are placed by the
        /// corridor or the vertebra strategy. Only a complete layout gets extra doors, border fills
        /// and the per-group free-space table used later by spawning.
        /// </summary>
        public override bool Generate(DungeonGenerationPlan plan, PresetLoader loadedPresets, InputGenData inputGenData)
        {
            base.Generate(plan, loadedPresets, inputGenData);
            _levelStructure = new LevelStructure();

            // For passes and additional doors, rule.Count serves as the percent chance handed to
            // SeekAdditionalDoors; a missing rule gives 0.
            PresetRule longPasses = plan.GetRule(PresetRuleType.LongPasses);
            PresetRule shortPasses = plan.GetRule(PresetRuleType.ShortPasses);
            PresetRule addDoors = plan.GetRule(PresetRuleType.AdditionalDoors);
            _levelStructure.UseWidePasses = plan.GetRule(PresetRuleType.WidePasses) != null;
            _levelStructure.NoDoors = plan.GetRule(PresetRuleType.NoDoors) != null;

            _levelStructure.UseShortPasses = shortPasses != null;
            _levelStructure.UseLongPasses = longPasses != null;
            _levelStructure.UseAdditionalDoors = addDoors != null;

            if (_levelStructure.UseShortPasses)
            {
                _levelStructure.ShortPassesChance = shortPasses.Count;
            }

            if (_levelStructure.UseLongPasses)
            {
                _levelStructure.LongPassesChance = longPasses.Count;
            }

            if (_levelStructure.UseAdditionalDoors)
            {
                _levelStructure.AdditionalDoorsChance = addDoors.Count;
            }

            // Rules only queue presets here; nothing is placed until the strategy below runs. The
            // FillBorders cases are acted on after placement, and rule types not listed fall
            // through.
            foreach (PresetRule rule in plan.Rules)
            {
                switch (rule.RuleType)
                {
                    case PresetRuleType.Lifts:
                        ExecuteLifts(rule, loadedPresets);
                        break;
                    case PresetRuleType.Spaceships:
                        ExecuteSpaceships(rule, loadedPresets);
                        break;
                    case PresetRuleType.ObjectiveRooms:
                        ExecuteObjectiveRooms(rule, loadedPresets);
                        break;
                    case PresetRuleType.PresetCorridors:
                        _levelStructure.UseCorridors = true;
                        ExecuteCorridors(rule, loadedPresets);
                        break;
                    case PresetRuleType.RoomsGroup:
                        ExecuteOtherRoom(rule, loadedPresets, NoneGroupId);
                        break;
                    case PresetRuleType.AdditionalRooms:
                        ExecuteOtherRoom(rule, loadedPresets, AdditionalGroupId);
                        break;
                    case PresetRuleType.FillBordersSpace:
                        break;
                    case PresetRuleType.FillBordersSolid:
                        break;
                    case PresetRuleType.FillBordersAsteroid:
                        break;
                }
            }


            // The door seeker is set up before placement, and SeekAdditionalDoors uses it once
            // placement is done.
            _doorSeeker.Initialize(this, SysDrawer);

            // Snapshot of the expected total, compared after placement. Any room left unplaced
            // makes Generate return false before doors and fills are added.
            var pretendantRoomCount = _levelStructure.TotalRoomsToInsertCount;

            // SearchUnregisteredConnections runs between the first floor pass and the wall pass,
            // so it matches on the state left by floors alone. Corridor presets and rooms are
            // stamped only after the last floor pass.
            if (_levelStructure.UseCorridors)
            {
                BuildCorridors(true, false);   // build and clear corridors floor before final generating
                SearchUnregisteredConnections();
                BuildCorridors(false, true);   // we need to use floor cells to create unregistered connections
                BuildCorridors(true, false);   // and then clear the connections by fill again
                ApplyCorridorPresets();
                BuildCorridorRooms();
            }
            else
            {
                // Vertebra Strategy - insert rooms like vertebras. First - generate start room
                GenerateStarterRoom(out short prevGroupId);

                // Groups are placed in ascending key order, for example -1, 2, 100, 101, 200, 300.
                // Each group branches off the group placed before it, starting from the starter
                // room's group.
                foreach (var kvp in _levelStructure.RoomsByGroups.OrderBy(t => t.Key))
                {
                    _roomCache.Clear();
                    _roomCache.AddRange(kvp.Value);
                    List<CommonRoom> cache = _roomCache;
                    // Empty groups, such as a starter group whose only room was just placed, are
                    // skipped without updating prevGroupId, so the next group still branches off
                    // the last group that was placed.
                    if (cache.Count == 0)
                    {
                        continue;
                    }

                    // Each group gets up to 10 rounds of BuildRooms, each round up to 500
                    // attempts, before the loop moves on with whatever could not be placed. Such
                    // leftovers make Generate return false.
                    var iterationCount = 10;

                    while (cache.Count > 0 && iterationCount > 0)
                    {
                        // Additional rooms are inserted as NoneGroupId rooms branching off
                        // NoneGroupId rooms, so later groups treat them as ordinary rooms.
                        if (kvp.Key == AdditionalGroupId)
                        {
                            BuildRooms(cache, NoneGroupId, NoneGroupId);
                        }
                        else
                        {
                            BuildRooms(cache, kvp.Key, prevGroupId);
                        }

                        iterationCount--;
                    }

                    // The next group branches off this one, except after additional rooms, whose
                    // members were inserted under NoneGroupId.
                    prevGroupId = kvp.Key == AdditionalGroupId ? NoneGroupId : kvp.Key;
                }

                _roomCache.Clear();
            }

            if (pretendantRoomCount != _levelStructure.CurrentInsertedRoomsCount)
            {
                return false;
            }

            // When a rule is absent its percent is 0. That never adds a door, because a 1..100
            // roll is never at most 0, and it skips every pass, because a 0..99 roll is always at
            // least 0.
            SeekAdditionalDoors(
                _levelStructure.UseAdditionalDoors ? _levelStructure.AdditionalDoorsChance : 0,
                _levelStructure.UseShortPasses ? _levelStructure.ShortPassesChance : 0,
                _levelStructure.UseLongPasses ? _levelStructure.LongPassesChance : 0
            );


            if (plan.GetRule(PresetRuleType.FillBordersSpace) != null)
            {
                FillVoidsSpace();
            }

            if (plan.GetRule(PresetRuleType.FillBordersSolid) != null)
            {
                FillVoidsSolid();
            }

            if (plan.GetRule(PresetRuleType.FillBordersAsteroid) != null)
            {
                FillVoidsAsteroid();
            }

            if (plan.GetRule(PresetRuleType.FillBordersStation) != null)
            {
                FillInnerSolidOuterSpace();
            }

            // Calculate the free space for each group.
            _levelStructure.FreeSpaceByGroups.Clear();

            // Corridor-mode placement inserts additional rooms under their own key, and they are
            // folded into NoneGroupId here so spawning treats them as ordinary rooms. This
            // requires NoneGroupId to already have inserted rooms, since its indexer is used
            // directly.
            if (_levelStructure.InsertedRoomsByGroups.ContainsKey(AdditionalGroupId))
            {
                // Move additional rooms to the main group
                _levelStructure.InsertedRoomsByGroups[NoneGroupId].AddRange(_levelStructure
                    .InsertedRoomsByGroups[AdditionalGroupId]);

                _levelStructure.InsertedRoomsByGroups.Remove(AdditionalGroupId);
            }

            // Free space is counted once per group after the merge, so additional rooms count
            // toward NoneGroupId.
            foreach (KeyValuePair<short, List<CommonRoom>> kvp in _levelStructure.InsertedRoomsByGroups)
            {
                _levelStructure.FreeSpaceByGroups.Add(kvp.Key, CalculateFreeSpaceForRooms(kvp.Value));
            }

            return true;
        }

        /// <summary>
        /// Treats the whole canvas as one ordinary room for a static map. The room spans (0, 0) to
        /// the last cell, its free space is counted, and the spawn caches are filled directly.
        /// </summary>
        public override void ExecuteAsStaticLocation()
        {
            _levelStructure = new LevelStructure();
            _levelStructure.InsertRoom(new Room
            {
                RightUpperCorner = new CellPosition(_mapGridCanvas.MaxWidth - 1, _mapGridCanvas.MaxHeight - 1),
                LeftLowerCorner = new CellPosition(0, 0)
            }, NoneGroupId);
            foreach (KeyValuePair<short, List<CommonRoom>> kvp in _levelStructure.InsertedRoomsByGroups)
            {
                _levelStructure.FreeSpaceByGroups.Add(kvp.Key, CalculateFreeSpaceForRooms(kvp.Value));
                FillAvailableCells(kvp.Value);
            }
        }

        /// <summary>
        /// Generates the corridor network and registers each corridor as both queued and inserted
        /// under CorridorsGroupId, so rooms can branch off corridors before any room exists.
        /// rule.Count is passed to GenerateCorridorsStructure.
        /// </summary>
        private void ExecuteCorridors(PresetRule rule, PresetLoader loadedPresets)
        {
            var generator = new CorridorStructureGenerator();
            generator.Initialize(10, 10, FinalMapGrid.MaxWidth, FinalMapGrid.MaxHeight);
            _levelStructure.UseCorridors = true;
            _levelStructure.Corridors.Clear();
            _levelStructure.CorridorCrossroads.Clear();
            generator.GenerateCorridorsStructure(rule.Count);

            _levelStructure.Corridors.AddRange(generator.Corridors);
            // Dictionary.Add throws on an existing key, so a plan is expected to hold at most one
            // PresetCorridors rule.
            _levelStructure.RoomsByGroups.Add(CorridorsGroupId, new List<CommonRoom>(_levelStructure.Corridors.Count));
            _levelStructure.CorridorCrossroads.AddRange(generator.Connectors);

            for (var i = 0; i < _levelStructure.Corridors.Count; i++)
            {
                Corridor cor = _levelStructure.Corridors[i];
                _levelStructure.RoomsByGroups[CorridorsGroupId].Add(cor);
                _levelStructure.InsertRoom(cor, CorridorsGroupId);
                // Each corridor gets a preset matching its orientation before its corners are
                // recalculated and its joints computed.
                cor.header = RandomizeRoom(rule, loadedPresets, cor.Hor
                    ? PresetType.HorizCorridor
                    : PresetType.VertCorridor);
                cor.RecalculateCorners();
                cor.header.genMetadata.CalculateValidJoints(); // for future integration of other rooms
            }
        }

        /// <summary>
        /// Queues one lift preset per lift in the input data, not per rule.Count. Each lift gets
        /// its own group, 100 plus its index: the first lift is group 100, which can start the
        /// vertebra chain, and the second is SubElevatorsGroup.
        /// </summary>
        private void ExecuteLifts(PresetRule rule, PresetLoader presetLoader)
        {
            var liftsCount = _inputGenData.LiftsCount;
            for (var i = 0; i < liftsCount; i++)
            {
                var newRoom = new Room
                {
                    header = RandomizeRoom(rule, presetLoader)
                };

                // Lift presets go on the list of presets forbidden for monster spawns.
                // GetSpawnCellInRoomGroup skips rooms with these binary ids when asked to check
                // forbid rules.
                _forbidMonsterSpawnBinaryIds.Add(newRoom.header.binaryId);

                var localGroupId = (short)(100 + i);
                if (_levelStructure.RoomsByGroups.TryGetValue(localGroupId, out List<CommonRoom> rooms))
                {
                    rooms.Add(newRoom);
                }
                else
                {
                    _levelStructure.RoomsByGroups.Add(localGroupId, new List<CommonRoom> { newRoom });
                }
            }
        }

        /// <summary>
        /// Same as lifts but for spaceships, in groups 200 plus the index; group 200 is the first
        /// choice for the starter room.
        /// </summary>
        private void ExecuteSpaceships(PresetRule rule, PresetLoader presetLoader)
        {
            var spaceshipCount = _inputGenData.SpaceshipsCount;
            for (var i = 0; i < spaceshipCount; i++)
            {
                var newRoom = new Room
                {
                    header = RandomizeRoom(rule, presetLoader)
                };

                _forbidMonsterSpawnBinaryIds.Add(newRoom.header.binaryId);

                var localGroupId = (short)(200 + i);
                if (_levelStructure.RoomsByGroups.TryGetValue(localGroupId, out List<CommonRoom> rooms))
                {
                    rooms.Add(newRoom);
                }
                else
                {
                    _levelStructure.RoomsByGroups.Add(localGroupId, new List<CommonRoom> { newRoom });
                }
            }
        }

        /// <summary>
        /// Objective rooms use groups 300 plus the index and take their count from rule.Count.
        /// Unlike lifts and spaceships, they are not forbidden for monster spawns.
        /// </summary>
        private void ExecuteObjectiveRooms(PresetRule rule, PresetLoader presetLoader)
        {
            var roomsCount = rule.Count;
            for (var i = 0; i < roomsCount; i++)
            {
                var newRoom = new Room
                {
                    header = RandomizeRoom(rule, presetLoader)
                };

                var localGroupId = (short)(300 + i);
                if (_levelStructure.RoomsByGroups.TryGetValue(localGroupId, out List<CommonRoom> rooms))
                {
                    rooms.Add(newRoom);
                }
                else
                {
                    _levelStructure.RoomsByGroups.Add(localGroupId, new List<CommonRoom> { newRoom });
                }
            }
        }

        /// <summary>
        /// Queues rule.Count presets under one group id. For RoomsGroup rules in a ProcMission
        /// raid, the count is recomputed from progression difficulty, completed missions,
        /// rule.Count and difficulty.
        /// </summary>
        private void ExecuteOtherRoom(PresetRule rule, PresetLoader presetLoader, short groupId)
        {
            var roomCount = rule.Count;

            if (rule.RuleType == PresetRuleType.RoomsGroup && _raidMetadata.RaidType == RaidType.ProcMission)
            {
                roomCount = ListExtensions.GetRoomsCount(Data.ProgressionDifficulty,
                    _statistics.GetStatistic(StatisticType.TotalMissionsComplete), rule.Count, _difficulty);
            }

            for (var i = 0; i < roomCount; i++)
            {
                var newRoom = new Room
                {
                    header = RandomizeRoom(rule, presetLoader)
                };

                if (_levelStructure.RoomsByGroups.TryGetValue(groupId, out List<CommonRoom> rooms))
                {
                    rooms.Add(newRoom);
                }
                else
                {
                    _levelStructure.RoomsByGroups.Add(groupId, new List<CommonRoom> { newRoom });
                }
            }
        }

        /// <summary>
        /// Picks a preset of the given type from the rule's ids, weighted by PresetWeight and
        /// skipping SpawnUnique presets, and returns null when none qualify. The inherited
        /// _cachedVariants list is reused, so it is cleared before and after.
        /// </summary>
        protected PresetHeader RandomizeRoom(PresetRule rule, PresetLoader presetLoader, PresetType presetType)
        {
            _cachedVariants.Clear();

            for (var i = 0; i < rule.PresetBinaryIds.Count; i++)
            {
                PresetHeader header = presetLoader.GetLoadedPreset(rule.PresetBinaryIds[i]);
                if (header.genMetadata.SpawnUnique == false && header.presetType == presetType)
                {
                    _cachedVariants.Add(new Tuple<float, int>(header.genMetadata.PresetWeight,
                        rule.PresetBinaryIds[i]));
                }
            }

            if (_cachedVariants.Count == 0)
            {
                _cachedVariants.Clear();
                return null;
            }

            var binaryId = DropManager.GenerateDrop(_cachedVariants);

            _cachedVariants.Clear();

            return presetLoader.GetLoadedPreset(binaryId);
        }

        /// <summary>
        /// Places rooms of one group until none remain or 500 attempts pass, and returns true when
        /// all were placed. Until the group has an inserted room, parents come from previousGroup;
        /// after that they come from the group itself. So the first room attaches to the previous
        /// vertebra, and later ones chain within the group.
        /// </summary>
        private bool BuildRooms(List<CommonRoom> roomsToInsert, short groupId, short previousGroup)
        {
            var testCycles = 500; // for looping prevents (don't want to see stack overflow in release build)
            while (testCycles > 0 && roomsToInsert.Count > 0)
            {
                var generatePrevVal = _levelStructure.HasInsertedRoom(groupId) == false
                    ? previousGroup
                    : groupId;

                // When the previous group is the corridor group, parents come from the queued
                // corridor list, which ExecuteCorridors fills with every inserted corridor.
                var parentRooms = previousGroup == CorridorsGroupId
                    ? _levelStructure.RoomsByGroups[previousGroup]
                    : _levelStructure.GetRooms(generatePrevVal);

                if (parentRooms == null)
                {
                    return false;
                }

                CommonRoom parent = parentRooms[Random.Range(0, parentRooms.Count)];
                GenerateRoom(roomsToInsert, groupId, parent);
                testCycles--;
            }

            return roomsToInsert.Count == 0;
        }

        /// <summary>
        /// Places the first room at a random spot. It uses the first queued spaceship (group 200),
        /// else the first lift (group 100), else the first ordinary room. On success the room is
        /// inserted and removed from its queue; if all 15 positions fail, nothing is inserted and
        /// the room stays queued, but startGroupId still names that group.
        /// </summary>
        private void GenerateStarterRoom(out short startGroupId)
        {
            startGroupId = NoneGroupId;

            if (_levelStructure.RoomsByGroups.ContainsKey(200))
            {
                startGroupId = 200;
            }
            else if (_levelStructure.RoomsByGroups.ContainsKey(100))
            {
                startGroupId = 100;
            }

            var pos = new CellPosition(-1, -1);
            CommonRoom fakeParent = _levelStructure.RoomsByGroups[startGroupId][0];

            var iterationCount = 15;
            for (var i = 0; i < iterationCount; i++)
            {
                // X ranges over [2, CanvasWidth - (width + 2)) and Y over [height + 2,
                // CanvasHeight - (height + 2)). With a 100 x 100 canvas and a 20 x 15 preset, X is
                // 2..77 and Y is 17..82.
                pos.X = Random.Range(2, CanvasWidth - (fakeParent.header.MapGrid.MaxWidth + 2));
                pos.Y = Random.Range(fakeParent.header.MapGrid.MaxHeight + 2,
                    CanvasHeight - (fakeParent.header.MapGrid.MaxHeight + 2));

                // A dry run with putTiles false rejects positions that leave the canvas before
                // anything is written.
                if (ApplyTopology(pos.X, pos.Y, fakeParent.header, false) == false)
                {
                    continue;
                }

                ApplyTopology(pos.X, pos.Y, fakeParent.header);
                CalcCorners(fakeParent.header, pos.X, pos.Y, ref fakeParent.LeftLowerCorner,
                    ref fakeParent.RightUpperCorner);
                InitNoConnectionJoints(fakeParent.header, pos.X, pos.Y);
                ProcessSys(pos.X, pos.Y, fakeParent.header);
                ProcessMapObjects(pos.X, pos.Y, fakeParent.header);
                ProcessContent(pos.X, pos.Y, fakeParent.header);
                _levelStructure.InsertRoom(fakeParent, startGroupId);
                _levelStructure.RoomsByGroups[startGroupId].RemoveAt(0);
                break;
            }
        }

        /// <summary>
        /// Chooses how to attach one queued room to the given parent. Thirty dry runs each pair a
        /// random queued room with a random joint on the parent, and the placements that fit are
        /// sorted by whether the door faces sideways or up and down. One side is chosen, a random
        /// candidate from it is applied for real, and the result of that apply is returned.
        /// </summary>
        private bool GenerateRoom(List<CommonRoom> roomsToInsert, short groupId, CommonRoom parent)
        {
            _horizontalPresets.Clear();
            _verticalPresets.Clear();

            const int TRY_COUNT = 30;
            for (var i = 0; i < TRY_COUNT; i++)
            {
                CommonRoom preset = roomsToInsert[Random.Range(0, roomsToInsert.Count)];
                var itemToInsert = new RoomPresetToInsert(preset);
                if (!TryConnectRoom(roomsToInsert, groupId, parent, ref itemToInsert, false))
                {
                    continue;
                }

                if (itemToInsert.dir == Direction.Left || itemToInsert.dir == Direction.Right)
                {
                    _horizontalPresets.Add(itemToInsert);
                }
                else
                {
                    _verticalPresets.Add(itemToInsert);
                }
            }

            if (_horizontalPresets.Count == 0 && _verticalPresets.Count == 0)
            {
                return false;
            }

            var hasHor = _horizontalPresets.Count > 0;
            var hasVer = _verticalPresets.Count > 0;

            if (hasVer && hasHor)
            {
                // 35% to spawn new horizontal
                if (Random.Range(0, 100) > 65)
                {
                    hasVer = false;
                }
                else
                {
                    hasHor = false;
                }
            }

            var isConnected = false;
            if (hasVer)
            {
                RoomPresetToInsert curItemToInsert = _verticalPresets[Random.Range(0, _verticalPresets.Count)];
                // InitNoConnectionJoints runs for the chosen preset at its trial position.
                // TryConnectRoom then applies the position, door and doorIndex stored by the
                // trial.
                InitNoConnectionJoints(curItemToInsert.usedRoom.header, curItemToInsert.posX, curItemToInsert.posY);
                isConnected = TryConnectRoom(roomsToInsert, groupId, parent, ref curItemToInsert);
            }
            else if (hasHor)
            {
                RoomPresetToInsert curItemToInsert = _horizontalPresets[Random.Range(0, _horizontalPresets.Count)];
                InitNoConnectionJoints(curItemToInsert.usedRoom.header, curItemToInsert.posX, curItemToInsert.posY);
                isConnected = TryConnectRoom(roomsToInsert, groupId, parent, ref curItemToInsert);
            }

            _horizontalPresets.Clear();
            _verticalPresets.Clear();

            return isConnected;
        }

        /// <summary>
        /// Runs in two modes along one path. With apply false it picks a joint on the parent's
        /// edge, derives the door direction and a matching joint on the new room, and positions the
        /// room so the two joints meet. It then checks the fit and trials the door on a snapshot
        /// that is restored afterwards. With apply true it uses the stored fields, inserts and
        /// draws the room, removes it from roomsToInsert and carves the chosen door or wide pass.
        /// </summary>
        protected bool TryConnectRoom(
            List<CommonRoom> roomsToInsert,
            short groupId,
            CommonRoom parent,
            ref RoomPresetToInsert presetToInsert,
            bool apply = true)
        {
            // Before we know the exact door position, we can't validate
            // if the joints of the selected preset would fit into it
            if (apply == false && parent.header.genMetadata.RandomizeJointOnRoomEdge(out presetToInsert.rndJoint) == false)
            {
                return false;
            }

            // rndJoint is local to the parent's preset; the dry run sets it, and the apply call
            // reuses it unchanged.
            var doorPos = new CellPosition(presetToInsert.rndJoint.X, presetToInsert.rndJoint.Y);

            // Later, we need to apply the preset over the door, by applying specific joint to our selected preset
            if (apply == false)
            {
                presetToInsert.dir = parent.header.genMetadata.GetDirectionForRoomIntegration(doorPos.X, doorPos.Y);
                presetToInsert.posX = -1;
                presetToInsert.posY = -1;
            }

            if (presetToInsert.dir == Direction.None)
            {
                return false;
            }

            MapGenMetadata presetMetadata = presetToInsert.usedRoom.header.genMetadata;

            // continue of previous statement (apply == false)
            if (apply == false)
            {
                var chosenJoint = new CellPosition();
                // The new room's joint must be on the side facing the door. A door on the parent's
                // Up side takes one of the new room's BottomJoints, Down takes UpperJoints, Left
                // takes RightJoints and Right takes LeftJoints. A room with no joints on that side
                // fails.
                switch (presetToInsert.dir)
                {
                    case Direction.Up: // door is on the up
                        if (presetMetadata.BottomJoints.Length == 0)
                        {
                            return false;
                        }

                        chosenJoint = presetMetadata.BottomJoints[Random.Range(0, presetMetadata.BottomJoints.Length)];
                        break;
                    case Direction.Down:
                        if (presetMetadata.UpperJoints.Length == 0)
                        {
                            return false;
                        }

                        chosenJoint = presetMetadata.UpperJoints[Random.Range(0, presetMetadata.UpperJoints.Length)];
                        break;
                    case Direction.Left:
                        if (presetMetadata.RightJoints.Length == 0)
                        {
                            return false;
                        }

                        chosenJoint = presetMetadata.RightJoints[Random.Range(0, presetMetadata.RightJoints.Length)];
                        break;
                    case Direction.Right:
                        if (presetMetadata.LeftJoints.Length == 0)
                        {
                            return false;
                        }

                        chosenJoint = presetMetadata.LeftJoints[Random.Range(0, presetMetadata.LeftJoints.Length)];
                        break;
                }

                // Positions the room so its chosen joint lands on the door cell. For example, with
                // parent corner (40, 30), door at local (5, 12) and chosen joint (3, 0), the room
                // origin is (42, 42) and the door is at (45, 42).
                presetToInsert.posX = parent.LeftLowerCorner.X + doorPos.X - chosenJoint.X;
                presetToInsert.posY = parent.LeftLowerCorner.Y + doorPos.Y - chosenJoint.Y;
                presetToInsert.doorX = parent.LeftLowerCorner.X + doorPos.X;
                presetToInsert.doorY = parent.LeftLowerCorner.Y + doorPos.Y;
            }

            // A door cell flagged in NoConnectionCells rejects the attempt in both modes. A door
            // cell off the canvas skips this test and is left to the later checks.
            if (ValidCell(presetToInsert.doorX, presetToInsert.doorY) &&
                NoConnectionCells[presetToInsert.doorX, presetToInsert.doorY])
            {
                return false;
            }

            if (ApplyTopology(presetToInsert.posX, presetToInsert.posY, presetToInsert.usedRoom.header, false) ==
                false)
            {
                return false;
            }

            // Corners are set from the trial position even in a dry run, because the door and pass
            // searches below read the room's corners.
            CalcCorners(presetToInsert.usedRoom.header,
                presetToInsert.posX,
                presetToInsert.posY,
                ref presetToInsert.usedRoom.LeftLowerCorner,
                ref presetToInsert.usedRoom.RightUpperCorner);

            if (apply == false)
            {
                // Wide passes are tried only when the level rule allows them. If the pass test
                // fails, putWidePass is cleared and a normal door is tried instead.
                presetToInsert.putWidePass = _levelStructure.UseWidePasses;
                // check wide passes. if test fail, then cancel it
                if (presetToInsert.dir == Direction.Left || presetToInsert.dir == Direction.Right)
                {
                    // The room is written provisionally so the door search sees its cells.
                    // Afterwards Canvas, the map grid and NoConnectionCells are restored whether
                    // or not a connection was found; only doorIndex, additPassIsUpper and
                    // putWidePass survive the trial.
                    _mapGridStash.Save(_mapGridCanvas);
                    _canvasStash.Save(Canvas, CanvasWidth, CanvasHeight);
                    _noConnectionStash.Save(NoConnectionCells, CanvasWidth, CanvasHeight);

                    ApplyTopology(presetToInsert.posX, presetToInsert.posY, presetToInsert.usedRoom.header);
                    InitNoConnectionJoints(presetToInsert.usedRoom.header, presetToInsert.posX, presetToInsert.posY);
                    // Restore takes the arrays by ref, so its result is assigned back to the
                    // NoConnectionCells and Canvas properties.
                    bool[,] cachedNoConnection = NoConnectionCells;
                    var hasExtaPass = presetToInsert.putWidePass &&
                                      ApplyHorizontalWidePass(ref presetToInsert, false);
                    if (!hasExtaPass)
                    {
                        presetToInsert.putWidePass = false;
                    }

                    // && binds tighter than ||, so this reads (putWidePass && hasExtaPass) ||
                    // door. Because putWidePass was just cleared when no pass was found, a wide
                    // pass that was found skips the door test.
                    var fakeConnection = presetToInsert.putWidePass && hasExtaPass ||
                                         ApplyHorizontalDoor(ref presetToInsert, false);
                    if (fakeConnection == false)
                    {
                        _mapGridStash.Restore(_mapGridCanvas);
                        _noConnectionStash.Restore(ref cachedNoConnection, CanvasWidth, CanvasHeight);

                        NoConnectionCells = cachedNoConnection;
                        int[,] cachedCanvas = Canvas;
                        _canvasStash.Restore(ref cachedCanvas, CanvasWidth, CanvasHeight);
                        Canvas = cachedCanvas;
                        return false;
                    }

                    _mapGridStash.Restore(_mapGridCanvas);

                    _noConnectionStash.Restore(ref cachedNoConnection, CanvasWidth, CanvasHeight);
                    NoConnectionCells = cachedNoConnection;

                    int[,] cached2Canvas = Canvas;
                    _canvasStash.Restore(ref cached2Canvas, CanvasWidth, CanvasHeight);
                    Canvas = cached2Canvas;
                }
                else
                {
                    _mapGridStash.Save(_mapGridCanvas);
                    _canvasStash.Save(Canvas, CanvasWidth, CanvasHeight);
                    _noConnectionStash.Save(NoConnectionCells, CanvasWidth, CanvasHeight);

                    ApplyTopology(presetToInsert.posX, presetToInsert.posY, presetToInsert.usedRoom.header);
                    InitNoConnectionJoints(presetToInsert.usedRoom.header, presetToInsert.posX, presetToInsert.posY);
                    bool[,] cachedNoConnection = NoConnectionCells;
                    // Vertical connections are trialled the same way, but the pass and door
                    // searches get the door cell, the room width and the direction as plain
                    // arguments.
                    var hasExtaPass = presetToInsert.putWidePass && ApplyVerticalWidePass(
                        presetToInsert.doorX,
                        presetToInsert.doorY,
                        ref presetToInsert.doorIndex,
                        ref presetToInsert.additPassIsUpper,
                        presetToInsert.usedRoom.header.MapGrid.MaxWidth,
                        presetToInsert.dir,
                        false);

                    if (hasExtaPass == false)
                    {
                        presetToInsert.putWidePass = false;
                    }

                    var fakeConnection = hasExtaPass || ApplyVerticalDoor(
                        presetToInsert.doorX,
                        presetToInsert.doorY,
                        ref presetToInsert.doorIndex,
                        presetToInsert.usedRoom.header.MapGrid.MaxWidth,
                        presetToInsert.dir,
                        false);

                    if (fakeConnection == false)
                    {
                        presetToInsert.putWidePass = false;
                        _mapGridStash.Restore(_mapGridCanvas);
                        _noConnectionStash.Restore(ref cachedNoConnection, CanvasWidth, CanvasHeight);

                        NoConnectionCells = cachedNoConnection;
                        int[,] cachedCanvas = Canvas;
                        _canvasStash.Restore(ref cachedCanvas, CanvasWidth, CanvasHeight);
                        Canvas = cachedCanvas;
                        return false;
                    }

                    _mapGridStash.Restore(_mapGridCanvas);

                    _noConnectionStash.Restore(ref cachedNoConnection, CanvasWidth, CanvasHeight);
                    NoConnectionCells = cachedNoConnection;

                    int[,] cached2Canvas = Canvas;
                    _canvasStash.Restore(ref cached2Canvas, CanvasWidth, CanvasHeight);
                    Canvas = cached2Canvas;
                }
            }

            // A dry run ends here, with the placement recorded in presetToInsert.
            if (!apply)
            {
                return true;
            }

            presetToInsert.usedRoom.SubLevel = parent.SubLevel + 1;
            CalcCorners(presetToInsert.usedRoom.header,
                presetToInsert.posX,
                presetToInsert.posY,
                ref presetToInsert.usedRoom.LeftLowerCorner,
                ref presetToInsert.usedRoom.RightUpperCorner);

            // Insertion and removal from the queue happen before drawing. roomsToInsert is a
            // working copy in both strategies, so the group lists in RoomsByGroups keep their
            // rooms.
            _levelStructure.InsertRoom(presetToInsert.usedRoom, groupId);
            roomsToInsert.Remove(presetToInsert.usedRoom);

            ApplyTopology(presetToInsert.posX,
                presetToInsert.posY,
                presetToInsert.usedRoom.header);
            ProcessSys(presetToInsert.posX, presetToInsert.posY, presetToInsert.usedRoom.header);
            ProcessMapObjects(presetToInsert.posX, presetToInsert.posY, presetToInsert.usedRoom.header);
            ProcessContent(presetToInsert.posX, presetToInsert.posY, presetToInsert.usedRoom.header);

            _mapGridStash.Save(_mapGridCanvas);

            // Applying the door, now connecting the room to the rest of the dungeon
            if (presetToInsert.dir == Direction.Left || presetToInsert.dir == Direction.Right)
            {
                // The connection is rebuilt on the real canvas with the same doorIndex and side as
                // the trial. This depends on the candidate list coming out in the same order as in
                // the trial.
                if (presetToInsert.putWidePass)
                {
                    ApplyHorizontalWidePass(ref presetToInsert);
                }
                else
                {
                    ApplyHorizontalDoor(ref presetToInsert);
                }
            }
            else
            {
                if (presetToInsert.putWidePass)
                {
                    ApplyVerticalWidePass(presetToInsert.doorX, presetToInsert.doorY, ref presetToInsert.doorIndex,
                        ref presetToInsert.additPassIsUpper,
                        presetToInsert.usedRoom.header.MapGrid.MaxWidth,
                        presetToInsert.dir);
                }
                else
                {
                    ApplyVerticalDoor(presetToInsert.doorX, presetToInsert.doorY,
                        ref presetToInsert.doorIndex,
                        presetToInsert.usedRoom.header.MapGrid.MaxWidth,
                        presetToInsert.dir);
                }
            }

            return true;
        }

        /// <summary>
        /// Makes a two-cell opening in column doorX for a room beside its parent. Rows are
        /// collected upward from doorY to below the room top, then downward from doorY - 1 to above
        /// the room bottom. A row is kept when the column and both neighbours are connectable and
        /// the neighbours hold 1. At least two rows are needed; the dry run picks one row and the
        /// side of the second cell.
        /// </summary>
        private bool ApplyHorizontalWidePass(ref RoomPresetToInsert presetToInsert, bool apply = true)
        {
            var passLength = 0;
            var contactX = presetToInsert.doorX;

            // A row qualifies when the contact column and the columns on each side are valid and
            // not flagged no-connection, and both side columns hold 1.
            bool ValidCellForHorizontalPass(int y)
            {
                return ValidCell(contactX, y)
                       && !NoConnectionCells[contactX, y]
                       && ValidCell(contactX - 1, y)
                       && Canvas[contactX - 1, y] == 1
                       && !NoConnectionCells[contactX - 1, y]
                       && ValidCell(contactX + 1, y)
                       && Canvas[contactX + 1, y] == 1
                       && !NoConnectionCells[contactX + 1, y];
            }

            var contactY = presetToInsert.doorY;
            var maxContractY = presetToInsert.usedRoom.RightUpperCorner.Y;
            var minContactY = presetToInsert.usedRoom.LeftLowerCorner.Y;

            // If the door row itself qualifies, each scan stops at the first failing row, so the
            // candidates form one run around doorY; if not, failing rows are skipped and every
            // qualifying row is collected. For example, with doorY 20 qualifying and rows 18..22
            // qualifying, the candidates are 20, 21, 22, 19, 18.
            var doorCellValid = ValidCellForHorizontalPass(contactY);
            for (var y = contactY; y < maxContractY; y++)
            {
                if (ValidCellForHorizontalPass(y))
                {
                    // _doorCandidates starts with 20 slots and grows when more are needed.
                    AddDoorCandidate(ref passLength, y);
                }
                else if (doorCellValid)
                {
                    break;
                }
            }

            for (var y = contactY - 1; y > minContactY; y--)
            {
                if (ValidCellForHorizontalPass(y))
                {
                    AddDoorCandidate(ref passLength, y);
                }
                else if (doorCellValid)
                {
                    break;
                }
            }

            // A single candidate cannot hold a two-cell pass, so fewer than two fails.
            if (passLength <= 1)
            {
                return false;
            }

            if (apply == false)
            {
                presetToInsert.doorIndex = UnityEngine.Random.Range(0, passLength);
                var contactYIndex = _doorCandidates[presetToInsert.doorIndex];

                // The second cell goes on whichever neighbouring row also qualifies, chosen at
                // random when both do; additPassIsUpper true means doorY - 1.
                var topCellValid = ValidCellForHorizontalPass(contactYIndex - 1);
                var bottomCellValid = ValidCellForHorizontalPass(contactYIndex + 1);
                if (!topCellValid && !bottomCellValid)
                {
                    return false;
                }

                if (topCellValid && bottomCellValid)
                {
                    presetToInsert.additPassIsUpper = UnityEngine.Random.Range(0, 2) == 0;
                }
                else
                {
                    presetToInsert.additPassIsUpper = topCellValid;
                }
            }

            // In apply mode doorIndex comes from the trial, so this reads the rebuilt candidate
            // list at the same position.
            var doorY = _doorCandidates[presetToInsert.doorIndex];
            if (apply)
            {
                Canvas[contactX, doorY] = 1;
                DrawSurface(contactX, doorY);
                _levelStructure.DoorCells.Add(new CellPosition(contactX, doorY));

                var sidePassY = presetToInsert.additPassIsUpper ? doorY - 1 : doorY + 1;
                Canvas[contactX, sidePassY] = 1;
                DrawSurface(contactX, sidePassY);
                _levelStructure.DoorCells.Add(new CellPosition(contactX, sidePassY));
            }

            return true;
        }

        /// <summary>
        /// Appends to _doorCandidates, doubling the array when it is full; the 21st candidate grows
        /// it from 20 to 40. count is advanced through ref.
        /// </summary>
        private void AddDoorCandidate(ref int count, int value)
        {
            if (count == _doorCandidates.Length)
            {
                Array.Resize(ref _doorCandidates, count * 2);
            }

            _doorCandidates[count++] = value;
        }

        /// <summary>
        /// Makes a 2 x 2 opening in rows contactY - 1 and contactY for a room above or below its
        /// parent. Columns are scanned rightward from contactX across the room width, and the first
        /// contiguous run of qualifying columns is kept. One column is enough for the scan; the dry
        /// run then needs a qualifying neighbour column for the second half, and additIsUpper true
        /// places that half on the left.
        /// </summary>
        private bool ApplyVerticalWidePass(int contactX, int contactY, ref int doorIndex, ref bool additIsUpper,
            int width, Direction dir, bool apply = true)
        {
            // A column qualifies when rows contactY - 2 to contactY + 1 are valid and not flagged
            // no-connection, and the outer rows contactY - 2 and contactY + 1 hold 1.
            bool ValidCellForVerticalPass(int x)
            {
                return ValidCell(x, contactY - 1) &&
                       ValidCell(x, contactY) &&
                       !NoConnectionCells[x, contactY - 1] &&
                       !NoConnectionCells[x, contactY] &&
                       ValidCell(x, contactY + 1) &&
                       Canvas[x, contactY + 1] == 1 &&
                       ValidCell(x, contactY - 2) &&
                       Canvas[x, contactY - 2] == 1 &&
                       !NoConnectionCells[x, contactY - 2] &&
                       !NoConnectionCells[x, contactY + 1] &&
                       !NoConnectionCells[x, contactY];
            }

            var passLength = 0;

            for (var x = contactX; x < contactX + width; x++)
            {
                if (ValidCellForVerticalPass(x))
                {
                    AddDoorCandidate(ref passLength, x);
                }
                else if (passLength > 0)
                {
                    break;
                }
            }

            if (passLength == 0)
            {
                return false;
            }

            if (apply == false)
            {
                doorIndex = UnityEngine.Random.Range(0, passLength);
                bool isLeftValid = ValidCellForVerticalPass(_doorCandidates[doorIndex] - 1);
                bool isRightValid = ValidCellForVerticalPass(_doorCandidates[doorIndex] + 1);
                if (isLeftValid == false && isRightValid == false)
                {
                    return false;
                }
                if (isLeftValid && isRightValid)
                {
                    additIsUpper = UnityEngine.Random.Range(0, 2) == 0;
                }
                else
                {
                    additIsUpper = isLeftValid;
                }
            }

            // Apply writes 1 to the chosen column and its partner in both rows and records all
            // four cells in DoorCells.
            var contactXIndex = _doorCandidates[doorIndex];
            if (apply)
            {
                Canvas[contactXIndex, contactY - 1] = 1;
                Canvas[contactXIndex, contactY] = 1;


                DrawSurface(contactXIndex, contactY - 1);
                DrawSurface(contactXIndex, contactY);

                _levelStructure.DoorCells.Add(new CellPosition(contactXIndex, contactY - 1));
                _levelStructure.DoorCells.Add(new CellPosition(contactXIndex, contactY));

                if (additIsUpper)
                {
                    Canvas[contactXIndex - 1, contactY] = 1;
                    Canvas[contactXIndex - 1, contactY - 1] = 1;


                    DrawSurface(contactXIndex - 1, contactY);
                    DrawSurface(contactXIndex - 1, contactY - 1);


                    _levelStructure.DoorCells.Add(new CellPosition(contactXIndex - 1, contactY));
                    _levelStructure.DoorCells.Add(new CellPosition(contactXIndex - 1, contactY - 1));
                }
                else
                {
                    Canvas[contactXIndex + 1, contactY] = 1;
                    Canvas[contactXIndex + 1, contactY - 1] = 1;


                    DrawSurface(contactXIndex + 1, contactY);
                    DrawSurface(contactXIndex + 1, contactY - 1);

                    _levelStructure.DoorCells.Add(new CellPosition(contactXIndex + 1, contactY));
                    _levelStructure.DoorCells.Add(new CellPosition(contactXIndex + 1, contactY - 1));
                }
            }

            return true;
        }

        /// <summary>
        /// Places a one-cell door in column doorX. Rows are scanned up from doorY and down from
        /// doorY - 1, and each scan stops at the first row that fails, so the candidates form one
        /// run around the contact. A row qualifies when CanPlaceDoorAt accepts it and both side
        /// columns hold 1 and are connectable.
        /// </summary>
        private bool ApplyHorizontalDoor(ref RoomPresetToInsert presetToInsert, bool apply = true)
        {
            var doorLength = 0;

            var contactX = presetToInsert.doorX;
            var contactY = presetToInsert.doorY;
            var maxContractY = presetToInsert.usedRoom.RightUpperCorner.Y;
            var minContactY = presetToInsert.usedRoom.LeftLowerCorner.Y;

            for (var y = contactY; y < maxContractY; y++)
            {
                if (CanPlaceDoorAt(contactX, y, true) &&
                    ValidCell(contactX - 1, y) && Canvas[contactX - 1, y] == 1 &&
                    ValidCell(contactX + 1, y) && Canvas[contactX + 1, y] == 1 &&
                    NoConnectionCells[contactX - 1, y] == false && NoConnectionCells[contactX + 1, y] == false)
                {
                    AddDoorCandidate(ref doorLength, y);
                }
                else
                {
                    break;
                }
            }

            for (var y = contactY - 1; y > minContactY; y--)
            {
                if (CanPlaceDoorAt(contactX, y, true) &&
                    ValidCell(contactX - 1, y) && Canvas[contactX - 1, y] == 1 &&
                    ValidCell(contactX + 1, y) && Canvas[contactX + 1, y] == 1 &&
                    NoConnectionCells[contactX - 1, y] == false && NoConnectionCells[contactX + 1, y] == false)
                {
                    AddDoorCandidate(ref doorLength, y);
                }
                else
                {
                    break;
                }
            }

            if (doorLength == 0)
            {
                return false;
            }

            if (apply == false)
            {
                presetToInsert.doorIndex = UnityEngine.Random.Range(0, doorLength);
            }

            int contactYIndex = _doorCandidates[presetToInsert.doorIndex];
            // The original contact cell must itself accept a door even when another row was
            // chosen, so a contact cell that fails blocks the whole connection.
            if (CanPlaceDoorAt(contactX, contactY, true) == false)
            {
                return false;
            }

            // Apply draws CWB0 on the row above the door, draws surface and sets the door cell to
            // 3. It adds the door graphic unless NoDoors is set and records the cell.
            if (apply)
            {
                CWB0().Draw(FinalMapGrid, new CellPosition(contactX, contactYIndex + 1));
                DrawSurface(contactX, contactYIndex);
                Canvas[contactX, contactYIndex] = 3;
                if (_levelStructure.NoDoors == false)
                {
                    DrawDoor(VD(0), new CellPosition(contactX, contactYIndex));
                }

                _levelStructure.DoorCells.Add(new CellPosition(contactX, contactYIndex));
            }

            return true;
        }

        /// <summary>
        /// Places a door spanning rows contactY - 1 and contactY. Columns contactX to contactX +
        /// width inclusive are scanned, width + 1 in all. The scan keeps the first contiguous run
        /// where CanPlaceDoorAt accepts row contactY - 1 and rows contactY - 2 and contactY + 1
        /// hold 1 and are connectable.
        /// </summary>
        private bool ApplyVerticalDoor(int contactX, int contactY, ref int doorIndex, int width,
            Direction dir, bool apply = true)
        {
            var doorCount = 0;


            for (var x = contactX; x < contactX + width + 1; x++)
            {
                if (CanPlaceDoorAt(x, contactY - 1, false) &&
                    ValidCell(x, contactY + 1) && Canvas[x, contactY + 1] == 1 &&
                    ValidCell(x, contactY - 2) && Canvas[x, contactY - 2] == 1 &&
                    NoConnectionCells[x, contactY - 2] == false && NoConnectionCells[x, contactY + 1] == false)
                {
                    AddDoorCandidate(ref doorCount, x);
                }
                else if (doorCount > 0)
                {
                    break;
                }
            }

            if (doorCount == 0)
            {
                return false;
            }

            if (apply == false)
            {
                doorIndex = UnityEngine.Random.Range(0, doorCount);
            }

            var contactXIndex = _doorCandidates[doorIndex];

            // The chosen column is rechecked, and contactY must be on the canvas because apply
            // writes to it.
            if (CanPlaceDoorAt(contactXIndex, contactY - 1, false) == false ||
                ValidCell(contactXIndex, contactY) == false)
            {
                return false;
            }

            if (apply)
            {
                DrawSurface(contactXIndex, contactY - 1);
                DrawSurface(contactXIndex, contactY);

                if (_levelStructure.NoDoors == false)
                {
                    DrawDoor(HD(0), new CellPosition(contactXIndex, contactY - 1));
                }

                // The upper cell becomes 1 and the door cell 3; only the door cell goes into
                // DoorCells.
                Canvas[contactXIndex, contactY] = 1;
                Canvas[contactXIndex, contactY - 1] = 3;


                _levelStructure.DoorCells.Add(new CellPosition(contactXIndex, contactY - 1));
            }

            return true;
        }

        /// <summary>
        /// Refuses cells that are off the canvas, flagged no-connection or already recorded as door
        /// cells. Horizontal doors also refuse a cell with a door cell diagonally below it: for
        /// (10, 5) the check covers (9, 4), (11, 4) and (10, 5).
        /// </summary>
        private bool CanPlaceDoorAt(int x, int y, bool isHorizontal)
        {
            if (ValidCell(x, y) == false || NoConnectionCells[x, y])
            {
                return false;
            }

            var pos = new CellPosition(x, y);

            if (isHorizontal)
            {
                var topPos = new CellPosition(x - 1, y - 1);
                var bottomPos = new CellPosition(x + 1, y - 1);

                var canPutDoor = _levelStructure.DoorCells.Contains(topPos)
                                 || _levelStructure.DoorCells.Contains(bottomPos)
                                 || _levelStructure.DoorCells.Contains(pos);

                return !canPutDoor;
            }

            return !_levelStructure.DoorCells.Contains(pos);
        }

        /// <summary>
        /// Spawns one unit in a weighted random room from the given set, skipping excluded rooms.
        /// Each picked room gets five tries, grouped first and then ungrouped, and a room that
        /// fails all five is dropped before another is picked. When no room is left, the unit is
        /// not spawned and nothing is reported.
        /// </summary>
        public void SpawnUnitInRandomRoom(IEnumerable<CommonRoom> rooms, Unit unit)
        {
            // The rooms are copied, so removing excluded and failed rooms leaves the caller's
            // collection intact.
            var roomList = new List<CommonRoom>(rooms);

            //  Excluding rooms which player already visited
            for (int i = roomList.Count - 1; i >= 0; i--)
            {
                if (_excludedRooms.Contains(roomList[i]))
                {
                    roomList.RemoveAt(i);
                }
            }

            while (roomList.Count > 0)
            {
                CommonRoom room = GetRandomRoom(roomList);
                var success = false;
                for (var i = 0; i < 5; i++)
                {
                    bool spawnedGrouped = TrySpawnGrouped(room, unit);
                    bool spawnedUngrouped = false;
                    if (!spawnedGrouped)
                    {
                        spawnedUngrouped = TrySpawnUngrouped(room, unit);
                    }

                    if (spawnedGrouped || spawnedUngrouped)
                    {
                        success = true;
                        break;
                    }
                }

                if (!success)
                {
                    roomList.Remove(room);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Marks units as grouped or ungrouped, splits them between rooms and corridors by free
        /// space, and fills the spawn caches for each side. Units then spawn one at a time in
        /// random order: rooms first, and corridors take whatever is left.
        /// </summary>
        public override void SpawnMonsters(DungeonGenerationPlan plan, List<Unit> units)
        {
            _debugData.MonstersTotalPoints = units.Sum(u => u.Points);
            for (var i = 0; i < units.Count; i++)
            {
                // Units with one member or no leader class get NoneGroupId as GroupIndex; the
                // others get their index in the list, which is unique within one call.
                if (units[i].GetMembersCount() == 1 || string.IsNullOrEmpty(units[i].LeaderMobClassId))
                {
                    units[i].GroupIndex = NoneGroupId;
                    continue;
                }

                units[i].GroupIndex = i;
            }

            // The total is the unit count, so corridorWeight is the rounded number of units that
            // go to corridors, in proportion to the corridor share of free space.
            GetCorridorWeights(units.Count, out float totalFreeSpace, out float corridorWeight);

            var unitLeftPool = new List<Unit>(units);
            // Suppose there are 10 units, corridor free space is 120 after the multiplier and room
            // free space is 280. corridorWeight is round(10 x 120 / 400) = 3, so 7 units go to
            // rooms and the other 3 to corridors.
            var roomUnitsCount = units.Count - Mathf.FloorToInt(corridorWeight);
            // Without a corridor rule, every unit goes to rooms.
            if (plan.GetRule(PresetRuleType.PresetCorridors) == null)
            {
                roomUnitsCount = units.Count;
            }

            //Fill cells for spawning
            if (_levelStructure.InsertedRoomsByGroups.TryGetValue(NoneGroupId, out List<CommonRoom> basicRooms) && basicRooms.Count > 0)
            {
                // Here the caches are filled for ordinary rooms only; corridor cells are added
                // just before the corridor units spawn.
                FillAvailableCells(basicRooms);
                while (unitLeftPool.Count > 0 && roomUnitsCount > 0)
                {
                    Unit unit = unitLeftPool.RandomElement();
                    unitLeftPool.Remove(unit);
                    roomUnitsCount--;
                    SpawnUnitInRoomsGroup(NoneGroupId, unit);
                }
            }
            else
            {
                Debug.LogWarning("No rooms found in the dungeon. Skipping room unit spawn.");
            }

            // Every unit still in the pool goes to corridors. If no corridors were inserted, those
            // units stay unspawned and a warning is logged.
            if (_levelStructure.InsertedRoomsByGroups.TryGetValue(CorridorsGroupId, out List<CommonRoom> corridorRooms) && corridorRooms.Count > 0)
            {
                FillAvailableCells(corridorRooms);
                while (unitLeftPool.Count > 0)
                {
                    Unit unit = unitLeftPool.RandomElement();
                    unitLeftPool.Remove(unit);
                    SpawnUnitInRoomsGroup(CorridorsGroupId, unit);
                }
            }
            else
            {
                Debug.LogWarning("No corridors found in the dungeon. Skipping corridor unit spawn.");
            }
        }

        /// <summary>
        /// Marks every inserted room in any group whose area contains the cell; overlapping rooms
        /// are all marked.
        /// </summary>
        public override void ExcludeMonstersFromRoomAt(CellPosition cellPosition)
        {
            foreach (KeyValuePair<short, List<CommonRoom>> kvp in _levelStructure.InsertedRoomsByGroups)
            {
                (short _, List<CommonRoom> rooms) = kvp;
                foreach (CommonRoom room in rooms)
                {
                    if (room.ContainsPos(cellPosition))
                    {
                        _excludedRooms.Add(room);
                    }
                }
            }
        }

        /// <summary>
        /// Weights each room by its monster-free percentage raised to CHANCE_POWER and draws one
        /// through DropManager.GenerateDrop. A room missing from the caches gets weight 0.
        /// </summary>
        private CommonRoom GetRandomRoom(List<CommonRoom> rooms)
        {
            var weightedRooms = new List<Tuple<float, CommonRoom>>(rooms.Count);
            foreach (CommonRoom room in rooms)
            {
                float weight = Mathf.Pow(GetRoomMonsterFreeSpacePercentage(room), CHANCE_POWER);
                weightedRooms.Add(new Tuple<float, CommonRoom>(weight, room));
            }

            return DropManager.GenerateDrop(weightedRooms);
        }

        /// <summary>
        /// Gives the percentage of a room's usable cells that have no monster; for example, 12 free
        /// cells out of 20 give 60.
        /// </summary>
        private float GetRoomMonsterFreeSpacePercentage(CommonRoom room)
        {
            if (!_roomToAvailableCells.ContainsKey(room) || !_roomToAvailableCellsCheckMonsters.ContainsKey(room))
            {
                Debug.LogError("Room's cache is not initialized");
                return 0f;
            }

            var roomCellsCount = _roomToAvailableCells[room].Count;
            return (float)_roomToAvailableCellsCheckMonsters[room].Count / roomCellsCount * 100;
        }

        /// <summary>
        /// Builds the spawn caches for the given rooms from FinalMapGrid. Only cells strictly
        /// inside the corners are used: corners (10, 10) and (20, 18) give x 11..19 and y 11..17,
        /// 63 cells. Each cell is mapped to its room; usable cells go into the available sets, and
        /// those without a monster also go into the monster-free sets. A later call for other rooms
        /// adds to the same sets.
        /// </summary>
        private void FillAvailableCells(IEnumerable<CommonRoom> rooms)
        {
            foreach (CommonRoom room in rooms)
            {
                for (int x = room.LeftLowerCorner.X + 1; x < room.RightUpperCorner.X; x++)
                {
                    for (int y = room.LeftLowerCorner.Y + 1; y < room.RightUpperCorner.Y; y++)
                    {
                        var cellPos = new CellPosition(x, y);
                        _cellToRoom[cellPos] = room;
                        MapCell cell = FinalMapGrid.GetCell(cellPos);
                        if (cell == null)
                            continue;
                        if (cell.Type != MapCellType.Floor && cell.Type != MapCellType.LowGround)
                            continue;
                        if (cell.ReachableCellFlag == false
                            || cell.IsObjBlockPass
                            || cell.specialFlag != MapCellSpecialFlag.None)
                        {
                            continue;
                        }

                        if (!_roomToAvailableCells.ContainsKey(room))
                        {
                            _roomToAvailableCells[room] = new HashSet<CellPosition>(20);
                        }

                        _roomToAvailableCells[room].Add(cellPos);
                        _availableCells.Add(cellPos);
                        // A cell that already holds a monster stays usable for items but not for
                        // further monsters.
                        if (_creatures.IsMonsterExist(cellPos))
                        {
                            continue;
                        }
                        if (!_roomToAvailableCellsCheckMonsters.ContainsKey(room))
                        {
                            _roomToAvailableCellsCheckMonsters[room] =
                                new HashSet<CellPosition>(10);
                        }

                        _roomToAvailableCellsCheckMonsters[room].Add(cellPos);
                        _availableCellsCheckMonsters.Add(cellPos);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a cell from the spawn caches. With hasMonster true, the default used after a
        /// monster spawns, only the monster-free sets lose the cell, so items may still land there.
        /// With false, used after a special item, the cell leaves every set. The cell must be in
        /// _cellToRoom, as the indexer throws KeyNotFoundException otherwise.
        /// </summary>
        private void DeleteAvailableCell(CellPosition cellPosition, bool hasMonster = true)
        {
            CommonRoom room = _cellToRoom[cellPosition];

            if (!hasMonster)
            {
                _availableCells.Remove(cellPosition);
                if (room != null)
                {
                    _roomToAvailableCells[room].Remove(cellPosition);
                }
            }

            _availableCellsCheckMonsters.Remove(cellPosition);
            if (room != null)
            {
                _roomToAvailableCellsCheckMonsters[room].Remove(cellPosition);
            }
        }

        /// <summary>
        /// Splits items between rooms and corridors by the number of rooms rather than by free
        /// space, taking them in list order. For example, 10 items, 8 rooms and 2 corridors give
        /// floor(10 x 8 / 10) = 8 items for rooms and the last 2 for corridors. Item placement
        /// reads the cell caches filled by SpawnMonsters. At the end, obstacles with a store
        /// refresh their visuals.
        /// </summary>
        public override void SpawnItems(DungeonGenerationPlan plan, List<GeneratedItemData> itemIds, float remainsPoints)
        {
            _debugData.ItemsTotalPoints += itemIds.Sum(d => d.Points) + remainsPoints;

            int roomCount = _levelStructure.InsertedRoomsByGroups[NoneGroupId].Count;
            // The corridor count comes from the queued corridor list, which holds the same
            // corridors ExecuteCorridors inserted.
            int corridorCount = !_levelStructure.RoomsByGroups.TryGetValue(CorridorsGroupId, out List<CommonRoom> list) ? 0 : list.Count;
            int totalCount = roomCount + corridorCount;

            var itemsInRoomsCount = Mathf.FloorToInt(itemIds.Count * roomCount / (float)totalCount);
            List<GeneratedItemData> itemsInRooms = itemIds.Take(itemsInRoomsCount).ToList();
            List<GeneratedItemData> itemsInCorridors = itemIds.Skip(itemsInRoomsCount).ToList();

            SpawnItemsInRooms(plan, itemsInRooms);
            if (corridorCount > 0)
            {
                SpawnItemsInCorridors(itemsInCorridors);
            }
            
            foreach (MapObstacle obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.Store != null)
                {
                    obstacle.RefreshVisual();
                }
            }
        }

        /// <summary>
        /// Places each special item on a random usable cell of an ordinary room, skipping forbidden
        /// presets. checkMonster is false, so a cell under a monster may be chosen, and the cell
        /// then leaves every cache. Returns false at the first item that finds no cell; items
        /// placed before it stay.
        /// </summary>
        public override bool SpawnSpecialItems(List<string> itemIds)
        {
            foreach (var id in itemIds)
            {
                if (GetSpawnCellInRoomGroup(NoneGroupId, true, false, false, out int x, out int y, out _))
                {
                    var zeroPosition = new CellPosition(x, y);
                    ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGridCanvas, id, zeroPosition, 0, true);
                    DeleteAvailableCell(new CellPosition(x, y), false);
                    _debugData.AddItemData(new DungeonGeneratedDebugData.ItemData
                    {
                        ItemId = id,
                        Points = -1,
                        Position = new CellPosition(x, y),
                        SpawnedInContainer = false,
                        IsQuest = true
                    });
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts Floor and LowGround cells in each room's box, from LeftLowerCorner inclusive to
        /// RightUpperCorner exclusive, so corners (0, 0) and (10, 8) check 80 cells. Overlapping
        /// rooms count shared cells more than once.
        /// </summary>
        private int CalculateFreeSpaceForRooms(List<CommonRoom> rooms)
        {
            var total = 0;

            foreach (CommonRoom room in rooms)
            {
                for (int x = (int)room.LeftLowerCorner.X; x < (int)room.RightUpperCorner.X; x++)
                {
                    for (int y = (int)room.LeftLowerCorner.Y; y < (int)room.RightUpperCorner.Y; y++)
                    {
                        MapCell cell = FinalMapGrid.GetCell(x, y);

                        if (cell == null)
                        {
                            continue;
                        }

                        if (cell.Type == MapCellType.Floor || cell.Type == MapCellType.LowGround)
                        {
                            total++;
                        }
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Picks a spawn cell in a random room of an inserted group. Rooms can be filtered by the
        /// forbid list and by whether a monster was already spawned there; if that second filter
        /// leaves nothing, it falls back to all rooms that are not forbidden. The group must exist
        /// in InsertedRoomsByGroups, or the indexer throws.
        /// </summary>
        private bool GetSpawnCellInRoomGroup(short roomGroupId, bool checkForbidRules, bool oneRoomOneMonster,
            bool checkMonster, out int x, out int y, out CommonRoom insideRoom)
        {
            List<CommonRoom> rooms = _levelStructure.InsertedRoomsByGroups[roomGroupId];

            // The loop runs while iterationCount is at least 0, so starting at 1 gives two picks,
            // and both may land on the same room.
            var iterationCount = 1;
            _roomCache.Clear();
            foreach (CommonRoom room in rooms)
            {
                if (checkForbidRules && _forbidMonsterSpawnBinaryIds.IndexOf(room.header.binaryId) != -1)
                {
                    continue;
                }

                if (oneRoomOneMonster && _spawnedMonsterRooms.IndexOf(room) != -1)
                {
                    continue;
                }

                _roomCache.Add(room);
            }

            if (oneRoomOneMonster && _roomCache.Count == 0)
            {
                foreach (CommonRoom room in rooms)
                {
                    if (checkForbidRules && _forbidMonsterSpawnBinaryIds.IndexOf(room.header.binaryId) != -1)
                    {
                        continue;
                    }

                    _roomCache.Add(room);
                }
            }

            while (iterationCount >= 0 && _roomCache.Count > 0)
            {
                iterationCount--;
                insideRoom = _roomCache[Random.Range(0, _roomCache.Count)];
                if (GetSpawnCellInPreset(insideRoom, out x, out y, checkMonster))
                {
                    _roomCache.Clear();
                    return true;
                }
            }

            x = 0;
            y = 0;
            insideRoom = null;
            _roomCache.Clear();
            return false;
        }

        /// <summary>
        /// Returns the rounded share of totalPoints for corridors. Corridor free space is scaled by
        /// CorridorWeightInDropMult, while the other groups are summed unscaled. For example,
        /// corridor space 100 with multiplier 2 and room space 300 give 200 / 500 = 0.4, so 10
        /// units yield 4 for corridors.
        /// </summary>
        private void GetCorridorWeights(float totalPoints, out float totalFreeSpace, out float pointsForCorridor)
        {
            float corridorFreeSpace = (_levelStructure.FreeSpaceByGroups.ContainsKey(CorridorsGroupId)
                ? _levelStructure.FreeSpaceByGroups[CorridorsGroupId]
                : 0) * Data.Global.CorridorWeightInDropMult;
            totalFreeSpace = corridorFreeSpace;

            foreach (KeyValuePair<short, int> kvp in _levelStructure.FreeSpaceByGroups)
            {
                if (kvp.Key == CorridorsGroupId)
                {
                    continue;
                }

                totalFreeSpace += kvp.Value;
            }

            pointsForCorridor = Mathf.RoundToInt(totalPoints * (corridorFreeSpace / totalFreeSpace));
        }

        private void SpawnUnitInRoomsGroup(short roomGroupId, Unit unit)
        {
            SpawnUnitInRandomRoom(_levelStructure.InsertedRoomsByGroups[roomGroupId], unit);
        }

        /// <summary>
        /// Tries to spawn the unit as a cluster. A monster-free cell qualifies when its 3 x 3
        /// block, itself included, holds at least as many monster-free cells as the unit has
        /// members, so a unit of more than 9 never qualifies. A random qualifying cell is handed to
        /// SpawnMonsterGroup, and the room is marked as used on success.
        /// </summary>
        private bool TrySpawnGrouped(CommonRoom room, Unit unit)
        {
            int creaturesCount = unit.GetMembersCount();
            var positions = new List<CellPosition>();
            if (!_roomToAvailableCellsCheckMonsters.TryGetValue(room, out var availableCells))
            {
                Debug.LogError("Room's cache is not Initialized");
                return false;
            }

            foreach (CellPosition position in availableCells)
            {
                var freeCells = 0;
                for (var x = -1; x <= 1; x++)
                {
                    for (var y = -1; y <= 1; y++)
                    {
                        if (!IsCellSpawnValid(position.X + x, position.Y + y))
                        {
                            continue;
                        }

                        freeCells++;
                    }
                }

                if (freeCells < creaturesCount)
                {
                    continue;
                }

                positions.Add(position);
            }

            if (!positions.Any())
            {
                return false;
            }

            CellPosition randomPosition = positions.GetRandomItem();
            bool result = SpawnMonsterGroup(randomPosition.X, randomPosition.Y, unit);
            if (result)
            {
                _spawnedMonsterRooms.Add(room);
            }

            return result;
        }

        /// <summary>
        /// Spawns members spread over the room, which needs at least as many monster-free cells as
        /// members. Immobile members are placed first on cells that are not one-wide corridors,
        /// then mobile members on any monster-free cell. Only in the second pass does a leader get
        /// CanMigrate. Returns true after both passes.
        /// </summary>
        private bool TrySpawnUngrouped(CommonRoom room, Unit unit)
        {
            var creaturesCount = unit.GetMembersCount();
            if (!_roomToAvailableCellsCheckMonsters.TryGetValue(room, out var availableCells))
            {
                Debug.LogError("Room's cache is not Initialized");
                return false;
            }

            if (availableCells.Count < creaturesCount)
            {
                return false;
            }

            var debugGroupData = new DungeonGeneratedDebugData.MonsterGroupData
            {
                Points = unit.Points,
                GroupIndex = unit.GroupIndex,
                IsQuestGroup = unit.IsQuestGroup,
                TechLevelLimit = unit.TechLevelLimit,
                DebugLabel = unit.DebugNote
            };

            // Each pass spawns only as many creatures as it found positions for, pairing
            // creatures[i] with positionsList[i].
            List<(string, bool)> creatures = GetCreatures(unit, creaturesCount, IsClassImmobile);
            var positions = availableCells.Where((cellPos) => !FinalMapGrid.GetCell(cellPos).CalculateIsOneWideCorridor(FinalMapGrid))
                .GetRandomUniqueItems(creatures.Count);

            // Positions are copied to a list before spawning, because each spawn removes its cell
            // from availableCells, the same set being sampled.
            List<CellPosition> positionsList = positions.ToList();
            SpawnAndProcessMonsters(false);

            creatures = GetCreatures(unit, creaturesCount, (monsterId) => !IsClassImmobile(monsterId));
            positions = availableCells.GetRandomUniqueItems(creatures.Count);
            positionsList = positions.ToList();
            SpawnAndProcessMonsters(true);
            _debugData.MonstersUsedPoints += debugGroupData.Points;
            _debugData.MonstersData.Add(debugGroupData);
            _spawnedMonsterRooms.Add(room);
            return true;

            // Collects (id, isLeader) for the members that pass the condition, in member order.
            List<(string, bool)> GetCreatures(Unit targetUnit, int count, Func<string, bool> condition)
            {
                var result = new List<(string, bool)>();

                for (var i = 0; i < count; i++)
                {
                    string monsterId = targetUnit.GetMember(i, out var isLeader);

                    if (!condition(monsterId))
                    {
                        continue;
                    }

                    result.Add((monsterId, isLeader));
                }

                return result;
            }

            void SpawnAndProcessMonsters(bool canBeLeader)
            {
                for (var i = 0; i < positionsList.Count; i++)
                {
                    (string, bool) spawnData = creatures[i];
                    (string monsterId, bool isLeader) = spawnData;
                    CellPosition position = positionsList[i];
                    debugGroupData.Monsters.Add(new DungeonGeneratedDebugData.MonsterData
                    {
                        MonsterId = monsterId,
                        Position = position
                    });
                    Monster monster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty,
                        _creatures, _raidMetadata, _turnController,
                        monsterId, position,
                        unit.GroupIndex, true, -1, isLeader, unit.TechLevelLimit, -1, null, "", "",
                        unit.FactionId, null);

                    if (isLeader && canBeLeader)
                    {
                        monster.Behaviour.CanMigrate = true;
                    }

                    monster.CreatureData.CreatureAlliance = unit.Alliance;
                    DeleteAvailableCell(position);
                    monster.CreatureData.IsQuestCreature = unit.IsQuestGroup;
                    monster.CreatureData.IsEventCreature = unit.IsEventGroup;
                }
            }
        }

        private bool IsCellSpawnValid(int x, int y)
        {
            var pos = new CellPosition(x, y);
            return _availableCellsCheckMonsters.Contains(pos);
        }

        /// <summary>
        /// Returns a random cell from a room's cache: the monster-free set by default, or all
        /// usable cells when checkMonster is false. Logs an error and returns (-1, -1) if the room
        /// has no entry or an empty set.
        /// </summary>
        private bool GetSpawnCellInPreset(CommonRoom room, out int x, out int y, bool checkMonster = true)
        {
            if (!(checkMonster ? _roomToAvailableCellsCheckMonsters : _roomToAvailableCells).TryGetValue(room,
                out HashSet<CellPosition> availableCells))
            {
                Debug.LogError("Couldn't find room in cache");
                x = -1;
                y = -1;
                return false;
            }

            if (availableCells == null || availableCells.Count == 0)
            {
                Debug.LogError($"No valid spawn cells found in room: {room.header.binaryId}");
                x = -1;
                y = -1;
                return false;
            }

            CellPosition randomCell = availableCells.GetRandomItem();
            x = randomCell.X;
            y = randomCell.Y;
            return true;
        }

        /// <summary>
        /// Spawns a unit around (x, y) in two passes over its 3 x 3 block. Immobile members go
        /// first, one per cell that is not a one-wide corridor. The block is then recounted; if it
        /// lacks room for the remaining members, the method returns false with the immobile ones
        /// already placed. Mobile members fill the recounted cells, a leader gets CanMigrate, and
        /// debug points are added only on success.
        /// </summary>
        private bool SpawnMonsterGroup(int x, int y, Unit unit)
        {
            //Debug data
            var debugData = new DungeonGeneratedDebugData.MonsterGroupData
            {
                Points = unit.Points,
                GroupIndex = unit.GroupIndex,
                IsQuestGroup = unit.IsQuestGroup,
                TechLevelLimit = unit.TechLevelLimit,
                DebugLabel = unit.DebugNote
            };

            int creaturesCount = unit.GetMembersCount();

            _cellCache.Clear();
            if (GetFreeCellsAroundPoint(x, y, _cellCache) < creaturesCount)
            {
                return false;
            }

            var spawnedCount = 0;
            var processedMonstersCount = 0;
            foreach (CellPosition pos in _cellCache)
            {
                if (FinalMapGrid.GetCell(pos).CalculateIsOneWideCorridor(FinalMapGrid))
                {
                    continue;
                }

                // processedMonstersCount is shared across cells, so each member is looked at once.
                // The inner loop skips mobile members until it finds the next immobile one, places
                // it and moves on to the next cell.
                while (processedMonstersCount < unit.GetMembersCount())
                {
                    string monsterId = unit.GetMember(processedMonstersCount, out bool isLeader);
                    processedMonstersCount++;
                    if (!IsClassImmobile(monsterId))
                    {
                        continue;
                    }

                    debugData.Monsters.Add(new DungeonGeneratedDebugData.MonsterData
                    {
                        MonsterId = monsterId,
                        IsLeader = isLeader,
                        Position = pos
                    });

                    Monster monster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty,
                        _creatures, _raidMetadata, _turnController, monsterId, pos,
                        unit.GroupIndex, true, -1, isLeader, unit.TechLevelLimit, -1, null, "", "",
                        unit.FactionId, null);
                    DeleteAvailableCell(pos);
                    monster.CreatureData.IsQuestCreature = unit.IsQuestGroup;
                    monster.CreatureData.IsEventCreature = unit.IsEventGroup;
                    monster.CreatureData.CreatureAlliance = unit.Alliance;
                    spawnedCount++;
                    break;
                }
            }

            _cellCache.Clear();
            // Cells taken in the first pass are gone from the monster-free set, so the recount
            // only has to cover the members still to place. For example, 7 free cells and one
            // immobile member of 5 leave 6 cells for the other 4.
            if (GetFreeCellsAroundPoint(x, y, _cellCache) < creaturesCount - spawnedCount)
            {
                return false;
            }

            processedMonstersCount = 0;
            foreach (CellPosition pos in _cellCache)
            {
                while (processedMonstersCount < unit.GetMembersCount())
                {
                    string monsterId = unit.GetMember(processedMonstersCount, out bool isLeader);
                    processedMonstersCount++;
                    if (IsClassImmobile(monsterId))
                    {
                        continue;
                    }

                    debugData.Monsters.Add(new DungeonGeneratedDebugData.MonsterData
                    {
                        MonsterId = monsterId,
                        IsLeader = isLeader,
                        Position = pos
                    });
                    Monster monster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty,
                        _creatures, _raidMetadata, _turnController,
                        monsterId, pos,
                        unit.GroupIndex, true, -1, isLeader, unit.TechLevelLimit, -1, null, "", "",
                        unit.FactionId, null);


                    if (isLeader)
                    {
                        monster.Behaviour.CanMigrate = true;
                    }

                    monster.CreatureData.CreatureAlliance = unit.Alliance;
                    DeleteAvailableCell(pos);
                    monster.CreatureData.IsQuestCreature = unit.IsQuestGroup;
                    monster.CreatureData.IsEventCreature = unit.IsEventGroup;
                    spawnedCount++;
                    break;
                }
            }

            _debugData.MonstersUsedPoints += debugData.Points;
            _debugData.MonstersData.Add(debugData);

            return true;
        }

        /// <summary>
        /// A mob class counts as immobile when any of its body types is flagged Immobile.
        /// </summary>
        private bool IsClassImmobile(string mobClassId)
        {
            MobClassRecord mobClass = Data.MobClasses.GetRecord(mobClassId);

            foreach (string bodyTypeId in mobClass.BodyTypes)
            {
                BodyTypeRecord bodyType = Data.BodyTypes.GetRecord(bodyTypeId);
                if (bodyType.Immobile)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills cellCache with the monster-free cells of the 3 x 3 block around (x, y), column by
        /// column from x - 1, and returns how many there are.
        /// </summary>
        private int GetFreeCellsAroundPoint(int x, int y, List<CellPosition> cellCache)
        {
            cellCache.Clear();

            var freeCells = 0;
            for (int xI = x - 1; xI <= x + 1; xI++)
            {
                for (int yI = y - 1; yI <= y + 1; yI++)
                {
                    var curPos = new CellPosition(xI, yI);
                    if (_availableCellsCheckMonsters.Contains(curPos))
                    {
                        cellCache.Add(curPos);
                        freeCells++;
                    }
                }
            }

            return freeCells;
        }

        /// <summary>
        /// Static scratch list shared by every instance; it is cleared before and after each use.
        /// </summary>
        private static readonly List<MapObstacle> _categoryCandidates = new List<MapObstacle>(5);

        /// <summary>
        /// Picks a random container whose store accepts the item's class. Only CompositeItemRecord
        /// items give a class. Any other record leaves ItemClass.None, which no container matches,
        /// so such items go on the floor instead.
        /// </summary>
        private MapObstacle FindValidMapObjectForItem(string itemId, List<MapObstacle> candidates)
        {
            var record = Data.Items.GetRecord(itemId);
            if (record == null)
            {
                return null;
            }

            var itemClass = ItemClass.None;
            if (record is CompositeItemRecord itemRecord)
            {
                itemClass = itemRecord.GetRecord<ItemRecord>().ItemClass;
            }

            _categoryCandidates.Clear();
            foreach (MapObstacle obstacle in candidates)
            {
                if (obstacle.Store != null && itemClass != ItemClass.None
                                           && obstacle.Store.AllowedItemClasses.Contains(itemClass))
                {
                    _categoryCandidates.Add(obstacle);
                }
            }

            var result = _categoryCandidates.Count == 0
                ? null
                : _categoryCandidates[Random.Range(0, _categoryCandidates.Count)];
            _categoryCandidates.Clear();
            return result;
        }

        /// <summary>
        /// Picks a weighted room, then, with probability containerChance, tries a matching
        /// container, which may be anywhere in the level rather than in the picked room. Otherwise,
        /// or when no container matches, it takes a monster-free cell of the room. That floor cell
        /// is not removed from the caches, so later items may pick it again.
        /// </summary>
        private bool TrySpawnItemInRoom(GeneratedItemData item, List<CommonRoom> rooms, List<MapObstacle> containers,
            float containerChance)
        {
            CommonRoom room = GetRandomRoom(rooms);
            if (room == null)
            {
                return false;
            }

            if (containers.Count > 0 && Random.Range(0f, 1f) <= containerChance)
            {
                MapObstacle container = FindValidMapObjectForItem(item.ItemId, containers);
                if (container != null)
                {
                    SingletonMonoBehaviour<ItemFactory>.Instance.CreateItemForObjectStorage(item.ItemId, container);
                    _debugData.AddItemData(new DungeonGeneratedDebugData.ItemData
                    {
                        ItemId = item.ItemId,
                        Points = item.Points,
                        SpawnedInContainer = true,
                        Position = container.Position,
                        ContainerId = container.Store.ContainerId
                    });

                    return true;
                }
            }

            if (GetSpawnCellInPreset(room, out int x, out int y))
            {
                ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGridCanvas, item.ItemId, new CellPosition(x, y));
                _debugData.AddItemData(new DungeonGeneratedDebugData.ItemData
                {
                    ItemId = item.ItemId,
                    Points = item.Points,
                    Position = new CellPosition(x, y),
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like TrySpawnItemInRoom without containers: it picks a weighted corridor, then a
        /// monster-free cell in it.
        /// </summary>
        private bool TrySpawnItemInCorridor(GeneratedItemData item, List<CommonRoom> corridors,
            List<MapObstacle> containers)
        {
            CommonRoom room = GetRandomRoom(corridors);
            if (room == null)
            {
                return false;
            }

            if (GetSpawnCellInPreset(room, out int x, out int y))
            {
                ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGridCanvas, item.ItemId, new CellPosition(x, y));
                _debugData.AddItemData(new DungeonGeneratedDebugData.ItemData
                {
                    ItemId = item.ItemId,
                    Points = item.Points,
                    Position = new CellPosition(x, y)
                });
                return true;
            }

            return false;
        }

        private void SpawnItemsInCorridors(List<GeneratedItemData> items)
        {
            // Reads the queued corridor list; the cell caches for these corridors exist only if
            // SpawnMonsters filled them.
            List<CommonRoom> corridors = _levelStructure.RoomsByGroups[CorridorsGroupId];
            List<MapObstacle> containers = _mapObstacles.Obstacles.Where(o => o.Store != null
                    && o.Store.UseForSpawnItems).ToList();

            foreach (GeneratedItemData item in items)
            {
                if (!TrySpawnItemInCorridor(item, corridors, containers))
                {
                    Debug.LogWarning($"Failed to spawn item '{item.ItemId}' in corridors.");
                }
            }
        }

        private void SpawnItemsInRooms(DungeonGenerationPlan plan, List<GeneratedItemData> roomItemIds)
        {
            float containerPercent = GetContainerPercent(plan);

            List<CommonRoom> rooms = _levelStructure.InsertedRoomsByGroups[NoneGroupId];
            List<MapObstacle> containers = _mapObstacles.Obstacles.Where(o => o.Store != null
                    && o.Store.UseForSpawnItems).ToList();

            foreach (GeneratedItemData item in roomItemIds)
            {
                if (!TrySpawnItemInRoom(item, rooms, containers, containerPercent))
                {
                    Debug.LogWarning($"Failed to spawn item '{item.ItemId}' in rooms.");
                }
            }
        }

        /// <summary>
        /// Reads ContainersPercent as a whole-number percent and converts it to the 0..1 range, so
        /// 30 gives 0.3. Without the parameter it returns 0.
        /// </summary>
        private float GetContainerPercent(DungeonGenerationPlan plan)
        {
            if (plan.GetParameter("ContainersPercent", out var parameter))
            {
                return Convert.ToInt32(parameter) / 100f;
            }

            return 0;
        }
    }
}
