using System;
using System.Collections;
using System.IO;
using System.Reflection;
using MELLAFEN;
using MELLAFEN.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELLAFEN.Tests
{
    /// <summary>
    /// Boots the game the way the host does, in a fresh engine and a fresh save folder.
    /// </summary>
    internal static class Game
    {
        public const int Seed = 1;

        /// <summary>
        /// Starts the game as a new run of the program: in a new save folder, or in the given one to
        /// start again on what an earlier run saved.
        /// </summary>
        public static void Boot(bool editor = false, string folder = null)
        {
            // The scene goes first, since its labels fetch the language table while they are destroyed.
            EngineLoop.Reset();
            // A run keeps its state, its language table and the JSON loader's registrations
            // (activators, validators, type resolvers) in static fields that outlive one boot.
            typeof(Bootstrap).GetField("_state", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new State());
            typeof(Singleton<Localization>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (string field in new[] { "_customActivators", "_customValidators", "_wrappedTypeResolvers" })
            {
                object table = typeof(LoadFromJSON).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                if (table is IList list) list.Clear(); else ((IDictionary)table).Clear();
            }
            Application.persistentDataPath = folder ?? Path.Combine(Path.GetTempPath(), "mellafen-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.persistentDataPath);
            // The world, the raids' maps and every roll after them come the same in every run.
            UnityEngine.Random.FixedSeed = Seed;
            UnityEngine.Random.InitState(Seed);
            HostScene.Build(editor);
            HostConsole.RunFrames(Program.BootFrames);
        }

        /// <summary>
        /// Boots and goes past the press-any-key screen and the first start's disclaimer.
        /// </summary>
        public static void BootToMainMenu()
        {
            Boot();
            Run("key Space", "frames 2", "click _okButton", "frames 2");
        }

        public static string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands)
            {
                HostConsole.Execute(command, output);
            }
            return output.ToString();
        }

        public static string Screen() => Run("screen");

        /// <summary>
        /// Runs the action and returns what the game logged as errors meanwhile.
        /// </summary>
        public static string CaptureErrors(Action run)
        {
            TextWriter error = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                run();
            }
            finally
            {
                Console.SetError(error);
            }
            return captured.ToString();
        }
    }
}
