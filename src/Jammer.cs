/*
 * Tracks whether an obstacle is jamming a signal and reacts to damage. Initialize caches
 * ObstacleHealth, records its destruction stage and sets the jammed flag. A stage change stops the
 * animators, plays a shutdown sound if the obstacle was jamming, and clears the flag; zero health
 * swaps the lights sprite. Saved flags let OnAfterLoad reapply the stopped animation and the
 * broken lights.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Jammer : MapObstacleComponent, IAfterLoad
    {
        [SerializeField]
        private FrameAnimator[] _jammerAnimators;

        [SerializeField]
        private SpriteRenderer _jammerLights;

        [SerializeField]
        private Sprite _lightsBrokenSprite;

        [Inject]
        private readonly LocationMetadata _locationMetadata;

        [Save]
        private bool _animate = true;

        private ObstacleHealth _obstacleHealth;

        [Save]
        private int _prevStage;

        [Save]
        private bool _signalJammed = false;

        public override bool IsInteractable
        {
            get { return false; }
        }

        public bool SignalJammed
        {
            get { return _signalJammed; }
        }

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _obstacleHealth = GetComponent<ObstacleHealth>();
            _prevStage = _obstacleHealth.GetCurrentDestructionStage();
            Jam();
        }

        /// <summary>
        /// Hides or shows the animator renderers together with the obstacle.
        /// </summary>
        public override void SetRendering(bool isRendering)
        {
            base.SetRendering(isRendering);
            foreach (var anim in _jammerAnimators)
            {
                anim.Renderer.enabled = isRendering;
            }
        }

        public override void OnMapObstacleDestroyed()
        {
            Unjam();
        }

        public override void OnMapObstacleHealthChanged(float delay)
        {
            // Holds the current stage, which is compared with the stage recorded in Initialize.
            var prevStage = _obstacleHealth.GetCurrentDestructionStage();
            var stageChanged = _prevStage != prevStage;
            var full_destroy = _obstacleHealth.Health <= 0;

            if (stageChanged)
            {
                foreach (var anim in _jammerAnimators)
                {
                    anim.Stop();
                }

                var context = new SoundContext
                {
                    ForceMono = true,
                    WorldPos = transform.position
                };

                // The sound plays only if the signal was still jammed, and before Unjam clears the
                // flag.
                if (_signalJammed)
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(context, SingletonMonoBehaviour<SoundsStorage>.Instance.JamIsDown);
                }

                // Saved so OnAfterLoad can stop the animators again after a load.
                _animate = false;
                
                Unjam();

            }

            if (full_destroy)
            {
                _jammerLights.sprite = _lightsBrokenSprite;
            }
        }

        public void OnAfterLoad()
        {
            if (!_animate)
            {
                foreach (var anim in _jammerAnimators)
                {
                    anim.Stop();
                }
            }

            // Reapplies the broken lights sprite for a destroyed obstacle, because the sprite
            // itself is not a saved field.
            if (_obstacleHealth.Health <= 0)
            {
                _jammerLights.sprite = _lightsBrokenSprite;
            }
        }

        private void Jam()
        {
            _signalJammed = true;
        }

        private void Unjam()
        {
            _signalJammed = false;
        }
    }
}
