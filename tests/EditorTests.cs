/*
 * Drives the map editor through console commands and checks what it keeps in memory and writes to
 * disk: room presets created, painted, saved, duplicated, resized and test-played, and world
 * structures and generation plans edited. Each test boots the editor anew with Game.Boot(true),
 * reaches screens by clicking named objects, and paints with CreateRoom and Paint. Many checks
 * reload presets, plans or world files from disk rather than trusting the editor's state. Several
 * file paths are relative, so they resolve against the editor's project folder, and Dispose puts
 * the working directory back afterwards.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    /// <summary>
    /// The map editor as `-- editor` starts it: each test works in a fresh editor project.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this captures the directory before that
        /// test's boot changes it.
        /// </summary>
        private readonly string _workingDirectory = Directory.GetCurrentDirectory();

        public void Dispose()
        {
            // The editor works in its project folder; the tests after these run where they started.
            Directory.SetCurrentDirectory(_workingDirectory);
        }

        /// <summary>
        /// Read again at each use, so after every boot it gives the editor that boot built.
        /// </summary>
        private static GameEditorApplication Editor => GameEditorApplication.Instance;

        /// <summary>
        /// Opens the preset creation dialog from the start screen and types the size. The two
        /// frames at the end let the new preset's editor screen come up before callers read the
        /// screen.
        /// </summary>
        private static void CreateRoom(int width, int height, bool fill = false)
        {
            Game.Run("click _presetEditorButton", "click _createButton",
                "click _widthInputField", $"type {width}", "click _heightInputField", $"type {height}");
            // Left alone, the fill toggle keeps the state the dialog opens with.
            if (fill)
            {
                Game.Run("click _fillSpaceToggle");
            }
            Game.Run("click _createPresetButton", "frames 2");
        }

        /// <summary>Holds the left button over the cell for one frame, with the current brush.</summary>
        private static void Paint(int x, int y) => Game.Run($"cell {x} {y}", "key Mouse0");

        [Fact]
        public void CreatedRoomIsPaintedSavedAndLoadedBackWithTheCell()
        {
            Game.Boot(true);
            Assert.Contains("[GameEditorStartScreen]", Game.Screen());

            CreateRoom(8, 6);
            string screen = Game.Screen();
            Assert.Contains("[MapPresetEditorScreen]", screen);
            Assert.DoesNotContain("[PresetsGridScreen]", screen);
            int id = Editor.CurrentPreset.Preset.binaryId;
            Assert.Contains($"\\{id} (Room)", screen);

            Paint(2, 3);
            Assert.Equal(MapCellType.Floor, Editor.MapGrid.GetCell(2, 3).Type);
            // The full object path picks the preset editor screen's own save button.
            Game.Run("click GameEditorApplication(Clone)/_gameEditorUI/_mapPresetEditorScreen/_saveButton");
            // Painted after saving: opening the preset again shows the saved map only.
            Paint(5, 1);

            Game.Run("click _presetsButton");
            Assert.Contains($"_binaryIdText: {id}", Game.Screen());
            Game.Run("click _presetIconPrefab(Clone)", "click _presetIconPrefab(Clone)", "frames 2");
            Assert.Contains("[MapPresetEditorScreen]", Game.Screen());
            // (2, 3) was saved as floor and (5, 1) was painted only after the save, so together
            // these show that the preset was reloaded from its saved file.
            Assert.Equal(MapCellType.Floor, Editor.MapGrid.GetCell(2, 3).Type);
            Assert.NotEqual(MapCellType.Floor, Editor.MapGrid.GetCell(5, 1).Type);
        }

        [Fact]
        public void FilledRoomDrawsTheFacadeTileOnItsFacadeWallsOnly()
        {
            Game.Boot(true);
            CreateRoom(8, 6, fill: true);

            // The row under the top wall faces the floor; the walls round it are plain.
            MapCell facade = Editor.MapGrid.GetCell(3, 4);
            // With a height of 6 the top wall is row 5, so row 4 lies under it; x = 0 is the left
            // wall.
            MapCell wall = Editor.MapGrid.GetCell(0, 2);
            Assert.Equal(MapCellType.FacadeWall, facade.Type);
            Assert.Equal(MapCellType.Wall, wall.Type);
            Assert.Equal(CornerWallTileset.DefaultFacadeWall, facade.GetTileIndex(1));
            Assert.NotEqual(CornerWallTileset.DefaultFacadeWall, wall.GetTileIndex(1));
        }

        [Fact]
        public void TheObjectsBrushPlacesItsFirstObjectWithNoneChosenFromThePalette()
        {
            Game.Boot(true);
            CreateRoom(8, 6);
            // Only the brush icon is clicked and no palette entry, so the brush uses its first
            // object.
            Game.Run("click currentObstacleIcon");
            Paint(3, 2);

            // Assert.Single also shows that one painted cell adds exactly one obstacle.
            MapObjectMetadata placed = Assert.Single(Editor.MapMetadata.MapObstacles);
            Assert.Equal("crate_metal", placed.ObstacleName);
            Assert.Equal(new CellPosition(3, 2), placed.Pos);
        }

        [Fact]
        public void DuplicateGetsTheNextIdAndTheTypedFolderAndLeavesTheOriginalAsSaved()
        {
            Game.Boot(true);
            CreateRoom(8, 6);
            int original = Editor.CurrentPreset.Preset.binaryId;
            Paint(2, 3);
            Game.Run("click GameEditorApplication(Clone)/_gameEditorUI/_mapPresetEditorScreen/_saveButton", "click _presetsButton");

            // Selects the original directly on the grid screen; the frame after it lets the
            // selection take effect before Duplicate is clicked.
            GameEditorUI.Instance.PresetsGridScreen.Select(original);
            Game.Run("frames 1", "click _duplicateButton", "click _folderInputField", "type rooms/small", "click _createPresetButton", "frames 2");
            PresetHeader duplicate = Editor.CurrentPreset.Preset;
            Assert.Equal(original + 1, duplicate.binaryId);
            // The folder typed with a forward slash is stored with a backslash.
            Assert.Equal("rooms\\small", duplicate.folder);
            Assert.Equal(PresetType.Room, duplicate.presetType);
            Paint(4, 4);

            PresetHeader saved = PresetLoader.LoadPreset(duplicate.binaryId);
            Assert.Equal("rooms\\small", saved.folder);
            // (4, 4) was painted after duplicating and never saved, so this file holds the copy
            // made at creation, which carries the original's floor at (2, 3).
            Assert.Equal(MapCellType.Floor, saved.MapGrid.GetCell(2, 3).Type);
            // The original's file lacks (4, 4), so painting the duplicate left the original
            // untouched.
            Assert.NotEqual(MapCellType.Floor, PresetLoader.LoadPreset(original).MapGrid.GetCell(4, 4).Type);
            // The grid lists the duplicate's folder, not the duplicate itself.
            Game.Run("click _presetsButton");
            Assert.Contains("rooms", Game.Screen());
            Assert.DoesNotContain($"_binaryIdText: {duplicate.binaryId}", Game.Screen());
        }

        [Fact]
        public void ShrunkPresetSavedOverItsLongerFileLoadsBackAtTheNewSizeWithCellsShifted()
        {
            Game.Boot(true);
            CreateRoom(8, 6);
            int id = Editor.CurrentPreset.Preset.binaryId;
            Paint(2, 3);
            Paint(7, 5);
            Game.Run("click GameEditorApplication(Clone)/_gameEditorUI/_mapPresetEditorScreen/_saveButton");
            // Relative to the editor's project folder, which is the working directory while the
            // editor runs.
            long longer = new FileInfo(Path.Combine("Assets", "Resources", "RoomBinaries", $"binary{id}.bytes")).Length;

            // Shrinking towards the lower left moves the kept cells by the size lost.
            Editor.PresetManager.ResizeCurrentPreset(6, 4, Direction.LeftDown);
            Game.Run("click GameEditorApplication(Clone)/_gameEditorUI/_mapPresetEditorScreen/_saveButton");

            PresetHeader loaded = PresetLoader.LoadPreset(id);
            // A save over the longer file must leave one no longer than it, so no bytes of the old
            // file remain past the new end.
            Assert.True(new FileInfo(Path.Combine("Assets", "Resources", "RoomBinaries", $"binary{id}.bytes")).Length <= longer);
            Assert.Equal(6, loaded.MapGrid.MaxWidth);
            Assert.Equal(4, loaded.MapGrid.MaxHeight);
            // Losing 2 columns and 2 rows moves (2, 3) to (0, 1) and (7, 5) to (5, 3). The new (2,
            // 3) holds the old (4, 5), which was never painted.
            Assert.Equal(MapCellType.Floor, loaded.MapGrid.GetCell(0, 1).Type);
            Assert.Equal(MapCellType.Floor, loaded.MapGrid.GetCell(5, 3).Type);
            Assert.NotEqual(MapCellType.Floor, loaded.MapGrid.GetCell(2, 3).Type);
        }

        [Fact]
        public void TestPlayRunsThePresetWithThePlayerOnItsSpawnAndStopGoesBackToTheEditor()
        {
            Game.Boot(true);
            CreateRoom(8, 6);
            int id = Editor.CurrentPreset.Preset.binaryId;
            // Shift fills the room's empty cells with floor; then the spawn brush marks one.
            Game.Run("press LeftShift");
            Paint(1, 1);
            Game.Run("release LeftShift");
            Game.Run("click _playerSpawnBrushIcon");
            // This spawn cell is where the player must stand once the test play starts.
            Paint(3, 2);

            Game.Run("click _startButton", "frames 10");
            string screen = Game.Screen();
            Assert.Contains("[DungeonHudScreen]", screen);
            // The editor's tools panel is hidden during play and comes back after stop.
            Assert.DoesNotContain("[ToolsPanel]", screen);
            Player player = SingletonMonoBehaviour<DungeonGameMode>.Instance.Get<Creatures>().Player;
            Assert.Equal(new CellPosition(3, 2), player.CreatureData.Position);

            Game.Run("click _stopButton", "frames 10");
            screen = Game.Screen();
            Assert.Contains("[ToolsPanel]", screen);
            Assert.DoesNotContain("[DungeonHudScreen]", screen);
            // After the round trip the editor is on the same preset, with its floor and its single
            // spawn entry intact.
            Assert.Equal(id, Editor.CurrentPreset.Preset.binaryId);
            Assert.Equal(MapCellType.Floor, Editor.MapGrid.GetCell(3, 2).Type);
            Assert.Single(Editor.MapMetadata.LevelEntries);
        }

        [Fact]
        public void TestGenerationFromAPlanRunsTheLevelOpenAndStopGoesBackToThePlan()
        {
            Game.Boot(true);
            // Opens the first station's world, then edits its location to reach the plan editor.
            Game.Run("click _worldStructureEditorButton", "click GameEditorApplication(Clone)/_gameEditorUI/_worldListScreen/_stationsParent/_worldPanelPrefab(Clone)", "click _openButton", "frames 2",
                "click _editLocationButton", "frames 1");
            Assert.Contains("[MapPlanEditorScreen]", Game.Screen());

            // Generation gets 120 frames before the plan editor is expected to be gone.
            Game.Run("click _generateButton", "frames 120");
            Assert.DoesNotContain("[MapPlanEditorScreen]", Game.Screen());
            // The generated level is shown whole: explored, without fog of war.
            DungeonGameMode dungeon = SingletonMonoBehaviour<DungeonGameMode>.Instance;
            Assert.True(dungeon.Initialized);
            Assert.Equal(RaidType.EditorTestGeneration, dungeon.Get<RaidMetadata>().RaidType);
            Assert.False(dungeon.Get<FogOfWar>().gameObject.activeSelf);
            MapGrid grid = dungeon.Get<MapGrid>();
            // Every cell of the whole grid must be explored, not just those near the player.
            for (int x = 0; x < grid.MaxWidth; x++)
            {
                for (int y = 0; y < grid.MaxHeight; y++)
                {
                    Assert.True(grid.GetCell(x, y).IsExplored);
                }
            }

            Game.Run("click _stopButton", "frames 10");
            string screen = Game.Screen();
            Assert.Contains("[MapPlanEditorScreen]", screen);
            Assert.Contains("[WorldStructureEditorScreen]", screen);
            // Stopping destroys the dungeon mode, so its singleton instance is gone.
            Assert.Null(SingletonMonoBehaviour<DungeonGameMode>.Instance);
        }

        [Fact]
        public void AStoryWorldsLocationGivenARoomHasItsOwnPlanAndTheStationsPlanIsKept()
        {
            Game.Boot(true);
            string folder = Application.persistentDataPath;
            // The story's first stage, then its folder's third room, the reactor deck.
            Game.Run("click _worldStructureEditorButton", "click _operationsParent/_worldPanelPrefab(Clone)#2", "click _openButton", "frames 2",
                "click _editLocationButton", "frames 1", "click _folderIconPrefab(Clone)#2", "click _folderIconPrefab(Clone)#2", "frames 1");
            // Each room's hint names the one world whose plan uses it.
            Assert.Contains("_hint: FromSparkToFlame\n  _binaryIdText: 13", Game.Screen().Replace("\r", ""));
            // Opening the third room gives it to the location being edited.
            Game.Run("click _presetIconPrefab(Clone)#3", "click _openButton", "frames 2");

            // After a restart the stage has the room, and the station's deck its groups of rooms.
            Game.Boot(true, folder);
            DungeonGenerationPlanLoader.LoadPlan(out DungeonGenerationPlan stage, "spark_stage1", false);
            // The stage's static-location rule lists room 13 and nothing else.
            Assert.Equal(new[] { 13 }, stage.GetRule(PresetRuleType.StaticLocation).PresetBinaryIds);
            DungeonGenerationPlanLoader.LoadPlan(out DungeonGenerationPlan deck, "hearth_outpost_deck", false);
            Assert.Contains(deck.Rules, r => r.RuleType == PresetRuleType.RoomsGroup);
        }

        [Fact]
        public void AddingAndRemovingALocationSavesTheWorldToItsFile()
        {
            Game.Boot(true);
            string file = Path.Combine("Assets", "Resources", "Stations", "station_hearth_outpost.json");
            Game.Run("click _worldStructureEditorButton", "click GameEditorApplication(Clone)/_gameEditorUI/_worldListScreen/_stationsParent/_worldPanelPrefab(Clone)",
                "click _openButton", "frames 2", "click _addLocationButton", "frames 1");
            // Read fresh from disk, so the check sees what the editor wrote and not its in-memory
            // world.
            GameWorldStructure saved = GameWorldStructure.LoadWorldStructure(file, new TextAsset(File.ReadAllText(file)));
            // The start location plus the one just added.
            Assert.Equal(2, saved.LocationsCount);
            Assert.Equal("hearth_outpost_deck", saved.StartLocation.UniqueInternalID);

            // The added location's panel is the second one.
            Transform panels = GameObject.Find("GameEditorApplication(Clone)/_gameEditorUI/_worldStructureEditorScreen/_panelsRoot").transform;
            UnityEngine.EventSystems.HostInput.Click(panels.GetChild(1).gameObject);
            // The frame after the click lets the second panel's selection register before Remove
            // is clicked.
            Game.Run("frames 1", "click _removeLocationButton", "frames 1");
            saved = GameWorldStructure.LoadWorldStructure(file, new TextAsset(File.ReadAllText(file)));
            // Only the start location is left, and the file was written again on removal.
            Assert.Equal("hearth_outpost_deck", Assert.Single(saved.Locations).UniqueInternalID);
        }
    }
}
