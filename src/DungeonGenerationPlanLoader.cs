/*
 * Reads and writes DungeonGenerationPlan objects as binary files named after a location id in a
 * Plans folder. LoadPlan reads through CustomResources using the bare id. SavePlan writes the file
 * under Assets/Resources/Plans with a .bytes extension, relative to the working directory.
 */
using System.IO;
using UnityEngine;

namespace MELLAFEN
{
    public static class DungeonGenerationPlanLoader
    {
        private const string BinaryPresetExt = ".bytes";

        public static void LoadPlan(out DungeonGenerationPlan mapGenerationPlan, string locationId, bool createIfNotExist = true)
        {
            // A null location id becomes an empty name, so Path.Combine does not throw on null.
            var asset = CustomResources.Load<TextAsset>(Path.Combine("Plans", locationId ?? ""));
            if (asset == null)
            {
                // A missing plan is either created empty and written to disk at once, so the next
                // load finds it, or reported as null.
                if (createIfNotExist)
                {
                    mapGenerationPlan = new DungeonGenerationPlan();
                    SavePlan(mapGenerationPlan, locationId);
                }
                else
                {
                    mapGenerationPlan = null;
                }

                return;
            }

            using (var strm = new MemoryStream(asset.bytes))
            {
                using (var reader = new BinaryReader(strm))
                {
                    mapGenerationPlan = new DungeonGenerationPlan();
                    mapGenerationPlan.Deserialize(reader);
                    reader.Close();
                }
            }
        }

        public static void SavePlan(DungeonGenerationPlan mapGenerationPlan, string locationId)
        {
            var path = Path.Combine("Assets", "Resources", "Plans", locationId + BinaryPresetExt);

            // The old file is deleted first because FileMode.OpenOrCreate does not truncate; a
            // shorter plan written over a longer one would otherwise leave stale trailing bytes.
            if (File.Exists(path))
                File.Delete(path);

            // Makes sure the Plans folder exists before the file is opened.
            if (!File.Exists(Path.Combine("Assets", "Resources", "Plans")))
            {
                Directory.CreateDirectory(Path.Combine("Assets", "Resources", "Plans"));
            }

            using (var writer = new BinaryWriter(File.Open(path, FileMode.OpenOrCreate)))
            {
                mapGenerationPlan.Serialize(writer);
                writer.Close();
            }
        }

        public static void RemovePlan(string locationId)
        {
            var path = Path.Combine("Assets", "Resources", "Plans", locationId + BinaryPresetExt);
        }
    }
}
