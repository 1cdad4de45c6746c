using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN.Host
{
    /// <summary>
    /// The host's commands: key, click, type, frames, screen and quit. Each input command runs one
    /// frame after it, so the game sees it.
    /// </summary>
    public static class HostConsole
    {
        public static bool Execute(string line, TextWriter output)
        {
            string[] parts = line.Trim().Split(' ', 2);
            string argument = parts.Length > 1 ? parts[1] : string.Empty;
            switch (parts[0])
            {
                case "":
                    return true;
                case "quit":
                    return false;
                case "key":
                    if (!Enum.TryParse(argument, true, out KeyCode key))
                    {
                        output.WriteLine($"No key {argument}.");
                        return true;
                    }
                    Input.PressKey(key);
                    RunFrames(1);
                    return true;
                case "click":
                    GameObject target = GameObject.Find(argument);
                    if (target == null || !HostInput.Click(target))
                    {
                        output.WriteLine($"Nothing to click at {argument}.");
                    }
                    RunFrames(1);
                    return true;
                case "type":
                    HostInput.Type(argument);
                    RunFrames(1);
                    return true;
                case "frames":
                    RunFrames(int.TryParse(argument, out int count) ? count : 1);
                    return true;
                case "screen":
                    PrintScreen(output);
                    return true;
                default:
                    output.WriteLine($"Unknown command {parts[0]}.");
                    return true;
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !Application.QuitRequested; i++)
            {
                EngineLoop.Step();
            }
        }

        /// <summary>
        /// The views showing, top first, each with the texts of its active children.
        /// </summary>
        public static void PrintScreen(TextWriter output)
        {
            if (SingletonMonoBehaviour<UI>.Instance == null)
            {
                output.WriteLine("No views yet.");
                return;
            }
            foreach (MonoBehaviour view in UI.GetActiveViews())
            {
                PrintView(view, output);
            }
            // The map editor's screens, panels and windows are the editor UI's children.
            GameEditorUI editorUI = SingletonMonoBehaviour<GameEditorUI>.Instance;
            if (editorUI != null)
            {
                foreach (Transform part in editorUI.transform)
                {
                    if (part.gameObject.activeSelf)
                    {
                        PrintView(part.GetComponent<MonoBehaviour>(), output);
                    }
                }
            }
        }

        private static void PrintView(MonoBehaviour view, TextWriter output)
        {
            output.WriteLine($"[{view.GetType().Name}]");
            foreach (TMP_Text text in view.GetComponentsInChildren<TMP_Text>())
            {
                if (!string.IsNullOrWhiteSpace(text.text))
                {
                    output.WriteLine($"  {text.gameObject.name}: {text.text}");
                }
            }
            foreach (Text text in view.GetComponentsInChildren<Text>())
            {
                if (!string.IsNullOrWhiteSpace(text.text))
                {
                    output.WriteLine($"  {text.gameObject.name}: {text.text}");
                }
            }
        }
    }
}
