/*
 * Holds per-cell grids of tile, liquid and hazard info for the map, a list of fires and a map from
 * id to decoy, and saves and loads them manually as JSON. Resize allocates new grids of empty
 * cells and, if asked, copies over the part that overlaps the old grids. Each grid is saved as
 * MaxWidth, MaxHeight and a flat array in x-major order (x outer, y inner), and load walks the
 * same order back into the grid. OnManualLoad keeps the Decoys node as raw JSON in DecoysInfo
 * rather than rebuilding IdToDecoy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class Visibilities : IManualLoad, IManualSave, IWrapTypeOnSave
    {
        /// <summary>
        /// Each cell holds one bool per HazardType value, indexed by position in Enum.GetValues
        /// order.
        /// </summary>
        public bool[,][] HazardInfos;
        public CellTileInfo[,] TileInfos;
        public CellLiquidInfo[,] LiquidInfos;
        /// <summary>
        /// OnManualSave does not write this flag.
        /// </summary>
        public bool AllowNotSeenObstacles;
        public SimpleJSON.JSONNode DecoysInfo;

        public List<CellFireInfo> FireInfos = new List<CellFireInfo>();
        public Dictionary<int, RenderDecoy> IdToDecoy = new Dictionary<int, RenderDecoy>();
        /// <summary>
        /// Scratch list used only by SaveHazardMap.
        /// </summary>
        private List<string> _stringCache = new List<string>(5);


        /// <summary>
        /// With clearOnResize true, every grid is replaced by empty cells and FireInfos is left as
        /// it is. With false, each grid copies its own overlap: going from 10x8 to 6x12 copies x
        /// 0..5, y 0..7. Hazard cells are copied as references to the same bool arrays, not
        /// duplicated.
        /// </summary>
        public void Resize(int maxWidth, int maxHeight, bool clearOnResize = true)
        {
            CellTileInfo[,] infos = new CellTileInfo[maxWidth, maxHeight];
            CellLiquidInfo[,] liquidInfos = new CellLiquidInfo[maxWidth, maxHeight];
            bool[,][] hazardInfos = new bool[maxWidth, maxHeight][];
            for (int x = 0; x < maxWidth; x++)
            {
                for (int y = 0; y < maxHeight; y++)
                {
                    infos[x, y] = CellTileInfo.Empty();
                    liquidInfos[x, y] = CellLiquidInfo.Empty();
                    hazardInfos[x, y] = new bool[System.Enum.GetValues(typeof(HazardType)).Length];
                }
            }

            if (!clearOnResize)
            {
                // Old sizes are read per grid, and a null grid counts as 0 so nothing is copied
                // from it.
                int oldMaxWidth = TileInfos?.GetLength(0) ?? 0;
                int oldMaxHeight = TileInfos?.GetLength(1) ?? 0;
                int oldMaxWidthLiquid = LiquidInfos?.GetLength(0) ?? 0;
                int oldMaxHeightLiquid = LiquidInfos?.GetLength(1) ?? 0;
                int oldMaxWidthHazards = HazardInfos?.GetLength(0) ?? 0;
                int oldMaxHeightHazards = HazardInfos?.GetLength(1) ?? 0;
                for (int x = 0; x < Mathf.Min(maxWidth, oldMaxWidth); x++)
                {
                    for (int y = 0; y < Mathf.Min(maxHeight, oldMaxHeight); y++)
                    {
                        infos[x, y] = TileInfos[x, y];
                    }
                }

                for (int x = 0; x < Mathf.Min(maxWidth, oldMaxWidthLiquid); x++)
                {
                    for (int y = 0; y < Mathf.Min(maxHeight, oldMaxHeightLiquid); y++)
                    {
                        liquidInfos[x, y] = LiquidInfos[x, y];
                    }
                }

                for (int x = 0; x < Mathf.Min(maxWidth, oldMaxWidthHazards); x++)
                {
                    for (int y = 0; y < Mathf.Min(maxHeight, oldMaxHeightHazards); y++)
                    {
                        hazardInfos[x, y] = HazardInfos[x, y];
                    }
                }

                // Iterating backwards keeps RemoveAt from shifting unvisited entries. A fire is
                // kept only if X ≤ maxWidth-1 and Y ≤ maxHeight-1.
                for (int i = FireInfos.Count - 1; i >= 0; i--)
                {
                    var fire = FireInfos[i];
                    if (fire.pos.X > maxWidth - 1 || fire.pos.Y > maxHeight - 1)
                    {
                        FireInfos.RemoveAt(i);
                    }
                }
            }

            this.TileInfos = infos;
            LiquidInfos = liquidInfos;
            HazardInfos = hazardInfos;
        }


        /// <summary>
        /// The keys read here must match those OnManualSave writes.
        /// </summary>
        public void OnManualLoad(SimpleJSON.JSONNode node)
        {
            LoadLiquidInfo(node["Liquids"]);
            LoadFireInfo(node["Fires"]);
            LoadTileInfo(node["Tiles"]);
            LoadHazardInfo(node["Hazards"]);
            DecoysInfo = node["Decoys"];
        }

        public SimpleJSON.JSONNode OnManualSave()
        {
            var node = new SimpleJSON.JSONObject();

            node["Fires"] = SaveFireInfo();
            node["Liquids"] = SaveLiquidInfo();
            node["Tiles"] = SaveTileInfo();
            node["Hazards"] = SaveHazardInfo();
            node["Decoys"] = SaveDecoys();

            return node;
        }

        /// <summary>
        /// Decoys are sorted into four arrays by runtime type, with door decoys split by
        /// Orientation. Any other type is logged and left out, and the dictionary keys are not
        /// written here.
        /// </summary>
        private SimpleJSON.JSONNode SaveDecoys()
        {
            var result = new SimpleJSON.JSONObject();
            var spritesNode = result["Sprite"].AsArray;
            var horDoorNode = result["HorDoor"].AsArray;
            var vertDoorNode = result["VertDoor"].AsArray;
            var corpseNode = result["Corpse"].AsArray;

            foreach (var decoys in IdToDecoy)
            {
                var decoy = decoys.Value;
                if (decoy is SpriteDecoy spriteDecoy)
                {
                    spritesNode.Add(spriteDecoy.OnManualSave());
                }
                else if (decoy is DoorDecoy doorDecoy)
                {
                    if (doorDecoy.Orientation == Door.Orientation.Horizontal)
                    {
                        horDoorNode.Add(doorDecoy.OnManualSave());
                    }
                    else
                    {
                        vertDoorNode.Add(doorDecoy.OnManualSave());
                    }
                }
                else if (decoy is CorpseDecoy corpseDecoy)
                {
                    corpseNode.Add(corpseDecoy.OnManualSave());
                }
                else
                {
                    Debug.LogError("Can't identify RenderDecoy!");
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps the array in an object under its own "Fires" key, and OnManualSave stores that
        /// object under "Fires" too. That double nesting is why LoadFireInfo reads node["Fires"]
        /// from the node it is passed.
        /// </summary>
        private SimpleJSON.JSONNode SaveFireInfo()
        {
            if (FireInfos == null)
            {
                FireInfos = new List<CellFireInfo>();
            }

            var fireSaveNode = new SimpleJSON.JSONObject();
            var fireNode = fireSaveNode["Fires"].AsArray;
            foreach (var fireInfo in FireInfos)
            {
                fireNode.Add(fireInfo.SaveToJSON());
            }

            return fireSaveNode;
        }

        /// <summary>
        /// Replaces the list outright, so fires present before the load are dropped.
        /// </summary>
        private void LoadFireInfo(SimpleJSON.JSONNode node)
        {
            FireInfos = new List<CellFireInfo>();
            var fireNode = node["Fires"].AsArray.Children;
            foreach (var fire in fireNode)
            {
                FireInfos.Add(CellFireInfo.FromJSON(fire));
            }
        }

        /// <summary>
        /// A null grid is saved, and set, as 0x0, so the saved width and height are always present.
        /// </summary>
        private SimpleJSON.JSONNode SaveLiquidInfo()
        {
            if (LiquidInfos == null)
            {
                LiquidInfos = new CellLiquidInfo[0, 0];
            }

            var node = new SimpleJSON.JSONObject();
            int maxWidth = LiquidInfos.GetLength(0);
            int maxHeight = LiquidInfos.GetLength(1);
            node["MaxWidth"] = maxWidth;
            node["MaxHeight"] = maxHeight;
            var liquidInfosNode = node["Liquids"].AsArray;

            // Order is x outer, y inner: width 2, height 3 yields
            // (0,0),(0,1),(0,2),(1,0),(1,1),(1,2).
            for (int i = 0; i < maxWidth; i++)
            {
                for (int j = 0; j < maxHeight; j++)
                {
                    liquidInfosNode.Add(LiquidInfos[i, j].SaveToJSON());
                }
            }

            return node;
        }

        /// <summary>
        /// Fills the grid in save order, advancing the column until maxHeight-1 and then moving to
        /// the next row. In a 2x3 grid the fourth entry lands in [1,0]. More than width*height
        /// entries run past the array, and any cells left unfilled keep the array's default value.
        /// </summary>
        private void LoadLiquidInfo(SimpleJSON.JSONNode node)
        {
            int maxWidth = ParseHelper.ParseInt(node["MaxWidth"]);
            int maxHeight = ParseHelper.ParseInt(node["MaxHeight"]);
            LiquidInfos = new CellLiquidInfo[maxWidth, maxHeight];

            var liquidInfoNodes = node["Liquids"].AsArray.Children;
            int rowNum = 0;
            int columnNum = 0;
            foreach (var liquidInfoNode in liquidInfoNodes)
            {
                var liquidInfo = CellLiquidInfo.FromJSON(liquidInfoNode);
                LiquidInfos[rowNum, columnNum] = liquidInfo;

                if (columnNum == maxHeight - 1)
                {
                    columnNum = 0;
                    rowNum++;
                }
                else
                {
                    columnNum++;
                }
            }
        }

        private SimpleJSON.JSONNode SaveTileInfo()
        {
            if (TileInfos == null)
            {
                TileInfos = new CellTileInfo[0, 0];
            }

            var node = new SimpleJSON.JSONObject();
            int maxWidth = TileInfos.GetLength(0);
            int maxHeight = TileInfos.GetLength(1);
            node["MaxWidth"] = maxWidth;
            node["MaxHeight"] = maxHeight;
            var tileInfosNode = node["Tiles"].AsArray;

            for (int i = 0; i < maxWidth; i++)
            {
                for (int j = 0; j < maxHeight; j++)
                {
                    tileInfosNode.Add(TileInfos[i, j].SaveToJSON());
                }
            }

            return node;
        }

        /// <summary>
        /// Uses the same x-major fill as LoadLiquidInfo, so the entry count must match
        /// MaxWidth*MaxHeight.
        /// </summary>
        private void LoadTileInfo(SimpleJSON.JSONNode node)
        {
            int maxWidth = ParseHelper.ParseInt(node["MaxWidth"]);
            int maxHeight = ParseHelper.ParseInt(node["MaxHeight"]);
            TileInfos = new CellTileInfo[maxWidth, maxHeight];

            var tileInfoNodes = node["Tiles"].AsArray.Children;
            int rowNum = 0;
            int columnNum = 0;
            foreach (var tileInfoNode in tileInfoNodes)
            {
                var tileInfo = CellTileInfo.FromJSON(tileInfoNode);
                TileInfos[rowNum, columnNum] = tileInfo;

                if (columnNum == maxHeight - 1)
                {
                    columnNum = 0;
                    rowNum++;
                }
                else
                {
                    columnNum++;
                }
            }
        }
        /// <summary>
        /// Each cell becomes one string through SaveHazardMap, in the same x-major order as the
        /// other grids.
        /// </summary>
        private SimpleJSON.JSONNode SaveHazardInfo()
        {
            if (HazardInfos == null)
            {
                HazardInfos = new bool[0, 0][];
            }

            var node = new SimpleJSON.JSONObject();
            int maxWidth = HazardInfos.GetLength(0);
            int maxHeight = HazardInfos.GetLength(1);
            node["MaxWidth"] = maxWidth;
            node["MaxHeight"] = maxHeight;
            var hazardInfosNode = node["Hazards"].AsArray;

            for (int i = 0; i < maxWidth; i++)
            {
                for (int j = 0; j < maxHeight; j++)
                {
                    hazardInfosNode.Add(SaveHazardMap(HazardInfos[i, j]));
                }
            }

            return node;
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", joined by spaces, so [true, false] becomes "True
        /// False". The buffer is cleared again afterwards so it doesn't keep the strings.
        /// </summary>
        private SimpleJSON.JSONNode SaveHazardMap(bool[] hazardMap)
        {
            _stringCache.Clear();
            foreach (var bHazard in hazardMap)
            {
                _stringCache.Add(bHazard.ToString());
            }
            string line = string.Join(' ', _stringCache);
            _stringCache.Clear();
            return new SimpleJSON.JSONString(line);
        }

        /// <summary>
        /// Fills the grid x-major like the other loaders. Cells with no entry stay null instead of
        /// getting a bool array.
        /// </summary>
        private void LoadHazardInfo(SimpleJSON.JSONNode node)
        {
            int maxWidth = ParseHelper.ParseInt(node["MaxWidth"]);
            int maxHeight = ParseHelper.ParseInt(node["MaxHeight"]);
            HazardInfos = new bool[maxWidth, maxHeight][];

            var hazardInfoNodes = node["Hazards"].AsArray.Children;
            int rowNum = 0;
            int columnNum = 0;
            foreach (var hazardInfoNode in hazardInfoNodes)
            {
                var hazardInfo = LoadHazardMap(hazardInfoNode);
                HazardInfos[rowNum, columnNum] = hazardInfo;

                if (columnNum == maxHeight - 1)
                {
                    columnNum = 0;
                    rowNum++;
                }
                else
                {
                    columnNum++;
                }
            }
        }

        /// <summary>
        /// The array is sized to the current HazardType count and only min(tokens, length) entries
        /// are parsed. A save with fewer hazard types leaves the extra entries false, and extra
        /// tokens are ignored. A missing node or value gives all false.
        /// </summary>
        private bool[] LoadHazardMap(SimpleJSON.JSONNode node)
        {
            var result = new bool[System.Enum.GetValues(typeof(HazardType)).Length];
            if (node == null || node.Value == null)
            {
                return result;
            }

            string[] vars = node.Value.Split(' ');
            for (int i = 0; i < Mathf.Min(vars.Length, result.Length); i++)
            {
                result[i] = ParseHelper.ParseBool(vars[i]);
            }
            return result;
        }
    }
}
