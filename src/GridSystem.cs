/*
 * Grid geometry helpers: a fixed sign table, plus routines that list the cells of a filled circle
 * and strip an inner disc from such a list to leave a ring.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class GridSystem
    {
        /// <summary>
        /// Four rows of eight entries, each -1, 0 or 1; nothing in this class reads it.
        /// </summary>
        public static readonly int[,] MatrixMult = {
            {1, 0, 0, -1, -1, 0, 0, 1},
            {0, 1, -1, 0, 0, -1, 1, 0},
            {0, 1, 1, 0, 0, -1, -1, 0},
            {1, 0, 0, 1, -1, 0, 0, -1}
        };
        
        /// <summary>
        /// Scans the square around center and keeps the cells within Euclidean radius, inclusive.
        /// Radius 1 gives the centre and its four orthogonal neighbours, radius 0 gives only the
        /// centre, and a negative radius gives an empty list.
        /// </summary>
        public static List<CellPosition> GetCircleCellPositions(CellPosition center, int radius)
        {
            var cells = new List<CellPosition>();

            var xc = center.X;
            var yc = center.Y;
            
            for (var x = xc - radius; x <= xc + radius; x++)
            {
                for (var y = yc - radius; y <= yc + radius; y++)
                {
                    if (Mathf.Sqrt((x - xc) * (x - xc) + (y - yc) * (y - yc)) <= radius)
                    {
                        cells.Add(new CellPosition(x, y));
                    }
                }
            }

            return cells;
        }
        
        public static void RemovePointsWithinInnerRadius(List<CellPosition> cellPositions, CellPosition center, int innerRadius)
        {
            // Cells at exactly innerRadius are removed too, so radius 3 minus inner radius 1 keeps
            // the cells farther than 1 and up to 3 from the centre.
            cellPositions.RemoveAll(p => Mathf.Sqrt((p.X - center.X)*(p.X - center.X) + (p.Y - center.Y)*(p.Y - center.Y)) <= innerRadius);
        }
    }
}
