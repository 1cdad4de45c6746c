using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN.Host
{
    /// <summary>
    /// The host's commands: key, press, release, click, hover, point, cell, type, frames, screen and
    /// quit. Each input command runs one frame after it, so the game sees it. An object is named by
    /// its name or path, or `name#n` for the n-th active one of that name, top to bottom, the top view
    /// first.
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
                case "press":
                case "release":
                    if (!Enum.TryParse(argument, true, out KeyCode key))
                    {
                        output.WriteLine($"No key {argument}.");
                        return true;
                    }
                    if (parts[0] == "key")
                    {
                        Input.PressKey(key);
                    }
                    else if (parts[0] == "press")
                    {
                        Input.HoldKey(key);
                        if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2)
                        {
                            HostInput.Press((PointerEventData.InputButton)(key - KeyCode.Mouse0));
                        }
                    }
                    else
                    {
                        Input.ReleaseKey(key);
                        if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2)
                        {
                            HostInput.Release((PointerEventData.InputButton)(key - KeyCode.Mouse0));
                        }
                    }
                    RunFrames(1);
                    // A key pressed for one frame before came up first; the released key comes up in the next.
                    if (parts[0] == "release" && Input.IsHeld(key))
                    {
                        RunFrames(1);
                    }
                    return true;
                case "click":
                    GameObject target = Find(argument);
                    if (target == null || !HostInput.Click(target))
                    {
                        output.WriteLine($"Nothing to click at {argument}.");
                    }
                    RunFrames(1);
                    return true;
                case "hover":
                    GameObject hovered = Find(argument);
                    if (hovered == null)
                    {
                        output.WriteLine($"Nothing to hover at {argument}.");
                        return true;
                    }
                    HostInput.Hover(hovered);
                    RunFrames(1);
                    return true;
                case "point":
                case "cell":
                    string[] xy = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (xy.Length != 2 || !int.TryParse(xy[0], out int x) || !int.TryParse(xy[1], out int y))
                    {
                        output.WriteLine($"{parts[0]} takes two whole numbers: {parts[0]} <x> <y>.");
                        return true;
                    }
                    if (parts[0] == "point")
                    {
                        HostInput.Point(new Vector2(x, y));
                    }
                    else if (!PointAtCell(new CellPosition(x, y)))
                    {
                        output.WriteLine("No map showing.");
                        return true;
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
        /// The object of that path, or the first active object of that name counted top to bottom through
        /// the scene, the views top view first; `name#n` is the n-th (of the name, or ending in that path);
        /// a name with a `/` that no path matches is taken as a name.
        /// </summary>
        public static GameObject Find(string name)
        {
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n))
            {
                return Named(name.Substring(0, hash)).Skip(n - 1).FirstOrDefault();
            }
            return (name.Contains('/') ? GameObject.Find(name) : null) ?? Named(name).FirstOrDefault();
        }

        private static IEnumerable<GameObject> Named(string name)
        {
            var stack = new Stack<Transform>(GameObject.SceneRoots().Select(r => r.transform).Reverse());
            Transform views = SingletonMonoBehaviour<UI>.Instance != null ? UI.ScreenRoot : null;
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (t.name == name || (name.Contains('/') && PathOf(t).EndsWith("/" + name.TrimStart('/'))))
                {
                    yield return t.gameObject;
                }
                for (int i = t.childCount - 1; i >= 0; i--)
                {
                    // The views count from the last shown, drawn on top, as the screen lists them.
                    stack.Push(t.GetChild(t == views ? t.childCount - 1 - i : i));
                }
            }
        }

        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        /// <summary>
        /// The pointer over the map cell showing (a raid's, or else the editor's preset), placed through
        /// the game's own MapRenderer conversion and off any UI. On a raid it goes to the first of the
        /// cell's middle, top and bottom where a click reads as that cell (a figure
        /// standing up from the cell below covers the middle of the one above).
        /// </summary>
        private static bool PointAtCell(CellPosition cell)
        {
            HostInput.PointerExit(null);
            DungeonGameMode dungeon = SingletonMonoBehaviour<DungeonGameMode>.Instance;
            if (dungeon != null && dungeon.isActiveAndEnabled && dungeon.Get<Creatures>()?.Player != null)
            {
                MapRenderer renderer = dungeon.Get<MapRenderer>();
                foreach (int y in new[] { 14, 26, 4 })
                {
                    HostInput.Point(renderer.WorldToScreenPos(renderer.ConvertPosAndOffsetToWorld(cell, new CellPosition(14, y))));
                    PathfindingSystem.RaycastDestinationCell(dungeon.Get<GameCamera>(), renderer, dungeon.Get<MapGrid>(), dungeon.Get<Creatures>(), dungeon.Get<ItemsOnFloor>(),
                        dungeon.Get<MapObstacles>(), dungeon.Get<MapEntities>(), out Creature creature, out MapObstacle obstacle, out CellPosition read, out _);
                    if (read.Equals(cell))
                    {
                        return true;
                    }
                }
                HostInput.Point(renderer.WorldToScreenPos(renderer.ConvertPosAndOffsetToWorld(cell, new CellPosition(14, 14))));
                return true;
            }
            GameEditorApplication editor = GameEditorApplication.Instance;
            if (editor != null && editor.MapRenderer != null)
            {
                HostInput.Point(editor.MapRenderer.WorldToScreenPos(editor.MapRenderer.ConvertPosToWorld(cell)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The views showing, top first, each with the texts of its active children; on a raid what
        /// the picture shows (the player's cell, the creatures in sight, the items on explored floor);
        /// and the tooltip showing.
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
            PrintRaid(output);
            foreach (BaseTooltip tooltip in UnityEngine.Object.FindObjectsOfType<BaseTooltip>())
            {
                // A tooltip shows when it has something to read.
                if (!UI.GetActiveViews().Contains(tooltip) && tooltip.GetComponentsInChildren<TMP_Text>().Any(t => !string.IsNullOrWhiteSpace(t.text)))
                {
                    PrintView(tooltip, output);
                }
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

        private static void PrintRaid(TextWriter output)
        {
            DungeonGameMode dungeon = SingletonMonoBehaviour<DungeonGameMode>.Instance;
            Creatures creatures = dungeon != null && dungeon.isActiveAndEnabled ? dungeon.Get<Creatures>() : null;
            if (creatures?.Player == null)
            {
                return;
            }
            output.WriteLine("[Raid]");
            CellPosition at = creatures.Player.CreatureData.Position;
            output.WriteLine($"  player: {at.X} {at.Y}");
            foreach (Creature creature in creatures.Monsters.Where(m => m.IsSeenByPlayer && m.CreatureData.Health.Alive))
            {
                at = creature.CreatureData.Position;
                output.WriteLine($"  {creature.CreatureData.MobClassId}: {at.X} {at.Y}");
            }
            MapGrid grid = dungeon.Get<MapGrid>();
            foreach (ItemOnFloor floor in dungeon.Get<ItemsOnFloor>().Values.Where(f => f.Storage.Items.Count > 0 && grid.GetCell(f.pos)?.IsExplored == true))
            {
                output.WriteLine($"  floor {floor.pos.X} {floor.pos.Y}: {string.Join(", ", floor.Storage.Items.Select(i => i.StackCount > 1 ? $"{i.Id} x{i.StackCount}" : i.Id))}");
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
