/*
 * Mirrors toxic puddles and fires into each MapCell's hazard flags and refreshes hazard
 * visibility. Initialize subscribes to both controllers' per-cell events and then rebuilds the
 * whole map once, after which changes are applied cell by cell.
 */
using System.Linq;

namespace MELLAFEN
{
    [RegisterInState]
    public class HazardController
    {
        [Inject(false)]
        private readonly ToxicController _toxicController;

        [Inject(false)]
        private readonly FireController _fireController;

        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly Visibilities _visibilities;
        public void Initialize()
        {
            _toxicController.PuddlesUpdated += OnPuddlesUpdated;
            _fireController.CellChanged += OnFireUpdated;
            UpdateAllHazards();
        }

        /// <summary>
        /// Toxic flags are set or cleared per cell, while fire flags are cleared everywhere first
        /// and then set from the fire list. The cells are used without a null check, and the loops
        /// stop below MaxWidth and MaxHeight.
        /// </summary>
        public void UpdateAllHazards()
        {
            var mapWidth = _mapGrid.MaxWidth;
            var mapHeight = _mapGrid.MaxHeight;
            var toxicPuddles = _toxicController.ToxicPuddles;
            var fires = _fireController.FireInCells;

            for (var x = 0; x < mapWidth; x++)
            {
                for (var y = 0; y < mapHeight; y++)
                {
                    var pos = new CellPosition(x, y);
                    var cell = _mapGrid.GetCell(pos, false);
                    if (toxicPuddles.ContainsKey(pos))
                    {
                        cell.AddHazard(HazardType.Toxic);
                    }
                    else
                    {
                        cell.RemoveHazard(HazardType.Toxic);
                    }
                    
                    cell.RemoveHazard(HazardType.Fire);
                }
            }

            foreach (var fireInCell in fires)
            {
                var cell = _mapGrid.GetCell(fireInCell.pos, false);
                cell.AddHazard(HazardType.Fire);
            }

            VisibilitySystem.UpdateHazardVisibilityInRect(0, 0, _mapGrid.MaxWidth, _mapGrid.MaxHeight, _mapGrid, _visibilities);
        }

        private void OnPuddlesUpdated(CellPosition cellPosition)
        {
            var cell = _mapGrid.GetCell(cellPosition);
            if (cell == null) return;
            if (_toxicController.ToxicPuddles.ContainsKey(cellPosition))
            {
                cell.AddHazard(HazardType.Toxic);
            }
            else
            {
                cell.RemoveHazard(HazardType.Toxic);
            }
            VisibilitySystem.UpdateHazardVisibility(cellPosition.X, cellPosition.Y, _mapGrid, _visibilities);
        }
        
        private void OnFireUpdated(CellPosition cellPosition)
        {
            var cell = _mapGrid.GetCell(cellPosition);
            if (cell == null) return;
            // A linear scan of the fire list, run once per event.
            if (_fireController.FireInCells.Any(fire => fire.pos.Equals(cellPosition)))
            {
                cell.AddHazard(HazardType.Fire);
            }
            else
            {
                cell.RemoveHazard(HazardType.Fire);
            }
            VisibilitySystem.UpdateHazardVisibility(cellPosition.X, cellPosition.Y, _mapGrid, _visibilities);
        }
    }
}
