/*
 * Collects diagnostics for a player bug report, packs them into a temporary zip and posts them,
 * together with an HTML-style summary, as a multipart form upload. SendReport does all of this
 * synchronously. It first makes an optional report save, then queues log copies, matching save
 * files, an optional screenshot and any crash-report files as (path, entry name) pairs, zips them,
 * and lists the entry names in the summary built by GenerateLogContent. AddLog and AddZipFile each
 * append one multipart part to a shared MemoryStream, and SendReport writes the closing delimiter
 * after them, so the three must run in that order. The result callback receives either success or
 * the exception message, and a finally block removes the temporary files made along the way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace MELLAFEN
{
    public static class BugReporter
    {
        /// <summary>
        /// Holds the callback for the current call; each SendReport call replaces it before
        /// reporting success or failure through it.
        /// </summary>
        private static Action<bool, string> _result;

        /// <summary>
        /// Runs entirely on the calling thread, including the blocking HTTP upload. It reports
        /// through resultCallback once: true with null when the main try block finishes, or false
        /// with the exception message if any step inside that block throws.
        /// </summary>
        public static void SendReport(State state, string subject, string messageBody, Action<bool, string> resultCallback, Texture2D screenshot = null, bool isInGameReport = false)
        {
            _result = resultCallback;

            Debug.LogError("Send BugReport.");

            // The GUID in the name gives each report its own zip path in the system temp folder;
            // the finally block deletes the file afterwards.
            string tempZipFile = Path.GetTempPath() + string.Format("report_files_{0}.zip", Guid.NewGuid());
            // This path and logpath are relative, so the screenshot and the log copy are written
            // to the process working directory.
            string screenshotPath = "screenshot.jpg";
            // File.Copy below is called without overwrite, so a Player.log already sitting in the
            // working directory makes the copy throw; the finally block deletes this file at the
            // end of every call.
            string logpath = "Player.log";

            // Each pair is the source path on disk and the entry name inside the zip;
            // GenerateLogContent also lists the entry names in the summary.
            List<(string, string)> filesForZip = new List<(string, string)>();

            // The entry name is the bare file name, or folder plus file name when a folder is
            // given, so crash files with the same name from different crash folders get distinct
            // entries.
            void AddFile(string path, string customEntryFolder = null)
            {
                var entryName = string.IsNullOrEmpty(customEntryFolder) ? Path.GetFileName(path) : Path.Combine(customEntryFolder, Path.GetFileName(path));
                filesForZip.Add((path, entryName));
            }

            bool isCrashReport = false;

            // The report save is made before the .dat scan below, so a file it writes can be
            // picked up by that scan. A failed save is only logged, and the report is still sent
            // without it.
            if (isInGameReport)
            {
                try
                {
                    Debug.Log("Creating a report save before sending the bug report...");
                    // isReport: true asks SaveManager for a report save rather than a regular slot
                    // save.
                    state.Get<SaveManager>().SaveGame(isAutoSave: false, isReport: true);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to create report save: {e.Message}");
                }
            }

            try
            {
                // The log from GetLogPath(false) is copied to logpath and the copy is zipped,
                // while the path from GetLogPath(true) is queued as it is.
                File.Copy(LogCollector.GetLogPath(false), logpath);

                AddFile(logpath);
                AddFile(LogCollector.GetLogPath(true));

                var reportSaveFilePrefix = "report_";
                var slotSaveFilePrefix = "slot_";
                // Every *.dat file known to FileManager is considered, and only those that pass
                // the name filter below are attached.
                var allSaveFiles = SingletonMonoBehaviour<FileManager>.Instance.GetFiles("*.dat");
                foreach (var saveFile in allSaveFiles)
                {
                    // Contains matches anywhere in the returned path, so any .dat path that
                    // includes "report_" or "slot_" is attached and the other .dat files are
                    // skipped.
                    if (saveFile.Contains(reportSaveFilePrefix) || saveFile.Contains(slotSaveFilePrefix))
                    {
                        AddFile(saveFile);
                    }
                }

                if (screenshot != null)
                {
                    // EncodeToJPG needs a readable texture; if it throws, the whole report fails
                    // through the catch block below.
                    byte[] contentScreenshot = screenshot.EncodeToJPG();
                    File.WriteAllBytes(screenshotPath, contentScreenshot);
                    AddFile(screenshotPath);
                }

                {
                    // Every file at any depth under the Windows crash report folder is attached,
                    // and finding even one file marks the report as a crash.
                    if (Directory.Exists(UnityEngine.Windows.CrashReporting.crashReportFolder))
                    {
                        var allCrashFiles = Directory.GetFiles(UnityEngine.Windows.CrashReporting.crashReportFolder, "*.*", SearchOption.AllDirectories);
                        foreach (var crashFile in allCrashFiles)
                        {
                            // The entry folder is the name of the file's immediate parent
                            // directory; for example, a file at <crash folder>/run1/error.log
                            // becomes run1/error.log in the zip.
                            var fileName = Path.GetFileName(Path.GetDirectoryName(crashFile));
                            AddFile(crashFile, fileName);
                            isCrashReport = true;
                        }
                    }
                }

                // The using block has to close before the zip is read back for upload, because
                // disposing the archive finishes writing the file.
                using (ZipArchive archive = System.IO.Compression.ZipFile.Open(tempZipFile, ZipArchiveMode.Create))
                {
                    foreach ((string, string) nameTuple in filesForZip)
                    {
                        // Queued paths with no file behind them are skipped here but still appear
                        // in the attached-files list of the summary, which is built from the same
                        // list.
                        if (File.Exists(nameTuple.Item1))
                        {
                            ZipFileExtensions.CreateEntryFromFile(archive, nameTuple.Item1, nameTuple.Item2);
                        }
                    }
                }

                if (isCrashReport)
                {
                    // The crash tag is added to the message body before the summary is generated,
                    // so it shows up in the body heading.
                    messageBody = "[Crash!!!] " + messageBody;
                }

                // filesForZip is passed unfiltered, so the summary lists every queued entry, not
                // only the ones that made it into the zip.
                var logContent = GenerateLogContent(state, subject, messageBody, filesForZip);

                using (WebClient client = new WebClient())
                {
                    // The boundary is built from the current tick count in hex, so it differs
                    // between calls. The same string must appear in the Content-Type header and in
                    // every delimiter written below.
                    var formDataBoundary = "------------------------" + DateTime.Now.Ticks.ToString("x");
                    client.Headers.Add("Content-Type", "multipart/form-data; boundary=" + formDataBoundary);

                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // AddLog writes the opening delimiter, so the text part starts the body.

                        AddLog(memoryStream, "logContent", "player_report.txt", "text/plain", logContent, formDataBoundary);

                        if (File.Exists(tempZipFile))
                        {
                            // The zip part is added only when the archive file exists, while the
                            // text part is always written first.
                            AddZipFile(memoryStream, "content", tempZipFile, "content.zip", formDataBoundary);
                        }

                        // The closing delimiter, with two trailing hyphens, ends the multipart
                        // body and must follow every part.
                        byte[] boundarySuffix = Encoding.ASCII.GetBytes("--" + formDataBoundary + "--\r\n");
                        memoryStream.Write(boundarySuffix, 0, boundarySuffix.Length);

                        // UploadData blocks until the server answers; an error HTTP status raises
                        // a WebException, which lands in the catch block.
                        client.UploadData("http://reports.example/send_report.php", memoryStream.ToArray());
                    }
                }

                Debug.LogError("BugReport successfully sent.");
                // Reached only when every step above has finished without an exception.
                _result.Invoke(true, null);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to send report: {e.Message}");
                _result.Invoke(false, e.Message);
            }
            finally
            {
                // Cleanup runs whether sending succeeded or failed, and removes the log copy, the
                // screenshot and the zip made by this call.
                if (File.Exists(logpath))
                {
                    File.Delete(logpath);
                }

                if (File.Exists(screenshotPath))
                {
                    File.Delete(screenshotPath);
                }

                if (File.Exists(tempZipFile))
                {
                    File.Delete(tempZipFile);
                }

                // Every report_*.dat file FileManager returns is deleted, so saves with that name
                // do not persist after a report.
                var allTempReportSaves = SingletonMonoBehaviour<FileManager>.Instance.GetFiles("report_*.dat");
                foreach (var tempReportSave in allTempReportSaves)
                {
                    Debug.Log($"Deleting temporary report save: {tempReportSave}");
                    File.Delete(tempReportSave);
                }
            }
        }

        /// <summary>
        /// Builds the report text as HTML-style markup. The subject and message body become
        /// headings, followed by a dungeon section when a DungeonGameMode instance exists, the
        /// difficulty settings read by reflection, the mod list and the zip entry names. Most
        /// sections sit in &lt;details&gt; blocks so they can be collapsed when viewed.
        /// </summary>
        private static string GenerateLogContent(State state, string subject, string messageBody, List<(string, string)> zipFiles)
        {
            var additinalLogsAboutRaid = string.Empty;

            //data from last raid
            if (SingletonMonoBehaviour<DungeonGameMode>.Instance != null)
            {
                DungeonGameMode dungeonGameMode = SingletonMonoBehaviour<DungeonGameMode>.Instance;
                Missions missions = dungeonGameMode.Get<Missions>();
                Stations stations = dungeonGameMode.Get<Stations>();
                Statistics statistics = dungeonGameMode.Get<Statistics>();

                RaidMetadata raidMetadata = dungeonGameMode.Get<RaidMetadata>();
                MapGrid mapGrid = dungeonGameMode.Get<MapGrid>();
                ItemsOnFloor itemsOnFloor = dungeonGameMode.Get<ItemsOnFloor>();
                Creatures creatures = dungeonGameMode.Creatures;
                LocationMetadata locationMetadata = dungeonGameMode.Get<LocationMetadata>();
                int locationSeed = locationMetadata.Seed;
                string previewLocationId = locationMetadata.LocationUniqueId;
                DungeonGeneratedDebugData debugData = dungeonGameMode.Get<DungeonGeneratedDebugData>();

                {
                    var info = "<details><summary>Dungeon information</summary>";
                    var combatLog = dungeonGameMode.Get<CombatLog>();

                    // Detailed mission data is written only for procedural and story missions.
                    // Other raid types get the one-line static location entry instead, and a
                    // mission raid whose Mission lookup returns null adds nothing in this branch.
                    if (raidMetadata.RaidType == RaidType.ProcMission || raidMetadata.RaidType == RaidType.StoryMission)
                    {
                        Mission mission = missions.Get(raidMetadata);
                        if (mission != null)
                        {
                            // The previewed location id has to exist in WorldStructure and as a
                            // key of LocationPlans, because the next line indexes the plans
                            // directly.
                            var customLocationId = mission.WorldStructure.GetLocation(previewLocationId)
                                .CustomID;
                            var preset = mission.LocationPlans[previewLocationId];
                            Station station = stations.Get(raidMetadata.StationId);

                            info += "<br>mission, stationId: " + raidMetadata.StationId +
                                    " (" + station.Record.MissionTemplateId +
                                    "), storyId: " + mission.StoryId +
                                    "<br>";

                            // Each Environment.NewLine in the win condition text becomes <br>, so
                            // its lines still break in the HTML output.
                            info += "<br>" + raidMetadata.WinCondition.ToString()
                                        .Replace(Environment.NewLine,
                                            "<br>") +
                                    " <br>";

                            // Counts monsters currently in Creatures, which can differ from the
                            // spawned totals listed further down.
                            info += $"<br>MonstersCount: {creatures.Monsters.Count}<br>";
                            info +=
                                $"<br>customLocationId: {customLocationId}, locationSeed: {locationSeed}, RulesCount: {preset.Rules.Count}<br>";

                            // Builds a space-separated list of the custom ids of all planned
                            // stages.
                            var locations = string.Empty;
                            foreach (var location in mission.LocationPlans)
                            {
                                locations += " " + mission.WorldStructure.GetLocation(location.Key).CustomID;
                            }

                            info +=
                                $"<br>stages count: {mission.LocationPlans.Count}, stages: {locations}<br>";

                            // The positions are read from transforms, which are world-space values
                            // rather than grid cells.
                            var playerPos = creatures.Player.transform.position;
                            var cameraPosition = dungeonGameMode.GameCamera.transform.position;

                            // Vector2.Distance receives the two Vector3 positions through Unity's
                            // implicit conversion, so z is ignored; for example, camera (0,0,-10)
                            // and player (3,4,0) give 5.
                            info +=
                                $"<br> Camera position: {cameraPosition}, player position: {playerPos}, distance to player {Vector2.Distance(cameraPosition, playerPos)}<br>";


                            info += "<br><details><summary> Combat log: </summary><br>";

                            StringBuilder sb = new StringBuilder();

                            // Writes one line per combat-log turn, prefixed with its turn index;
                            // FormatHelper then turns the newlines into <br>.
                            foreach (var turnData in combatLog.Values)
                            {
                                sb.AppendLine($"{turnData.TurnIndex}: {turnData.GetFormattedOutput()}");
                            }

                            info += FormatHelper.ConvertNewLineToBr(sb.ToString());


                            info += "<br></details>";

                            // MovementState is printed through its ToString.
                            info += $"<br> Player Move state: {creatures.Player.MovementState} <br>";

                            info += "<br><details><summary>  Player Inventory: </summary><br>";

                            info += FormatHelper.ConvertNewLineToBr(creatures.Player.CreatureData.Inventory
                                .ToString());

                            info += "<br></details>";


                            info += "<br><details><summary> Spawned loot and monsters: </summary><br>";

                            StringBuilder generationDebugStr = new StringBuilder();
                            // Local helper that appends a string plus <br>; it builds the whole
                            // spawn debug block in one StringBuilder.
                            void Print(string str)
                            {
                                generationDebugStr.Append(str + "<br>");
                            }

                            Print($"<b>Monsters drop, totalPoints: {debugData.MonstersTotalPoints}, usedPoints: {debugData.MonstersUsedPoints}, totalGroups: {debugData.MonstersData.Count}</b>");

                            foreach (var group in debugData.MonstersData)
                            {
                                if (group.IsQuestGroup)
                                {
                                    // Quest groups are shown in yellow, and each group's monsters
                                    // follow on indented lines with their ids and positions.
                                    Print($"<b><color=\"yellow\">Quest Group {group.GroupIndex}, Points {group.Points}</color></b>");
                                }
                                else
                                {
                                    Print($"<b>Group {group.GroupIndex}, Points {group.Points}</b>");
                                }
                                foreach (var monster in group.Monsters)
                                {
                                    Print($"    {monster.MonsterId} {monster.Position}");
                                }
                            }

                            Print("<b>-----------------</b>");
                            Print($"<b>Items drop, totalPoints: {debugData.ItemsTotalPoints}, usedPoints: {debugData.ItemsUsedPoints}, totalItems: {debugData.ItemsData.Count}</b>");
                            Print($"<b>Floor items:</b>");
                            // Items are listed in two passes over the same data, floor items first
                            // and container items second, so each item appears exactly once.
                            foreach (var item in debugData.ItemsData)
                            {
                                if (!item.SpawnedInContainer)
                                {
                                    Print($"    {item.ItemId} {item.Position} Points {item.Points} {(item.IsQuest ? " QUEST ITEM" : string.Empty)}");
                                }
                            }

                            Print("");
                            Print($"<b>Container items:</b>");
                            foreach (var item in debugData.ItemsData)
                            {
                                if (item.SpawnedInContainer)
                                {
                                    Print($"    {item.ItemId} {item.Position} Points {item.Points} {(item.IsQuest ? " QUEST ITEM" : string.Empty)}");
                                }
                            }

                            info += generationDebugStr.ToString();

                            info += "<br></details>";

                            // Monsters and the player get extra view details; any other
                            // processable type is printed through its ToString alone.
                            var currentTurn = dungeonGameMode.Get<TurnController>().CurrentProcessable;
                            if (currentTurn != null)
                            {
                                info += "<br><details><summary> Turn info: </summary><br>";

                                if (currentTurn is Monster monster)
                                {
                                    info +=
                                        $"Turn: {monster.CreatureData}, {monster.Behaviour.StateDebugName})<br>";

                                    info += "<br> " +
                                            FormatHelper.ConvertNewLineToBr(monster.Creature3dView
                                                .ToString());
                                }
                                else if (currentTurn is Player player)
                                {
                                    info += $"Turn: {currentTurn} <br>{FormatHelper.ConvertNewLineToBr(player.Creature3dView.ToString())}";
                                }
                                else
                                {
                                    info += $"Turn: {currentTurn}";
                                }

                                info += "<br></details>";
                            }

                            foreach (var rule in preset.Rules)
                            {
                                var count = rule.Count;
                                // For room-group rules, the stored count is replaced by the value
                                // from ProgressionDifficulty.GetRoomsCount, given the number of
                                // completed missions, the stored count and the current Difficulty.
                                // The report therefore shows the adjusted number.
                                if (rule.RuleType == PresetRuleType.RoomsGroup)
                                {
                                    count = Data.ProgressionDifficulty.GetRoomsCount(
                                        statistics.GetStatistic(StatisticType.TotalMissionsComplete), count,
                                        state.Get<Difficulty>());
                                }

                                info +=
                                    $"<br>Rule: {rule.RuleType} Count: {count} BinaryIds ({rule.PresetBinaryIds.Count}): {string.Join(" ", rule.PresetBinaryIds)}.<br>";
                            }
                        }
                    }
                    else
                    {
                        info += "<br>static location visit, stationId: " + raidMetadata.StationId + " <br>";
                    }

                    //quest spawn position
                    bool hasQuestItem = false;
                    // These locals start as "none found" and are set by the scan below.
                    CellPosition questCellPosition = CellPosition.Zero;
                    string questItemId = string.Empty;
                    // Scans every cell row by row. The break only leaves the item loop of one
                    // cell, so scanning goes on, and the last matching cell in y-then-x order is
                    // the one recorded.
                    for (int y = 0; y < mapGrid.MaxHeight; y++)
                    {
                        for (int x = 0; x < mapGrid.MaxWidth; x++)
                        {
                            mapGrid.GetCell(x, y);

                            ItemOnFloor itemOnFloor = itemsOnFloor.Get(x, y);
                            if (itemOnFloor != null && !itemOnFloor.Storage.Empty)
                            {
                                foreach (BasePickupItem basePickupItem in itemOnFloor.Storage.Items)
                                {
                                    if (MissionSystem.IsQuestItem(raidMetadata, basePickupItem.Id))
                                    {
                                        hasQuestItem = true;
                                        questCellPosition = new CellPosition(x, y);
                                        questItemId = basePickupItem.Id;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (hasQuestItem)
                    {
                        info += "<br> quest item found: " + questItemId + " <br>";

                        // A CorpseStorage obstacle on the recorded quest cell is flagged, because
                        // it can hide the quest item.
                        if (dungeonGameMode.MapObstacles.Get<CorpseStorage>(questCellPosition.X, questCellPosition.Y) != null)
                        {
                            info += "<br> quest item is under corpse! <br>";
                        }
                    }

                    // Each row is drawn twice, side by side: the full map with markers on the left
                    // and the same map with unexplored cells masked on the right.
                    info += "<br><font size=\"2\"><p style=\"font-family:'Lucida Console', monospace\">Dungeon, entire map vs fog of war:<br>";

                    // Rows run from MaxHeight-1 down to 0, so higher y values appear at the top of
                    // the text.
                    for (int y = mapGrid.MaxHeight - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < mapGrid.MaxWidth; x++)
                        {
                            var mapcell = mapGrid.GetCell(x, y);

                            var cellState = "?";
                            // The base glyph comes from the cell type, and types not listed keep
                            // "?".
                            switch (mapcell.Type)
                            {
                                case MapCellType.Deep:
                                case MapCellType.None:
                                    cellState = "▒";
                                    break;
                                case MapCellType.Floor:
                                    cellState = ".";
                                    break;
                                case MapCellType.LowGround:
                                    cellState = ",";
                                    break;
                                case MapCellType.Wall:
                                case MapCellType.FacadeWall:
                                    cellState = "#";
                                    break;
                            }

                            // The checks from here down overwrite one another, so the last one
                            // that matches wins. The order is special flag, player, elevator,
                            // ladder, capsule store, then quest item; for example, a quest item on
                            // an elevator cell shows as Q.
                            if (mapcell.specialFlag != 0)
                            {
                                cellState = "+";
                            }

                            // The player marker is drawn only when a Player exists and its grid
                            // position equals this cell.
                            if (dungeonGameMode.Creatures.Player != null && dungeonGameMode.Creatures.Player.CreatureData.Position.X == x && dungeonGameMode.Creatures.Player.CreatureData.Position.Y == y)
                            {
                                cellState = "<b style=\"color:#00FF00\">@</b>";
                            }

                            if (dungeonGameMode.MapObstacles.Get<InteractElevator>(x, y))
                            {
                                cellState = "<b style=\"color:#FFA500\">></b>";
                            }

                            if (dungeonGameMode.MapObstacles.Get<InterfloorLadder>(x, y))
                            {
                                cellState = "<b style=\"color:#FFA500\">=</b>";
                            }

                            if (dungeonGameMode.MapObstacles.Get<AutonomousCapsuleStore>(x, y))
                            {
                                cellState = "<b style=\"color:#FF0000\">A</b>";
                            }

                            ItemOnFloor itemOnFloor = itemsOnFloor.Get(x, y);
                            if (itemOnFloor != null && !itemOnFloor.Storage.Empty)
                            {
                                foreach (BasePickupItem basePickupItem in itemOnFloor.Storage.Items)
                                {
                                    if (MissionSystem.IsQuestItem(raidMetadata, basePickupItem.Id))
                                    {
                                        cellState = "<b style=\"color:#FF33E9\">Q</b>";
                                        break;
                                    }
                                }
                            }

                            info += cellState;
                        }

                        // Fixed spacing separates the two renderings of the same row.
                        info += "        ";
                        for (int x = 0; x < mapGrid.MaxWidth; x++)
                        {
                            var mapcell = mapGrid.GetCell(x, y);
                            string cellState = "?";
                            switch (mapcell.Type)
                            {
                                case MapCellType.Deep:
                                case MapCellType.None:
                                    cellState = "▒";
                                    break;
                                case MapCellType.Floor:
                                    cellState = ".";
                                    break;
                                case MapCellType.LowGround:
                                    cellState = ",";
                                    break;
                                case MapCellType.Wall:
                                case MapCellType.FacadeWall:
                                    cellState = "#";
                                    break;
                            }

                            if (mapcell.specialFlag != 0)
                            {
                                cellState = "+";
                            }

                            if (dungeonGameMode.Creatures.Player != null && dungeonGameMode.Creatures.Player.CreatureData.Position.X == x && dungeonGameMode.Creatures.Player.CreatureData.Position.Y == y)
                            {
                                cellState = "<b style=\"color:#00FF00\">@</b>";
                            }

                            if (dungeonGameMode.MapObstacles.Get<InteractElevator>(x, y))
                            {
                                cellState = "<b style=\"color:#FFA500\">></b>";
                            }

                            if (dungeonGameMode.MapObstacles.Get<InterfloorLadder>(x, y))
                            {
                                cellState = "<b style=\"color:#FFA500\">=</b>";
                            }

                            if (dungeonGameMode.MapObstacles.Get<AutonomousCapsuleStore>(x, y))
                            {
                                cellState = "<b style=\"color:#FF0000\">A</b>";
                            }


                            // The unexplored mask is applied last and hides every marker drawn
                            // before it; this right-hand map has no quest marker.
                            if (!mapcell.IsExplored)
                            {
                                cellState = "█";
                            }

                            info += cellState;
                        }

                        info += "<br>";
                    }

                    info += "</font></p><br></details><br>";

                    additinalLogsAboutRaid += info;
                }
            }


            // The difficulty block is added whether or not a dungeon is active.
            var difficulty = state.Get<Difficulty>();
            if (difficulty != null)
            {
                StringBuilder strincae = new StringBuilder();

                var diffPreset = difficulty.Preset;

                strincae.AppendLine("<details><summary>Difficulty Settings</summary><br>");

                // GetProperties() returns every public property of the preset's runtime type, so
                // properties added to the preset appear here without changes to this code.
                PropertyInfo[] props = diffPreset.GetType().GetProperties();
                foreach (var prop in props)
                {
                    var val = prop.GetValue(diffPreset);

                    strincae.AppendLine($"<b>{prop.Name}:</b> {val}<br>");
                }

                strincae.AppendLine("</details><br>");

                additinalLogsAboutRaid += strincae.ToString();
            }

            var mods = state.Get<UserMods>();

            // The mods heading is written only when at least one mod is present.
            if (mods != null && mods.Values.Count > 0)
            {
                string modsListText = "<br><h2>Used mods list:</h2><br>";
                foreach (var mod in mods.Values)
                {
                    modsListText += $"{mod.UniqueModName} ({mod.SteamItemId}) - {mod.ContentPath} <br>";
                }

                additinalLogsAboutRaid += modsListText;
            }


            // Lists the zip entry names, including those whose source file was missing and was
            // left out of the zip.
            additinalLogsAboutRaid += "<br><h2>Attached files list:</h2><br>";

            foreach ((string, string) nameTuple in zipFiles)
            {
                additinalLogsAboutRaid += nameTuple.Item2 + "<br>";
            }

            // The subject and message body are placed ahead of all the collected sections.
            return $"<h1>{subject}</h1><br><h2>{messageBody}</h2><br><br><br>" + additinalLogsAboutRaid;
        }

        /// <summary>
        /// Returns the source text with U+FEFF in front of it. The UTF-8 bytes get the BOM
        /// prepended and are decoded again, and GetString keeps the BOM as a character, so encoding
        /// the result once more puts EF BB BF before the content.
        /// </summary>
        private static string ConvertStringToUtf8Bom(string source)
        {
            var result = Encoding.UTF8.GetBytes(source);
            var preamble = Encoding.UTF8.GetPreamble();

            var resultWithPreamble = preamble.Concat(result).ToArray();
            return new UTF8Encoding(true).GetString(resultWithPreamble);
        }

        // Function to add data to the MemoryStream
        private static void AddLog(MemoryStream stream, string name, string fileName, string contentType, string content, string boundary)
        {
            // Part header: the opening delimiter, a form-data disposition with the field and file
            // names, the content type, then a blank line that separates the headers from the
            // content.
            var dataString = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"; filename=\"" + fileName + "\"\r\n" +
                             "Content-Type: " + contentType + "\r\n\r\n";

            // The part headers stay plain; only the content carries the BOM.
            byte[] data = Encoding.UTF8.GetBytes(dataString);
            stream.Write(data, 0, data.Length);

            // The leading U+FEFF from ConvertStringToUtf8Bom encodes to EF BB BF, so the uploaded
            // text file starts with a UTF-8 byte order mark.
            byte[] logContent = Encoding.UTF8.GetBytes(ConvertStringToUtf8Bom((content)));
            stream.Write(logContent, 0, logContent.Length);

            // Add final CRLF
            byte[] final = Encoding.ASCII.GetBytes("\r\n");
            // Each part ends with CRLF, ahead of the next delimiter or the closing one.
            stream.Write(final, 0, final.Length);
        }

        /// <summary>
        /// Headers are plain UTF-8 here with no BOM, as in the text part.
        /// </summary>
        private static void AddZipFile(MemoryStream stream, string name, string filePath, string fileNameForBackend, string boundary)
        {
            // Path.GetFileName removes any directory part from the name shown to the server;
            // "content.zip" passes through unchanged.
            string dataString = $"--{boundary}\r\nContent-Disposition: form-data; name=\"{name}\"; filename=\"{Path.GetFileName(fileNameForBackend)}\"\r\n" +
                                "Content-Type: application/octet-stream\r\n\r\n";

            byte[] data = Encoding.UTF8.GetBytes(dataString);
            stream.Write(data, 0, data.Length);

            // The whole zip is read into memory and written into the stream, so the stream holds
            // both parts until the upload.
            byte[] fileContent = File.ReadAllBytes(filePath);
            stream.Write(fileContent, 0, fileContent.Length);

            byte[] final = Encoding.ASCII.GetBytes("\r\n");
            stream.Write(final, 0, final.Length);
        }
    }
}
