/*
 * Loads room presets from binary resources named "binary<id>" in RoomBinaries and caches them by
 * id in _loadedPresets. Ids come from a counter kept as text in binaryidcounter.txt next to the
 * binaries. LoadAllPresets tries every id from 0 to that counter, and
 * GetNextPresetIdAndIncreaseCounter hands out the next one. Each preset file holds, in this order,
 * a preset type byte, the folder string, then the MapGrid, MapMetadata and MapGenMetadata blocks,
 * and LoadPreset and SavePreset must keep that order in step.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class PresetLoader
    {
        private const string BinaryPresetExt = ".bytes";
        private const string BinaryPresetsFolder = "RoomBinaries";
        private readonly Dictionary<int, PresetHeader> _loadedPresets = new Dictionary<int, PresetHeader>();
        private int _currentIdCounter = 0;

        public IEnumerable<PresetHeader> LoadedPresets => _loadedPresets.Values;

        public void LoadAllPresets()
        {
            LoadIdCounter();
            // The bound is inclusive because the counter holds the last id handed out. Ids with no
            // file are skipped, since LoadSpecificPreset does not cache null results.
            for (int i = 0; i <= _currentIdCounter; i++)
            {
                LoadSpecificPreset(i);
            }
        }

        /// <param name="binaryId">fast way to load specific preset, returns preset.</param>
        public PresetHeader LoadSpecificPreset(int binaryId)
        {
            if (_loadedPresets.TryGetValue(binaryId, out var loadedData))
            {
                return loadedData;
            }

            // A null result is not cached, so a later call tries the resource again.
            var res = LoadPreset(binaryId);
            if (res != null)
                _loadedPresets.Add(binaryId, res);
            return res;
        }

        /// <summary>
        /// Throws KeyNotFoundException unless the id was loaded through LoadSpecificPreset or
        /// LoadAllPresets.
        /// </summary>
        public PresetHeader GetLoadedPreset(int binaryId) => _loadedPresets[binaryId];

        public void UnloadPreset(int binaryId)
        {
            _loadedPresets.Remove(binaryId);
        }

        public int GetNextPresetIdAndIncreaseCounter()
        {
            // Rereads the file first so the new id follows the last saved value. With a stored 5
            // this returns 6 and writes 6; with no file it returns 1.
            LoadIdCounter();
            var res = ++_currentIdCounter;
            SaveIdCounter();
            return res;
        }

        public static PresetHeader LoadPreset(int binaryId) 
        {
            var asset = CustomResources.Load(Path.Combine(BinaryPresetsFolder, "binary" + binaryId));
            if(asset == null)
            {
                return null;
            }
            var txtAsset = asset as TextAsset;
            var header = new PresetHeader {binaryId = binaryId};
            using (var strm = new MemoryStream(txtAsset.bytes))
            {
                using (var reader = new BinaryReader(strm))
                {
                    header.presetType = (PresetType)reader.ReadByte();
                    header.folder = reader.ReadString();
                    header.MapGrid = new MapGrid();
                    header.MapGrid.Deserialize(reader);
                    header.mapMetadata = new MapMetadata();
                    header.mapMetadata.Deserialize(reader);
                    // The generation metadata is built around the grid just read, so the grid must
                    // be deserialized before it.
                    header.genMetadata = new MapGenMetadata(header.MapGrid);
                    header.genMetadata.Deserialize(reader);
                    reader.Close();
                }
            }
            return header;
        }

        /// <summary>
        /// Writes into the project's Assets/Resources folder, a path relative to the working
        /// directory, and also records presetType on the header.
        /// </summary>
        public static void SavePreset(PresetHeader header, PresetType presetType)
        {
            var id = header.binaryId;
            //this is for edit mode
            var path = Path.Combine("Assets/Resources", BinaryPresetsFolder, "binary" + id + BinaryPresetExt);

            header.presetType = presetType;
            using (var writer = new BinaryWriter(File.Open(path, FileMode.OpenOrCreate)))
            {
                writer.Write((byte)presetType);
                // BinaryWriter writes the string with a length prefix, matching reader.ReadString
                // in LoadPreset.
                writer.Write(header.folder);
                header.MapGrid.Serialize(writer);
                header.mapMetadata.Serialize(writer);
                header.genMetadata.Serialize(writer);
                writer.Close();
            }
        }

        public static void RemovePreset(PresetHeader header)
        {
            var id = header.binaryId;
            var path = Path.Combine("Assets/Resources", BinaryPresetsFolder, "binary" + id + BinaryPresetExt);
        }

        private void LoadIdCounter()
        {
            var name = "idcounter";
            var path = Path.Combine("Assets/Resources", BinaryPresetsFolder, "binary" + name + ".txt");
            // A missing counter file counts as 0.
            if (!File.Exists(path))
            {
                _currentIdCounter = 0;
                return;
            }
            var txt = File.ReadAllText(path);
            // Convert.ToInt32 throws on text that is not a number.
            _currentIdCounter = System.Convert.ToInt32(txt);
        }

        private void SaveIdCounter()
        {
            var name = "idcounter";
            File.WriteAllText(Path.Combine("Assets/Resources", BinaryPresetsFolder, "binary" + name + ".txt"), _currentIdCounter.ToString());
        }
    }
}
