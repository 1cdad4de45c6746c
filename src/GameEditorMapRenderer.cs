/*
 * Extends the shared map renderer for the editor with a system tile layer that marks level entries
 * and exits, and lets the editor pick obstacles under the mouse. On each tile refresh the layer is
 * cleared, and every entry and exit in the injected map metadata is redrawn as a spawn or exit
 * tile chosen by its index. Layer clearing, resizing and refreshing also cover this layer. The
 * debug draw methods only set tiles, and the tiles appear once the layer is refreshed.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
    [RequireComponent(typeof(Grid))]
    public sealed class GameEditorMapRenderer : MapRenderer, ISysTilesDrawer
    {
        [SerializeField] private SysTileset _sysTileset;
        [SerializeField] private Tilemap _sysLayer;
        /// <summary>
        /// Can be null; RefreshMapTilesInRect then refreshes only the base tiles, and
        /// RefreshDebugLayer does nothing, so the system layer stays as it was.
        /// </summary>
        [Inject(false)] private readonly MapMetadata _mapMetadata;
        
        protected override bool _useVisibilities => false;

        public override void RefreshMapTilesInRect(int startX, int startY, int endX, int endY)
        {
            base.RefreshMapTilesInRect(startX, startY, endX, endY);
            if (_mapMetadata == null)
            {
                return;
            }
            // The base refresh covers only the given rect, but the system layer is cleared and
            // redrawn in full, because entries and exits are read from the metadata lists rather
            // than looked up by position.
            _sysLayer.ClearAllTiles();
            foreach (var entry in _mapMetadata.LevelEntries)
            {
                _sysLayer.SetTile(
                    new Vector3Int(entry.Position.X, entry.Position.Y, 0),
                    _sysTileset.GetTile(_sysTileset.GetSpawnTileIndex(entry.Index))
                    );
            }
            foreach (var exit in _mapMetadata.LevelExits)
            {
                _sysLayer.SetTile(
                    new Vector3Int(exit.Position.X, exit.Position.Y, 0),
                    _sysTileset.GetTile(_sysTileset.GetExitTileIndex(exit.Index))
                );
            }
            _sysLayer.RefreshAllTiles();
        }

        public System.Collections.Generic.List<ObstacleEditorView> RaycastObstacles()
        {
            // A zero direction makes the cast return every collider that overlaps the mouse's
            // world point. The obstacle is looked up on the collider's grandparent, so colliders
            // with fewer than two ancestors are skipped, and a grandparent without the component
            // adds a null entry.
            var hits = Physics2D.RaycastAll(Camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            var result = new System.Collections.Generic.List<ObstacleEditorView>();
            foreach (var hit in hits)
            {
                if (hit.collider == null)
                {
                    continue;
                }
                if(hit.collider.transform.parent != null && hit.collider.transform.parent.transform.parent != null)
                {
                    result.Add(hit.collider.transform.parent.transform.parent.GetComponent<ObstacleEditorView>());
                }
            }
            return result;
        }
        public void RefreshDebugLayer()
        {
            if (_mapMetadata == null)
            {
                return;
            }
            _sysLayer.ClearAllTiles();
            foreach (var entry in _mapMetadata.LevelEntries)
            {
                _sysLayer.SetTile(
                    new Vector3Int(entry.Position.X, entry.Position.Y, 0),
                    _sysTileset.GetTile(_sysTileset.GetSpawnTileIndex(entry.Index))
                );
            }
            foreach (var exit in _mapMetadata.LevelExits)
            {
                _sysLayer.SetTile(
                    new Vector3Int(exit.Position.X, exit.Position.Y, 0),
                    _sysTileset.GetTile(_sysTileset.GetExitTileIndex(exit.Index))
                );
            }
            _sysLayer.RefreshAllTiles();
        }
        protected override void ClearAndResizeLayers()
        {
            base.ClearAndResizeLayers();
            _sysLayer.ClearAllTiles();
            // Matches the system layer to the grid's largest extents, so any cell index used for
            // entries and exits falls inside it.
            _sysLayer.size = new Vector3Int(_mapGrid.MaxWidth, _mapGrid.MaxHeight, 0);
        }

        protected override void RefreshAllLayers()
        {
            base.RefreshAllLayers();
            _sysLayer.RefreshAllTiles();
        }

        /// <summary>
        /// Only sets the tile; RedrawDebugLayer or a later full refresh makes the change visible.
        /// </summary>
        public void DrawDebugTile(int x, int y, TileBase tile)
        {
            _sysLayer.SetTile(new Vector3Int(x, y, 0), tile);
        }

        public void DrawDebugTile(int x, int y, short sysTileId)
        {
            _sysLayer.SetTile(new Vector3Int(x, y, 0), _sysTileset.GetTile(sysTileId));
        }

        public void RedrawDebugLayer()
        {
            _sysLayer.RefreshAllTiles();
        }

        public void ClearDebugLayer()
        {
            _sysLayer.ClearAllTiles();
        }
    }
}
