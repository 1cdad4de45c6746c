/*
 * Map entity for a portal that takes no action of its own and is drawn through a pooled view from
 * the entity factory. The view is placed on the entity's cell at creation or after load, and is
 * handed back to the factory when resources are freed.
 */
using UnityEngine;

namespace MELLAFEN 
{
    public class BramfaturaPortal : BaseEntity
    {
        private BramfaturaPortalView _entityView;

        /// <summary>
        /// This constructor does not place the view; OnAfterLoad later copies Position into it.
        /// </summary>
        public BramfaturaPortal()
        {
            _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreatePortalView();
        }
        
        public BramfaturaPortal( CellPosition position )
        {
            Position = position;
            _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreatePortalView();
            _entityView.pos = position;
            _entityView.transform.position = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
            _entityView.StartCoroutine(_entityView.SpawnAnimation());
        }

        public override void OnAfterLoad()
        {
            base.OnAfterLoad( );
            _entityView.pos = Position;
            _entityView.transform.position = _entityView.RefreshPosition(_entityView.pos.X, _entityView.pos.Y);
        }

        public override void ProcessActionPoint()
        {
            // Clearing IsProcessing at once ends the portal's turn with no action.
            IsProcessing = false;
        }

        public override void FreeResources()
        {
            base.FreeResources( );

            if ( SingletonMonoBehaviour<MapEntityFactory>.Instance != null && _entityView != null)
                SingletonMonoBehaviour<MapEntityFactory>.Instance.ReturnItem( _entityView );
        }

        public override void UpdateVisibility()
        {
            _entityView.UpdateVisibility( Position );
        }
    }
}
