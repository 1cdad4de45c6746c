/*
 * Provides the shared base for dungeon generators. It keeps an integer code canvas, boolean masks
 * of the same size, a MapGrid that brushes paint, and a MapMetadata that collects lights, objects,
 * triggers, level entries and exits. InitBrushes must run before any drawing, because every brush
 * accessor indexes lists it fills. Generate clears the canvas and adds a global light; derived
 * generators then pick presets with RandomizeRoom, test and stamp them with ApplyTopology, and
 * copy their metadata with the Process methods, offset by the placement origin. The void methods
 * finish the map by turning leftover empty cells into cave wall or deep tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public abstract class DungeonGenerator
    {
        private List<SurfaceBrush> _surfaceBrushes = new List<SurfaceBrush>();
        /// <summary>
        /// Indices outside 0..5 return null instead of throwing. An index inside that range still
        /// throws if InitBrushes has not filled the list yet.
        /// </summary>
        protected SurfaceBrush SB(int index)
        {
            if (index < 0 || index >= 6) return null;
            return _surfaceBrushes[index];
        }
        /// <summary>
        /// These unchecked shortcuts assume InitBrushes has already run. SB0 paints floor here, and
        /// SB5 paints the deep tiles that the void scans treat as a stop marker.
        /// </summary>
        protected SurfaceBrush SB0() { return _surfaceBrushes[0]; }
        protected SurfaceBrush SB1() { return _surfaceBrushes[1]; }
        protected SurfaceBrush SB2() { return _surfaceBrushes[2]; }
        protected SurfaceBrush SB3() { return _surfaceBrushes[3]; }
        protected SurfaceBrush SB4() { return _surfaceBrushes[4]; }
        protected SurfaceBrush SB5() { return _surfaceBrushes[5]; }

        private List<CornerWallBrush> _cornerWallBrushes = new List<CornerWallBrush>();
        protected CornerWallBrush CWB(int index)
        {
            if (index < 0 || index >= 6) return null;
            return _cornerWallBrushes[index];
        }
        protected CornerWallBrush CWB0() { return _cornerWallBrushes[0]; }
        protected CornerWallBrush CWB1() { return _cornerWallBrushes[1]; }
        protected CornerWallBrush CWB2() { return _cornerWallBrushes[2]; }
        protected CornerWallBrush CWB3() { return _cornerWallBrushes[3]; }
        protected CornerWallBrush CWB4() { return _cornerWallBrushes[4]; }
        protected CornerWallBrush CWB5() { return _cornerWallBrushes[5]; }

        private List<FacadeWallBrush> _facadeWallBrushes = new List<FacadeWallBrush>();
        protected FacadeWallBrush FWB(int index)
        {
            if (index < 0 || index >= 6) return null;
            return _facadeWallBrushes[index];
        }
        protected FacadeWallBrush FWB0() { return _facadeWallBrushes[0]; }
        protected FacadeWallBrush FWB1() { return _facadeWallBrushes[1]; }
        protected FacadeWallBrush FWB2() { return _facadeWallBrushes[2]; }
        protected FacadeWallBrush FWB3() { return _facadeWallBrushes[3]; }
        protected FacadeWallBrush FWB4() { return _facadeWallBrushes[4]; }
        protected FacadeWallBrush FWB5() { return _facadeWallBrushes[5]; }

        private List<string> _vertDoorIds = new List<string>();
        /// <summary>
        /// Returns null outside 0..3. Otherwise it reads the list copied from plan.VertDoorIds, so
        /// a plan with fewer than four ids throws on the missing indices.
        /// </summary>
        protected string VD(int index)
        {
            if (index < 0 || index >= 4) return null;
            return _vertDoorIds[index];
        }
        private List<string> _horDoorIds = new List<string>();
        /// <summary>
        /// Same bounds rule as VD, over the ids copied from plan.HorDoorIds.
        /// </summary>
        protected string HD(int index)
        {
            if (index < 0 || index >= 4) return null;
            return _horDoorIds[index];
        }

        [Inject(allowNull: false)]
        protected PerkFactory _perkFactory;
        [Inject(allowNull: false)]
        protected Difficulty _difficulty;
        [Inject(allowNull: false)]
        protected Statistics _statistics;
        [Inject(allowNull: false)]
        protected Creatures _creatures;
        [Inject(allowNull: false)]
        protected TurnController _turnController;
        [Inject(allowNull: false)]
        protected ItemsOnFloor _itemsOnFloor;
        [Inject(allowNull: false)]
        protected MapObstacles _mapObstacles;
        [Inject(allowNull: false)]
        protected Visibilities _visibilities;
        [Inject(allowNull: false)]
        protected DungeonGeneratedDebugData _debugData;

        [Inject(allowNull: false)]
        protected RaidMetadata _raidMetadata;
        [Inject(allowNull: false)]
        protected ItemsPrices _itemsPrices;

        /// <summary>
        /// Receives every tile written by ApplyCellToCanvas, and the void scans read it back
        /// through FinalMapGrid.
        /// </summary>
        protected MapGrid _mapGridCanvas;
        protected MapMetadata _mapMetadata;

        /// <summary>
        /// Its MapGrid is set to _mapGridCanvas in the constructor, so brushes painting through
        /// _finalPreset.MapGrid write into that same grid. SetFinalData replaces only
        /// _mapGridCanvas.
        /// </summary>
        protected PresetHeader _finalPreset;
        protected InputGenData _inputGenData;
        protected ISysTilesDrawer SysDrawer;
        /// <summary>
        /// Optional callback that DrawSurface invokes with each floor cell it draws.
        /// </summary>
        protected Action<int, int> _onDrawFloorAction;
        protected List<int> _forbidMonsterSpawnBinaryIds = new List<int>();

        public int CanvasWidth { get; protected set; }
        public int CanvasHeight { get; protected set; }
        /// <summary>
        /// Indexed [x, y], like the three masks below. The same codes are written by DrawSurface,
        /// FillRect and the cave helpers, while ApplyCellToCanvas stores the cast MapCellType.
        /// </summary>
        public int[,] Canvas { get; protected set; }
        public bool[,] NoConnectionCells { get; protected set; }
        public bool[,] ReservedCells { get; protected set; }
        /// <summary>
        /// Set by MakeCaveWall. ApplyTopology rejects any preset that touches a set cell, and the
        /// void scans skip set cells. ClearCanvas does not reset it.
        /// </summary>
        public bool[,] RoomForbidenCells { get; protected set; }

        public MapGrid FinalMapGrid => _mapGridCanvas;
        public MapMetadata FinalMapMetadata => _mapMetadata;

        protected List<CommonRoom> _spawnedMonsterRooms = new List<CommonRoom>();
        /// <summary>
        /// Reusable buffer of (weight, preset binary id) pairs for RandomizeRoom. It is emptied
        /// before and after each pick.
        /// </summary>
        protected List<Tuple<float, int>> _cachedVariants = new List<Tuple<float, int>>(20);

        /// <summary>
        /// Counts how often each preset binary id has been picked, so RandomizeRoom can lower its
        /// weight. Neither Generate nor ClearCanvas resets it.
        /// </summary>
        protected Dictionary<int, int> _usedPresets = new Dictionary<int, int>(10);

        /// <summary>
        /// Resize must run before _finalPreset is built, because the preset header captures the
        /// grid that Resize creates.
        /// </summary>
        public DungeonGenerator(ISysTilesDrawer drawer, int width, int height)
        {
            SysDrawer = drawer;
            Resize(width, height);
            _mapMetadata = new MapMetadata();
            _finalPreset = new PresetHeader
            {
                MapGrid = _mapGridCanvas
            };
        }

        /// <summary>
        /// Builds six brush triples from the plan's tile ids, so each plan list needs at least six
        /// entries. Each surface brush is given the corner wall brush of the same index. The door
        /// id lists are replaced as well.
        /// </summary>
        public void InitBrushes(DungeonGenerationPlan plan)
        {
            _surfaceBrushes.Clear();
            _facadeWallBrushes.Clear();
            _cornerWallBrushes.Clear();
            for (int i = 0; i < 6; i++)
            {
                CornerWallBrush cornerWallBrush = new CornerWallBrush();
                cornerWallBrush.Set(plan.CornerWallTileIds[i].index, Data.Tilesets.GetById(plan.CornerWallTileIds[i].tilesetId));
                FacadeWallBrush facadeWallBrush = new FacadeWallBrush();
                facadeWallBrush.Set(plan.FacadeWallTileIds[i].index, Data.Tilesets.GetById(plan.FacadeWallTileIds[i].tilesetId));
                // The surface brush receives its paired corner wall brush at construction, before
                // its own tile is set.
                SurfaceBrush surfaceBrush = new SurfaceBrush(cornerWallBrush);
                surfaceBrush.Set(plan.SurfaceTileIds[i].index, Data.Tilesets.GetById(plan.SurfaceTileIds[i].tilesetId));
                _surfaceBrushes.Add(surfaceBrush);
                _cornerWallBrushes.Add(cornerWallBrush);
                _facadeWallBrushes.Add(facadeWallBrush);
            }
            _vertDoorIds.Clear();
            _vertDoorIds.AddRange(plan.VertDoorIds);
            _horDoorIds.Clear();
            _horDoorIds.AddRange(plan.HorDoorIds);
        }

        /// <summary>
        /// Swaps in the grid and metadata that FinalMapGrid and FinalMapMetadata expose.
        /// _finalPreset.MapGrid keeps pointing at the grid created in the constructor.
        /// </summary>
        public void SetFinalData(MapGrid mapGrid, MapMetadata mapMetadata)
        {
            _mapGridCanvas = mapGrid;
            _mapMetadata = mapMetadata;
        }

        /// <summary>
        /// Base step for derived generators: it stores the input, resets the canvas and masks, and
        /// registers one global light. It always returns true; overrides call it and then build the
        /// layout.
        /// </summary>
        public virtual bool Generate(DungeonGenerationPlan plan, PresetLoader loadedPresets, InputGenData inputGenData)
        {
            _inputGenData = inputGenData;
            ClearCanvas();
            // The global light takes the next unique object id from the metadata counter. It is
            // placed at the origin, with colour and intensity taken from the plan.
            _mapMetadata.AddLight(new MapLightMetadata
            {
                UniqueId = _mapMetadata.GetNextObjIdAndIncreaseCounter(),
                ObstacleName = "6487ece4-ad1f-4e47-ab99-0103442ff574",
                Pos = CellPosition.Zero,
                color = plan.GlobalLightColor,
                intensity = plan.GlobalLightIntensity,
                lightType = UnityEngine.Rendering.Universal.Light2D.LightType.Global
            });

            return true;
        }

        /// <summary>
        /// Default hooks are empty. SpawnSpecialItems reports success unless a derived generator
        /// overrides it.
        /// </summary>
        public virtual void ExecuteAsStaticLocation() { }

        public virtual void SpawnMonsters(DungeonGenerationPlan plan, List<Unit> units) { }
        public virtual void SpawnItems(DungeonGenerationPlan plan, List<GeneratedItemData> itemIds, float remainsPoints) { }
        public virtual bool SpawnSpecialItems(List<string> itemIds) { return true; }
        public virtual void SpawnManualItemDropForContainers(DungeonGenerationPlan plan, int techLevelLimit, ref int totalPoints) { }
        public virtual void ExcludeMonstersFromRoomAt(CellPosition cellPosition) { }

        /// <summary>
        /// Allocates the grid and all four arrays at width by height. Every later loop bounds
        /// itself by CanvasWidth and CanvasHeight, and ValidCell checks against the same values.
        /// </summary>
        private void Resize(int width, int height)
        {
            CanvasWidth = width;
            CanvasHeight = height;
            _mapGridCanvas = new MapGrid();
            _mapGridCanvas.Resize(width, height, Direction.LeftUp, out int _, out int _, forceAllCellsToEmpty: true);
            Canvas = new int[CanvasWidth, CanvasHeight];
            ReservedCells = new bool[CanvasWidth, CanvasHeight];
            NoConnectionCells = new bool[CanvasWidth, CanvasHeight];
            RoomForbidenCells = new bool[CanvasWidth, CanvasHeight];
        }

        /// <summary>
        /// Each door becomes a map object that takes a fresh unique id from the metadata counter at
        /// the given cell.
        /// </summary>
        protected void DrawDoor(string doorId, CellPosition pos)
        {
            MapObjectMetadata md = new MapObjectMetadata
            {
                UniqueId = _mapMetadata.GetNextObjIdAndIncreaseCounter(),
                ObstacleName = doorId,
                Pos = pos
            };
            _mapMetadata.AddObject(md);
        }

        /// <summary>
        /// Same as DrawDoor, with the ladder id as the obstacle name.
        /// </summary>
        protected void DrawLadder(string ladderId, CellPosition pos)
        {
            MapObjectMetadata md = new MapObjectMetadata
            {
                UniqueId = _mapMetadata.GetNextObjIdAndIncreaseCounter(),
                ObstacleName = ladderId,
                Pos = pos
            };
            _mapMetadata.AddObject(md);
        }

        /// <summary>
        /// ValidCell checks only (x, y) itself. The writes at y-1, y+1 and y+2 rely on the caller
        /// keeping those rows inside the canvas.
        /// </summary>
        protected void DrawSurface(int x, int y)
        {
            //Для поверхности нужен еще забор и тень
            if (!ValidCell(x, y)) return;
            // The rows above are marked only while still 0, so codes written earlier by other
            // rooms or walls are kept. The centre cell is always overwritten with 1.
            if (Canvas[x, y + 1] == 0) Canvas[x, y + 1] = 2;
            Canvas[x, y] = 1;
            if (Canvas[x, y - 1] == 0) Canvas[x, y - 1] = 4;
            if (Canvas[x, y + 2] == 0) Canvas[x, y + 2] = 2;
            // The callback runs before the brushes paint, with the same cell the canvas was just
            // marked at.
            _onDrawFloorAction?.Invoke(x, y);
            // After painting the floor tile, the corner wall brush re-checks the facade walls
            // around the cell so edges adjacent to the new floor are updated.
            SB0().Draw(_finalPreset.MapGrid, new CellPosition(x, y));
            CWB0().CheckNeighbourFacadeWalls(_finalPreset.MapGrid, new CellPosition(x, y));
        }

        /// <summary>
        /// Resets the code canvas and the reserved and no-connection masks. RoomForbidenCells, the
        /// tile grid and the metadata are left as they are.
        /// </summary>
        protected void ClearCanvas()
        {
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    Canvas[x, y] = (int)MapCellType.None;
                    ReservedCells[x, y] = false;
                    NoConnectionCells[x, y] = false;
                }
            }
        }

        /// <summary>
        /// Walks the preset cell by cell and returns false at the first cell that falls outside the
        /// canvas, lands on a forbidden cell, or overlaps in a way that is not allowed. With
        /// putTiles true, cells already visited have been written before a false return. Calling it
        /// first with putTiles false checks placement without painting anything.
        /// </summary>
        protected bool ApplyTopology(int startX, int startY, PresetHeader presetHeader, bool putTiles = true)
        {
            int maxW = presetHeader.MapGrid.MaxWidth;
            int maxH = presetHeader.MapGrid.MaxHeight;
            for (int x = 0; x < maxW; x++)
            {
                for (int y = 0; y < maxH; y++)
                {
                    int canvasX = startX + x;
                    int canvasY = startY + y;
                    if (!ValidCell(canvasX, canvasY) || RoomForbidenCells[canvasX, canvasY])
                        return false;
                    if (canvasX == -1 && canvasY == -1)
                        continue;
                    MapCell cellToSet = presetHeader.MapGrid.GetCell(x, y);
                    MapCell receptionCell = _mapGridCanvas.GetCell(canvasX, canvasY);
                    // Overlap between two non-empty cells is allowed only when the canvas cell is
                    // a wall surface that the preset marks as a wall cell, or when both cells are
                    // Deep.
                    if (receptionCell.Type != MapCellType.None && cellToSet.Type != MapCellType.None)
                    {
                        bool offlineWall = receptionCell.IsWallSurfaceType;
                        bool diffTile = receptionCell.Type == cellToSet.Type && receptionCell.Type == MapCellType.Deep;
                        if (offlineWall && !presetHeader.genMetadata.IsWallCell(x, y))
                            return false;
                        if (!offlineWall && !diffTile)
                            return false;
                    }
                    // An existing facade wall is not replaced by a plain wall from the preset. Any
                    // other non-empty preset cell is copied.
                    if (putTiles && cellToSet.Type != MapCellType.None)
                    {
                        bool ok = true;
                        if (receptionCell.Type == MapCellType.FacadeWall && cellToSet.Type == MapCellType.Wall)
                            ok = false;
                        if (ok)
                            ApplyCellToCanvas(canvasX, canvasY, presetHeader.MapGrid.GetCell(x, y));
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Copies the preset's level entries and exits into the final metadata, keeping their
        /// indices and shifting their positions by the placement origin.
        /// </summary>
        protected void ProcessSys(int startX, int startY, PresetHeader presetHeader)
        {
            foreach (var entry in presetHeader.mapMetadata.LevelEntries)
            {
                _mapMetadata.AddLevelEntry(entry.Index, startX + entry.Position.X, startY + entry.Position.Y);
            }
            foreach (var entry in presetHeader.mapMetadata.LevelExits)
            {
                _mapMetadata.AddLevelExit(entry.Index, startX + entry.Position.X, startY + entry.Position.Y);
            }
        }

        /// <summary>
        /// Monster and item ids are carried over unchanged, shifted from preset-local to canvas
        /// positions. For example, an entry at (2,3) placed at (10,20) lands at (12,23).
        /// </summary>
        protected void ProcessContent(int startX, int startY, PresetHeader presetHeader)
        {
            foreach (var entry in presetHeader.mapMetadata.Monsters)
            {
                int x = startX + entry.Position.X;
                int y = startY + entry.Position.Y;
                FinalMapMetadata.Monsters.Add(new IdAndPositionMetadata(entry.Id, new CellPosition(x, y)));
            }
            foreach (var entry in presetHeader.mapMetadata.Items)
            {
                int x = startX + entry.Position.X;
                int y = startY + entry.Position.Y;
                FinalMapMetadata.Items.Add(new IdAndPositionMetadata(entry.Id, new CellPosition(x, y)));
            }
        }

        /// <summary>
        /// Clones each obstacle, light and trigger, shifts its position by the origin, and gives it
        /// a new unique id from the final metadata counter. Ids carried over from the preset are
        /// replaced.
        /// </summary>
        protected void ProcessMapObjects(int startX, int startY, PresetHeader presetHeader)
        {
            foreach (var mapObjectMetadata in presetHeader.mapMetadata.MapObstacles)
            {
                MapObjectMetadata newMapObjectMetadata = new MapObjectMetadata();
                newMapObjectMetadata.Clone(mapObjectMetadata);
                newMapObjectMetadata.Pos = new CellPosition(startX + mapObjectMetadata.Pos.X, startY + mapObjectMetadata.Pos.Y);
                newMapObjectMetadata.UniqueId = FinalMapMetadata.GetNextObjIdAndIncreaseCounter();
                FinalMapMetadata.AddObject(newMapObjectMetadata);
            }

            foreach (var lightMetadata in presetHeader.mapMetadata.MapLights)
            {
                MapLightMetadata newLightMetadata = new MapLightMetadata();
                newLightMetadata.Clone(lightMetadata);
                newLightMetadata.Pos = new CellPosition(startX + lightMetadata.Pos.X, startY + lightMetadata.Pos.Y);
                newLightMetadata.UniqueId = FinalMapMetadata.GetNextObjIdAndIncreaseCounter();
                FinalMapMetadata.AddLight(newLightMetadata);
            }

            foreach (var mapTriggerMetadata in presetHeader.mapMetadata.MapTriggers)
            {
                MapTriggerMetadata newMapTriggerMetadata = new MapTriggerMetadata();
                newMapTriggerMetadata.Clone(mapTriggerMetadata);
                newMapTriggerMetadata.Pos = new CellPosition(startX + mapTriggerMetadata.Pos.X, startY + mapTriggerMetadata.Pos.Y);
                newMapTriggerMetadata.UniqueId = FinalMapMetadata.GetNextObjIdAndIncreaseCounter();
                FinalMapMetadata.AddTrigger(newMapTriggerMetadata);
            }
        }

        /// <summary>
        /// Keeps the tile grid and the code canvas in step: the cell data is copied into the grid
        /// cell, and its type is stored as the canvas code.
        /// </summary>
        protected void ApplyCellToCanvas(int x, int y, MapCell cell)
        {
            _mapGridCanvas.GetCell(x, y).Clone(cell);
            Canvas[x, y] = (int)cell.Type;
        }

        /// <summary>
        /// Marks the preset's ignore-connection joints on NoConnectionCells, shifted by the origin.
        /// There is no bounds check, so every joint must land inside the canvas.
        /// </summary>
        protected void InitNoConnectionJoints(PresetHeader header, int startX, int startY)
        {
            for (int i = 0; i < header.genMetadata.IgnoreConnectionJoints.Length; i++)
            {
                CellPosition cell = header.genMetadata.IgnoreConnectionJoints[i];
                NoConnectionCells[startX + cell.X, startY + cell.Y] = true;
            }
        }

        /// <summary>
        /// Both corners are inclusive. For example, a 5x3 preset at (10,4) gives (10,4) and (14,6).
        /// </summary>
        protected void CalcCorners(PresetHeader presetHeader, int lowerLeftX, int lowerLeftY,
            ref CellPosition leftLowerPos, ref CellPosition rightUpperPos)
        {
            leftLowerPos = new CellPosition(lowerLeftX, lowerLeftY);
            rightUpperPos = new CellPosition(lowerLeftX + presetHeader.MapGrid.MaxWidth - 1,
                lowerLeftY + presetHeader.MapGrid.MaxHeight - 1);
        }

        /// <summary>
        /// Valid range is 0..CanvasWidth-1 by 0..CanvasHeight-1.
        /// </summary>
        protected bool ValidCell(int x, int y)
        {
            return x >= 0 && x < CanvasWidth && y >= 0 && y < CanvasHeight;
        }

        /// <summary>
        /// Performs a weighted pick among the rule's presets and records the pick in _usedPresets.
        /// Presets flagged SpawnUnique never enter the candidate list.
        /// </summary>
        protected PresetHeader RandomizeRoom(PresetRule rule, PresetLoader presetLoader)
        {
            _cachedVariants.Clear();
            for (int i = 0; i < rule.PresetBinaryIds.Count; i++)
            {
                PresetHeader presetHeader = presetLoader.GetLoadedPreset(rule.PresetBinaryIds[i]);
                if (!presetHeader.genMetadata.SpawnUnique)
                {
                    _usedPresets.TryGetValue(rule.PresetBinaryIds[i], out var foundedPresetsCount);
                    int presetWeight = presetHeader.genMetadata.PresetWeight;
                    const int PresetPenalty = 15; //вес пресета уменьшается на это значение с каждым заспавненным дубликатом
                    const int PresetMinLimitfinalWeight = 10;//минимальное значение
                    // Each earlier pick costs 15 weight, but the result never falls below 10 once
                    // the preset has been used. For example, weight 50 drops to 20 after two uses
                    // and to 10 after three, since 5 is raised to 10. A base weight under 10 is
                    // also raised to 10 after its first use.
                    if (foundedPresetsCount > 0)
                        presetWeight = Mathf.Max(presetWeight - PresetPenalty * foundedPresetsCount, PresetMinLimitfinalWeight);
                    _cachedVariants.Add(new Tuple<float, int>(presetWeight, rule.PresetBinaryIds[i]));
                }
            }
            // Candidates are passed as (weight, id) tuples, and the returned id is looked up again
            // in the loader.
            int selectedPresetBinaryId = DropManager.GenerateDrop(_cachedVariants);
            // TryAdd inserts a count of 1 on the first pick; later picks increment the existing
            // count.
            if (_usedPresets.TryAdd(selectedPresetBinaryId, value: 1) == false)
                _usedPresets[selectedPresetBinaryId]++;
            _cachedVariants.Clear();
            return presetLoader.GetLoadedPreset(selectedPresetBinaryId);
        }

        /// <summary>
        /// Both ranges are inclusive. Coordinates are clamped into the canvas, so rectangle parts
        /// outside it collapse onto the border row or column, which is then painted repeatedly.
        /// </summary>
        protected void FillRect(bool fillFloor, bool fillWall, int x, int y, int x2, int y2)
        {
            for (int i = x; i <= x2; i++)
            {
                for (int j = y; j <= y2; j++)
                {
                    int canvasX = Mathf.Clamp(i, 0, CanvasWidth - 1);
                    int canvasY = Mathf.Clamp(j, 0, CanvasHeight - 1);
                    if (fillFloor)
                    {
                        SB0().Draw(_finalPreset.MapGrid, new CellPosition(canvasX, canvasY));
                        Canvas[canvasX, canvasY] = 1;
                        CWB0().CheckNeighbourFacadeWalls(_finalPreset.MapGrid, new CellPosition(canvasX, canvasY));
                    }
                    // Wall filling only sets code 2 and re-checks facade walls; it draws no wall
                    // tile. When both flags are true, the floor tile stays painted but the code
                    // ends as 2.
                    if (fillWall)
                    {
                        Canvas[canvasX, canvasY] = 2;
                        CWB0().CheckNeighbourFacadeWalls(_finalPreset.MapGrid, new CellPosition(canvasX, canvasY));
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same inclusive, clamped ranges as FillRect. The debug layer is redrawn once,
        /// after all tiles are set.
        /// </summary>
        protected void FillDebugRect(byte tileId, int x, int y, int x2, int y2)
        {
            for (int i = x; i <= x2; i++)
            {
                for (int j = y; j <= y2; j++)
                {
                    int canvasX = Mathf.Clamp(i, 0, CanvasWidth - 1);
                    int canvasY = Mathf.Clamp(j, 0, CanvasHeight - 1);
                    SysDrawer.DrawDebugTile(canvasX, canvasY, tileId);
                }
            }
            SysDrawer.RedrawDebugLayer();
        }

        #region Void Methods
        /// <summary>
        /// Turns every empty grid cell into a cave wall, making the rest of the map solid.
        /// </summary>
        protected void FillVoidsSolid()
        {
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None)
                    {
                        MakeCaveWall(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// A cave wall gets code 2, the sixth corner wall brush tile, and a forbidden flag. The
        /// flag keeps later presets from overlapping it and makes the TryFill helpers skip it as a
        /// centre.
        /// </summary>
        void MakeCaveWall(int x, int y)
        {
            Canvas[x, y] = 2;
            CWB5().Draw(_finalPreset.MapGrid, new CellPosition(x, y));
            RoomForbidenCells[x, y] = true;
        }

        /// <summary>
        /// Turns every empty grid cell into a deep tile.
        /// </summary>
        protected void FillVoidsSpace()
        {
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None)
                    {
                        MakeCaveDeep(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// The facade wall check is switched off only while this one deep tile is drawn, then
        /// restored for later SB5 draws.
        /// </summary>
        void MakeCaveDeep(int x, int y)
        {
            Canvas[x, y] = 5;
            SB5().SetIgnoreFacadeWallCheck(true);
            SB5().Draw(_finalPreset.MapGrid, new CellPosition(x, y));
            SB5().SetIgnoreFacadeWallCheck(false);
        }

        /// <summary>
        /// First turns each empty, non-forbidden cell that is enclosed along a column or a row into
        /// a cave wall, then turns what is left into deep tiles.
        /// </summary>
        protected void FillInnerSolidOuterSpace()
        {
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None)
                    {
                        if (RoomForbidenCells[x, y])
                            continue;
                        // The scan runs in place, so walls placed earlier in the same pass count
                        // as non-empty neighbours for the cells after them.
                        if (IsUpperOrLowerWallsExist(x, y) || IsLeftOrRightWallsExist(x, y))
                        {
                            MakeCaveWall(x, y);
                        }
                    }
                }
            }
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None)
                    {
                        MakeCaveDeep(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the column toward lower y, then toward higher y. A side counts only if it reaches
        /// a non-empty cell before a deep tile, which is recognised by its layer 1 tileset id
        /// matching SB5. Both sides must succeed; a cell on row 0 or the last row always fails.
        /// </summary>
        bool IsUpperOrLowerWallsExist(int centerX, int centerY)
        {
            int y = centerY;
            bool final1 = false;
            bool final2 = false;
            while (y > 0)
            {
                y--;
                MapCell usedCell = FinalMapGrid.GetCell(centerX, y);
                if (usedCell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                    break; // Остановка, если встретили деп
                if (usedCell.Type != MapCellType.None)
                {
                    final1 = true; // Найдена непустая ячейка сверху
                    break;
                }
            }
            y = centerY;
            while (y < FinalMapGrid.MaxHeight - 1)
            {
                y++;
                MapCell usedCell = FinalMapGrid.GetCell(centerX, y);
                if (usedCell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                    break; // Остановка, если встретили деп
                if (usedCell.Type != MapCellType.None)
                {
                    final2 = true; // Найдена непустая ячейка снизу
                    break;
                }
            }
            return final1 && final2;
        }

        /// <summary>
        /// Same two-sided test as IsUpperOrLowerWallsExist, run along the row instead of the
        /// column.
        /// </summary>
        bool IsLeftOrRightWallsExist(int centerX, int centerY)
        {
            int x = centerX;
            bool final1 = false;
            bool final2 = false;
            while (x > 0)
            {
                x--;
                MapCell usedCell = FinalMapGrid.GetCell(x, centerY);
                if (usedCell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                    break; // Остановка, если встретили деп
                if (usedCell.Type != MapCellType.None)
                {
                    final1 = true; // Найдена непустая ячейка слева
                    break;
                }
            }
            x = centerX;
            while (x < FinalMapGrid.MaxWidth - 1)
            {
                x++;
                MapCell usedCell = FinalMapGrid.GetCell(x, centerY);
                if (usedCell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                    break; // Остановка, если встретили деп
                if (usedCell.Type != MapCellType.None)
                {
                    final2 = true; // Найдена непустая ячейка справа
                    break;
                }
            }
            return final1 && final2;
        }

        /// <summary>
        /// Four passes: enclosed empty cells become walls; walls are grown along columns and then
        /// rows by 1 to 3 random cells from existing solid neighbours; every cell still empty
        /// becomes deep. This produces ragged rock edges.
        /// </summary>
        protected void FillVoidsAsteroid()
        {
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None)
                    {
                        if (RoomForbidenCells[x, y])
                            continue;
                        if (IsUpperOrLowerWallsExist(x, y) || IsLeftOrRightWallsExist(x, y))
                        {
                            MakeCaveWall(x, y);
                        }
                    }
                }
            }
            for (int x = 0; x < CanvasWidth; x++)
            {
                // Проход сверху вниз
                for (int y = 0; y < CanvasHeight; y++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    // Growth starts from cells that are empty or carry the sixth corner wall
                    // tileset. UnityEngine.Random.Range with int arguments excludes the upper
                    // bound, so depth is 1, 2 or 3.
                    if (cell.Type == MapCellType.None || cell.GetTilesetId(1) == CWB5().CurrentTileset.ShortId)
                    {
                        TryFillLowerVoid(x, y, UnityEngine.Random.Range(1, 4));
                    }
                }
                // Проход снизу вверх
                for (int y = CanvasHeight - 1; y >= 0; y--)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None || cell.GetTilesetId(1) == CWB5().CurrentTileset.ShortId)
                    {
                        TryFillUpperVoid(x, y, UnityEngine.Random.Range(1, 4));
                    }
                }
            }
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None || cell.GetTilesetId(1) == CWB5().CurrentTileset.ShortId)
                    {
                        TryFillLeftVoid(x, y, UnityEngine.Random.Range(1, 4));
                    }
                }
                for (int x = CanvasWidth - 1; x >= 0; x--)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None || cell.GetTilesetId(1) == CWB5().CurrentTileset.ShortId)
                    {
                        TryFillRightVoid(x, y, UnityEngine.Random.Range(1, 4));
                    }
                }
            }
            for (int y = 0; y < CanvasHeight; y++)
            {
                for (int x = 0; x < CanvasWidth; x++)
                {
                    MapCell cell = FinalMapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.None)
                    {
                        MakeCaveDeep(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a solid, non-deep neighbour at y-1 and a non-forbidden centre. It then walls empty
        /// cells from y up to y+depth-1. For example, y=10 with depth 3 fills 10, 11 and 12. Each
        /// filled cell becomes forbidden, so a later call centred on it returns at once and growth
        /// does not chain.
        /// </summary>
        void TryFillUpperVoid(int centerX, int centerY, int depth)
        {
            MapCell cell = FinalMapGrid.GetCell(centerX, centerY - 1);
            if (cell == null || cell.Type == MapCellType.None || RoomForbidenCells[centerX, centerY] || cell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                return;
            int y = centerY - 1;
            while (y < centerY + depth - 1)
            {
                y++;
                cell = FinalMapGrid.GetCell(centerX, y);
                if (cell == null)
                    break;
                if (cell.Type == MapCellType.None)
                {
                    MakeCaveWall(centerX, y);
                }
            }
        }

        /// <summary>
        /// Mirror of TryFillUpperVoid. The neighbour is checked at y+1 and cells are filled from y
        /// down to y-depth+1; for example, y=10 with depth 2 fills 10 and 9.
        /// </summary>
        void TryFillLowerVoid(int centerX, int centerY, int depth)
        {
            MapCell cell = FinalMapGrid.GetCell(centerX, centerY + 1);
            if (cell == null || cell.Type == MapCellType.None || RoomForbidenCells[centerX, centerY] || cell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                return;
            int y = centerY + 1;
            while (y > centerY - depth + 1)
            {
                y--;
                cell = FinalMapGrid.GetCell(centerX, y);
                if (cell == null)
                    break;
                if (cell.Type == MapCellType.None)
                {
                    MakeCaveWall(centerX, y);
                }
            }
        }

        /// <summary>
        /// Row counterpart: the neighbour is checked at x+1 and empty cells are walled from x down
        /// to x-depth+1.
        /// </summary>
        void TryFillLeftVoid(int centerX, int centerY, int depth)
        {
            MapCell cell = FinalMapGrid.GetCell(centerX + 1, centerY);
            if (cell == null || cell.Type == MapCellType.None || RoomForbidenCells[centerX, centerY] || cell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                return;
            int x = centerX + 1;
            while (x > centerX - depth + 1)
            {
                x--;
                cell = FinalMapGrid.GetCell(x, centerY);
                if (cell == null)
                    break;
                if (cell.Type == MapCellType.None)
                {
                    MakeCaveWall(x, centerY);
                }
            }

        }

        /// <summary>
        /// Row counterpart: the neighbour is checked at x-1 and empty cells are walled from x up to
        /// x+depth-1.
        /// </summary>
        void TryFillRightVoid(int centerX, int centerY, int depth)
        {
            MapCell cell = FinalMapGrid.GetCell(centerX - 1, centerY);
            if (cell == null || cell.Type == MapCellType.None || RoomForbidenCells[centerX, centerY] || cell.GetTilesetId(1) == SB5().CurrentTileset.ShortId)
                return;
            int x = centerX - 1;
            while (x < centerX + depth - 1)
            {
                x++;
                cell = FinalMapGrid.GetCell(x, centerY);
                if (cell == null)
                    break;
                if (cell.Type == MapCellType.None)
                {
                    MakeCaveWall(x, centerY);
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds one candidate placement of a preset next to an existing room: its direction,
        /// origin, door cell and index, pass flags, and a chosen joint.
        /// </summary>
        protected struct RoomPresetToInsert
        {
            public Direction dir;
            public int posX, posY;
            public int doorX, doorY, doorIndex;
            public bool additPassIsUpper, putWidePass;
            public CommonRoom usedRoom;
            public CellPosition rndJoint;

            /// <summary>
            /// Positions, the door index and the joint start at -1, the direction at Center and
            /// both flags at false, rather than at the default zero values.
            /// </summary>
            public RoomPresetToInsert(CommonRoom roomToConnect)
            {
                dir = Direction.Center;
                posX = posY = doorX = doorY = -1;
                doorIndex = -1;
                usedRoom = roomToConnect;
                additPassIsUpper = putWidePass = false;
                rndJoint = new CellPosition(-1, -1);
            }
        }
    }
}
