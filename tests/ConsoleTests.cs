/*
 * Drives the developer console both through scripted input and through its ConsoleDaemon directly.
 * The on-screen tests open it with the back-quote key once the main menu has faded in, type into
 * its field and read the rendered screen text. The other tests call ExecuteCommand,
 * FetchAutocompleteOptions and the history calls on the daemon of the DevConsole that UI.Get
 * returns. Each test boots the game itself first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Boots to the main menu and waits out its two-second fade-in, during which the console
        /// refuses to open.
        /// </summary>
        private static void BootToMainMenu()
        {
            Game.BootToMainMenu();
            Game.Run("frames 128");
        }

        private static ConsoleDaemon Daemon => UI.Get<DevConsole>().Daemon;

        [Fact]
        public void TheConsoleOpensInTheMainMenuListsHelpCompletesANameAndRunsCommands()
        {
            BootToMainMenu();
            // Passing the disclaimer during boot stores the disclaimer_showed key, which
            // resetdisclaimer removes further on.
            Assert.True(PlayerPrefs.HasKey("disclaimer_showed"));

            Game.Run("key BackQuote", "frames 2", "type help", "key Return");
            string screen = Game.Screen();
            Assert.Contains("[DevConsole]", screen);
            Assert.Contains("$ help", screen);
            Assert.Contains("resetdisclaimer: Reset disclaimer window showed flag.", screen);

            // With a single match, Tab completes the field to the full command name, as the
            // field's text line shows.
            Game.Run("type resetdis", "key Tab");
            Assert.Contains("_textComponent: resetdisclaimer", Game.Screen());
            Game.Run("key Return");
            Assert.Contains("$ resetdisclaimer" + System.Environment.NewLine + "done!", Game.Screen());
            Assert.False(PlayerPrefs.HasKey("disclaimer_showed"));

            // A command that needs a running game reports its failure and the console stays usable.
            Game.Run("type money faction_a 10", "key Return", "type cmd_template", "key Return");
            screen = Game.Screen();
            Assert.Contains("Command 'money' failed:", screen);
            // The check after this one recalls cmd_template, the last command run, with UpArrow;
            // Backspace drops the final e, LeftArrow puts the caret before the t and Delete
            // removes it, leaving cmd_templa.
            Assert.Contains("$ cmd_template" + System.Environment.NewLine + "World!", screen);
            // The field keeps its focus after a command: the line brought back is edited at once.
            Assert.Contains("_textComponent: cmd_templa" + System.Environment.NewLine, Game.Run("key UpArrow", "key Backspace", "key LeftArrow", "key Delete", "screen"));

            // A second back-quote closes the console, and the main menu shows again.
            Game.Run("key BackQuote", "frames 2");
            screen = Game.Screen();
            Assert.DoesNotContain("[DevConsole]", screen);
            Assert.Contains("[MainMenuScreen]", screen);
        }

        [Fact]
        public void TheConsoleDoesNotOpenWhileTheMainMenuFadesIn()
        {
            Game.Boot();
            // This is the same boot without the long wait, so the back-quote comes only two frames
            // after the disclaimer closes, still inside the menu's fade-in, and the console must
            // stay shut.
            Game.Run("key Space", "frames 2", "click _okButton", "frames 2", "key BackQuote", "frames 2");
            Assert.DoesNotContain("[DevConsole]", Game.Screen());
        }

        [Fact]
        public void CommandsAreFoundByAnyOfTheirNamesInAnyCaseAndUnknownOnesAreNamed()
        {
            BootToMainMenu();

            // Lookup ignores case for both the command and help's argument; help for one command
            // gives its name and, on the next line, its description indented by four spaces.
            Assert.Equal("Cls" + System.Environment.NewLine + "    Clears the output of the console.", Daemon.ExecuteCommand("HELP Cls"));
            // Spaces around the line are trimmed, and a word after cmd_template does not change
            // its output.
            Assert.Equal("World!", Daemon.ExecuteCommand("  CMD_Template   extra "));
            Assert.Equal("Unknown command 'nosuch'. Type 'help' for the list of commands.", Daemon.ExecuteCommand("nosuch"));
            Assert.Equal("Unknown command 'nosuch'.", Daemon.ExecuteCommand("help nosuch"));
            // A blank line gives an empty string, not the unknown-command message.
            Assert.Equal(string.Empty, Daemon.ExecuteCommand("   "));
        }

        [Fact]
        public void AutocompletionMatchesThePrefixInAnyCaseAndOffersNothingAfterTheName()
        {
            BootToMainMenu();

            // An uppercase prefix still matches, giving health, health_cursor and help in that
            // order. No match gives an empty list, while a line already past a name, with a space
            // after it, gives null for known and unknown names alike.
            Assert.Equal(new List<string> { "health", "health_cursor", "help" }, Daemon.FetchAutocompleteOptions("HE"));
            Assert.Empty(Daemon.FetchAutocompleteOptions("zz"));
            Assert.Null(Daemon.FetchAutocompleteOptions("money "));
            Assert.Null(Daemon.FetchAutocompleteOptions("nosuch x"));
        }

        [Fact]
        public void TabListsSeveralOptionsThenCyclesThemAndUpArrowStepsBack()
        {
            BootToMainMenu();
            Game.Run("key BackQuote", "frames 2", "type spawn", "key Tab");
            string screen = Game.Screen();
            // Several matches are only listed as options, and the field keeps just what was typed.
            Assert.Contains("Autocomplete options:", screen);
            Assert.Contains("_textComponent: spawn" + System.Environment.NewLine, screen);

            // The first Tab after the list lands on spawn_baron. Three more come back round to it,
            // so the cycle for spawn holds three options.
            Game.Run("key Tab");
            Assert.Contains("_textComponent: spawn_baron", Game.Screen());
            Game.Run("key Tab", "key Tab", "key Tab");
            Assert.Contains("_textComponent: spawn_baron", Game.Screen());
            // UpArrow while cycling goes back one option, from spawn_baron round to
            // spawn_projectile, the last in the cycle.
            Game.Run("key UpArrow");
            Assert.Contains("_textComponent: spawn_projectile", Game.Screen());
        }

        [Fact]
        public void HistoryStopsAtTheOldestCommandAndEndsEmptyPastTheNewest()
        {
            BootToMainMenu();
            Daemon.ExecuteCommand("cmd_template");
            Daemon.ExecuteCommand("help cls");

            // Previous starts at the newest command, help cls. The second call reaches
            // cmd_template, and a third stays there. Next then moves forward, and one step past
            // the newest gives an empty line.
            Assert.Equal("help cls", Daemon.GetHistory_Previous());
            Assert.Equal("cmd_template", Daemon.GetHistory_Previous());
            Assert.Equal("cmd_template", Daemon.GetHistory_Previous());
            Assert.Equal("help cls", Daemon.GetHistory_Next());
            Assert.Equal(string.Empty, Daemon.GetHistory_Next());
        }
    }
}
