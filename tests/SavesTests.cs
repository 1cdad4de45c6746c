/*
 * Exercises saving and loading end to end through the running game, driven by scripted key
 * presses, clicks and frame counts. A typical test plays into space with StartNewGame and writes
 * slot 0 with QuitToMainMenu. It then calls RestartAndLoad to boot again on the same persistent
 * data folder and compares what comes back with what was saved. Game state is reached through
 * Bootstrap's private static field by reflection, and save files are read or edited as JSON with
 * SimpleJSON. Most tests concatenate the error logs captured at each step and fail if any of them
 * mention an exception.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    public class SavesTests
    {
        [Fact]
        public void AGameSavedOnQuitContinuesAfterARestartWithTheSameSpaceState()
        {
            // Errors from every step are appended here so the final assertion reports them all
            // together.
            string errors = StartNewGame();
            // Playing 300 frames moves time and the ship's progress away from their starting
            // values, so the later comparisons are not just of fresh-game defaults.
            Game.Run("frames 300");
            // This reference comes from the first run, and its Progress is read only after the
            // restart, when it is compared with the loaded ship.
            Spaceship ship = Space.Get<Spaceship>();
            errors += QuitToMainMenu();
            Assert.Contains("[MainMenuScreen]", Game.Screen());
            // A null Space shows the space mode singleton is gone once the main menu is back.
            Assert.Null(Space);
            // The space mode stops at the save, so what the state holds now is what was saved.
            DateTime time = State.Get<SpaceTime>().Time;
            string spaceObject = State.Get<TravelMetadata>().CurrentSpaceObject;
            // Mercenaries and cargo are flattened to string arrays so Assert.Equal compares their
            // contents in order, not object identity.
            string[] mercenaries = Mercenaries(State.Get<Mercenaries>());
            string[] cargo = CargoItems(State.Get<MagnumCargo>());
            // Powers are taken in the factions' listed order, so the check after loading also
            // requires that order to survive.
            int[] powers = State.Get<Factions>().Values.Select(f => f.Power).ToArray();

            // Booting on the same persistentDataPath makes the load read the files that the quit
            // just wrote.
            errors += RestartAndLoad(Application.persistentDataPath);

            Assert.Equal(time, Space.SpaceTime.Time);
            Assert.Equal(spaceObject, Space.TravelMetadata.CurrentSpaceObject);
            // The progress values are compared to 5 decimal places rather than exactly.
            Assert.Equal(ship.Progress, Space.Get<Spaceship>().Progress, 5);
            Assert.Equal(mercenaries, Mercenaries(Space.Get<Mercenaries>()));
            Assert.Equal(cargo, CargoItems(Space.Get<MagnumCargo>()));
            Assert.Equal(powers, Space.Get<Factions>().Values.Select(f => f.Power).ToArray());
            // 120 more frames show that the loaded game actually runs: the HUD is up and time has
            // moved past the saved moment.
            errors += Game.CaptureErrors(() => Game.Run("frames 120"));
            Assert.Contains("[SpaceHudScreen]", Game.Screen());
            Assert.True(Space.SpaceTime.Time > time);
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AWholeSaveComesBackThroughItsJSONUnchanged()
        {
            // Setup errors are not collected here; only the second load's log is checked.
            StartNewGame();
            QuitToMainMenu();
            string folder = Application.persistentDataPath;
            // The first load adds what the game derives at load (bare hands, arm stumps); from
            // then on a save read back and written again at once is the same text.
            RestartAndLoad(folder);
            // Called with no arguments, SaveGame writes the regular slot_0_session.dat and
            // slot_0_space.dat read back just below.
            State.Get<SaveManager>().SaveGame();
            string session = File.ReadAllText(Path.Combine(folder, "slot_0_session.dat"));
            string space = File.ReadAllText(Path.Combine(folder, "slot_0_space.dat"));

            // A second restart loads the files that were just rewritten, and saving again must
            // reproduce them exactly.
            string errors = RestartAndLoad(folder);
            State.Get<SaveManager>().SaveGame();

            // The comparison is over the whole file text, so any drift in a value or in field
            // order fails it.
            Assert.Equal(session, File.ReadAllText(Path.Combine(folder, "slot_0_session.dat")));
            Assert.Equal(space, File.ReadAllText(Path.Combine(folder, "slot_0_space.dat")));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheSlotsListTheSavedGameWithItsDateAndDeletingItRemovesOnlyThatSlotsFiles()
        {
            StartNewGame();
            QuitToMainMenu();
            string folder = Application.persistentDataPath;
            // The saved date is read from the slot's metadata before the extra files are written,
            // and is expected on screen in GameSettings' DateFormat under the invariant culture.
            DateTime saved = State.Get<SaveManager>().LoadMetadata(0).LastSaved;
            // Four extra files: slot 0's autosave, a slot 0 dungeon file, and files of slots 1 and
            // 12. The final listing shows that only the first two go with slot 0's deletion.
            foreach (string other in new[] { "autosave_slot_0_session.dat", "slot_0_dung_a.dat", "slot_1_session.dat", "slot_12_dung_a.dat" })
            {
                File.WriteAllText(Path.Combine(folder, other), "{}");
            }

            // NewGame on the main menu opens the slot list, as the next assertion checks.
            Game.Run("click NewGame", "frames 2");
            string screen = Game.Screen();
            Assert.Contains("[ManageSavesScreen]", screen);
            Assert.Contains(saved.ToString(SingletonMonoBehaviour<GameSettings>.Instance.DateFormat, System.Globalization.CultureInfo.InvariantCulture), screen);
            // A game played for under an hour shows its played time as "<1h".
            Assert.Contains("_playedTime: <1h", screen);

            // The delete button asks for confirmation, which the yes button gives.
            Game.Run("click _deleteButton", "frames 2", "click _yesButton", "frames 2");

            // The expected array is in ordinal order, where "slot_12_dung_a.dat" sorts before
            // "slot_1_session.dat" because '2' has a lower code than '_'.
            Assert.Equal(new[] { "slot_12_dung_a.dat", "slot_1_session.dat" },
                Directory.GetFiles(folder, "*.dat").Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void TwoSavedSlotsListedAgainEachLoadTheirOwnGameAndDeletingOneLeavesTheOther()
        {
            StartNewGame();
            Game.Run("frames 300");
            QuitToMainMenu();
            // Once the quit has saved, the state's time is slot 0's saved time.
            DateTime first = State.Get<SpaceTime>().Time;
            // The saved first slot shows no New button, so the first one listed is the second slot's.
            string errors = Game.CaptureErrors(() => Game.Run("click NewGame", "frames 2", "click _newSlotButton", "frames 2", "click _startBtn", "frames 900"));
            errors += QuitToMainMenu();
            DateTime second = State.Get<SpaceTime>().Time;
            Assert.NotEqual(first, second);

            // Slot 1 is loaded first and then slot 0, so each load has to bring back its own time
            // rather than whatever game was played last.
            foreach ((int slot, DateTime time) in new[] { (1, second), (0, first) })
            {
                errors += Game.CaptureErrors(() =>
                {
                    Game.Run("click NewGame", "frames 2");
                    // HostInput.Click returns whether the click reached the button, which
                    // SlotButton finds by the slot's index under the slot panel parent.
                    Assert.True(UnityEngine.EventSystems.HostInput.Click(SlotButton(slot, "_loadSlotButton")));
                    WaitForSpace();
                });
                Assert.Equal(time, Space.SpaceTime.Time);
                // Playing on and quitting saves that slot again before the next iteration lists
                // the slots.
                Game.Run("frames 300");
                errors += QuitToMainMenu();
            }
            Game.Run("click NewGame", "frames 2");
            Assert.True(UnityEngine.EventSystems.HostInput.Click(SlotButton(0, "_deleteButton")));
            Game.Run("frames 2", "click _yesButton", "frames 2");

            // The deleted slot's load button is itself inactive, while the other's must be active
            // in the hierarchy, that is, with its panel shown too.
            Assert.False(SlotButton(0, "_loadSlotButton").activeSelf);
            Assert.True(SlotButton(1, "_loadSlotButton").activeInHierarchy);
            // Splitting the screen dump on "_slotId:" and skipping the text before the first
            // marker leaves one piece per listed slot, so exactly one slot is listed.
            Assert.Single(Game.Screen().Split("_slotId:").Skip(1));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "slot_1_session.dat")));
            // The freed first slot's New button is now the first listed: the next game goes there.
            errors += Game.CaptureErrors(() => Game.Run("click _newSlotButton", "frames 2", "click _startBtn", "frames 900"));
            errors += QuitToMainMenu();
            // The new game took the freed slot, so slot 0's session file exists again.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "slot_0_session.dat")));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void TheAutosaveThatARaidTakesAtItsStartIsWhatLoadingTheLastSaveGoesBackTo()
        {
            StartNewGame();
            Game.Run("frames 60");
            // The autosave that DungeonGameMode.Run makes as a raid begins.
            State.Get<SaveManager>().SaveGame(true, true, false);
            // The time is taken right after the autosave, so it is the moment the autosave holds.
            DateTime atRaidStart = Space.SpaceTime.Time;
            Game.Run("frames 300");
            QuitToMainMenu();
            string folder = Application.persistentDataPath;
            Assert.True(File.Exists(Path.Combine(folder, "autosave_slot_0_session.dat")));
            Assert.True(File.Exists(Path.Combine(folder, "autosave_slot_0_space.dat")));
            Assert.True(File.Exists(Path.Combine(folder, "autosave_slot_0_metadata.dat")));
            // The regular slot file written at the quit holds a later time than the autosave.
            DateTime atQuit = SavedTime(File.ReadAllText(Path.Combine(folder, "slot_0_session.dat")));
            Assert.True(atQuit > atRaidStart);

            // What the game does on the raid's "load last save" (GameFinishedReason.LoadLastSave).
            var machine = UnityEngine.Object.FindObjectOfType<GameModeStateMachine>();
            machine.StartCoroutine((IEnumerator)typeof(GameModeStateMachine)
                .GetMethod("LoadLastSave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, new object[] { 0 }));
            string errors = Game.CaptureErrors(WaitForSpace);

            // The loaded game is at the autosave's time, not at the later quit.
            Assert.Equal(atRaidStart, Space.SpaceTime.Time);
            // Loading the autosave leaves the regular slot file as it was.
            Assert.Equal(atQuit, SavedTime(File.ReadAllText(Path.Combine(folder, "slot_0_session.dat"))));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void AnOlderSaveGetsTheStationsAndFactionsAddedSinceButNotAStationItHadDeleted()
        {
            StartNewGame();
            QuitToMainMenu();
            string folder = Application.persistentDataPath;
            string path = Path.Combine(folder, "slot_0_session.dat");
            // Component returns nodes inside this parsed tree, so editing stations and factions
            // changes the session that is written back below.
            JSONNode session = JSON.Parse(File.ReadAllText(path));
            JSONNode stations = Component(session, "MELLAFEN.Stations");
            JSONNode factions = Component(session, "MELLAFEN.Factions");
            // Removing the last faction makes it look like one added after this save was made.
            string newFaction = factions["Values"][factions["Values"].Count - 1]["Id"];
            factions["Values"] = Without(factions["Values"], newFaction);
            // The first station is removed outright, as if it were new; the second is removed and
            // also listed in DeletedStationsIds, as if it had been deleted in play.
            string newStation = stations["Values"][0]["Id"];
            string deletedStation = stations["Values"][1]["Id"];
            stations["Values"] = Without(stations["Values"], newStation, deletedStation);
            stations["DeletedStationsIds"].Add(deletedStation);
            File.WriteAllText(path, session.ToString());

            string errors = RestartAndLoad(folder);

            Assert.NotNull(Space.Get<Factions>().Get(newFaction));
            Station station = Space.Get<Stations>().Get(newStation);
            Assert.NotNull(station);
            // A station added at load gets the owner its record starts with.
            Assert.Equal(station.Record.InitialOwnerFactionId, station.OwnerFactionId);
            Assert.Null(Space.Get<Stations>().Get(deletedStation));
            Assert.True(!errors.Contains("Exception"), errors);
        }

        [Fact]
        public void ASaveOfAnotherVersionOrACorruptOneIsMarkedOnItsSlotAndTheGameStaysInTheMainMenu()
        {
            StartNewGame();
            QuitToMainMenu();
            string folder = Application.persistentDataPath;
            string path = Path.Combine(folder, "slot_0_session.dat");
            JSONNode session = JSON.Parse(File.ReadAllText(path));
            // A SaveVersion one below the current one makes the load fail with InvalidVersion.
            session["SaveVersion"] = Data.Global.SaveVersion - 1;
            File.WriteAllText(path, session.ToString());

            string errors = RestartAndLoad(folder);

            // After the failed load no space mode exists, and an alert names the load result.
            Assert.Null(Space);
            Assert.Contains("[AlertDialogWindow]", Game.Screen());
            Assert.Contains("could not be loaded: InvalidVersion", Game.Screen());
            // The load error is kept per slot, which is what the slot list shows next.
            Assert.Equal(ELoadResult.InvalidVersion, State.Get<SaveManager>().GetSlotError(0));
            Game.Run("click NewGame", "frames 2");
            Assert.Contains("THIS SAVE IS FROM ANOTHER VERSION.", Game.Screen());

            // This text carries the current SaveVersion but breaks off in the middle of a string,
            // so it cannot be parsed as JSON.
            File.WriteAllText(path, "{\"SaveVersion\":" + Data.Global.SaveVersion + ",\"Components\":[{\"Ty");
            errors += RestartAndLoad(folder);

            Assert.Null(Space);
            Assert.Contains("could not be loaded: FailedParseJSON", Game.Screen());
            Game.Run("click NewGame", "frames 2");
            Assert.Contains("SOMETHING WENT WRONG.", Game.Screen());
            // Prefixing a newline lets an "Exception:" at the very start of the log match too, so
            // this fails on any log line that begins with it.
            Assert.DoesNotContain("\nException:", "\n" + errors);
        }

        /// <summary>
        /// The slot's panel is taken by its index among the children of _savedSlotPanelParent, and
        /// the named button is then searched for within it.
        /// </summary>
        private static GameObject SlotButton(int slot, string button) =>
            UI.Get<ManageSavesScreen>().transform.Find("_savedSlotPanelParent").GetChild(slot).Find(button).gameObject;

        /// <summary>
        /// This is null whenever no space mode exists, as on the main menu.
        /// </summary>
        private static SpaceGameMode Space => SingletonMonoBehaviour<SpaceGameMode>.Instance;

        /// <summary>
        /// Bootstrap's private static _state is read by reflection so tests can inspect state even
        /// when no space mode exists.
        /// </summary>
        private static State State => (State)typeof(Bootstrap).GetField("_state", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Each item stack becomes "id xN", taken tab by tab in cargo order.
        /// </summary>
        private static string[] CargoItems(MagnumCargo cargo) =>
            cargo.ShipCargo.SelectMany(s => s.Items).Select(i => i.Id + " x" + i.StackCount).ToArray();

        private static string[] Mercenaries(Mercenaries mercenaries) =>
            mercenaries.Values.Select(m => m.AgentName + " " + m.ProfileId).ToArray();

        /// <summary>
        /// First throws when no component of that type is in the save.
        /// </summary>
        private static JSONNode Component(JSONNode save, string type) =>
            save["Components"].Children.First(c => (string)c["Type"] == type)["Content"];

        /// <summary>
        /// Builds a new array of the values whose Id is not listed; with Ids a, b, c and ids {b},
        /// the result holds a and c.
        /// </summary>
        private static JSONArray Without(JSONNode values, params string[] ids)
        {
            var kept = new JSONArray();
            foreach (JSONNode value in values.Children.Where(v => !ids.Contains((string)v["Id"])))
            {
                kept.Add(value);
            }
            return kept;
        }

        private static DateTime SavedTime(string session) =>
            new DateTime(long.Parse(Component(JSON.Parse(session), "MELLAFEN.SpaceTime")["Time"]));

        /// <summary>
        /// Boots, takes the first slot for a new game with the preset the difficulty screen shows
        /// first, and goes through the intro to the space mode.
        /// </summary>
        private static string StartNewGame()
        {
            Game.Boot();
            // Only errors logged during the scripted run are returned, not those from Boot.
            return Game.CaptureErrors(() => Game.Run("key Space", "frames 2", "click _okButton", "click NewGame", "frames 2",
                "click _newSlotButton", "frames 2", "click _startBtn", "frames 900"));
        }

        /// <summary>
        /// Runs frames until a loaded space mode is there, before its first tick.
        /// </summary>
        private static void WaitForSpace()
        {
            // The loop stops after 300 frames, so a load that never finishes ends here with Space
            // still null instead of hanging.
            for (int i = 0; i < 300 && Space == null; i++)
            {
                Game.Run("frames 1");
            }
        }

        /// <summary>
        /// Closes the space events that came up (each shows on the narrative screen).
        /// </summary>
        private static void CloseEvents()
        {
            // Each click closes one narrative screen; the loop runs until none is showing.
            while (Game.Screen().Contains("[NarrativeTextScreen]"))
            {
                Game.Run("click _okButton", "frames 2");
            }
        }

        /// <summary>
        /// Quits the escape screen's save-and-quit button to the main menu.
        /// </summary>
        private static string QuitToMainMenu()
        {
            return Game.CaptureErrors(() =>
            {
                CloseEvents();
                // Closing events first keeps the escape key from landing on a narrative screen,
                // and the 120 frames give the save and the return to the menu time to finish.
                Game.Run("key Escape", "frames 2", "click _toMainMenuBtn", "frames 120");
            });
        }

        /// <summary>
        /// Starts the program again on the same save folder and loads the first slot from the main
        /// menu's slots, up to the loaded space mode before its first tick.
        /// </summary>
        private static string RestartAndLoad(string folder)
        {
            // Passing the folder keeps the new boot on the same save files.
            Game.Boot(folder: folder);
            return Game.CaptureErrors(() =>
            {
                // Clicking by name picks the first _loadSlotButton found, which is the first
                // slot's.
                Game.Run("key Space", "frames 2", "click NewGame", "frames 2", "click _loadSlotButton");
                WaitForSpace();
            });
        }
    }
}
