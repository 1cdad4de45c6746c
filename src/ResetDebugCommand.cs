/*
 * Console command that turns off a set of debug aids in one pass: the monster always-visible flag,
 * the under-cursor and item scanner panels, the debug text, player invulnerability and infinite
 * ammo, reachable-cell tiles and the disabled camera. It also sets Mars_Awakened bramfatura ids on
 * stations and missions back to Mars_Sleeping and destroys the GraphDebug object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("resetdebug")]
    public class ResetDebugCommand
    {
        [Inject] private readonly Stations _stations;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly GameCamera _gameCamera;
        [Inject] private readonly StoryTriggers _storyTriggers;

        public static string Help(string command, bool verbose)
        {
            return "Reset all other debug commands. Resets wallhack, cursor, itemscan, invul, freezecam, show_reachable, mars";
        }

        public string Execute(string[] tokens)
        {
            Monster.DebugShowAlwaysMonsters = false;

            // FindObjectsOfType finds active instances in the loaded scenes, and the whole
            // GameObject of each panel is destroyed, not only the component.
            var panels = Object.FindObjectsOfType<UnderCursorDebugPanel>();
            foreach (var panel in panels)
            {
                Object.Destroy(panel.gameObject);
            }

            var scanners = Object.FindObjectsOfType<ItemScannerDebugPanel>();
            foreach (var scanner in scanners)
            {
                Object.Destroy(scanner.gameObject);
            }

            UI.Staff.DebugText.gameObject.SetActive(false);

            _creatures.Player.CreatureData.Health.SetInvulnerability(false);

            var mapRenderer = SingletonMonoBehaviour<DungeonGameMode>.Instance.DebugMapRenderer;
            // Scans every cell of the grid up to MaxWidth by MaxHeight and redraws with -1 only
            // the cells whose ReachableCellFlag is set; a 50 by 40 grid means 2000 cell checks.
            for (var i = 0; i < _mapGrid.MaxWidth; i++)
            {
                for (var j = 0; j < _mapGrid.MaxHeight; j++)
                {
                    if (_mapGrid.GetCell(i, j).ReachableCellFlag)
                    {
                        mapRenderer.DrawDebugTile(i, j, -1);
                    }
                }
            }

            // Re-enabling the GameCamera component lets its per-frame updates run again.
            _gameCamera.enabled = true;

            // Only the exact id Mars_Awakened is changed to Mars_Sleeping, and the same rule is
            // applied to missions below; any other bramfatura id is left alone.
            foreach (var station in _stations.Values)
            {
                if (station.BramfaturaId == "Mars_Awakened")
                {
                    station.BramfaturaId = "Mars_Sleeping";
                }
            }
            
            foreach (var mission in _missions.Values)
            {
                if (mission.BramfaturaId == "Mars_Awakened")
                {
                    mission.BramfaturaId = "Mars_Sleeping";
                }
            }
            
            _creatures.Player.IsInfiniteAmmo = false;
            // GameObject.Find matches only active objects with that exact name.
            Object.Destroy(GameObject.Find("GraphDebug"));
            
            return "done!";
        }

        // ReSharper disable once UnusedParameter.Global
        public static List<string> FetchAutocompleteOptions(string command, string[] tokens)
        {
            return null;
        }

        public static bool IsAvailable()
        {
            return true;
        }

        public static bool ShowInHelpAndAutocomplete()
        {
            return true;
        }
    }
}
