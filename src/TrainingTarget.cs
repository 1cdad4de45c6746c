using System;
using UnityEngine;

#pragma warning disable 109
namespace MELLAFEN
{
    /// <summary>
    /// Picks a sprite from health thresholds; _states is expected in ascending maxHealth order.
    /// </summary>
    public class TrainingTarget : MapObstacleComponent
    {
        [SerializeField] private ObstacleHealth _obstacleHealth;

        [SerializeField]
        private StateByHealth[] _states;

        public override bool IsInteractable => false;

        [Inject(allowNull: true)] private readonly MapObstacles _mapObstacles;

        [Serializable]
        public struct StateByHealth
        {
            public float maxHealth;
            public Sprite sprite;
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            RefreshVisual();
        }

        public override void RefreshVisual()
        {
            if (_states.Length == 1)
            {
                SetSprite(_states[0].sprite);
                return;
            }

            var health = _obstacleHealth.HealthNormalized;
            // Scans from the lowest threshold up and takes the first state whose maxHealth is
            // not below the current health, or the last state at the end. With thresholds 0.3, 0.6 and
            // 1.0 and health 0.5, that is state 1.
            for (var i = 0; i < _states.Length; i++)
            {
                if (!(_states[i].maxHealth < health) || i == _states.Length - 1)
                {
                    SetSprite(_states[i].sprite);
                    break;
                }
            }
        }

        private void SetSprite(Sprite sprite)
        {
            _mapObstacle.Renderer.sprite = sprite;
            _mapObstacle.DefaultSprite = sprite;
        }
    }
}
