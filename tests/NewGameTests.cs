using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace MELLAFEN.Tests
{
    public class NewGameTests
    {
        [Fact]
        public void NewGameWithAPresetGoesThroughTheIntroToTheSpaceModeWhereTimePasses()
        {
            string errors = StartNewGame();
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.Equal("Normal", Space.Get<Difficulty>().Preset.Id);

            DateTime before = Space.SpaceTime.Time;
            errors += Game.CaptureErrors(() => Game.Run("frames 300"));
            Assert.True(Space.SpaceTime.Time > before);
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void ACustomEditGoesToACustomCopyThatTheGameKeepsWhileTheNamedPresetStaysAsItWas()
        {
            bool autosave = false;
            StartNewGame(() =>
            {
                Game.Run("click _customizeBtn", "frames 2");
                autosave = Data.DifficultyPresets["Normal"].Autosave;
                Game.Run("click _toggle", "frames 2");
            });

            DifficultyPreset preset = Space.Get<Difficulty>().Preset;
            Assert.Equal("Custom", preset.Id);
            Assert.Equal(!autosave, preset.Autosave);
            Assert.Equal(Data.DifficultyPresets["Normal"].EnemyHealth, preset.EnemyHealth);
            Assert.Equal(autosave, Data.DifficultyPresets["Normal"].Autosave);
        }

        [Fact]
        public void AnEditAfterAnotherPresetIsPickedMakesTheCustomCopyFromThatPreset()
        {
            // An edit under Normal, then Hard picked from the dropdown and its autosave switched back on.
            StartNewGame(() => Game.Run("click _customizeBtn", "frames 2", "click _toggle", "frames 2",
                "click _presetDropdown/_dropdown", "click Item 2: Hard", "frames 2", "click _toggle", "frames 2"));

            DifficultyPreset preset = Space.Get<Difficulty>().Preset;
            Assert.Equal("Custom", preset.Id);
            Assert.True(preset.Autosave);
            Assert.Equal(Data.DifficultyPresets["Hard"].EnemyHealth, preset.EnemyHealth);
        }

        [Fact]
        public void InKeyboardOnlyModeTheKeysStartFromTheMainMenuWalkTheDifficultyPanelsAndStepACustomSlider()
        {
            StartNewGame(toDifficultyScreen: () =>
            {
                // Settings -> Controls -> Keyboard only, back on the main menu: Down twice to Exit asks to quit, Escape says no;
                // up twice to New game, Return, and Return takes the first slot.
                Game.Run("click Settings", "frames 2", "click _controlsButton", "click _controlsModeDropdown", "click Item 2: Keyboard only", "key Escape", "frames 20",
                    "key DownArrow", "frames 2", "key DownArrow", "frames 2", "key Return", "frames 2");
                Assert.Contains("[ConfirmDialogWindow]", Game.Screen());
                Game.Run("key Escape", "frames 2", "key UpArrow", "frames 2", "key UpArrow", "frames 2", "key Return", "frames 2", "key Return", "frames 2");
            }, chooseDifficulty: () =>
            {
                // The focus comes to the first panel: right past Normal to Hard; down to the buttons and left to Customize.
                Game.Run("frames 20", "key RightArrow", "frames 2", "key RightArrow", "frames 2");
                Assert.Equal("Hard", ((DifficultyPanel)UI.Navigation.Selected).PresetId);
                Game.Run("key DownArrow", "frames 2", "key LeftArrow", "frames 2", "key Return", "frames 20");
                // Down from the page buttons to the first slider: Return takes it, an arrow steps it, Return keeps it.
                Game.Run("key DownArrow", "frames 2", "key Return", "key RightArrow", "key Return", "frames 2");
            });

            Assert.Equal(Data.DifficultyPresets["Normal"].EnemyHealth + 0.05f, Space.Get<Difficulty>().Preset.EnemyHealth, 3);
        }

        [Fact]
        public void HardPickedByAClickOnItsPanelIsTheNewGamesDifficulty()
        {
            // The third of the difficulty screen's panels.
            StartNewGame(() => Game.Run("click DifficultyPanel(Clone)#3", "frames 2"));

            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.Equal("Hard", Space.Get<Difficulty>().Preset.Id);
            // Hard starts with a single mercenary.
            Assert.Single(Space.Get<Mercenaries>().Values);
        }

        [Fact]
        public void TheNewWorldHoldsEachStationOfTheTableWithItsOwnerOnAnObjectOfTheMapAndTheShipAtTheStart()
        {
            StartNewGame();

            Stations stations = Space.Get<Stations>();
            SpaceObjects spaceObjects = Space.Get<SpaceObjects>();
            Assert.Equal(Data.Stations.Ids.Count(), stations.Values.Count);
            foreach (Station station in stations.Values)
            {
                Assert.Equal(station.Record.InitialOwnerFactionId, station.OwnerFactionId);
                Assert.NotNull(Space.Get<Factions>().Get(station.OwnerFactionId));
                Assert.NotNull(spaceObjects.Get(station.SpaceObjectId));
            }
            Assert.Equal(Data.Global.StartSpaceObjectId, Space.TravelMetadata.CurrentSpaceObject);
            Assert.Same(spaceObjects.Get(Data.Global.StartSpaceObjectId).OrbitRing, Space.Get<Spaceship>().Orbit);
        }

        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// Boots, takes the first slot for a new game (by clicks, or as toDifficultyScreen does from the
        /// main menu) and starts it from the difficulty screen (after what chooseDifficulty does there),
        /// through the intro to the space mode. Returns what the game logged as errors on the way.
        /// </summary>
        private static string StartNewGame(Action chooseDifficulty = null, Action toDifficultyScreen = null)
        {
            Game.Boot();
            return Game.CaptureErrors(() =>
            {
                Game.Run("key Space", "frames 2", "click _okButton");
                (toDifficultyScreen ?? (() => Game.Run("click NewGame", "frames 2", "click _newSlotButton", "frames 2")))();
                Assert.Contains("[DifficultyScreen]", Game.Screen());
                chooseDifficulty?.Invoke();
                Game.Run("click _startBtn", "frames 2");
                Assert.Contains("[IntroScreen]", Game.Screen());
                // Seven voice lines of a second each.
                Game.Run("frames 900");
            });
        }
    }
}
