using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class ObstacleEditorView : MonoBehaviour
    {
        [Inject] private readonly MapRenderer _mapRenderer;
        
        private int _uniqueId;
        private MapObstacle _mapObstacle;
        public CellPosition pos;

        /// <summary>
        /// The setter also copies the id to the cloned obstacle if one exists. Initialize copies
        /// _uniqueId onto the clone as well, so an id set before Initialize still reaches the
        /// clone.
        /// </summary>
        public int UniqueId
        {
            get { return _uniqueId; }
            set
            {
                _uniqueId = value;
                if (_mapObstacle != null)
                {
                    _mapObstacle.UniqueId = _uniqueId;
                }
            }
        }

        public string ObjName { get; private set; }
        public MapObstacle MapObstacle => _mapObstacle;

        /// <summary>
        /// ObjName is read from the source prefab rather than the clone. The clone's collider is
        /// switched on and its highlight is cleared before the view is moved to its cell.
        /// </summary>
        public void Initialize(MapObstacle mapObstacle, CellPosition pos, CellPosition offset)
        {
            this.pos = pos;
            var obstacle = Instantiate(mapObstacle);
            obstacle.transform.SetParent(transform, false);
            obstacle.transform.localPosition = Vector3.zero;
            ObjName = mapObstacle.ObjName;
            _mapObstacle = obstacle;
            _mapObstacle.UniqueId = _uniqueId;
            _mapObstacle.boxCollider.enabled = true;
            _mapObstacle.InitializeForGameEditor(this.pos, offset);
            _mapObstacle.Highlight(false, false);
            InitializePosition(this.pos, offset);
        }

        /// <summary>
        /// Places the view in world space from the cell and offset, then records the same cell and
        /// offset on the clone. It throws if called before Initialize.
        /// </summary>
        public void InitializePosition(CellPosition pos, CellPosition offset)
        {
            transform.position = _mapRenderer.ConvertPosAndOffsetToWorld(pos, offset);
            this.pos = pos;
            _mapObstacle.pos = pos;
            _mapObstacle.Offset = offset;
        }

        /// <summary>
        /// Adds the occupied cells to the caller's list by forwarding to the clone. The flag is
        /// passed through unchanged.
        /// </summary>
        public void CalculateAllCellsObjectOccupies(List<CellPosition> result, bool ignoreNoOccupyComp = false)
        {
            _mapObstacle.CalculateAllCellsObjectOccupies(result, ignoreNoOccupyComp);
        }

        /// <summary>
        /// Only obstacles with a FenceObstacle component are refreshed; any other obstacle does
        /// nothing here.
        /// </summary>
        public void RefreshVisual()
        {
            var fence = _mapObstacle.gameObject.GetComponent<FenceObstacle>();
            if (fence != null)
            {
                fence.RefreshVisual();
            }
        }

        public void Highlight(bool val, bool isDestroyable)
        {
            _mapObstacle.Highlight(val, isDestroyable);
        }
    }
}
