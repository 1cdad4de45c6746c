/*
 * Switches the map obstacle between flat and tilted rendering depending on whether a store's
 * storage is empty. The store comes from the serialized field or the same GameObject. The
 * component re-evaluates on every item added or removed. When the store raises Loaded, it drops
 * its handlers from the old storage, takes the map obstacle's store and subscribes to that storage
 * instead, so later events come from the current one.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class StoreMakeFlatOnEmpty : MapObstacleComponent
    {
        [SerializeField] private Store _store;

        public override bool IsInteractable => false;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            if (_store == null)
            {
                _store = GetComponent<Store>();
                if (_store == null)
                {
                    Debug.LogError("No store for StoreMakeFlatOnEmpty!");
                    // Returning here skips every subscription, so without a store the render mode
                    // is never set by this component.
                    return;
                }
            }

            SubscribeToStorage();
            _store.Loaded += OnStoreLoaded;
            // Sets the mode once at start so it matches the storage contents before any item event
            // fires.
            ChangeRenderMode();
        }

        /// <summary>
        /// Subscription happens only in Initialize and OnStoreLoaded, so after a disable the
        /// storage handlers stay detached unless one of those runs again.
        /// </summary>
        private void OnDisable()
        {
            UnsubscribeToStorage();
            if (_store != null)
                _store.Loaded -= OnStoreLoaded;
        }

        private void SubscribeToStorage()
        {
            _store.storage.OnItemAdded += OnStoreChanged;
            _store.storage.OnItemRemoved += OnStoreChanged;
        }

        private void UnsubscribeToStorage()
        {
            if (_store != null && _store.storage != null)
            {
                _store.storage.OnItemAdded -= OnStoreChanged;
                _store.storage.OnItemRemoved -= OnStoreChanged;
            }
        }

        private void OnStoreChanged(BasePickupItem item)
        {
            ChangeRenderMode();
        }

        private void OnStoreLoaded()
        {
            if (_store != null && _store.storage != null)
                UnsubscribeToStorage();
            // Replaces the serialized or found store with the map obstacle's own store, which
            // later unsubscribes will use.
            _store = _mapObstacle.Store;
            SubscribeToStorage();
            ChangeRenderMode();
        }

        /// <summary>
        /// Empty storage gives Flat, and anything else gives Tilted.
        /// </summary>
        private void ChangeRenderMode()
        {
            if (_store.storage.Empty)
                _mapObstacle.SetRenderMode(MapObstacle.RenderMode.Flat);
            else _mapObstacle.SetRenderMode(MapObstacle.RenderMode.Tilted);
        }
    }
}
