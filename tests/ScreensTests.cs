/*
 * Drives screens of the running game through scripted input and checks the text dump that
 * Game.Screen returns. The screens covered are tutorial hints on the ship and at a station visit,
 * credits opened from settings and reopened, the help tabs, and the intro's bubbles. Each test
 * boots its own game, and Count tallies non-overlapping occurrences of a marker in the dump.
 */
using System;
using MELLAFEN;
using Xunit;

namespace MELLAFEN.Tests
{
    public class ScreensTests
    {
        [Fact]
        public void TutorialHintsShowOnceInTheShipAndAtAStationVisitAndCloseWithTheirButton()
        {
            // Space: the ship screen's first visit brings Jane's hint on the ship.
            Game.Boot();
            Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2", "click _newSlotButton", "frames 2",
                "click _startBtn", "frames 900");
            // Narrative screens raised by space events are closed first, so that the ship button
            // can be reached.
            while (UI.IsShowing<NarrativeTextScreen>())
            {
                Game.Run("click _okButton", "frames 2");
            }
            Game.Run("click _shipButton", "frames 2");
            string screen = Game.Screen();
            Assert.Contains("[NarrativeTextScreen]", screen);
            // The speaker's name in the dump has a colour tag closing after its first letter, so
            // the check includes that tag.
            Assert.Contains("J</COLOR>ANE", screen);
            Assert.Contains("Your ship grows with new departments.", screen);
            // The first press finishes the text's reveal, the second closes it.
            Game.Run("click _okButton");
            // After one press the hint is still showing, since that press only finished the
            // reveal.
            Assert.True(UI.IsShowing<NarrativeTextScreen>());
            Game.Run("click _okButton", "frames 2");
            Assert.False(UI.IsShowing<NarrativeTextScreen>());
            Assert.True(UI.IsShowing<SpaceshipScreen>());
            // Once passed, it stays away on the next visit.
            Game.Run("click _backButton", "frames 2", "click _shipButton", "frames 2");
            Assert.True(UI.IsShowing<SpaceshipScreen>());
            Assert.False(UI.IsShowing<NarrativeTextScreen>());

            // The raid: a station visit's scenario greets the player with the station's hint.
            RaidStartTests.StartStationVisit(closeHint: false);
            Assert.Contains("A peaceful station: trade and rest here.", Game.Screen());
            // Up to two presses are made, one to finish the reveal and one to close, and the loop
            // stops early if the hint has already gone.
            for (int i = 0; i < 2 && UI.IsShowing<NarrativeTextScreen>(); i++)
            {
                Game.Run("click _okButton", "frames 2");
            }
            Assert.False(UI.IsShowing<NarrativeTextScreen>());
            Assert.Contains("[DungeonHudScreen]", Game.Screen());
            // The station hint is marked passed under its trigger id in the dungeon mode's
            // StoryTriggers.
            Assert.True(SingletonMonoBehaviour<DungeonGameMode>.Instance.Get<StoryTriggers>().IsPassed("tutorial.peaceful_station"));
        }

        [Fact]
        public void CreditsOpenFromSettingsShowTheirTextsAndCloseBackToTheMenu()
        {
            Game.BootToMainMenu();
            Game.Run("click Settings", "frames 2", "click _creditsButton", "frames 2");

            string screen = Game.Screen();
            Assert.Contains("[CreditsScreen]", screen);
            // The credits replace the settings screen in the dump rather than showing on top of
            // it.
            Assert.DoesNotContain("[GameSettingsScreen]", screen);
            Assert.Contains("Role: DESIGN", screen);
            Assert.Contains("Link: person01.example", screen);
            Assert.Contains("OICEECHO", screen);

            // Back on the credits returns to settings, and the settings' own back button then
            // returns to the main menu.
            Game.Run("click Back", "frames 2");
            Assert.Contains("[GameSettingsScreen]", Game.Screen());
            Game.Run("click _backButton", "frames 2");
            screen = Game.Screen();
            Assert.Contains("[MainMenuScreen]", screen);
            Assert.DoesNotContain("[CreditsScreen]", screen);
        }

        [Fact]
        public void CreditsReopenedHoldEachPanelOnceAndLinksOnlyWhereThereIsAnAddress()
        {
            Game.BootToMainMenu();
            // The credits are opened, closed and opened again, so panels added on the first
            // opening must not be added a second time.
            Game.Run("click Settings", "frames 2", "click _creditsButton", "frames 2", "click Back", "frames 2", "click _creditsButton", "frames 2");

            string screen = Game.Screen();
            // The two leading spaces match the dump's field lines; there are 10 panels, each with
            // one role.
            Assert.Equal(10, Count(screen, "  Role: "));
            // person06 and person09 have no address: their link buttons are hidden.
            Assert.Equal(8, Count(screen, "  Link: "));
            Assert.DoesNotContain("person06.example", screen);
        }

        [Fact]
        public void HelpOpensFromTheMenuOnTheGeneralTabSwitchesTabsAndClosesBack()
        {
            Game.BootToMainMenu();
            Game.Run("click Help", "frames 2");
            // The help screen opens on its general tab.
            Assert.Contains("Text: Move with the arrow keys.", Game.Screen());

            Game.Run("click Tips");
            string screen = Game.Screen();
            // One tip for every tutorial trigger, each looked up by its dialog tag.
            Assert.Contains("A datadisk holds data you can sell or study.", screen);
            Assert.Contains("The area is collapsing: head for the exit.", screen);
            // No raw tutorial tag shows, so every tip's text was found.
            Assert.DoesNotContain("tutorial.", screen);

            Game.Run("click Faq");
            Assert.Contains("Text: Questions and answers.", Game.Screen());

            Game.Run("click Back", "frames 2");
            Assert.Contains("[MainMenuScreen]", Game.Screen());
            // Reopening help starts on the general tab again, not on the Faq tab that was last
            // selected.
            Game.Run("click Help", "frames 2");
            Assert.Contains("Text: Move with the arrow keys.", Game.Screen());
        }

        [Fact]
        public void IntroShowsItsBubblesAndFinishes()
        {
            Game.BootToMainMenu();
            bool finished = false;
            // As the main menu shows it once a difficulty is chosen for a new game.
            UI.Get<IntroScreen>().OnIntroFinished += () => finished = true;
            UI.Chain<IntroScreen>().HideAll().Show();
            // After 120 frames the first bubble is on screen and the intro is still running.
            Game.Run("frames 120");
            Assert.Contains("[IntroScreen]", Game.Screen());
            Assert.Contains("Wake up.", Game.Screen());

            // 1200 more frames give every bubble time to show and the intro time to finish.
            Game.Run("frames 1200");
            Assert.True(finished);
            // The seventh bubble is the last one shown.
            Assert.Contains("Good luck, captain.", Game.Screen());
        }

        private static int Count(string text, string part)
        {
            int count = 0;
            // Each search resumes after the end of the previous match, so matches do not overlap:
            // "aa" is found twice in "aaaa".
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + part.Length))
            {
                count++;
            }
            return count;
        }
    }
}
