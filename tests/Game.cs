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
        public static void Boot(bool editor = false)
        {
            EngineLoop.Reset();
            // Bootstrap keeps its state in a static field that outlives one boot.
            typeof(Bootstrap).GetField("_state", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new State());
            // The last boot also filled the JSON loader's static tables (activators, validators, type resolvers).
            foreach (string field in new[] { "_customActivators", "_customValidators", "_wrappedTypeResolvers" })
            {
                object table = typeof(LoadFromJSON).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                if (table is IList list) list.Clear(); else ((IDictionary)table).Clear();
            }
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "mellafen-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.persistentDataPath);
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
    }
}
