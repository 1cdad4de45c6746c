/*
 * Acts as a usable button obstacle that raises OnUsed on interaction. It stops being interactable
 * once a linked StopAnimationOnDamaged reports that it no longer animates.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class ObstacleButton : MapObstacleComponent
    {
        [SerializeField]
        private StopAnimationOnDamaged _stopAnimationOnDamaged;

        /// <summary>
        /// With no stopper assigned, the button is always interactable.
        /// </summary>
        public override bool IsInteractable => _stopAnimationOnDamaged == null || _stopAnimationOnDamaged.Animate;

        /// <summary>
        /// The empty default handler lets OnUsed be raised with no subscribers.
        /// </summary>
        public event Action OnUsed = delegate { };

        private static int _counter;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
        }

        public override void RefreshVisual()
        {
            _mapObstacle.Renderer.sprite = _mapObstacle.DefaultSprite;
            // The collider follows the map obstacle's Interactable flag.
            _mapObstacle.BoxCollider.enabled = _mapObstacle.Interactable;
        }

        public override void DoInteraction()
        {
            if (!IsInteractable)
            {
                return;
            }
            OnUsed();
        }
    }
}
