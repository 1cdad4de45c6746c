/*
 * Checks that settings changed through the menus take effect at once and still hold after a
 * restart. BootToSettings boots a game and gets past the opening screens to the settings screen.
 * Restart boots again on the previous run's save folder, so whatever the settings wrote is read
 * back as at a new start. Panel finds a key-binding row by its key id, and Rebind clicks that
 * row's first binding and presses a key. Most tests change a value through scripted input, assert
 * the live value, then call Restart and assert it again. Some write the saved preferences file
 * directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MELLAFEN.Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace MELLAFEN.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Starts the game again on the save folder of the last boot, as a new run of the program.
        /// </summary>
        private static void Restart()
        {
            // Passing the current persistentDataPath keeps the same folder, so the files the
            // previous run wrote are read back.
            Game.Boot(folder: Application.persistentDataPath);
        }

        private static void BootToSettings()
        {
            Game.Boot();
            // Space and _okButton get past the opening screens to the main menu; the frames steps
            // let each screen settle before the next input.
            Game.Run("key Space", "frames 2", "click _okButton", "frames 2", "click Settings", "frames 2");
        }

        private static GameKeySetupPanel Panel(string keyId)
        {
            // Single throws unless exactly one panel has this id, so a missing or duplicated row
            // fails the test here.
            return UnityEngine.Object.FindObjectsOfType<GameKeySetupPanel>().Single(p => p.GameKey.Record.Id == keyId);
        }

        private static void Rebind(string keyId, string key)
        {
            // Clicks the row's first binding, then presses the key between frame steps, so the
            // press comes after the click is handled and is applied before the caller asserts.
            HostInput.Click(Panel(keyId).Bind1Navigable.gameObject);
            Game.Run("frames 2", "key " + key, "frames 2");
        }

        [Fact]
        public void AVideoSettingChangedOnItsPageIsKeptAndAppliedAtTheNextStart()
        {
            BootToSettings();
            Game.Run("click _graphicsButton", "click _vsyncToggle", "key Escape", "frames 2");
            Assert.Contains("[MainMenuScreen]", Game.Screen());
            Assert.True(GameSettings.Instance.Vsync);

            // A new run starts with the engine's own frame settings.
            QualitySettings.vSyncCount = 0;
            // Zero here and the values asserted after Restart show that the saved vsync choice
            // sets the frame settings, not leftover values.
            Application.targetFrameRate = 0;
            Restart();

            Assert.True(GameSettings.Instance.Vsync);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(-1, Application.targetFrameRate);
        }

        [Fact]
        public void ChangingTheLanguageRelocalizesTheMainMenuAndIsKeptForTheNextStart()
        {
            BootToSettings();
            // The item is chosen by its shown position and name; after Escape the main menu must
            // already show German labels.
            Game.Run("click _langDropdown", "click Item 2: Deutsch", "key Escape", "frames 2");
            string screen = Game.Screen();
            Assert.Contains("[MainMenuScreen]", screen);
            Assert.Contains("NewGame: Neues Spiel", screen);

            Restart();
            // Space gets past the start screen so the main menu labels can be read.
            Game.Run("key Space", "frames 2");
            Assert.Equal(Localization.Lang.German, Localization.Instance.CurrentLang);
            Assert.Contains("NewGame: Neues Spiel", Game.Screen());
        }

        [Fact]
        public void EachLanguageTakesTheFontOfItsPresetOnTheLabels()
        {
            Game.Boot();
            Game.Run("key Space", "frames 2", "click _okButton", "frames 2");
            TextMeshProUGUI newGame = GameObject.Find("NewGame").GetComponent<TextMeshProUGUI>();
            // The starting language's preset gives the Alphabetic font.
            Assert.Equal("Alphabetic", newGame.font.name);

            Game.Run("click Settings", "frames 2", "click _langDropdown", "click Item 9: 日本語");
            // The dropdown caption takes the new preset font as soon as the item is picked, before
            // the settings screen is left.
            Assert.Equal("Hieroglyphic", GameObject.Find("_langDropdown").GetComponent<TMP_Dropdown>().captionText.font.name);
            Game.Run("key Escape", "frames 2");
            // The label object found earlier is checked again, so the main menu was relocalized on
            // the same object.
            Assert.Equal("新しいゲーム", newGame.text);
            Assert.Equal("Hieroglyphic", newGame.font.name);
        }

        [Fact]
        public void TheMusicSliderDraggedToItsRightEndSetsTheFullVolumeKeptAtTheNextStart()
        {
            BootToSettings();
            // The held pointer moves far past the slider's right edge, so the value clamps at the
            // maximum, 1.
            Game.Run("click _soundButton", "hover _musicVolumeSlider", "press Mouse0", "point 5000 0", "release Mouse0", "key Escape", "frames 2");
            Assert.Equal(1f, SingletonMonoBehaviour<SoundController>.Instance.MusicVolume);

            Restart();
            Assert.Equal(1f, SingletonMonoBehaviour<SoundController>.Instance.MusicVolume);
        }

        [Fact]
        public void TheInstantTextToggleShowsAndStoresInstantTextKeptAtTheNextStartAndResetTurnsItOff()
        {
            // Reads what the toggle shows, separate from the stored setting; the toggle shows the
            // opposite of AnimatedText.
            bool InstantTextShown() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Toggle>().Single(t => t.name == "_showTextInstantToggle").isOn;
            BootToSettings();
            Game.Run("click _interfaceButton");
            // Text is animated by default, so the instant-text toggle starts off.
            Assert.True(GameSettings.Instance.AnimatedText);
            Assert.False(InstantTextShown());
            Game.Run("click _showTextInstantToggle", "key Escape", "frames 2");
            Assert.False(GameSettings.Instance.AnimatedText);

            Restart();
            Game.Run("key Space", "frames 2", "click Settings", "frames 2", "click _interfaceButton");
            Assert.False(GameSettings.Instance.AnimatedText);
            Assert.True(InstantTextShown());
            // Reset asks for confirmation; _yesButton applies it, bringing back animated text with
            // the toggle off.
            Game.Run("click _resetToDefaultButton", "click _yesButton", "frames 2");
            Assert.True(GameSettings.Instance.AnimatedText);
            Assert.False(InstantTextShown());
        }

        [Fact]
        public void InKeyboardOnlyModeTheArrowsReachTheSoundPagesSliderTheLanguageDropdownAndEachVideoRowAndChangeThem()
        {
            BootToSettings();
            // Twenty frames let the mode change and the sound page settle before arrow navigation
            // starts.
            Game.Run("click _controlsButton", "click _controlsModeDropdown", "click Item 2: Keyboard only", "click _soundButton", "frames 20");
            // Right from the page buttons to the first slider: Return takes it, an arrow steps it, Return keeps it.
            Game.Run("key RightArrow", "frames 2", "key Return", "key RightArrow", "key Return", "frames 2");
            // The value after one right-arrow step, compared to three decimal places to allow for
            // float rounding.
            Assert.Equal(0.55f, SingletonMonoBehaviour<SoundController>.Instance.MasterVolume, 3);

            // Opened again, the screen shows the General page: Return opens its language list, an arrow moves down it, Return picks.
            string errors = Game.CaptureErrors(() => Game.Run("key Escape", "frames 2", "click Settings", "frames 20",
                "key RightArrow", "frames 2", "key Return", "key DownArrow", "frames 2", "key Return", "frames 2"));
            // One Down step from the current language lands on Russian.
            Assert.Equal(Localization.Lang.Russian, Localization.Instance.CurrentLang);
            Assert.Empty(errors);

            // On the Video page Down walks from the first row to the last, Decals, passing none: Return flips each toggle on the way.
            GameSettings settings = GameSettings.Instance;
            // The local function reads the five settings again on each call, so the values before
            // and after can be compared.
            bool[] Toggles() => new[] { settings.HDR, settings.ChromaticAberration, settings.Vsync, settings.Shadows, settings.ShowDecals };
            bool[] before = Toggles();
            Game.Run("click _graphicsButton", "frames 20");
            // Seven Down steps: rows 1 and 2 are only passed, and from row 3 on Return flips one
            // toggle per row, which gives five flips ending on Decals.
            for (int row = 1; row <= 7; row++)
            {
                Game.Run("key DownArrow", "frames 2", row >= 3 ? "key Return" : "frames 1", "frames 2");
            }
            // Each of the five toggles must be flipped exactly once.
            Assert.Equal(before.Select(on => !on), Toggles());
        }

        [Fact]
        public void ARebindTakesTheKeysFromAnotherKeyOfTheSameLayoutAndBothAreKept()
        {
            BootToSettings();
            Game.Run("click _keybindingButton", "frames 1");
            Rebind("Inventory", "K");

            Assert.Equal(new[] { KeyCode.K }, InputController.Instance.GetKey("Inventory").Bind1);
            // K is taken from Mercenary, whose first binding is left as None.
            Assert.Equal(new[] { KeyCode.None }, InputController.Instance.GetKey("Mercenary").Bind1);

            Restart();
            Assert.Equal(new[] { KeyCode.K }, InputController.Instance.GetKey("Inventory").Bind1);
            Assert.Equal(new[] { KeyCode.None }, InputController.Instance.GetKey("Mercenary").Bind1);
            // After Restart, K triggers only Inventory, so the binding taken from Mercenary was
            // saved for both keys.
            Game.Run("key K");
            Assert.True(InputController.Instance.IsKeyDown("Inventory"));
            Assert.False(InputController.Instance.IsKeyDown("Mercenary"));
        }

        [Fact]
        public void InKeyboardOnlyModeTheArrowsReachARowsFirstKeyWhichReturnRebindsAfterABindWindowIsLeftByEscape()
        {
            BootToSettings();
            Game.Run("click _controlsButton", "click _controlsModeDropdown", "click Item 2: Keyboard only", "click _keybindingButton", "frames 20");
            // Right reaches Slide left's first key, Right its second, Left the first again; Escape leaves a bind window on it.
            Game.Run("key RightArrow", "frames 2", "key RightArrow", "frames 2", "key LeftArrow", "frames 2", "key Return", "frames 2", "key Escape", "frames 20",
                "key Return", "frames 2", "key F9", "frames 20");
            // The bind window opened by the second Return took F9 for SlideLeft's first key, so
            // leaving the first window with Escape did not stop rebinding.
            Assert.Equal(new[] { KeyCode.F9 }, InputController.Instance.GetKey("SlideLeft").Bind1);
        }

        [Fact]
        public void HotkeysMayShareAKey()
        {
            BootToSettings();
            Game.Run("click _keybindingButton", "frames 1");
            Rebind("Starmap", "F1");

            Assert.Equal(new[] { KeyCode.F1 }, InputController.Instance.GetKey("Starmap").Bind1);
            // Hotkeys are not taken from one another: Spaceship keeps F1 beside Starmap.
            Assert.Equal(new[] { KeyCode.F1 }, InputController.Instance.GetKey("Spaceship").Bind1);
        }

        [Fact]
        public void TheControlsModeAndKeyThresholdHoldFromTheNextStart()
        {
            BootToSettings();
            Game.Run("click _controlsButton", "click _controlsModeDropdown", "click Item 2: Keyboard only");
            Assert.Equal(InputController.InputMode.KeyboardOnly, InputController.Instance.Mode);
            // Set directly on the settings object rather than through the menu; Restart shows the
            // value is still kept.
            GameSettings.Instance.KeyThreshold = 0.4f;

            Restart();
            // Choosing a mode in the dropdown turns off automatic detection, and that also holds
            // after Restart.
            Assert.False(GameSettings.Instance.AutoDetectControlsMode);
            Assert.Equal(InputController.InputMode.KeyboardOnly, InputController.Instance.Mode);
            Assert.Equal(0.4f, GameSettings.Instance.KeyThreshold);
        }

        [Fact]
        public void AResolutionInTheOlderThreePartLayoutIsAppliedAtStartAndRewrittenInTheFourPartOne()
        {
            Game.Boot();
            // Writes the preferences file directly, one tab-separated type, key and value per
            // line, with the three-part width;height;rate value, for Restart to read.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"),
                "int\tSettingsManager.ResolutionInited\t1\nstring\tSettingsManager.Resolution\t1280;720;60\n");
            Restart();
            Assert.Equal(1280, Screen.width);
            Assert.Equal(60, Screen.currentResolution.refreshRate);

            Game.Run("key Space", "frames 2", "click _okButton", "frames 2", "click Settings", "frames 2",
                "click _graphicsButton", "click _resolutionDropdown", "click Item 1: 1920 x 1080 : 60Hz");
            Assert.Equal(1920, Screen.width);
            // Picking a resolution rewrites the stored value in the four-part form.
            Assert.Contains("SettingsManager.Resolution\t1920;1080;1;60", File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));

            Restart();
            Assert.Equal(1920, Screen.width);
            // The rate is compared as the ratio 60/1.
            Assert.Equal(new RefreshRate { numerator = 60, denominator = 1 }, Screen.currentResolution.refreshRateRatio);
        }
    }
}
