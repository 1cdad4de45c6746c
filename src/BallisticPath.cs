/*
 * Holds a projectile's route as an ordered list of grid cells, where RicochetIndexes are positions
 * in Path at which the route bounces, plus an interruption flag and cell. The trimming methods
 * build new instances from the current lists and leave this one unchanged. CutWalls edits Path and
 * RicochetIndexes in place. RicochetIndexes refer to entries of Path, so anything that shortens
 * Path must also drop or keep those indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class BallisticPath : ICloneable
    {
        public List<CellPosition> Path = new List<CellPosition>();
        public List<int> RicochetIndexes = new List<int>();
        public bool Interrupted;
        public CellPosition InterruptedPos;

        public void Clear()
        {
            Path.Clear();
            RicochetIndexes.Clear();
            Interrupted = false;
            InterruptedPos = CellPosition.Zero;
        }

        /// <summary>
        /// Keeps cells until the first one farther than maxDistance from Path[0]. Once a ricochet
        /// index is reached, every later cell is kept whatever its distance. Example: with five
        /// cells, Path[3] out of range and no ricochet before it, the result is cells 0–2; with a
        /// ricochet at index 2 it is cells 0–4. Path[0] is read before any check, so an empty Path
        /// throws.
        /// </summary>
        public BallisticPath GetStoppedAtDistanceWithoutRicochet(float maxDistance)
        {
            var subPath = new List<CellPosition>();
            subPath.Add(Path[0]);
            var fromRicochet = false;
            for (var i = 1; i < Path.Count; i++)
            {
                // Index 0 is never tested here, because the loop starts at 1.
                if (RicochetIndexes.Contains(i))
                {
                    fromRicochet = true;
                }

                if (fromRicochet)
                {
                    subPath.Add(Path[i]);
                    continue;
                }

                var dist = CellPosition.Distance(Path[0], Path[i]);
                if (dist > maxDistance)
                {
                    break;
                }

                subPath.Add(Path[i]);
            }

            var subRicoIndexes = new List<int>();
            // Ricochet indexes are copied in full only when a ricochet was reached; otherwise the
            // result carries none.
            if (fromRicochet)
            {
                subRicoIndexes = new List<int>(RicochetIndexes);
            }

            return new BallisticPath()
            {
                Path = subPath,
                RicochetIndexes = subRicoIndexes,
                Interrupted = Interrupted,
                InterruptedPos = InterruptedPos,
            };
        }

        /// <summary>
        /// Keeps cells up to and including the first one equal to cellPosition, compared as
        /// Vector2. After a ricochet index, all remaining cells are kept and a match no longer
        /// stops the loop. If the cell is never found, the whole path comes back.
        /// </summary>
        public BallisticPath GetStoppedAtCellWithoutRicochet(CellPosition cellPosition)
        {
            var subPath = new List<CellPosition>();
            var fromRicochet = false;
            for (var i = 0; i < Path.Count; i++)
            {
                var cell = Path[i];
                
                if (RicochetIndexes.Contains(i))
                {
                    fromRicochet = true;
                }

                if (fromRicochet)
                {
                    subPath.Add(cell);
                    continue;
                }

                subPath.Add(cell);

                if (cell.ToVector2() == cellPosition.ToVector2())
                {
                    break;
                }
            }

            var subRicoIndexes = new List<int>();
            if (fromRicochet)
            {
                subRicoIndexes = new List<int>(RicochetIndexes);
            }

            return new BallisticPath()
            {
                Path = subPath,
                RicochetIndexes = subRicoIndexes, 
                Interrupted = Interrupted,
                InterruptedPos = InterruptedPos,
            };
        }

        /// <summary>
        /// Takes the first min(range, Path.Count) cells and only the ricochet indexes inside them.
        /// A range of 0 or less gives an empty path.
        /// </summary>
        public BallisticPath GetWithRange(int range)
        {
            var subPath = new List<CellPosition>();
            var subRicoIndexes = new List<int>();
            for (var i = 0; i < Mathf.Min(range, Path.Count); i++)
            {
                subPath.Add(Path[i]);

                if (RicochetIndexes.Contains(i))
                {
                    subRicoIndexes.Add(i);
                }
            }

            return new BallisticPath()
            {
                Path = subPath,
                RicochetIndexes = subRicoIndexes,
                Interrupted = Interrupted,
                InterruptedPos = InterruptedPos 
            };
        }

        /// <summary>
        /// Pops trailing wall cells one at a time until the last cell is not a wall or Path is
        /// empty. Each pop removes every ricochet index equal to the popped position, so no index
        /// points past the end.
        /// </summary>
        public void CutWalls(MapGrid mapGrid)
        {
            while (Path.Count > 0 && mapGrid.IsWall(mapGrid.GetCell(Path.Last())))
            {
                var index = Path.Count - 1;
                Path.RemoveAt(Path.Count - 1);
                // Walks backwards so RemoveAt does not shift entries that are still to be checked.
                for (var i = RicochetIndexes.Count - 1; i >= 0; i--)
                {
                    if (RicochetIndexes[i] == index)
                    {
                        RicochetIndexes.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// The lists are new, so adding or removing entries on the clone leaves this instance's
        /// lists unchanged.
        /// </summary>
        public object Clone()
        {
            return new BallisticPath()
            {
                Path = new List<CellPosition>(Path),
                RicochetIndexes = new List<int>(RicochetIndexes),
                Interrupted = Interrupted,
                InterruptedPos = InterruptedPos,
            };
        }
    }
}
