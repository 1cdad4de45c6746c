/*
 * Checks that the game loads mods from a Mods folder, with the mod being a copy of this test
 * assembly. Each test runs in its own temporary folder, which is made the current directory and
 * holds an empty Mods folder. AddMod copies the assembly into Mods/<name>/ beside a JSON manifest.
 * The test then boots the game and drives it with Game.Run scripts. TestMod's hook methods record
 * into the shared static Calls list, which the constructor clears, so each test can assert which
 * hooks ran and in what order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using UnityEngine;
using Xunit;

namespace MELLAFEN.Tests
{
    /// <summary>
    /// A mod as a player writes one: static [Hook] methods taking the mod context, a resource hook
    /// that serves a file from the mod's folder, and a console command. The tests put this test
    /// assembly in a Mods/&lt;name&gt;/ folder beside a manifest, so the game loads it as a mod.
    /// </summary>
    public static class TestMod
    {
        /// <summary>
        /// Shared by every mod folder that loads this assembly, so two loaded copies record two
        /// MainMenuStarted entries, as the dependency test expects.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Set by BeforeBootstrap; until then it is null, and Load returns null for every path.
        /// </summary>
        private static string _contentPath;

        [Hook(ModHookType.BeforeBootstrap)]
        public static void BeforeBootstrap(IModContext context)
        {
            _contentPath = context.ModContentPath;
            Calls.Add("BeforeBootstrap");
        }

        [Hook(ModHookType.AfterConfigsLoaded)]
        public static void AfterConfigsLoaded(IModContext context)
        {
            // The first test expects "console=True", so the globals config must already be applied
            // when this hook runs.
            Calls.Add($"AfterConfigsLoaded console={Data.Global.Console}");
        }

        [Hook(ModHookType.AfterBootstrap)]
        public static void AfterBootstrap(IModContext context)
        {
            // True once a SaveManager is registered in the mod context's state.
            Calls.Add($"AfterBootstrap saves={context.State.Get<SaveManager>() != null}");
        }

        [Hook(ModHookType.MainMenuStarted)]
        public static void MainMenuStarted(IModContext context)
        {
            Calls.Add("MainMenuStarted");
        }

        /// <summary>
        /// Serves path.txt from the mod's folder when the mod has one; null lets the game load its own.
        /// </summary>
        [Hook(ModHookType.ResourcesLoad)]
        public static UnityEngine.Object Load(string path)
        {
            // For path "config_globals" and content path ".../Mods/test_mod" this gives
            // ".../Mods/test_mod/config_globals.txt", the file the first test writes with a
            // changed BuildVersion.
            string file = _contentPath == null ? null : Path.Combine(_contentPath, path + ".txt");
            // When the file is missing, null is returned, which leaves the game to load its own
            // resource.
            return file != null && File.Exists(file) ? new TextAsset(File.ReadAllText(file)) : null;
        }
    }

    /// <summary>
    /// The first test types this name into the console and expects Execute's text on screen.
    /// </summary>
    [ConsoleCommand("testmod_hello")]
    public class TestModHelloCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Greets from the test mod.";
        }

        public string Execute(string[] tokens)
        {
            return "Hello from the mod.";
        }
    }

    public class ModsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the "N" GUID (32 hex digits, no hyphens)
        /// gives each test a root of its own.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mellafen-mods", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor changes it, so Dispose can put it back.
        /// </summary>
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();

        public ModsTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Mods"));
            // Relative paths, including Mods, now resolve under this test's root.
            Directory.SetCurrentDirectory(_root);
            // Calls is static, so entries from an earlier test would otherwise fail the order
            // checks.
            TestMod.Calls.Clear();
        }

        public void Dispose()
        {
            // The root stays the current directory until this line, so it is restored before the
            // root is deleted.
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes Mods/name/ with a copy of this assembly and a manifest naming it.
        /// </summary>
        private string AddMod(string name, params string[] dependencies)
        {
            string folder = Path.Combine(_root, "Mods", name);
            Directory.CreateDirectory(folder);
            // The manifest names the copy by the same file name as the running test assembly.
            string assembly = Path.GetFileName(typeof(TestMod).Assembly.Location);
            File.Copy(typeof(TestMod).Assembly.Location, Path.Combine(folder, assembly));
            // Dependencies {"a","b"} become "a","b" with quotes, and none gives an empty JSON
            // array.
            string needs = dependencies.Length == 0 ? string.Empty : "\"" + string.Join("\",\"", dependencies) + "\"";
            // For AddMod("needs_base", "base_mod") this writes
            // {"UniqueModName":"needs_base","Assemblies":["<assembly>"],"Dependencies":["base_mod"]}.
            File.WriteAllText(Path.Combine(folder, UserMod.MOD_MANIFEST_FILENAME),
                $"{{\"UniqueModName\":\"{name}\",\"Assemblies\":[\"{assembly}\"],\"Dependencies\":[{needs}]}}");
            return folder;
        }

        [Fact]
        public void AModFromTheModsFolderRunsItsHooksAtEachStageReplacesAResourceAndAddsACommand()
        {
            string folder = AddMod("test_mod");
            // The mod's Load hook serves this edited copy in place of the game's own config, so
            // the version shown on screen proves the replacement.
            File.WriteAllText(Path.Combine(folder, "config_globals.txt"),
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "config_globals.txt")).Replace("BuildVersion\t0.1.0", "BuildVersion\t0.1.0-mod"));

            Game.Boot();
            // Reaching the main menu is what fires the MainMenuStarted hook.
            Game.Run("key Space", "frames 2", "click _okButton", "frames 2");

            // Each hook stage has to run once and in this order.
            Assert.Equal(new[]
            {
                "BeforeBootstrap", "AfterConfigsLoaded console=True", "AfterBootstrap saves=True", "MainMenuStarted"
            }, TestMod.Calls);
            string screen = Game.Screen();
            // The trailing space rules out a match on a longer version string.
            Assert.Contains("_version: 0.1.0-mod ", screen);

            // After the wait, BackQuote opens the console; listmod lists the loaded mods, and
            // testmod_hello runs the mod's command.
            Game.Run("frames 130", "key BackQuote", "frames 2", "type listmod", "key Return", "type testmod_hello", "key Return");
            screen = Game.Screen();
            Assert.Contains($"#1 test_mod contentPath {folder}", screen);
            Assert.Contains("Hello from the mod.", screen);
        }

        [Fact]
        public void AModWhoseDependencyIsMissingIsDroppedWithItsHooksWhileTheOthersLoad()
        {
            AddMod("base_mod");
            AddMod("needs_base", "base_mod");
            AddMod("needs_missing", "absent_mod");

            Game.Boot();
            Game.Run("key Space", "frames 2", "click _okButton", "frames 2");

            // Only mods whose dependencies are present remain: needs_base stays because base_mod
            // loaded, and needs_missing is dropped. The ordinal sort makes the check independent
            // of load order.
            var names = UI.Resolve<UserMods>().Values.ConvertAll(mod => mod.UniqueModName);
            names.Sort(StringComparer.Ordinal);
            Assert.Equal(new List<string> { "base_mod", "needs_base" }, names);
            // One entry per loaded copy of this assembly, which shows the dropped mod's hooks
            // never ran.
            Assert.Equal(2, TestMod.Calls.FindAll(call => call == "MainMenuStarted").Count);
        }

        [Fact]
        public void InKeyboardOnlyModeTheKeysReachTheModsPanelWhoseTooltipNamesTheInstalledMods()
        {
            AddMod("test_mod");
            Game.BootToMainMenu();
            // Settings -> Controls -> Keyboard only, back on the main menu: Down eight times from New game to Mods.
            Game.Run("click Settings", "frames 2", "click _controlsButton", "click _controlsModeDropdown", "click Item 2: Keyboard only", "key Escape", "frames 20");
            for (int i = 0; i < 8; i++)
            {
                Game.Run("key DownArrow", "frames 2");
            }
            // The tooltip names the mod (its first letter raised), as the pointer over the panel shows it.
            Assert.Contains("[SimpleTextTooltip]\n  description: <color=#33D94C>Test_mod</color>", Game.Screen());
        }

        [Fact]
        public void TheTemplateTheConsoleWritesLoadsAsAModOnceItNamesTheModsAssembly()
        {
            // A valid name inside Mods, so the manifest written here is found on the next boot.
            string folder = Path.Combine(_root, "Mods", "from_template");
            // Lies outside Mods and is paired with the name bad-name, which the command rejects.
            string badFolder = Path.Combine(_root, "bad");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(badFolder);
            Game.Boot();
            Game.Run("key Space", "frames 2", "click _okButton", "frames 130", "key BackQuote", "frames 2",
                $"type mod_createmanifest from_template {folder}", "key Return", $"type mod_createmanifest bad-name {badFolder}", "key Return");
            string screen = Game.Screen();
            Assert.Contains($"Manifest on path {folder} created.", screen);
            Assert.Contains("invalid uniqueModName", screen);
            // A rejected name leaves no manifest behind.
            Assert.False(File.Exists(Path.Combine(badFolder, UserMod.MOD_MANIFEST_FILENAME)));

            // As written, the template names a placeholder assembly: the mod fails to load and is skipped.
            Game.Boot();
            // The unedited template names a placeholder assembly, so no mod loads.
            Assert.Empty(UI.Resolve<UserMods>().Values);

            string assembly = Path.GetFileName(typeof(TestMod).Assembly.Location);
            File.Copy(typeof(TestMod).Assembly.Location, Path.Combine(folder, assembly));
            string manifest = Path.Combine(folder, UserMod.MOD_MANIFEST_FILENAME);
            // Swapping the placeholder for the copied assembly's name is the only edit the
            // template needs.
            File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("ModAssemblyFilenameHere", assembly));
            Game.Boot();
            UserMod loaded = Assert.Single(UI.Resolve<UserMods>().Values);
            Assert.Equal("from_template", loaded.UniqueModName);
            // The content path is the mod's own folder, the same path given to mod_createmanifest.
            Assert.Equal(folder, loaded.ContentPath);
            Assert.Contains("AfterBootstrap saves=True", TestMod.Calls);
        }
    }
}
