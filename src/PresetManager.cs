/*
 * Keeps the editor's one working preset and the shared map objects (grid, metadata, renderer,
 * obstacles) in step as presets are created, duplicated, opened, resized, removed and saved. The
 * create paths reset the grid and metadata and build a new header with a fresh id. They save it,
 * then call PresetChanged, which reinitialises the renderer, clears the obstacle selection, raises
 * RefreshMapContent and centres the camera. Open and duplicate load a header, pass its grid and
 * metadata to Clone on the injected instances, and point the header at those instances, so every
 * editing component works on the same objects. Saving first rebuilds blocked-cell flags, joint
 * data and light and trigger metadata from the scene obstacles, then writes the preset and a
 * thumbnail.
 */
using System;
using MELLAFEN;

// ReSharper disable once CheckNamespace

namespace MELLAFEN
{
    [RegisterInState] public class PresetManager
    {
        /// <summary>
        /// Both events start with an empty handler, so raising them with no subscribers does not
        /// throw.
        /// </summary>
        public event Action RefreshMapContent = () => { };
        public event Action ReleaseMapContent = () => { };
        [Inject(false)] private readonly CurrentPreset _currentPreset;
        [Inject(false)] private readonly PresetLoader _presetLoader;
        [Inject(false)] private readonly Brushes _brushes;
        [Inject(false)] private readonly MapGrid _mapGrid;
        [Inject(false)] private readonly MapMetadata _mapMetadata;
        [Inject(false)] private readonly MapRenderer _mapRenderer;
        [Inject(false)] private readonly EditorObstacles _mapObstacles;
        [Inject(false)] private readonly EditorCreatures _creatures;
        [Inject(false)] private readonly EditorItemsOnFloor _itemsOnFloor;
        [Inject(false)] private readonly PresetScreenshotMaker _presetScreenshotMaker;
        [Inject(false)] private readonly FreeViewCameraMover _freeViewCameraMover;
        [Inject(false)] private readonly SelectedMapObstacleController _selectedMapObstacleController;

        public void PresetChanged()
        {
            // The renderer must be a GameEditorMapRenderer here, because the cast on the next line
            // throws InvalidCastException otherwise; the same holds in every fill branch below.
            this._mapRenderer.Initialize();
            ((GameEditorMapRenderer)this._mapRenderer).ClearDebugLayer();
            this._mapRenderer.RefreshMapTilesIndexes();
            this._selectedMapObstacleController.ResetSelection();
            // The camera call below passes 19 for Location presets and 60 for any other type, with
            // the bounds of the Layer2 tilemap renderer.
            this.RefreshMapContent();

            // Center camera on preset
            this._freeViewCameraMover.Centrate(
                this._currentPreset.Preset.presetType == PresetType.Location ? 19f : 60f,
                this._mapRenderer.Layer2.GetComponent<UnityEngine.Tilemaps.TilemapRenderer>().bounds
            );
        }

        public void Release()
        {
            this.ReleaseMapContent();
        }

        /// <summary>
        /// CreatePreset already saves once with the Room type and calls PresetChanged. The closing
        /// SavePreset passes no type, so it falls back to the presetType stored on the header.
        /// </summary>
        public void CreateRoom(string folder, int width, int height, bool fill)
        {
            this.CreatePreset(folder, PresetType.Room, width, height);

            if (fill)
            {
                DrawSystem.FillMapWithRoom(
                    this._mapGrid,
                    this._mapRenderer,
                    this._mapMetadata,
                    this._mapObstacles,
                    this._creatures,
                    this._itemsOnFloor,
                    this._brushes);
                // Runs after the fill so the renderer's tile indexes match the filled grid.
                this._mapRenderer.Initialize();
                ((GameEditorMapRenderer)this._mapRenderer).ClearDebugLayer();
                this._mapRenderer.RefreshMapTilesIndexes();
            }

            this.SavePreset();
        }

        /// <summary>
        /// Loads the source by binaryId, copies it into a new header, gives the copy a fresh id and
        /// folder, then saves it and reloads the preset list so the copy appears.
        /// </summary>
        public void DuplicatePreset(string folder, PresetHeader originalHeader)
        {
            PresetHeader original = PresetLoader.LoadPreset(originalHeader.binaryId);

            // Duplicate the original preset
            this._currentPreset.Preset = new PresetHeader();
            // MapGrid, mapMetadata and genMetadata are replaced with the injected instances a few
            // lines below, so edits go to the shared objects.
            this._currentPreset.Preset.Clone(original);
            this._mapGrid.Clone(this._currentPreset.Preset.MapGrid);
            this._mapMetadata.Clone(this._currentPreset.Preset.mapMetadata);
            // The new MapGenMetadata is built over the injected grid and then given the source's
            // generation data through Clone.
            MapGenMetadata mapGenMetadata = new MapGenMetadata(this._mapGrid);
            mapGenMetadata.Clone(this._currentPreset.Preset.genMetadata);

            // Setup duplicated preset
            this._currentPreset.Preset.binaryId = this._presetLoader.GetNextPresetIdAndIncreaseCounter();
            // Forward slashes become backslashes, so "a/b" is stored as "a\b"; a null or empty
            // folder is stored as "".
            this._currentPreset.Preset.folder = string.IsNullOrEmpty(folder) ? "" : folder.Replace("/", "\\");
            this._currentPreset.Preset.MapGrid = this._mapGrid;
            this._currentPreset.Preset.mapMetadata = this._mapMetadata;
            this._currentPreset.Preset.genMetadata = mapGenMetadata;
            this.PresetChanged();
            this.SavePreset();
            this._presetLoader.LoadAllPresets();
        }

        public void CreateLocation(string folder, int width, int height, bool fill)
        {
            this.CreatePreset(folder, PresetType.Location, width, height);

            if (fill)
            {
                DrawSystem.FillMapWithRoom(
                    this._mapGrid,
                    this._mapRenderer,
                    this._mapMetadata,
                    this._mapObstacles,
                    this._creatures,
                    this._itemsOnFloor,
                    this._brushes);
                this._mapRenderer.Initialize();
                ((GameEditorMapRenderer)this._mapRenderer).ClearDebugLayer();
                this._mapRenderer.RefreshMapTilesIndexes();
            }

            this.SavePreset();
        }

        public void CreateCorridor(string folder, bool vert, int width, int height, bool fill)
        {
            var presetType = vert ? PresetType.VertCorridor : PresetType.HorizCorridor;
            this.CreatePreset(folder, presetType, width, height);

            if (fill)
            {
                DrawSystem.FillMapWithRoom(
                    this._mapGrid,
                    this._mapRenderer,
                    this._mapMetadata,
                    this._mapObstacles,
                    this._creatures,
                    this._itemsOnFloor,
                    this._brushes);
                this._mapRenderer.Initialize();
                ((GameEditorMapRenderer)this._mapRenderer).ClearDebugLayer();
                this._mapRenderer.RefreshMapTilesIndexes();
            }

            this.SavePreset();
        }

        /// <summary>
        /// Only loads and displays the preset; nothing is saved here.
        /// </summary>
        public void OpenPreset(PresetHeader presetHeader)
        {
            this._currentPreset.Preset = PresetLoader.LoadPreset(presetHeader.binaryId);
            this._mapGrid.Clone(this._currentPreset.Preset.MapGrid);
            this._mapMetadata.Clone(this._currentPreset.Preset.mapMetadata);
            MapGenMetadata mapGenMetadata = new MapGenMetadata(this._mapGrid);
            mapGenMetadata.Clone(this._currentPreset.Preset.genMetadata);
            this._currentPreset.Preset.MapGrid = this._mapGrid;
            this._currentPreset.Preset.mapMetadata = this._mapMetadata;
            this._currentPreset.Preset.genMetadata = mapGenMetadata;
            this.PresetChanged();
        }

        public void RemovePreset(PresetHeader presetHeader)
        {
            // Cached preset may be the same that removed
            this._presetLoader.UnloadPreset(presetHeader.binaryId); // Do not forget remove preset from cache

            // This checks for the same id, so a separately loaded header with the same binaryId
            // also clears the current preset.
            if (this._currentPreset.Preset != null && this._currentPreset.Preset.binaryId == presetHeader.binaryId)
            {
                this._currentPreset.Preset = null;
            }
            
            // The thumbnail is deleted using the header before the preset itself is removed.
            PresetScreenshotMaker.DeleteThumbnail(presetHeader);
            PresetLoader.RemovePreset(presetHeader);
        }

        /// <summary>
        /// Returns early when the size is unchanged, so the renderer and selection are left as they
        /// are.
        /// </summary>
        public void ResizeCurrentPreset(int width, int height, Direction expandDir)
        {
            if (this._mapGrid.MaxWidth == width && this._mapGrid.MaxHeight == height)
                return;

            this._mapGrid.Resize(width, height, expandDir, out int shiftX, out int shiftZ, false);
            // Resize reports how far existing cells moved toward expandDir, and metadata positions
            // are moved by the same amount. Anything then lying outside width x height is dropped
            // before the redraw.
            this._mapMetadata.ShiftContent(shiftX, shiftZ);
            this._mapMetadata.RemoveContentOutsideMap(width, height);
            this.PresetChanged();
        }

        /// <summary>
        /// None means "use the header's own type", so the current preset must not be null, for
        /// example after RemovePreset cleared it.
        /// </summary>
        public void SavePreset(PresetType presetType = PresetType.None)
        {
            if (presetType == PresetType.None)
                presetType = this._currentPreset.Preset.presetType;
            
            // Scene-derived data is written into the header before it is saved, so the file
            // matches the obstacles currently placed.
            PerformPresavePresetActions(this._currentPreset.Preset, this._mapObstacles);

            PresetLoader.SavePreset(this._currentPreset.Preset, presetType);
            this._presetScreenshotMaker.MakeThumbnail(this._currentPreset.Preset);
        }

        /// <summary>
        /// Raises RefreshMapContent directly and again through PresetChanged. It saves before
        /// PresetChanged, and LoadAllPresets runs last so the list includes the new id.
        /// </summary>
        private void CreatePreset(string folder, PresetType presetType, int width, int height)
        {
            this._mapGrid.Release();
            // Resize with force
            this._mapGrid.Resize(width, height, Direction.LeftUp, out int _, out int _, true);

            // Cloning from a fresh MapMetadata empties the shared metadata instance without
            // replacing it.
            this._mapMetadata.Clone(new MapMetadata());

            this._currentPreset.Preset = new PresetHeader();
            this._currentPreset.Preset.binaryId = this._presetLoader.GetNextPresetIdAndIncreaseCounter();
            this._currentPreset.Preset.folder = string.IsNullOrEmpty(folder) ? "" : folder.Replace("/", "\\");
            this._currentPreset.Preset.MapGrid = this._mapGrid;
            this._currentPreset.Preset.mapMetadata = this._mapMetadata;
            this._currentPreset.Preset.genMetadata = new MapGenMetadata(this._mapGrid);
            this.RefreshMapContent();
            this.SavePreset(presetType);
            this.PresetChanged();
            this._presetLoader.LoadAllPresets();
        }

        /// <summary>
        /// Every cell's IsObjBlockPass is cleared before occupied cells are marked. Cells freed
        /// since the last save therefore end up unblocked.
        /// </summary>
        private void PerformPresavePresetActions(PresetHeader preset, EditorObstacles obstacles)
        {
            MapGrid mapGrid = preset.MapGrid;

            // Clear blocked state
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int z = 0; z < mapGrid.MaxHeight; z++)
                {
                    MapCell cell = mapGrid.GetCell(x, z, true);
                    cell.IsObjBlockPass = false;
                }
            }

