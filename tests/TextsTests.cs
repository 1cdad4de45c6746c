using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using Xunit;

namespace MELLAFEN.Tests
{
    public class TextsTests
    {
        [Fact]
        public void TheScreensOfANewGameShowTextsAndNoRawKey()
        {
            var shown = new List<string>();
            Game.Boot();
            Game.Run("key Space", "frames 2");
            Look(shown);
            Assert.Contains("[DisclaimerScreen]", shown[0]);
            Assert.Contains(Localization.Get("ui.disclaimer.text"), shown[0]);

            Game.Run("click _okButton", "frames 2");
            Look(shown);
            WalkANewGame(shown);
            AssertNoRawKey(shown);
        }

        [Fact]
        public void EveryOtherOfferedLanguageShowsTheScreensOfANewGameWithNoRawKey()
        {
            for (var lang = Localization.Lang.Russian; lang <= Localization.Lang.ChineseSimp; lang++)
            {
                // Picked in the settings as a player picks it.
                Game.BootToMainMenu();
                Game.Run("click Settings", "frames 2", "click _langDropdown", "frames 2",
                    $"click Item {(int)lang}: {Localization.Get("ui.lang", lang)}", "frames 2", "key Escape", "frames 2");
                Assert.Equal(lang, Localization.Instance.CurrentLang);
                var shown = new List<string>();
                Look(shown);
                WalkANewGame(shown);
                AssertNoRawKey(shown);
            }
        }

        /// <summary>
        /// From the main menu to the new game's space screens, the Esc menu and the sound settings, then its station's mission raid.
        /// </summary>
        private static void WalkANewGame(List<string> shown)
        {
            // Save slots, difficulty and its custom page, intro, space HUD.
            foreach (string step in new[] { "click NewGame", "click _newSlotButton", "click _customizeBtn", "click _startBtn", "frames 900" })
            {
                Game.Run(step, "frames 2");
                Look(shown);
            }
            CloseMessages(shown);

            // The station's tooltip, star map, ship, crew, arsenal, an item's tooltip, the Esc menu and the sound settings.
            foreach (string step in new[] { "hover SpaceStationPanel(Clone)", "click _starmapButton", "key Escape", "click _shipButton", "click _mercenariesButton", "click MercenariesScreen/_backButton", "click _arsenalButton", "hover ItemSlot(Clone)", "click ArsenalScreen/_backButton", "click _backButton",
                "key Escape", "click _settingsBtn", "click _soundButton", "key Escape" })
            {
                Game.Run(step, "frames 3");
                Look(shown);
                CloseMessages(shown);
            }

            // The station's raid preparation (its mission's, whose start asks to go with no items) with a mercenary and a class,
            // then the raid's HUD, inventory and health.
            SingletonMonoBehaviour<GameSettings>.Instance.FastTrade = false;
            foreach (string step in new[] { "click _button", "click _selectMercButton", "click MercenaryPanel(Clone)", "click _selectClassButton", "click _button",
                "click _selectClassButton", "click _startOperationButton", "click _yesButton", "frames 300", "key I", "key I", "key H", "key H" })
            {
                Game.Run(step, "frames 2");
                Look(shown);
                CloseMessages(shown);
            }
            Assert.Contains("[DungeonHudScreen]", shown[^1]);
        }

        /// <summary>
        /// Keeps what the screen shows; each button showing has a caption, a text of its own.
        /// </summary>
        private static void Look(List<string> shown)
        {
            shown.Add(Game.Screen());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<CommonButton>()
                .Where(b => b.GetComponentsInChildren<TMP_Text>().All(t => string.IsNullOrWhiteSpace(t.text))).Select(b => b.name));
        }

        /// <summary>
        /// A raw key is a dotted name (any case, tags aside), as the language table's keys are.
        /// </summary>
        private static void AssertNoRawKey(List<string> shown)
        {
            var rawKey = new Regex(@"(?<![\w.])[A-Za-z_]\w*(\.[A-Za-z_]\w*)+(?![\w.])");
            foreach (string screen in shown)
            {
                Assert.False(rawKey.IsMatch(Regex.Replace(screen, "<[^>]*>", "")), screen);
            }
        }

        private static void CloseMessages(List<string> shown)
        {
            for (int i = 0; i < 10 && UI.IsShowing<NarrativeTextScreen>(); i++)
            {
                Game.Run("click _okButton", "frames 2");
                shown.Add(Game.Screen());
            }
        }
    }
}
