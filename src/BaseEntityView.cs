/*
 * Base for map entity views that receives the injected map renderer and grid, and turns a cell
 * into a world position with a (0, -0.06) offset.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class BaseEntityView : MonoBehaviour
    {
        [Inject]
        protected readonly MapRenderer _mapRenderer;
        
        [Inject]
        protected readonly MapGrid _mapGrid;
        
        public CellPosition pos;

        public virtual Vector3 RefreshPosition(int x, int y)
        {
            return _mapRenderer.ConvertPosToWorld(new CellPosition(x, y), new Vector2(0, -0.06f)); ;
        }
    }
}
