/*
 * Holds a procedural map template read from a config table: grid size, preset folders, global
 * lights, tilesets, pass chances, door settings and fill rules, most with an Alt variant.
 */
using System.Collections.Generic;
using UnityEngine;
namespace MELLAFEN
{
    public class ProcMissionTemplate : ConfigTableRecord
    {
        /// <summary>
        /// Starts false, and both grid sizes start at 0.
        /// </summary>
        public bool StartFromSpaceship { get; set; } = false;

        public int GridWidth { get; set; } = 0;
        public int GridHeight { get; set; } = 0;
        /// <summary>
        /// The list properties have no initializer and stay null unless the config fills them.
        /// </summary>
        public List<string> PresetFolders { get; set; }

        public List<Color> GlobalLights { get; set; }
        public List<float> GlobalLightIntensities { get; set; }

        public List<string> SurfaceTilsets { get; set; }
        public List<string> SurfaceTilsetsAlt { get; set; }
        public List<string> CornerWallTilesets { get; set; }
        public List<string> CornerWallTilesetsAlt { get; set; }
        public List<float> ShortPassesChances { get; set; }
        public List<float> LongPassesChances { get; set; }
        public List<bool> NoDoors { get; set; }

        public PresetRuleType FillType { get; set; }
        public PresetRuleType FillTypeAlt { get; set; }

        /// <summary>
        /// Door obstacles are named separately for vertical and horizontal doors, each with an Alt
        /// name.
        /// </summary>
        public string VerticalDoorObstacleName { get; set; }
        public string HorizontalDoorObstacleName { get; set; }
        public string VerticalDoorObstacleNameAlt { get; set; }
        public string HorizontalDoorObstacleNameAlt { get; set; }
    }
}
