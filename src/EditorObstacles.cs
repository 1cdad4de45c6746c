/*
 * Tracks the obstacle views placed in the editor. It finds a view by unique id, destroys and
 * unlists a view, and collects the distinct cells that all the views occupy.
 */
using System.Collections.Generic;

#nullable enable

namespace MELLAFEN
{
    [RegisterInState]
    public class EditorObstacles
    {
        public readonly List<ObstacleEditorView> Obstacles = new List<ObstacleEditorView>();
        

        /// <summary>
        /// Linear search that returns the first view with this unique id, or null if none matches.
        /// </summary>
        public ObstacleEditorView? Get(int uniqueId)
        {
            for (int i = 0; i < Obstacles.Count; i++)
            {
                if (Obstacles[i].UniqueId == uniqueId)
                {
                    return Obstacles[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Unity runs Destroy later in the frame, so removing the view from the list at once keeps
        /// Get from returning it meanwhile.
        /// </summary>
        public void Remove(ObstacleEditorView mapObstacle)
        {
            SingletonMonoBehaviour<EditorViewsFactory>.Instance.Kill(mapObstacle);
            Obstacles.Remove(mapObstacle);
        }
        
        public List<CellPosition> GetAllObstaclesOccupiedCells()
        {
            var occupiedCells = new List<CellPosition>();
            var cells = new List<CellPosition>(10);
            
            foreach (var o in Obstacles)
            {
                // Whether the obstacle has a Door component is passed as a flag to the cell
                // calculation.
                o.CalculateAllCellsObjectOccupies(cells, o.MapObstacle.HasComponent<Door>());
                
                foreach (var cell in cells)
                {
                    bool cellExists = false;
                    // Matches by X and Y, so a cell shared by two obstacles is added once; the
                    // check scans the whole result list for each cell.
                    for (int i = 0; i < occupiedCells.Count; i++)
                    {
                        if (occupiedCells[i].X == cell.X && occupiedCells[i].Y == cell.Y)
                        {
                            cellExists = true;
                            break;
                        }
                    }
                    
                    if (!cellExists)
                    {
                        occupiedCells.Add(cell);
                    }
                }
            }
            return occupiedCells;
        }
    }
}
