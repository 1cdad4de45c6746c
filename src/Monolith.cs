/*
 * Holds a monolith's broken and spear-spawned state and its sprite. Broke swaps in the broken
 * sprite and sets the saved flag. Initialize and RefreshVisual reapply the visual state id, broken
 * or intact, which TrySetSpriteRenderer maps back to sprites. TeleportPlayer ends the raid toward
 * the location with custom ID stage4.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class Monolith : MapObstacleComponent, IObstacleSpriteState
    {
        private const string BROKEN_ID = "broken";
        private const string INTACT_ID = "intact";
        public event Action<TransitionType, LocationAddress> FinishRaid = (a, b) => { };

        [SerializeField]
        private Sprite _normalSprite;

        [SerializeField]
        private Sprite _brokenSprite;
        
        [Inject]
        private readonly RaidMetadata _raidMetadata;
        
        [Save]
        private bool _broken;

        [Save]
        private bool _spearSpawned;

        public override bool IsInteractable => false;

        public bool Broken => _broken;

        public bool SpearSpawned => _spearSpawned;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            UpdateVisualStateId();
        }

        /// <summary>
        /// Sets the sprite directly as well, so the change shows without waiting for RefreshVisual.
        /// </summary>
        public void Broke()
        {
            _mapObstacle.Renderer.sprite = _brokenSprite;
            _broken = true;
            UpdateVisualStateId();
        }

        public void SpawnSpear()
        {
            _spearSpawned = true;
        }

        public void TeleportPlayer()
        {
            var loc = _raidMetadata.World.GetLocationByCustomID("stage4");
            // Raised with TransitionType.None and index 0 in the address.
            FinishRaid(TransitionType.None, new LocationAddress(loc.UniqueInternalID, 0));
        }

        /// <summary>
        /// The base refresh runs first, so the broken sprite set here overrides whatever the base
        /// chose.
        /// </summary>
        public override void RefreshVisual()
        {
            base.RefreshVisual();
            if (_broken)
            {
                _mapObstacle.Renderer.sprite = _brokenSprite;
            }
            UpdateVisualStateId();
        }

        /// <summary>
        /// Unknown ids return false and leave the renderer untouched.
        /// </summary>
        public bool TrySetSpriteRenderer(string id, SpriteRenderer spriteRenderer)
        {
            switch (id)
            {
                case BROKEN_ID:
                    spriteRenderer.sprite = _brokenSprite;
                    return true;
                case INTACT_ID:
                    spriteRenderer.sprite = _normalSprite;
                    return true;
                default:
                    return false;
            }
        }

        private void UpdateVisualStateId()
        {
            if (_broken)
            {
                _mapObstacle.CurrentVisualStateId = BROKEN_ID;
                return;
            }

            _mapObstacle.CurrentVisualStateId = INTACT_ID;
        }
    }
}
