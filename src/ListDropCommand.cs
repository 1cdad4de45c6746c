/*
 * Console command that prints the current level's generation record to the developer console in
 * three parts: each monster group with its points, tech level limit and members, then items inside
 * containers grouped by container and position, then items lying on the floor. Everything comes
 * from the injected DungeonGeneratedDebugData. RaidMetadata and Stations are read only to label
 * each container with the current station type. Lines go straight to the console, and the returned
 * string is only the closing done!.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [ConsoleCommand("listdrop")]
    public class ListDropCommand
    {
        [Inject] private readonly DungeonGeneratedDebugData _debugData;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly Stations _stations;

        public static string Help(string command, bool verbose)
        {
            return "Shows all dropped monsters and items on level on generation.";
        }

        public string Execute(string[] tokens)
        {
            // Local helper that sends each line to the DevConsole as soon as it is produced
            // instead of collecting the lines into the return value.
            void Print(string line)
            {
                UI.Get<DevConsole>().PrintText(line);
            }

            Print("<b>-----------------</b>");

            // The header sums up the monster budget: total points, used points and the number of
            // groups in MonstersData.
            Print($"<b>Monsters drop, totalPoints: {_debugData.MonstersTotalPoints}, usedPoints: {_debugData.MonstersUsedPoints}, totalGroups: {_debugData.MonstersData.Count}</b>");
            foreach (var monsterGroupData in _debugData.MonstersData)
            {
                // Quest groups get the same header text with a Quest prefix, wrapped in yellow.
                if (monsterGroupData.IsQuestGroup)
                {
                    Print(FormatHelper.WrapInColor($"<b>Quest Group {monsterGroupData.GroupIndex}, Points {monsterGroupData.Points} TechLevelLimit {monsterGroupData.TechLevelLimit}</b>", Colors.Yellow));
                }
                else
                {
                    Print($"<b>Group {monsterGroupData.GroupIndex}, Points {monsterGroupData.Points} TechLevelLimit {monsterGroupData.TechLevelLimit}</b>");
                }

                // The note line is printed only when DebugLabel is neither null nor empty.
                if (!string.IsNullOrEmpty(monsterGroupData.DebugLabel))
                {
                    Print(FormatHelper.WrapInColor("  Note: " + monsterGroupData.DebugLabel, Color.cyan));
                }

                foreach (var monster in monsterGroupData.Monsters)
                {
                    
                    if (monster.IsLeader)
                    {
                        Print($"    {monster.MonsterId} <b>SQUAD LEADER</b> {monster.Position}");
                    }
                    else
                    {
                        Print($"    {monster.MonsterId} {monster.Position}");
                    }
                }
            }

            Print("<b>-----------------</b>");

            // Sums the points of items that are both in a container and flagged as manual
            // container drops; for example, container items of 5 and 2.5 points give 7.5, and a
            // 10-point floor item adds nothing.
            var manualContainerPointsUsed = 0f;
            foreach (var item in _debugData.ItemsData)
            {
                if (!item.SpawnedInContainer)
                {
                    continue;
                }

                if (!item.IsManualContainerDrop)
                {
                    continue;
                }

                manualContainerPointsUsed += item.Points;
            }

            Print($"<b>Items drop, totalPoints: {_debugData.ItemsTotalPoints}, usedPoints: {_debugData.ItemsUsedPoints}, " +
                  $"usedManualContainerPoints: {manualContainerPointsUsed}, totalItems: {_debugData.ItemsData.Count}</b>");

            // Sorting on the same text key that is built below places all items of one container
            // at one position next to each other. The comparison is between strings, so "(x: 10"
            // sorts before "(x: 2".
            var sortedItems = _debugData.ItemsData.OrderBy(t => $"{t.ContainerId} (x: {t.Position.X} y: {t.Position.Y})");

            // Starts empty so the first container item always gets a header, because its key
            // always contains the position text and is never empty.
            string prevContainerPos = string.Empty;
            foreach (var itemData in sortedItems)
            {
                if (!itemData.SpawnedInContainer)
                {
                    // Not in container
                    continue;
                }

                string CurrentPosString = $"{itemData.ContainerId} (x: {itemData.Position.X} y: {itemData.Position.Y})";

                // A header is printed only when the key changes, so consecutive items from the
                // same container and position share one header.
                if (prevContainerPos != CurrentPosString)
                {
                    // Print container pos and drop id
                    var containerRecord = Data.ObstacleContainers.GetRecord(itemData.ContainerId);

                    // The station is looked up again for each header from the raid's StationId, so
                    // every container line repeats the current station type.
                    var currentStation = _stations.Get(_raidMetadata.StationId);

                    Print(string.Empty);
                    Print($"Container <b>{itemData.ContainerId}</b> x: {itemData.Position.X} y: {itemData.Position.Y} " +
                          $"(drop ID: {containerRecord.ManualDropId}, {currentStation.Record.StationType})");
                }

                prevContainerPos = CurrentPosString;

                var questWord = FormatHelper.WrapInColor(itemData.IsQuest ? "QUEST ITEM" : string.Empty, Colors.Yellow);
                var manualWord = FormatHelper.WrapInColor(itemData.IsManualContainerDrop ? "MANUAL" : string.Empty, Color.cyan);
                Print($"    <b>{itemData.ItemId}</b>  {itemData.Points} {questWord} {manualWord}");
            }

            Print(string.Empty);
            Print("<b>Floor items:</b>");

            // Floor items are listed from most to fewest points; container items are skipped here
            // because they were already shown above.
            foreach (var itemData in _debugData.ItemsData.OrderByDescending(t => t.Points))
            {
                if (itemData.SpawnedInContainer)
                {
                    continue;
                }

                var questWord = itemData.IsQuest ? " QUEST ITEM" : string.Empty;
                Print($"    <b>{itemData.ItemId}</b> {itemData.Points}  (x: {itemData.Position.X} y: {itemData.Position.Y}) {FormatHelper.WrapInColor(questWord, Colors.Yellow)}");
            }

            Print(string.Empty);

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