            // Mark blocked cells
            foreach (CellPosition cellPos in obstacles.GetAllObstaclesOccupiedCells())
            {
                MapCell cell = mapGrid.GetCell(cellPos, true);
                cell.IsObjBlockPass = true;
            }

            // Joint data is computed from the same occupied cells, and CalculateValidJoints runs
            // after CalculateNoPassJoints.
            preset.genMetadata.CalculateNoPassJoints(obstacles.GetAllObstaclesOccupiedCells());
            preset.genMetadata.CalculateValidJoints();

            // Obstacles without a Light2D in their children are skipped. For the rest, the
            // metadata entry keyed by UniqueId gets type, intensity and colour, plus the outer
            // radius converted by LightMapComp.GetRadiusByRawValue.
            foreach (var obstacle in obstacles.Obstacles)
            {
                var light2d = obstacle.GetComponentInChildren<UnityEngine.Rendering.Universal.Light2D>();

                if (light2d == null)
                    continue;

                MapLightMetadata metadata = preset.mapMetadata.GetLightMetadata(obstacle.UniqueId);
                metadata.lightType = light2d.lightType;
                metadata.intensity = light2d.intensity;
                metadata.distance = LightMapComp.GetRadiusByRawValue(light2d.pointLightOuterRadius);
                metadata.color = light2d.color;
            }

            // Same pattern for obstacles with a TriggerCell child: its radius and triggerId are
            // copied into the trigger metadata keyed by UniqueId.
            foreach (var obstacle in obstacles.Obstacles)
            {
                var trigger = obstacle.GetComponentInChildren<TriggerCell>();

                if (trigger == null)
                    continue;

                MapTriggerMetadata metadata = preset.mapMetadata.GetTriggerMetadata(obstacle.UniqueId);
                metadata.radius = trigger.radius;
                metadata.triggerId = trigger.triggerId;
            }
        }
    }
}
