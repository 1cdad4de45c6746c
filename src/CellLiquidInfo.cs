/*
 * Liquid state of one map cell, a liquid type plus a decal tile id, copied from a MapCell and
 * saved as a "type id" string such as "Red 12".
 */
using System;
using SimpleJSON;

namespace MELLAFEN
{
    public struct CellLiquidInfo
    {
        public LiquidType LiquidType;
        public byte LiquidDecalsTileId;
        
        /// <summary>
        /// Empty pairs type Red with tile id 255, the largest byte value.
        /// </summary>
        public static CellLiquidInfo Empty()
        {
            return new CellLiquidInfo()
            {
                LiquidType = LiquidType.Red,
                LiquidDecalsTileId = 255
            };
        }
        
        public static CellLiquidInfo FromCell(MapCell cell)
        {
            return new CellLiquidInfo()
            {
                LiquidType = cell.LiquidType,
                LiquidDecalsTileId = cell.LiquidDecalsTileId
            };
        }

        public JSONNode SaveToJSON()
        {
            return new JSONString($"{LiquidType} {LiquidDecalsTileId}");
        }

        public static CellLiquidInfo FromJSON(JSONNode node)
        {
            // Expects the two tokens SaveToJSON writes, in that order; the first must name a
            // LiquidType value.
            string[] array = node.Value.Split(' ');
            int currentPos = 0;
            return new CellLiquidInfo()
            {
                LiquidType = Enum.Parse<LiquidType>(array[currentPos++]),
                LiquidDecalsTileId = ParseHelper.ParseByte(array[currentPos++])
            };
        }
    }
}
