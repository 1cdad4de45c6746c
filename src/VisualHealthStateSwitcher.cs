/*
 * Chooses a sprite from health thresholds and writes it as the obstacle's renderer sprite, default
 * sprite and visual state id. Health changes schedule the refresh through a coroutine, and
 * destruction cancels any pending ones. TrySetSpriteRenderer turns a stored state id back into a
 * sprite. GetCurrentIndex and GetLastIndex expose the threshold index to components such as
 * Window.
 */
using System;
using System.Collections;
using UnityEngine;

#pragma warning disable 109
namespace MELLAFEN
{
    /// <summary>
    /// Change visual of obstacle depending on current health value. If obstacle passes through the health border
    /// it changes visual after the given delay. 
    /// </summary>
    public class VisualHealthStateSwitcher : MapObstacleComponent, IObstacleSpriteState
    {
        [System.Serializable]
        public struct StateByHealth
        {
            public float maxHealth;
            public Sprite sprite;

            /// <summary>
            /// Builds the id from the threshold, so a maxHealth of 0.5 gives
            /// "visualHealthState_0.5". Two states with the same threshold share one id.
            /// </summary>
            public string StateId => $"visualHealthState_{maxHealth}";
        }

        [SerializeField]
        private StateByHealth[] _states;

        private ObstacleHealth _obstacleHealth;
        private Sprite _fallbackSprite;

        public override bool IsInteractable => false;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _obstacleHealth = GetComponent<ObstacleHealth>();
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            StartCoroutine(RefreshVisualAfterDelay(delay));
        }

        private IEnumerator RefreshVisualAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            RefreshVisual();
        }
        
        public void SetFallbackSprite(Sprite sprite)
        {
            _fallbackSprite = sprite;
        }

        public override void OnMapObstacleDestroyed()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Scans from the last index down and returns the first state whose maxHealth is at or
        /// above health. With thresholds listed as 1.0, 0.6, 0.3 and health 0.5, index 2 is skipped
        /// and index 1 is returned. If no state qualifies, the i == 0 check returns 0, as does an
        /// empty array.
        /// </summary>
        public int GetCurrentIndex()
        {
            if (_states.Length == 1)
                return 0;

            var health = _obstacleHealth.HealthNormalized;
            for (var i = _states.Length - 1; i >= 0; i--)
            {
                if (!(_states[i].maxHealth < health) || i == 0)
                {
                    return i;
                }
            }

            return 0;
        }

        public int GetLastIndex()
        {
            return _states.Length - 1;
        }

        /// <summary>
        /// Uses the same downward scan as GetCurrentIndex but has no index-0 fallback. When health
        /// is above every threshold, no sprite is set and the current one stays.
        /// </summary>
        public override void RefreshVisual()
        {
            if (_mapObstacle.LockVisualUpdate)
                return;

            if (_states.Length == 1)
            {
                SetSprite(_states[0]);
                return;
            }

            var health = _obstacleHealth.HealthNormalized;
            for (var i = _states.Length - 1; i >= 0; i--)
            {
                if (!(_states[i].maxHealth < health))
                {
                    SetSprite(_states[i]);
                    break;
                }
            }
        }

        public bool TrySetSpriteRenderer(string id, SpriteRenderer spriteRenderer)
        {
            for (var i = _states.Length - 1; i >= 0; i--)
            {
                if (_states[i].StateId == id)
                {
                    spriteRenderer.sprite = _states[i].sprite;
                    return true;
                }
            }
            
            // Checked after the state ids, so it only matters when no state id matches "fallback".
            if (id == "fallback")
            {
                spriteRenderer.sprite = _fallbackSprite;
                return true;
            }

            return false;
        }

        private void SetSprite(StateByHealth stateByHealth)
        {
            var sprite = stateByHealth.sprite;
            // A state without a sprite shows the fallback sprite instead. It records "fallback" as
            // the state id so TrySetSpriteRenderer can restore it.
            if (sprite == null)
            {
                _mapObstacle.Renderer.sprite = _fallbackSprite;
                _mapObstacle.DefaultSprite = _fallbackSprite;
                _mapObstacle.CurrentVisualStateId = "fallback";
                return;
            }
            _mapObstacle.Renderer.sprite = sprite;
            _mapObstacle.DefaultSprite = sprite;
            _mapObstacle.CurrentVisualStateId = stateByHealth.StateId;
        }
    }
}
