/*
 * Stores each save slot as separate files through FileManager: a JSON session file, a JSON space
 * file or one JSON file per dungeon location, a binary metadata file, a binary error code and a
 * thumbnail. SaveGame writes the dungeon or space file first, then metadata, then the session
 * file, and picks a "report_" or "autosave_" prefix from its flags. LoadGame parses the session,
 * checks its version and rebuilds global components. It then puts the loaded metadata into State
 * before loading dungeon or space, because those loaders take slot and prefix from that metadata.
 * Failures are logged and returned as ELoadResult values or shown in an alert.
 */
using System;
using System.IO;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class SaveManager
    {
        /// <summary>
        /// Assigned by State.Resolve through reflection even though it is readonly; every member
        /// below dereferences it, so an instance must be resolved before use.
        /// </summary>
        [InjectState] private readonly State _state;

        private readonly ScreenshotMaker _screenshotMaker = new();

        /// <summary>
        /// A slot counts as saved when its manual session file exists; space, dungeon and metadata
        /// files are not checked here.
        /// </summary>
        public bool IsSaveExist(int slot)
        {
            return SingletonMonoBehaviour<FileManager>.Instance.IsFileExist($"slot_{slot}_session.dat");
        }

        public bool IsDungeonExist(int slot, string locationId)
        {
            return SingletonMonoBehaviour<FileManager>.Instance.IsFileExist($"slot_{slot}_dung_{locationId}.dat");
        }

        public bool IsSpaceExist(int slot)
        {
            return SingletonMonoBehaviour<FileManager>.Instance.IsFileExist($"slot_{slot}_space.dat");
        }

        /// <summary>
        /// Removes the slot's manual files, then its autosave files, then every dungeon file that
        /// names the slot.
        /// </summary>
        public void RemoveSlotSave(int slot)
        {
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"slot_{slot}_session.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"slot_{slot}_space.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"slot_{slot}_metadata.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"slot_{slot}_error.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"slot_{slot}_thumbnail.png");

            RemoveAutoSaves(slot);
            RemoveAllDungeonSaves(slot);
        }

        public void RemoveAutoSaves(int slot)
        {
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"autosave_slot_{slot}_session.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"autosave_slot_{slot}_space.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"autosave_slot_{slot}_metadata.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"autosave_slot_{slot}_error.dat");
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"autosave_slot_{slot}_thumbnail.png");
        }

        public void RemoveSlotError(int slot)
        {
            SingletonMonoBehaviour<FileManager>.Instance.RemoveFile($"slot_{slot}_error.dat");
        }

        public void RemoveAllDungeonSaves(int slot)
        {
            var searchingDungPattern = $"slot_{slot}_dung_";
            var searchingDungAutoSavePattern = $"autosave_slot_{slot}_dung_";
            // Lists every .dat file known to FileManager; the loop below keeps only the names of
            // this slot's dungeon files.
            var filesInner = SingletonMonoBehaviour<FileManager>.Instance.GetFiles("*.dat");

            foreach (var file in filesInner)
            {
                // Substring match: for slot 1, "slot_1_dung_" matches "slot_1_dung_a.dat",
                // "autosave_slot_1_dung_a.dat" and also "report_slot_1_dung_a.dat", but not
                // "slot_11_dung_a.dat", where a second 1 follows "slot_1".
                if (!file.Contains(searchingDungPattern) && !file.Contains(searchingDungAutoSavePattern)) continue;
                SingletonMonoBehaviour<FileManager>.Instance.RemoveFile(file);
            }
        }

        /// <summary>
        /// Stores the error code as a single 4-byte integer, which GetSlotError reads back with
        /// ReadInt32.
        /// </summary>
        public void SaveSlotError(int slot, ELoadResult error)
        {
            try
            {
                using var stream = new MemoryStream();
                // The writer is disposed before ToArray so its data is flushed;
                // MemoryStream.ToArray still works after the stream has been closed.
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write((int)error);
                }

                var data = stream.ToArray();

                SingletonMonoBehaviour<FileManager>
                    .Instance
                    .SaveFile($"slot_{slot}_error.dat", data);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers cannot tell whether the error file was
                // written.
                Debug.LogError("Failed save slot error data: " + ex);
            }
        }

        /// <summary>
        /// Every path without a readable stored code returns Success, including a missing file,
        /// empty data or a read exception, so a slot with no error file reports no error.
        /// </summary>
        public ELoadResult GetSlotError(int slot)
        {
            var errorFileAddress = $"slot_{slot}_error.dat";

            try
            {
                if (!SingletonMonoBehaviour<FileManager>.Instance.IsFileExist(errorFileAddress))
                {
                    return ELoadResult.Success;
                }

                var data = SingletonMonoBehaviour<FileManager>.Instance.LoadFile(errorFileAddress);
                if (data == null || data.Length == 0)
                {
                    return ELoadResult.Success;
                }

                var error = ELoadResult.Success;

                using (var reader = new BinaryReader(new MemoryStream(data)))
                {
                    // The first four bytes are cast straight to ELoadResult; a number outside the
                    // enum is returned unchanged.
                    error = (ELoadResult)reader.ReadInt32();
                    reader.Close();
                }

                return error;
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed load slot error, error: " + ex.Message);
                return ELoadResult.Success;
            }
        }

        /// <summary>
        /// isAutoSave and isReport are independent: each marks the live metadata and clones it, and
        /// "report_" takes precedence over "autosave_" in every file name.
        /// </summary>
        public void SaveGame(bool takeScreenShot = false, bool isAutoSave = false, bool isReport = false)
        {
            var saveStart = DateTime.Now;
            SavedGameMetadata backUpMetadata = null;
            SavedGameMetadata metadata = null;

            try
            {
                // The SavedGameMetadata held in State is changed in place; the finally block
                // clears both flags again so the live metadata does not stay marked.
                metadata = _state.Get<SavedGameMetadata>();

                metadata.IsAutoSave = false;
                metadata.IsReportSave = false;

                // The game counts as being in a dungeon exactly when State holds a
                // DungeonGameMode.
                var isInDungeon = _state.Get<DungeonGameMode>() != null;

                if (isAutoSave)
                {
                    metadata.IsAutoSave = true;
                    // The clone carries IsAutoSave = true and is what the dungeon, space and
                    // metadata writers receive when isAutoSave is set.
                    backUpMetadata = metadata.Clone();
                }

                if (isReport)
                {
                    metadata.IsReportSave = true;
                    // With both flags set, this clone replaces the one above and has both flags
                    // true, so the writers choose the "report_" prefix.
                    backUpMetadata = metadata.Clone();
                }

                // IsInDungeon is stored as a string through ParseHelper; LoadGame reads it back
                // with AsBool and SaveVersion with AsInt.
                var save = new JSONObject
                {
                    ["SaveVersion"] = Data.Global.SaveVersion,
                    ["IsInDungeon"] = ParseHelper.ConvertToString(isInDungeon)
                };

                _state.Get<ComponentsLayout>().SerializeGlobalComponents(save);

                if (isInDungeon)
                {
                    // LoadGame reads this id back to build the dungeon file name, which
                    // SaveDungeon forms from the same LocationMetadata value.
                    save["LocationUniqueId"] = ParseHelper.ConvertToString(_state.Get<LocationMetadata>().LocationUniqueId);
                    // With isReport alone, the live metadata is passed and its IsReportSave flag
                    // selects "report_"; with isAutoSave the clone is passed instead.
                    SaveDungeon(isAutoSave ? backUpMetadata : metadata);
                }
                else
                {
                    SaveSpace(isAutoSave ? backUpMetadata : metadata);
                }

                if (takeScreenShot)
                {
                    // The thumbnail call receives only the slot; no autosave or report distinction
                    // is passed to it.
                    _screenshotMaker.TakeThumbnailScreenshot(metadata.Slot);
                }

                // A metadata failure is logged inside SaveMetadata and does not stop the session
                // write below.
                SaveMetadata(isAutoSave ? backUpMetadata : metadata);

                // Same precedence as the writers: isReport gives "report_slot_3_session.dat" even
                // when isAutoSave is also true, and neither flag gives "slot_3_session.dat".
                var saveModType = isReport
                    ? "report_"
                    : isAutoSave
                        ? "autosave_"
                        : "";

                // The session file is written last, so it appears only after the dungeon or space
                // write has returned without throwing.
                SingletonMonoBehaviour<FileManager>.Instance.SaveFile($"{saveModType}slot_{metadata.Slot}_session.dat",
                    save.ToString()
                );

                var saveTook = DateTime.Now - saveStart;

                var saveModText = isReport
                    ? "report "
                    : isAutoSave
                        ? "auto "
                        : "";
                Debug.Log($"Game {saveModText}saved. Save process took {saveTook.TotalSeconds} seconds.");
            }
            catch (IOException ioException)
            {
                // IO errors whose message contains "112" get their own localized text; all other
                // failures get the generic text, and every alert appends the exception message.
                if (ioException.Message.Contains("112"))
                {
                    UI.Chain<AlertDialogWindow>()
                        .Invoke(v => v.Configure(Localization.Get("ui.dialog.failed_save_game_112") + " " + ioException.Message)).Show();
                }
                else
                {
                    UI.Chain<AlertDialogWindow>()
                        .Invoke(v => v.Configure(Localization.Get("ui.dialog.failed_save_game_generic") + " " + ioException.Message)).Show();
                }

                Debug.LogError("Failed save game: " + ioException);
            }
            catch (Exception ex)
            {
                UI.Chain<AlertDialogWindow>()
                    .Invoke(v => v.Configure(Localization.Get("ui.dialog.failed_save_game_generic") + " " + ex.Message)).Show();

                Debug.LogError("Failed save game: " + ex);
            }
            finally
            {
                // Runs after success or failure, clearing the flags set above on the live
                // metadata.
                metadata.IsAutoSave = false;
                metadata.IsReportSave = false;
            }
        }

        /// <summary>
        /// Never returns null: a missing file, empty data or any read error yields fresh metadata
        /// for slotId. Only manual or autosave metadata can be read here, never report files.
        /// </summary>
        public SavedGameMetadata LoadMetadata(int slotId, bool isAutoSave = false)
        {
            var autoSaveModText = isAutoSave ? "autosave_" : "";
            var fileAddress = $"{autoSaveModText}slot_{slotId}_metadata.dat";

            try
            {
                if (!SingletonMonoBehaviour<FileManager>.Instance.IsFileExist(fileAddress))
                {
                    return new SavedGameMetadata(slotId);
                }

                var data = SingletonMonoBehaviour<FileManager>.Instance.LoadFile(fileAddress);
                if (data == null || data.Length == 0)
                {
                    // Missing and empty data both log the first message; the second one is added
                    // only when the file was read but held zero bytes.
                    Debug.LogError($"Failed load save metadata. File {fileAddress} not found.");
                    if (data != null)
                    {
                        Debug.LogError($"Failed load save metadata. File {fileAddress} loaded zero data.");
                    }

                    return new SavedGameMetadata(slotId);
                }

                using (var reader = new BinaryReader(new MemoryStream(data)))
                {
                    var metaData = new SavedGameMetadata(slotId);
                    metaData.Deserialize(reader);

                    if (isAutoSave)
                    {
                        // Setting IsAutoSave makes LoadDungeon and LoadSpace pick the "autosave_"
                        // files once this metadata is in State.
                        metaData.IsAutoSave = true;
                    }

                    reader.Close();

                    return metaData;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed load metadata, error: " + ex.Message);
                return new SavedGameMetadata(slotId);
            }
        }

        /// <summary>
        /// Order matters: global components are created and filled, metadata reaches State, and
        /// dungeon or space loading runs last. fallbackFromDungeon becomes true only when the
        /// session says dungeon but the dungeon file is missing and space is loaded instead.
        /// </summary>
        public ELoadResult LoadGame(int slot, out bool fallbackFromDungeon, bool isAutoSave = false)
        {
            var autoSaveModText = isAutoSave ? "autosave_" : "";
            var fileAddress = $"{autoSaveModText}slot_{slot}_session.dat";
            // Missing and empty session files both end as UnexpectedError.
            var stringData = SingletonMonoBehaviour<FileManager>.Instance.LoadTextFile(fileAddress);
            fallbackFromDungeon = false;

            if (string.IsNullOrEmpty(stringData))
            {
                Debug.LogError($"Failed load save slot {slot}. File {fileAddress} not found.");
                return ELoadResult.UnexpectedError;
            }

            JSONNode save = null;

            // Space-file presence is checked before parsing and combined with IsInDungeon below.
            var isSpaceExistInSlot = SingletonMonoBehaviour<FileManager>.Instance.IsFileExist($"{autoSaveModText}slot_{slot}_space.dat");

            try
            {
                save = JSON.Parse(stringData);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return ELoadResult.FailedParseJSON;
            }

            // Mods see the parsed session, and may alter it, before any value is read from it.
            UserModSystem.InvokeHook(ModHookType.BeforeSaveLoaded, save);

            var saveVersion = save["SaveVersion"].AsInt;
            var isInDungeon = save["IsInDungeon"].AsBool;

            // A slot saved outside a dungeon without a space file is reported as an invalid version,
            // not a missing file.
            if (!isSpaceExistInSlot && !isInDungeon)
            {
                return ELoadResult.InvalidVersion;
            }

            if (saveVersion != Data.Global.SaveVersion)
            {
                // Any version other than the current one is rejected; no migration step runs here.
                return ELoadResult.InvalidVersion;
            }

            // Global components are recreated before saved values are written into them; a
            // deserialize failure returns FailedReadSaveData and leaves the created components in
            // place.
            _state.Get<ComponentsLayout>().CreateGlobalComponents(false);

            try
            {
                _state.Get<ComponentsLayout>().DeserializeGlobalComponents(save);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return ELoadResult.FailedReadSaveData;
            }

            var metadata = LoadMetadata(slot, isAutoSave);
            // Must precede LoadDungeon and LoadSpace, which read slot and autosave flag from the
            // SavedGameMetadata that State returns.
            _state.Resolve(metadata);

            if (isInDungeon)
            {
                // The JSON node converts to its string value, both for InputMapData and for
                // LoadDungeon's string parameter.
                var locationId = save["LocationUniqueId"];
                InputMapData inputMapData = new InputMapData
                {
                    locationId = (string)locationId,
                    transitionType = TransitionType.None
                };
                // Any result other than a missing dungeon file, Success included, ends the load
                // here, so space is not loaded after a dungeon.
                var result = LoadDungeon(locationId, inputMapData);
                if (result != ELoadResult.DungeonFileNotExists)
                {
                    return result;
                }

                // From here on the save continues as if it had been made outside the dungeon.
                fallbackFromDungeon = true;

                //Here we broke metagame progress (everything set properly at this point, except stage)
                //Call all broke mission story fallbacks for proper cleanup
                var raid = _state.Get<RaidMetadata>();
                var mission = _state.Get<Missions>().Get(raid);

                // Only story missions get the fallback cleanup; a null mission or a non-story
                // mission skips it.
                if (mission is { IsStoryMission: true })
                {
                    StorySystem.MissionStoryFallback(mission, _state.Get<StoryTriggers>(), raid);
                }
            }

            var spaceResult = LoadSpace();

            if (spaceResult == ELoadResult.Success)
            {
                // This hook runs only when space loading succeeds; a successful dungeon load
                // returned earlier and never reaches it.
                UserModSystem.InvokeHook(_state, ModHookType.AfterSaveLoaded);
            }

            return spaceResult;
        }

        /// <summary>
        /// UpdateMetadata runs before serialization, and the file prefix follows the same
        /// report-over-autosave rule as SaveGame.
        /// </summary>
        private void SaveMetadata(SavedGameMetadata metadata)
        {
            metadata.UpdateMetadata();

            try
            {
                using var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream))
                {
                    metadata.Serialize(writer);
                }

                var data = stream.ToArray();

                var saveModType = metadata.IsReportSave
                    ? "report_"
                    : metadata.IsAutoSave
                        ? "autosave_"
                        : "";

                SingletonMonoBehaviour<FileManager>
                    .Instance
                    .SaveFile($"{saveModType}slot_{metadata.Slot}_metadata.dat", data);
            }
            catch (Exception ex)
            {
                // The exception is logged twice, once in full and once by message, and then
                // swallowed.
                Debug.LogError(ex);
                Debug.LogError($"Failed save game metadata: {ex.Message}");
            }
        }

        /// <summary>
        /// The file name carries the current location id, so each location of a slot keeps its own
        /// dungeon file.
        /// </summary>
        private void SaveDungeon(SavedGameMetadata metadata)
        {
            var dungeon = new JSONObject
            {
                ["SaveVersion"] = Data.Global.SaveVersion
            };
            // SimpleJSON creates and attaches an array when a missing key is read with AsArray, so
            // the Add calls below land inside dungeon.
            var components = dungeon["Components"].AsArray;

            var locationMetadata = _state.Get<LocationMetadata>();

            // Each entry is the SaveToJSON node of the State object of that type, in this fixed
            // order; a type absent from State gives an empty JSON object, since Get returns null
            // and CreateNode(null) returns {}.
            AddComponent<LocationMetadata>(components);
            AddComponent<MapMetadata>(components);
            AddComponent<MapGrid>(components);
            AddComponent<MapObstacles>(components);
            AddComponent<Visibilities>(components);
            AddComponent<MapEntities>(components);
            AddComponent<Creatures>(components);
            AddComponent<ItemsOnFloor>(components);
            AddComponent<FireController>(components);
            AddComponent<ToxicController>(components);
            AddComponent<QmorphosController>(components);
            AddComponent<GibsController>(components);
            AddComponent<Scenarios>(components);

            var saveModType = metadata.IsReportSave
                ? "report_"
                : metadata.IsAutoSave
                    ? "autosave_"
                    : "";

            SingletonMonoBehaviour<FileManager>
                .Instance
                .SaveFile($"{saveModType}slot_{metadata.Slot}_dung_{locationMetadata.LocationUniqueId}.dat",
                    dungeon.ToString()
                );
        }

        /// <summary>
        /// The prefix depends only on IsAutoSave of the metadata in State, never on IsReportSave. A
        /// missing or empty file returns DungeonFileNotExists, which LoadGame uses as its signal to
        /// fall back to space.
        /// </summary>
        public ELoadResult LoadDungeon(string locationId, InputMapData inputMapData)
        {
            var savedGameMetadata = _state.Get<SavedGameMetadata>();
            var raidMetadata = _state.Get<RaidMetadata>();
            var missions = _state.Get<Missions>();

            var saveModType = savedGameMetadata.IsAutoSave ? "autosave_" : "";
            var fileAddress = $"{saveModType}slot_{savedGameMetadata.Slot}_dung_{locationId}.dat";
            var json = SingletonMonoBehaviour<FileManager>.Instance.LoadTextFile(fileAddress);

            if (string.IsNullOrEmpty(json))
            {
                Debug.LogError($"Failed load dungeon. File {fileAddress} not found.");
                if (json != null)
                {
                    Debug.LogError($"Failed load dungeon. File {fileAddress} loaded zero data.");
                }

                return ELoadResult.DungeonFileNotExists;
            }

            var loadResult = ELoadResult.Success;
            JSONNode save = null;

            try
            {
                save = JSON.Parse(json);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return ELoadResult.FailedParseJSON;
            }

            UserModSystem.InvokeHook(ModHookType.BeforeDungeonLoaded, save);

            // The raid's World is set before CreateDungeon: stations load it from the station
            // record's content asset, mission raids take the mission's WorldStructure, and other
            // raid types leave it unchanged.
            switch (raidMetadata.RaidType)
            {
                case RaidType.Station:
                    {
                        var stationRecord = Data.Stations.GetRecord(raidMetadata.StationId, true);
                        var textAsset = stationRecord.ContentDescriptor as TextAsset;
                        raidMetadata.World = GameWorldStructure.LoadWorldStructure(string.Empty, textAsset);
                    }
                    break;
                case RaidType.ProcMission:
                case RaidType.StoryMission:
                    {
                        raidMetadata.World = missions.Get(raidMetadata).WorldStructure;
                        break;
                    }
            }

            try
            {
                // An exception here becomes UnexpectedError, and the after-dungeon hook is
                // skipped.
                _state.Get<GameModeFactory>().CreateDungeon(save, inputMapData);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                loadResult = ELoadResult.UnexpectedError;
            }

            if (loadResult == ELoadResult.Success)
            {
                UserModSystem.InvokeHook(_state, ModHookType.AfterDungeonLoaded);
            }

            return loadResult;
        }

        /// <summary>
        /// Only Spaceship, SpaceObjects and Scenarios go into the space file; Scenarios is also
        /// written into dungeon files.
        /// </summary>
        private void SaveSpace(SavedGameMetadata metadata)
        {
            var space = new JSONObject
            {
                ["SaveVersion"] = Data.Global.SaveVersion,
            };
            var components = space["Components"].AsArray;

            AddComponent<Spaceship>(components);
            AddComponent<SpaceObjects>(components);
            AddComponent<Scenarios>(components);

            var saveModType = metadata.IsReportSave
                ? "report_"
                : metadata.IsAutoSave
                    ? "autosave_"
                    : "";

            SingletonMonoBehaviour<FileManager>
                .Instance
                .SaveFile($"{saveModType}slot_{metadata.Slot}_space.dat",
                    space.ToString()
                );
        }

        /// <summary>
        /// Reads the space file chosen by the slot and autosave flag of the metadata in State.
        /// </summary>
        public ELoadResult LoadSpace()
        {
            var savedGameMetadata = _state.Get<SavedGameMetadata>();
            var saveModType = savedGameMetadata.IsAutoSave ? "autosave_" : "";
            var fileAddress = $"{saveModType}slot_{savedGameMetadata.Slot}_space.dat";
            var json = SingletonMonoBehaviour<FileManager>.Instance.LoadTextFile(fileAddress);

            if (string.IsNullOrEmpty(json))
            {
                Debug.LogError($"Failed load space. File {fileAddress} not found.");
                if (json != null)
                {
                    Debug.LogError($"Failed load space. File {fileAddress} loaded zero data.");
                }

                return ELoadResult.SpaceFileNotExists;
            }

            Debug.Log($"Loaded file {fileAddress} with data size {json.Length}");

            var loadResult = ELoadResult.Success;
            JSONNode save = null;

            try
            {
                save = JSON.Parse(json);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                loadResult = ELoadResult.FailedParseJSON;
                return loadResult;
            }

            UserModSystem.InvokeHook(ModHookType.BeforeSpaceLoaded, save);

            // The version is only logged here; the check against the current version happens on
            // the session file in LoadGame.
            var saveVersion = save["SaveVersion"].AsInt;
            Debug.Log("Loaded save version " + saveVersion);

            try
            {
                _state.Get<GameModeFactory>().CreateSpace(save);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                // A failure while building space becomes UnexpectedError and skips the after-space
                // hook.
                loadResult = ELoadResult.UnexpectedError;
            }

            if (loadResult == ELoadResult.Success)
            {
                UserModSystem.InvokeHook(_state, ModHookType.AfterSpaceLoaded);
            }

            return loadResult;
        }

        /// <summary>
        /// T is the State lookup key, so it must be the exact type the object was registered under,
        /// or an empty object is written.
        /// </summary>
        private void AddComponent<T>(JSONArray components) where T : class
        {
            components.Add(SaveToJSON.CreateNode(_state.Get<T>()));
        }
    }
}
