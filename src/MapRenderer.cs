/*
 * Draws the map grid onto Unity tilemaps: a floor layer, a decal layer, two liquid layers split by
 * multiply blending, and a fire layer. It also converts between cell coordinates, world positions
 * and the mouse cursor. Initialize must run first, because it sets the 0.28-unit tile size the
 * conversions use, then clears and sizes the layers and paints every cell. Each liquid method
 * writes level, type and tile id into the MapCell, raises LiquidUpdated so the visibility liquid
 * snapshot is refreshed, and then redraws the cell. A cell whose LiquidVisualDelayedTo lies in the
 * future is queued instead, and Update draws it once that time has passed. When _useVisibilities
 * is true, drawing reads the visibility snapshots rather than the cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
    [RegisterInState]
    [RequireComponent(typeof(Grid))]
    public class MapRenderer : MonoBehaviour
    {
        /// <summary>
        /// Every liquid-changing method raises this before it redraws. Initialize hooks
        /// OnLiquidUpdated to it, so the liquid snapshot is rebuilt before UpdateLiquidRender reads
        /// from it.
        /// </summary>
        public Action<CellPosition> LiquidUpdated;
        /// <summary>
        /// Tile size in pixels. 28 pixels at PixelSizeX 0.01 make 0.28 world units, which is the
        /// value Initialize gives _tileSizeX and _tileSizeY.
        /// </summary>
        public const int TileWidth = 28;
        public const int TileHeight = 28;

        /// <summary>
        /// World size of one pixel. SnapToPixelsGrid, and the pixel offsets in
        /// ConvertPosAndOffsetToWorld and ConvertWorldPosToCell, are measured in this unit.
        /// </summary>
        public const float PixelSizeX = 0.01f;
        public const float PixelSizeY = 0.01f;

        [SerializeField]
        protected Camera _camera;

        [SerializeField]
        protected Grid _levelGrid;

        [SerializeField]
        protected Tilemap _layer1;

        [SerializeField]
        protected Tilemap _layer2;

        [SerializeField]
        protected Tilemap _bloodLayerMultiply;

        [SerializeField]
        protected Tilemap _bloodLayerNoneMultiply;

        [SerializeField]
        protected Tilemap _fireLayer;

        [SerializeField]
        protected Pool _spriteDecoyPool;

        [SerializeField]
        protected Pool _verticalDecoyPool;

        [SerializeField]
        protected Pool _horizontalDecoyPool;

        [SerializeField]
        protected Pool _corpseDecoyPool;

        [Inject(false)]
        protected readonly MapGrid _mapGrid;

        [Inject(false)]
        protected readonly Visibilities _visibilities;

        /// <summary>
        /// World size of one tile, set only in Initialize. Until then it is 0, so GridSize and the
        /// coordinate conversions return wrong positions.
        /// </summary>
        private float _tileSizeX;
        private float _tileSizeY;

        public Pool SpriteDecoyPool => _spriteDecoyPool;
        public Pool VerticalDecoyPool => _verticalDecoyPool;
        public Pool HorizontalDecoyPool => _horizontalDecoyPool;
        public Pool CorpseDecoyPool => _corpseDecoyPool;
        public Camera Camera => _camera;
        public Grid LevelGrid => _levelGrid;
        public Tilemap Layer1 => _layer1;
        public Tilemap Layer2 => _layer2;
        public Tilemap BloodLayerMultiply => _bloodLayerMultiply;
        public Tilemap BloodLayerNoneMultiply => _bloodLayerNoneMultiply;
        public Tilemap FireLayer => _fireLayer;

        /// <summary>
        /// Whole map in world units. For example, a 100 by 60 grid gives 28 by 16.8.
        /// </summary>
        public Vector2 GridSize => new Vector2(_tileSizeX * _mapGrid.MaxWidth,
            _tileSizeY * _mapGrid.MaxHeight);

        public Vector2 WorldTileSize => new Vector2(_tileSizeX, _tileSizeY);

        /// <summary>
        /// When false, drawing reads tile and liquid data straight from each MapCell through
        /// FromCell instead of from the visibility snapshots.
        /// </summary>
        protected virtual bool _useVisibilities => true;

        public void Initialize()
        {
            // Both sizes equal TileWidth times PixelSizeX. The Grid cell size is set to match, so
            // conversions based on LevelGrid.cellSize agree with those based on _tileSize.
            _tileSizeX = 0.28f;
            _tileSizeY = 0.28f;
            //fix grid sizes
            _levelGrid.cellSize = new Vector3(_tileSizeX, _tileSizeY, 0);

            // The order matters. Layers are emptied and sized first, then every cell from (0,0) to
            // (MaxWidth-1, MaxHeight-1) is painted, liquids included, and only then are the
            // tilemaps refreshed.
            ClearAndResizeLayers();
            RefreshMapTilesInRect(0, 0, _mapGrid.MaxWidth - 1, _mapGrid.MaxHeight - 1);
            RefreshAllLayers();

            LiquidUpdated += OnLiquidUpdated;
        }

        /// <summary>
        /// Scratch list reused by ProcessDeferredLiquidRender to hold the cells that are leaving
        /// the queue.
        /// </summary>
        List<CellPosition> _cellPosCache = new List<CellPosition>(10);
        /// <summary>
        /// Cells whose liquid drawing waits for LiquidVisualDelayedTo. It is a set, so repeated
        /// requests for one cell queue it only once.
        /// </summary>
        HashSet<CellPosition> _defferedLiquidRenderCells = new HashSet<CellPosition>();
        private void Update()
        {
            ProcessDeferredLiquidRender();
        }

        private void OnLiquidUpdated(CellPosition cellPosition)
        {
            // The position is ignored, and the whole liquid snapshot is rebuilt on every change.
            VisibilitySystem.UpdateLastVisibleLiquids(_visibilities, _mapGrid, false);
        }

        /// <summary>
        /// Finished cells are collected first and removed after the loop, because the set cannot be
        /// changed while it is being enumerated. A cell the grid no longer returns is dropped
        /// without drawing. A cell whose delay has passed is drawn, and because its delay check now
        /// passes, UpdateLiquidRender does not add it back during the loop.
        /// </summary>
        private void ProcessDeferredLiquidRender()
        {
            _cellPosCache.Clear();
            foreach (var cell in _defferedLiquidRenderCells)
            {
                var mapCell = _mapGrid.GetCell(cell, true);
                if (mapCell == null)
                {
                    _cellPosCache.Add(cell);
                }
                else if (mapCell.LiquidVisualDelayedTo <= Time.time)
                {
                    _cellPosCache.Add(cell);
                    UpdateLiquidRender(cell.X, cell.Y);
                }
            }

            foreach (var cell in _cellPosCache)
            {
                _defferedLiquidRenderCells.Remove(cell);
            }
            _cellPosCache.Clear();
        }

        /// <summary>
        /// Single-cell form of UpdateLiquidRenderInRect, called after every liquid change.
        /// </summary>
        public void UpdateLiquidRender(int x, int y)
        {
            UpdateLiquidRenderInRect(x, y, x, y);
        }

        public void UpdateLiquidRenderInRect(int startX, int startY, int endX, int endY)
        {
            // The bounds come from the snapshot array or from the grid. endX and endY are clamped
            // to these sizes, and cells for which GetCell returns null are skipped.
            int sizeX = _useVisibilities ? _visibilities.LiquidInfos.GetLength(0) : _mapGrid.MaxWidth;
            int sizeY = _useVisibilities ? _visibilities.LiquidInfos.GetLength(1) : _mapGrid.MaxHeight;
            float visibilityTime = Time.time;
            int maxX = Mathf.Min(sizeX, endX);
            int maxY = Mathf.Min(sizeY, endY);
            for (int xx = startX; xx <= maxX; xx++)
            {
                for (int yy = startY; yy <= maxY; yy++)
                {
                    var mapCell = _mapGrid.GetCell(xx, yy, true);
                    if (mapCell == null) continue;

                    // A cell still inside its visual delay is queued rather than drawn. Update
                    // draws it once Time.time reaches LiquidVisualDelayedTo.
                    if (mapCell.LiquidVisualDelayedTo > visibilityTime)
                    {
                        _defferedLiquidRenderCells.Add(mapCell.Position);
                        continue;
                    }

                    var liquidRaw = _useVisibilities ? _visibilities.LiquidInfos[xx, yy] : CellLiquidInfo.FromCell(mapCell);
                    // The liquid type picks the tileset. The tileset decides the blending layer
                    // and which tile matches the stored tile id.
                    var tileset = Data.Tilesets.GetByLiquidType(liquidRaw.LiquidType);

                    SetLiquidTile(new Vector3Int(xx, yy, 0), tileset.IsMultiply, tileset.GetTile(liquidRaw.LiquidDecalsTileId));
                }
            }
        }

        /// <summary>
        /// Puts the tile on one liquid layer and clears the same cell on the other, so a cell never
        /// shows tiles on both. When delay is above 0, the same writes run later through a
        /// coroutine; the only call in this file passes no delay.
        /// </summary>
        private void SetLiquidTile(Vector3Int pos, bool isMultiply, TileBase tile, float delay = 0)
        {
            if (delay > 0)
            {
                StartCoroutine(RenderDeffered(() =>
                {
                    if (isMultiply)
                    {
                        _bloodLayerMultiply.SetTile(pos, tile);
                        _bloodLayerNoneMultiply.SetTile(pos, null);
                    }
                    else
                    {
                        _bloodLayerMultiply.SetTile(pos, null);
                        _bloodLayerNoneMultiply.SetTile(pos, tile);
                    }
                }, delay));
            }
            else
            {
                if (isMultiply)
                {
                    _bloodLayerMultiply.SetTile(pos, tile);
                    _bloodLayerNoneMultiply.SetTile(pos, null);
                }
                else
                {
                    _bloodLayerMultiply.SetTile(pos, null);
                    _bloodLayerNoneMultiply.SetTile(pos, tile);
                }
            }

        }

        /// <summary>
        /// Waits the given number of seconds of scaled game time, then runs the action. As a
        /// coroutine of this component, it stops if the object is disabled or destroyed first.
        /// </summary>
        IEnumerator RenderDeffered(Action action, float delay)
        {
            yield return new WaitForSeconds(delay);
            action?.Invoke();
        }

        public MapObstacle RaycastMapObject()
        {
            // A ray with zero direction acts as a point query at the cursor's world position. Only
            // the first hit collider is examined, looking for a MapObstacle on it and then on its
            // parent.
            var rayWorldPoint = Camera.ScreenToWorldPoint(Input.mousePosition);
            var hit = Physics2D.Raycast(rayWorldPoint, Vector2.zero);
            if (hit.collider == null)
            {
                return null;
            }

            var mapObj = hit.collider.GetComponent<MapObstacle>();
            if (mapObj == null && hit.transform.parent != null)
            {
                mapObj = hit.transform.parent.GetComponent<MapObstacle>();
            }

            if (mapObj != null)
            {
                return mapObj;
            }

            return null;
        }

        public List<MapObstacle> RaycastMapObjects()
        {
            var rayWorldPoint = Camera.ScreenToWorldPoint(Input.mousePosition);
            // Same point query as RaycastMapObject, but over every collider at the cursor. Hits
            // with no MapObstacle on the collider or its parent are left out, so the list is empty
            // when nothing matches.
            var results = Physics2D.RaycastAll(rayWorldPoint, Vector2.zero);
            var objectsList = new List<MapObstacle>();

            foreach (var hitcollider in results)
            {
                if (hitcollider.collider == null)
                {
                    continue;
                }

                var mapObj = hitcollider.collider.GetComponent<MapObstacle>();
                if (mapObj == null && hitcollider.transform.parent != null)
                {
                    mapObj = hitcollider.transform.parent.GetComponent<MapObstacle>();
                }

                if (mapObj != null)
                {
                    objectsList.Add(mapObj);
                }
            }

            return objectsList;
        }

        public Vector3 SnapToPixelsGrid(Vector3 worldPos)
        {
            // Cuts each axis down to a multiple of 0.01: x of 1.237 becomes 1.237 - 0.007 = 1.23.
            // C# % keeps the sign of the left operand, so -1.237 becomes -1.23, rounding toward
            // zero. Float rounding makes these values approximate, and z is left unchanged.
            var xx = worldPos.x;
            var yy = worldPos.y;
            worldPos.x = xx - (xx % PixelSizeX);
            worldPos.y = yy - (yy % PixelSizeY);
            return worldPos;
        }

        public Vector3 ConvertPosToWorld(CellPosition cell, Vector2 offset = default)
        {
            // Returns the cell centre plus the offset. z is y/10, so cells higher on the map get a
            // larger z. Cell (3,2) with no offset gives x = 3*0.28 + 0.14 = 0.98, y = 0.70, z =
            // 0.07.
            Vector3 originalCellSize = LevelGrid.cellSize;
            var worldX = cell.X * originalCellSize.x + offset.x + _tileSizeX / 2;
            var worldY = cell.Y * originalCellSize.y + offset.y + _tileSizeY / 2;
            var z = worldY / 10f;
            return new Vector3(worldX, worldY, z);
        }

        public  Vector3 ConvertPosAndOffsetToWorld(CellPosition cell, CellPosition offset)
        {
            // Bottom-left corner of the cell plus an offset counted in pixels, with no half-tile
            // shift. Cell (1,1) with offset (14,0) gives x = 0.28 + 0.14 = 0.42, y = 0.28, z =
            // 0.028.
            var worldX = cell.X * _tileSizeX + offset.X * PixelSizeX;
            var worldY = cell.Y * _tileSizeY + offset.Y * PixelSizeY;
            var z = worldY / 10f;
            return new Vector3(worldX, worldY, z);
        }

        public Vector3 WorldToScreenPos(Vector3 worldPos)
        {
            return _camera.WorldToScreenPoint(worldPos);
        }

        public void ConvertWorldPosToCell(Vector3 worldPosition, out CellPosition cell, out CellPosition offset)
        {
            // Round-trips the output of ConvertPosAndOffsetToWorld. Trace for (0.42, 0.28): w =
            // (0.14, 0), so cell = (ceil(0.15/0.28), ceil(0.01/0.28)) = (1,1). Then off = (0.14 -
            // 0.27, 0 - 0.27) = (-0.13, -0.27), giving offset = (28 - 13 - 1, 28 - 27 - 1) = (14,
            // 0).
            var w_x = worldPosition.x - _tileSizeX;
            var w_y = worldPosition.y - _tileSizeY;

            //инвертируем ConvertPosToWorld
            cell.X = Mathf.CeilToInt((w_x + PixelSizeX) / _tileSizeY);
            cell.Y = Mathf.CeilToInt((w_y + PixelSizeY) / _tileSizeY);

            var off_x = w_x - (cell.X * _tileSizeX - PixelSizeX);
            var off_y = w_y - (cell.Y * _tileSizeY - PixelSizeY);

            offset.X = TileWidth + Mathf.RoundToInt((off_x % _tileSizeX) / PixelSizeX) - 1;
            offset.Y = TileHeight +  Mathf.RoundToInt((off_y % _tileSizeY) / PixelSizeY) - 1;
        }


        public CellPosition GetCellUnderCursor()
        {
            var mousePos = _camera.ScreenToWorldPoint(Input.mousePosition);
            // Cell n covers x in (0.28*n, 0.28*(n+1)]. A cursor at x 0.98 gives ceil(2.5) = 3, the
            // cell whose centre ConvertPosToWorld puts there. A point exactly on a boundary, such
            // as 0.84, goes to the lower cell, 2.
            var x = Mathf.CeilToInt((mousePos.x - _tileSizeX) / _tileSizeX);
            var y = Mathf.CeilToInt((mousePos.y - _tileSizeY) / _tileSizeY);
            return new CellPosition(x, y);
        }

        public Vector3 GetCreatureWorldPos(CellPosition cellPosition)
        {
            return GetCreatureWorldPos(cellPosition.X, cellPosition.Y);
        }

        public Vector3 GetCreatureWorldPos(int x, int y)
        {
            var mapCell = _mapGrid.GetCell(x, y, false);
            // 0.14 выглядит идеально для EastUI камеры
            // при снижении угла к горизонту имеет смысл
            // делать 0.12 или 0.11
            float lowGroundOffsetY = mapCell.Type == MapCellType.LowGround ? -0.16f : -0.14f;
            // Creatures stand below the cell centre, and LowGround cells place them 0.02 lower
            // still. Cell (3,2) on normal ground gives y = 0.70 - 0.14 = 0.56 and z = 0.056.
            return ConvertPosToWorld(new CellPosition(x, y), new Vector2(0, lowGroundOffsetY));
        }


        /// <summary>
        /// Gives the same centre as ConvertPosToWorld with no offset, but without the z depth.
        /// </summary>
        public Vector2 CoordsToPositionCenterPivot(int x, int y)
        {
            Vector3 originalCellSize = LevelGrid.cellSize;
            var worldX = x * originalCellSize.x + _tileSizeX / 2;
            var worldY = y * originalCellSize.y + _tileSizeY / 2;
            return new Vector2(worldX, worldY);
        }

        public Vector2 CoordsToPositionCenterPivot(CellPosition pos)
        {
            return CoordsToPositionCenterPivot(pos.X, pos.Y);
        }


        /// <summary>
        /// For every grid cell, recomputes the stored layer-1 tile index, plus the layer-2 decal
        /// index and decal tileset, from the cell's position and the grid. The recompute is skipped
        /// when the layer-1 index is Byte.MaxValue or the tileset is unknown. Cells holding liquid
        /// are redrawn, and the visible-tile snapshot is refreshed at the end. The floor and decal
        /// tilemaps are not repainted here.
        /// </summary>
        public void RefreshMapTilesIndexes()
        {
            for (int x = 0; x < _mapGrid.MaxWidth; ++x)
            {
                for (int y = 0; y < _mapGrid.MaxHeight; ++y)
                {
                    var unit = _mapGrid.GetCell(x, y, false);

                    var oldIndex = unit.GetTileIndex(1);
                    var tileset = Data.Tilesets.GetByShortId(unit.GetTilesetId(1));
                    if (oldIndex != Byte.MaxValue && tileset != null)
                    {
                        unit.SetTileIndex(1, tileset.ExplainTile(1, x, y, _mapGrid));
                        unit.SetTileIndex(2, tileset.ExplainDecal(x, y, _mapGrid, out short decalsTilesetId));
                        unit.SetTilesetId(2, decalsTilesetId);
                    }
                    if (unit.LiquidDecalsTileId != Byte.MaxValue)
                    {
                        UpdateLiquidRender(x, y);
                    }
                    
                }
            }

            VisibilitySystem.UpdateLastVisibleTiles(_visibilities, _mapGrid);
        }

        /// <summary>
        /// Rect form of RefreshMapTilesIndexes. Coordinates outside the grid and null cells are
        /// skipped, so the rect may extend past the map edge.
        /// </summary>
        public void RefreshMapTilesIndexesInRect(int startX, int startY, int endX, int endY)
        {
            for (int x = startX; x <= endX; ++x)
            {
                for (int y = startY; y <= endY; ++y)
                {
                    if(x < 0 || x >= _mapGrid.MaxWidth || y < 0 || y >= _mapGrid.MaxHeight ) continue;
                    var unit = _mapGrid.GetCell(x, y, false);
                    if (unit == null) continue;

                    var tileset = Data.Tilesets.GetByShortId(unit.GetTilesetId(1));
                    if (tileset != null && unit.GetTileIndex(1) != Byte.MaxValue)
                    {
                        unit.SetTileIndex(1, tileset.ExplainTile(1, x, y, _mapGrid));
                        unit.SetTileIndex(2, tileset.ExplainDecal(x, y, _mapGrid, out short decalsTilesetId));
                        unit.SetTilesetId(2, decalsTilesetId);
                    }
                    if (unit.LiquidDecalsTileId != Byte.MaxValue)
                    {
                        UpdateLiquidRender(x, y);
                    }
                }
            }

            VisibilitySystem.UpdateLastVisibleTiles(_visibilities, _mapGrid);
        }

        ///////////////////////////////////////////////////////////////////
        // FIRE WORK

        public TileBase GetFireTile(int x, int y)
        {
            return FireLayer.GetTile(new Vector3Int(x, y, 0));
        }

        /// <summary>
        /// The colour is reset to opaque white before the tile is set, which undoes any earlier
        /// DrawFireFade on that cell. RefreshTile then makes the tilemap redraw the position.
        /// </summary>
        public void DrawFire(int x, int y, TileBase fire)
        {
            FireLayer.SetColor(new Vector3Int(x, y, 0), new Color(1f, 1f, 1f, 1f));
            FireLayer.SetTile(new Vector3Int(x, y, 0), fire);
            FireLayer.RefreshTile(new Vector3Int(x, y, 0));
        }

        public void DrawFireFade(int x, int y, float fade)
        {
            // Changes only the alpha, so 0.5 draws the fire at half opacity; the tile itself
            // stays.
            FireLayer.SetColor(new Vector3Int(x, y, 0), new Color(1f, 1f, 1f, fade));
        }

        /// <summary>
        /// Only floor cells take corpse blood, always at tile id 5 and level 5, replacing any
        /// liquid already there. A visualDelay above 0 moves LiquidVisualDelayedTo ahead, so
        /// UpdateLiquidRender queues the cell instead of drawing it.
        /// </summary>
        public void PutCorpseBlood(int x, int y, LiquidType color, float visualDelay = 0)
        {
            var tileset = Data.Tilesets.GetByLiquidType(color);
            var unit = _mapGrid.GetCell(x, y, true);
            if (unit != null && unit.IsFloor)
            {
                byte index = 5;
                unit.LiquidDecalsTileId = index;     //tiles: 5
                unit.LiquidLevel = 5;
                unit.LiquidType = color;
                unit.LiquidVisualDelayedTo = Time.time + visualDelay;
                LiquidUpdated?.Invoke(new CellPosition(unit.X, unit.Y));
                UpdateLiquidRender(unit.X, unit.Y);
            }
        }

        /// <summary>
        /// On floor, a trail is laid only while the current level is at most LiquidTrailLevel, so a
        /// trail never covers a bigger pool; the trail tile follows the direction. A facade wall
        /// with no liquid gets a random wall-drop tile at level 2 instead. Walls that already hold
        /// liquid, and other cell types, are left alone.
        /// </summary>
        public void PutBloodTrail(int x, int y, Direction direction, LiquidType color)
        {
            var tileset = Data.Tilesets.GetByLiquidType(color);
            var unit = _mapGrid.GetCell(x, y, true);
            if (unit != null)
            {
                if (unit.IsFloor)
                {
                    if (unit.LiquidLevel <= BloodTileset.LiquidTrailLevel)
                    {
                        var index = tileset.GetTrail(direction);
                        unit.LiquidDecalsTileId = index;                       //tiles: trail
                        unit.LiquidLevel = BloodTileset.LiquidTrailLevel;
                        unit.LiquidType = color;
                        LiquidUpdated?.Invoke(new CellPosition(unit.X, unit.Y));
                        UpdateLiquidRender(unit.X, unit.Y);
                    }
                }
                else if (unit.Type == MapCellType.FacadeWall && unit.LiquidLevel == 0)
                {
                    // Random.Range with int arguments excludes the upper bound, so any entry of
                    // WallDrops can be picked.
                    var index = BloodTileset.WallDrops[UnityEngine.Random.Range(0, BloodTileset.WallDrops.Length)];
                    unit.LiquidDecalsTileId = index;                       //tiles: instant drops
                    unit.LiquidLevel = 2;
                    unit.LiquidType = color;
                    LiquidUpdated?.Invoke(new CellPosition(unit.X, unit.Y));
                    UpdateLiquidRender(unit.X, unit.Y);
                }
            }
        }

        /// <summary>
        /// Sets the level rather than adding to it. Any value at or above MaxLiquidLevel becomes 4,
        /// and a cell already at MaxLiquidLevel is left untouched. The new type replaces the old
        /// one whatever it was.
        /// </summary>
        public void PutLiquid(int x, int y, byte bloodLevel, LiquidType color, float delay = 0)
        {
            var unit = _mapGrid.GetCell(x, y, true);
            if (unit == null || !unit.IsFloor) return;

            var tileset = Data.Tilesets.GetByLiquidType(color);           
            bloodLevel = bloodLevel >= BloodTileset.MaxLiquidLevel ? (byte)4 : bloodLevel;
            if (unit.LiquidLevel != BloodTileset.MaxLiquidLevel)  //в BigBloodTile не хочется капать никак
            {
                var index = tileset.GetBloodDrop(bloodLevel);
                unit.LiquidDecalsTileId = index;
                unit.LiquidLevel = bloodLevel;
                unit.LiquidType = color;
                unit.LiquidVisualDelayedTo = Time.time + delay;
                LiquidUpdated?.Invoke(new CellPosition(unit.X, unit.Y));
                UpdateLiquidRender(unit.X, unit.Y);
            }
        }

        public void AddLiquid(int x, int y, byte bloodLevel, LiquidType color, float delay = 0)
        {
            var tileset = Data.Tilesets.GetByLiquidType(color);
            var unit = _mapGrid.GetCell(x, y, true);
            if (unit == null || !unit.IsFloor) return;

            // With the same liquid, the levels add up, for example 2 + 1 = 3. A different liquid
            // replaces the old one only if its level is at least as high. Adding 1 onto a
            // different liquid at level 2 does nothing, while adding 3 replaces it at level 3.
            if (unit.LiquidType != color)
            {
                if (unit.LiquidLevel > bloodLevel)
                {
                    return;
                }
            }
            else
            {
                bloodLevel += unit.LiquidLevel;
            }

            // As in PutLiquid, a sum at or above MaxLiquidLevel becomes 4 before the drop tile is
            // looked up.
            bloodLevel = bloodLevel >= BloodTileset.MaxLiquidLevel ? (byte)4 : bloodLevel;
            var index = tileset.GetBloodDrop(bloodLevel);
            unit.LiquidDecalsTileId = index;
            unit.LiquidLevel = bloodLevel;
            unit.LiquidType = color;
            unit.LiquidVisualDelayedTo = Time.time + delay;
            LiquidUpdated?.Invoke(new CellPosition(unit.X, unit.Y));
            UpdateLiquidRender(unit.X, unit.Y);
        }

        public void RemoveLiquid(MapCell cell)
        {
            // Byte.MaxValue is the no-liquid tile id that the refresh methods test for. The liquid
            // type is left as it was.
            cell.LiquidDecalsTileId = Byte.MaxValue;
            cell.LiquidLevel = 0;
            LiquidUpdated?.Invoke(new CellPosition(cell.X, cell.Y));
            UpdateLiquidRender(cell.X, cell.Y);
        }

        /// <summary>
        /// Spreads liquid when something moves from the old cell to the new one. Nothing happens if
        /// the new cell holds more liquid, or if the old cell's liquid is Ice. If the old level is
        /// strictly higher, the new cell takes the old cell's type and the level GetNearBloodLevel
        /// derives from the old level, using the tileset of liquidType. At equal levels the new
        /// cell keeps its own values, and PutLiquid then redraws it.
        /// </summary>
        public void PropagateLiquidFromPrevCell(LiquidType liquidType, int oldX, int oldY, int x, int y)
        {
            var unit = _mapGrid.GetCell(oldX, oldY, false);
            var newUnit = _mapGrid.GetCell(x, y, false);
            if (unit.LiquidLevel >= newUnit.LiquidLevel)
            {
                if (unit.LiquidType != LiquidType.Ice)
                {
                    if (unit.LiquidLevel != newUnit.LiquidLevel) //если содержимое новой грязнее то оно и распространяется
                    {
                        var tileset = Data.Tilesets.GetByLiquidType(liquidType);
                        newUnit.LiquidLevel = tileset.GetNearBloodLevel(unit.LiquidLevel);
                        newUnit.LiquidType = unit.LiquidType;
                    }
                    PutLiquid(x, y, newUnit.LiquidLevel, newUnit.LiquidType);
                }
            }
        }

        /// <summary>
        /// Paints floor tiles (layer 1) and decal tiles (layer 2) for the rect, then draws its
        /// liquids. Each SetTile and SetTransformMatrix is skipped when the tilemap already holds
        /// the same value. An empty floor index leaves the current layer-1 tile in place. An empty
        /// decal index, or an unknown decal tileset, clears the layer-2 tile.
        /// </summary>
        public virtual void RefreshMapTilesInRect(int startX, int startY, int endX, int endY)
        {
            for (int xx = startX; xx <= endX; xx++)
            {
                for (int yy = startY; yy <= endY; yy++)
                {
                    Vector3Int position = new Vector3Int(xx, yy, 0);
                    var mapCell = _mapGrid.GetCell(xx, yy, true);
                    if (mapCell != null)
                    {
                        var cellInfo = _useVisibilities ? _visibilities.TileInfos[xx, yy] : CellTileInfo.FromCell(mapCell);
                        //floor
                        {
                            var tileIndex = cellInfo.Tile1TileIndex;
                            if (tileIndex != Byte.MaxValue)
                            {
                                var tileset = Data.Tilesets.GetByShortId(cellInfo.Tile1TilesetIndex);
                                if (tileset != null)
                                {
                                    var tile = tileset.GetTile(tileIndex);
                                    if (_layer1.GetTile(position) != tile)
                                    {
                                        _layer1.SetTile(position, tile);
                                    }

                                    // Rotated tiles get a transform matrix supplied by their
                                    // tileset.
                                    if (tileset.IsRotatedTile(tileIndex))
                                    {
                                        var m = tileset.GetTileRotation(tileIndex);
                                        if (_layer1.GetTransformMatrix(position) != m)
                                            _layer1.SetTransformMatrix(position, m);
                                    }
                                }
                            }
                        }
                        //decal
                        {
                            var tileIndex = cellInfo.Tile2TileIndex;
                            var tileset = Data.Tilesets.GetByShortId(cellInfo.Tile2TilesetIndex);
                            var currentTile = _layer2.GetTile(position);
                            if (tileIndex != Byte.MaxValue && tileset != null)
                            {
                                var tile = tileset.GetTile(tileIndex);

                                if (currentTile != tile)
                                {
                                    _layer2.SetTile(position, tile);
                                }
                                if (tileset.IsRotatedTile(tileIndex))
                                {
                                    var m = tileset.GetTileRotation(tileIndex);
                                    if (_layer2.GetTransformMatrix(position) != m)
                                        _layer2.SetTransformMatrix(position, m);
                                }
                            }
                            else if (currentTile != null)
                            {
                                _layer2.SetTile(position, null);
                            }
                        }
                    }
                }
            }

            UpdateLiquidRenderInRect(startX, startY, endX, endY);
        }


        /// <summary>
        /// Empties the floor, decal and both liquid layers and sizes each to MaxWidth by MaxHeight
        /// cells, so Initialize repaints onto blank maps.
        /// </summary>
        protected virtual void ClearAndResizeLayers()
        {
            _layer1.ClearAllTiles();
            _layer1.size = new Vector3Int(_mapGrid.MaxWidth, _mapGrid.MaxHeight, 0);
            _layer2.ClearAllTiles();
            _layer2.size = new Vector3Int(_mapGrid.MaxWidth, _mapGrid.MaxHeight, 0);
            _bloodLayerMultiply.ClearAllTiles();
            _bloodLayerMultiply.size = new Vector3Int(_mapGrid.MaxWidth, _mapGrid.MaxHeight, 0);
            _bloodLayerNoneMultiply.ClearAllTiles();
            _bloodLayerNoneMultiply.size = new Vector3Int(_mapGrid.MaxWidth, _mapGrid.MaxHeight, 0);
        }

        protected virtual void RefreshAllLayers()
        {
            _layer1.RefreshAllTiles();
            _layer2.RefreshAllTiles();
            _bloodLayerMultiply.RefreshAllTiles();
        }
    }
}
