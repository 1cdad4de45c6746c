/*
 * Draws a stretched sprite between two points and fades it in and out over a set lifetime measured
 * by its own Timer. Initialize stores the endpoints and duration, starts the timer and sizes the
 * sprite right away. Update then refreshes alpha, position, length and rotation every frame. A
 * self-destroying beam removes its GameObject once its time runs out or the DungeonGameMode
 * singleton is gone. A beam without self-destroy stays alive, and its owner polls IsExpired
 * instead.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Beam : MonoBehaviour
    {
        private Timer _durationTimer = new Timer();
        
        [SerializeField] private SpriteRenderer _beamRenderer;
        [SerializeField] private Vector3 _beamStart;
        [SerializeField] private Vector3 _beamEnd;
        [SerializeField] private AnimationCurve _fadeInAlpha;
        [SerializeField] private AnimationCurve _fadeOutAlpha;

        private float _duration;
        /// <summary>
        /// When set, Update destroys the GameObject on expiry; otherwise the owner decides when to
        /// remove it.
        /// </summary>
        private bool _selfDestroy;

        /// <summary>
        /// True once the timer passes the duration passed to Initialize. Before Initialize, the
        /// duration is 0.
        /// </summary>
        public bool IsExpired => _durationTimer.Time > _duration;
        
        public void Initialize(Vector3 beamStart, Vector3 beamEnd, float duration, bool selfDestroy)
        {
            _beamStart = beamStart;
            _beamEnd = beamEnd;
            _duration = duration;
            _selfDestroy = selfDestroy;
            _durationTimer.Start();
            RefreshSize();
        }
        
        private void Update()
        {
            if (_selfDestroy)
            {
                if (SingletonMonoBehaviour<DungeonGameMode>.Instance == null ||
                    _durationTimer.Time > _duration)
                {
                    Destroy(gameObject);
                    return;
                }
            }

            RefreshSize();
        }

        /// <summary>
        /// RefreshSize reads DungeonGameMode for the tile size, so the singleton must exist
        /// whenever it runs.
        /// </summary>
        private void RefreshSize()
        {
            var time = _durationTimer.Time;
            var alpha = 1f;
            // The time of each curve's last key is taken as that fade's length, so both curves
            // need at least one key.
            var inDuration = _fadeInAlpha.keys[^1].time;
            var outDuration = _fadeOutAlpha.keys[^1].time;
            var renderer = SingletonMonoBehaviour<DungeonGameMode>.Instance.Get<MapRenderer>();
            // Fade-in is checked first and wins if the two fades overlap. Example: with a duration
            // of 1, a fade-in of 0.2 and a fade-out of 0.3, the fade-out curve is sampled from
            // t=0.7 at local time t-0.7.
            if (time < inDuration)
            {
                alpha = _fadeInAlpha.Evaluate(time);
            }
            else if (time >= _duration - outDuration)
            {
                alpha = _fadeOutAlpha.Evaluate(time - (_duration - outDuration));
            }
            else if (time > _duration)
            {
                alpha = 0;
            }

            // The sprite is centred halfway between the endpoints and then stretched in both
            // directions.
            transform.position = Vector3.Lerp(_beamStart, _beamEnd, 0.5f);
            var beamDistance = Vector2.Distance(new Vector2(_beamStart.x, _beamStart.y),
                new Vector2(_beamEnd.x, _beamEnd.y));
            // Width is kept. Height is 28 units for each tile height of 2D distance, so a beam
            // spanning 3 tile heights gets a height of 84.
            var size = new Vector2(_beamRenderer.size.x,
                28f * (beamDistance / renderer.WorldTileSize.y));
            _beamRenderer.color = new Color(1, 1, 1, alpha);
            _beamRenderer.size = size;
            _beamRenderer.transform.rotation = Quaternion.LookRotation(Vector3.forward, _beamEnd - _beamStart);
        }
    }
}
