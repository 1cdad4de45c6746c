/*
 * Implements a storage obstacle that waits for one required item. While unloaded, interaction
 * opens the inventory screen configured for this obstacle. Adding an item with the required id
 * sets the saved loaded flag, which makes the obstacle non-interactable and swaps the animation to
 * the after-load sprites. The visual state id ("preload" or "load") is what TrySetSpriteRenderer
 * resolves back into a sprite. An optional StopAnimationOnDamaged can halt the animation. Event
 * handlers are attached on Initialize, attached again after load and detached in OnDestroy.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class QuestInteractiveStorage : MapObstacleComponent, IAfterLoad, IObstacleSpriteState
    {
        [SerializeField] 
        private string _requiredItemId;
        
        [SerializeField] 
        private FrameAnimator _frameAnimator;

        [SerializeField] 
        private StopAnimationOnDamaged _animationStopper;

        [SerializeField] 
        private Sprite[] _preLoadSprites;
        
        [SerializeField] 
        private Sprite[] _afterLoadSprites;
        
        [Save] 
        private ItemStorage _storage;

        [Save] 
        private bool _isLoaded;

        private readonly string _preLoadSpriteId = "preload";
        private readonly string _afterLoadSpriteId = "load";

        public override bool IsInteractable => !_isLoaded;
        
        public ItemStorage Storage => _storage;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            // A fresh storage is created on each Initialize; it is saved, so a load may replace
            // it, which is why OnAfterLoad rewires the handler.
            _storage = new ItemStorage(ItemStorageSource.Object, 1, 1);
            _storage.OnItemAdded += VerifyItemOnAdded;

            // The stopper is optional, and without it the animation always plays.
            if (_animationStopper != null)
            {
                _animationStopper.OnAnimateChanged += AnimateChanged;
            }

            RefreshVisual();
        }
        
        public override void RefreshVisual()
        {
            _frameAnimator.SetSprites(_isLoaded ? _afterLoadSprites : _preLoadSprites);
            
            if (_animationStopper == null)
            {
                _frameAnimator.Play();
                // The state id is only updated while animating; when the stopper halts animation,
                // the previous id stays.
                _mapObstacle.CurrentVisualStateId = _isLoaded ? _afterLoadSpriteId : _preLoadSpriteId;
            }
            else if (_animationStopper.Animate)
            {
                _frameAnimator.Play();
                _mapObstacle.CurrentVisualStateId = _isLoaded ? _afterLoadSpriteId : _preLoadSpriteId;
            }
            else
            {
                _frameAnimator.Stop();
            }
        }
        
        public override void DoInteraction()
        {
            // Once loaded, interaction does nothing.
            if (_isLoaded)
            {
                return;
            }
            UI.Chain<InventoryScreen>()
                .Show()
                .Invoke(v => v.ConfigureTabs(_mapObstacle))
                .SetBackOnBackgroundClick();
        }

        public void OnAfterLoad()
        {
            // Removing before adding keeps each handler attached once, even if it was already
            // subscribed.
            if (_storage != null)
            {
                _storage.OnItemAdded -= VerifyItemOnAdded;
                _storage.OnItemAdded += VerifyItemOnAdded;
            }

            if (_animationStopper != null)
            {
                _animationStopper.OnAnimateChanged -= AnimateChanged;
                _animationStopper.OnAnimateChanged += AnimateChanged;
            }

            RefreshVisual();
        }
        
        private void VerifyItemOnAdded(BasePickupItem item)
        {
            // Items with any other id do not load the obstacle.
            if (item.Id != _requiredItemId)
            {
                return;
            }
            // Nothing shown clears this flag, so loading is one-way.
            _isLoaded = true;
            RefreshVisual();
        }

        private void AnimateChanged()
        {
            RefreshVisual();
        }
        
        /// <summary>
        /// Detaches both handlers so the storage and stopper do not keep calling a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            if (_storage != null)
            {
                _storage.OnItemAdded -= VerifyItemOnAdded;
            }

            if (_animationStopper != null)
            {
                _animationStopper.OnAnimateChanged -= AnimateChanged;
            }
        }

        /// <summary>
        /// Maps a saved state id back to the first frame of the matching sprite array; unknown ids
        /// return false and leave the renderer unchanged.
        /// </summary>
        public bool TrySetSpriteRenderer(string id, SpriteRenderer spriteRenderer)
        {
            if (id == _preLoadSpriteId)
            {
                spriteRenderer.sprite = _preLoadSprites[0];
                return true;
            }
            
            if (id == _afterLoadSpriteId)
            {
                spriteRenderer.sprite = _afterLoadSprites[0];
                return true;
            }

            return false;
        }
    }
}
