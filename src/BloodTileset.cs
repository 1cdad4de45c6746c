/*
 * Extends BaseTileset with lookup tables for a liquid tileset. Parallel arrays map trail
 * directions to tile indexes, a volume table maps tile indexes to liquid levels, and floor drop
 * tiles are picked by level. Levels run from 0 to MaxLiquidLevel, with 255 as the no-tile result
 * for level 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
    public class BloodTileset : BaseTileset
    {
        public bool IsMultiply = true;
        
        public static readonly byte[] WallDrops =
        {
            12, 13, 14,
            16, 17, 18,
            20, 21
        };

        /// <summary>
        /// Indexed by level minus one in GetBloodDrop. Its entries match the first four of Volume,
        /// so a drop chosen for a level maps back to that same level in GetVolumeByTile.
        /// </summary>
        public static readonly byte[] FloorDrops =
        {
            19, 15, 11, 
            3
        };

        /// <summary>
        /// Position plus one is the liquid level: tile 11 at position 2 means level 3, and tile 5
        /// means level 5.
        /// </summary>
        public static readonly byte[] Volume =
            {19, 15, 11, 3, 5};

        /// <summary>
        /// Parallel to TrailDirections: entry i is the tile for direction i, so both arrays must
        /// keep the same order and length.
        /// </summary>
        public static readonly byte[] Trails =
        {
            1, 9, // up, down
            4, 6, // left, right
            0, 2, 8, 10 // left-up, right-up, left-down, right-down
        };

        public static readonly Direction[] TrailDirections =
        {
            Direction.Up, Direction.Down,
            Direction.Left, Direction.Right,
            Direction.LeftUp, Direction.RightUp, Direction.LeftDown, Direction.RightDown
        };

        public const byte LiquidSoundStartLevel = 3;
        public const byte MaxLiquidLevel = 5;
        public const byte LiquidTrailLevel = 2;
        public const byte EmptyCorpse = 5;
        
        public Sprite[] Corpses;
        public LiquidType Color;

        public Sprite GetRandomCorpse()
        {
            return Corpses[UnityEngine.Random.Range(0, Corpses.Length)];
        }

        /// <summary>
        /// Appends every tile index except the last two, without clearing the list first. With two
        /// or fewer tiles nothing is added.
        /// </summary>
        public override void GetTileIndexesForBrush(List<int> tileIndexes)
        {
            for (int i = 0; i < Tiles.Length; i++)
            {
                if (i >= Tiles.Length - 2)
                {
                    break;
                }
                
                tileIndexes.Add(i);
            }
        }

        /// <summary>
        /// Linear search of TrailDirections; for example, Direction.Left sits at position 2 and
        /// gives tile 4. A direction missing from the table throws.
        /// </summary>
        public byte GetTrail(Direction dir)
        {
            for (int i = 0; i < Trails.Length; i++)
            {
                if (TrailDirections[i] == dir)
                {
                    return Trails[i];
                }
            }

            throw new NotImplementedException("No blood trail for direction " + dir);
        }

        /// <summary>
        /// Volume tiles are checked first, then any trail tile reports LiquidTrailLevel; every
        /// other index gives 0.
        /// </summary>
        public int GetVolumeByTile(byte tileIndex)
        {
            for (int i = 0; i < Volume.Length; i++)
            {
                if (Volume[i] == tileIndex)
                {
                    return i + 1;
                }
            }
            
            for(int i = 0; i < Trails.Length; i++)
            {
                if (Trails[i] == tileIndex)
                {
                    return LiquidTrailLevel;
                }
            }

            return 0;
        }

        /// <summary>
        /// Level 0 gives the 255 no-tile marker, levels 1 to 4 index FloorDrops (level 2 gives 15),
        /// and level 5 or a negative level throws.
        /// </summary>
        public byte GetBloodDrop(int bloodLevel)
        {
            if (bloodLevel == 0)
            {
                return 255;
            }
            
            if (bloodLevel > 0 && bloodLevel < MaxLiquidLevel)
            {
                return FloorDrops[bloodLevel - 1];
            }

            throw new NotImplementedException("No blood drop for level " + bloodLevel);
        }
        
        /// <summary>
        /// Drops one level with a floor of 0. The subtraction is done in int, so 0 becomes -1 and
        /// clamps to 0, and inputs above 6 clamp down to 5.
        /// </summary>
        public byte GetNearBloodLevel(byte bloodLevel)
        {
            return (byte) Mathf.Clamp(bloodLevel - 1, 0, MaxLiquidLevel);
        }
    }
}
