/*
 * Plays glass sounds as a window takes damage, driven by the visual state switcher's health index.
 * An unchanged index plays a hit. On a change, the first arrival at the second-to-last index plays
 * a break, the last index plays a shatter, and any other index plays a crack. MapObstacle.Occupy
 * is true only while the index is 0 or 1.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Window : MapObstacleComponent
    {
        [SerializeField] private ObstacleHealth _health;
        [SerializeField] private VisualHealthStateSwitcher _visualStateSwitcher;
        [SerializeField] private SoundBank _sfxShatter;
        [SerializeField] private SoundBank _sfxHit;
        [SerializeField] private SoundBank _sfxCrack;
        [SerializeField] private SoundBank _sfxBreak;
        [Inject(allowNull: true)] private readonly MapGrid _mapGrid;
        private int _previousIndex;
        private int _lastIndex;
        private bool _glassIsBroken;
        private bool _glassIsShattered;

        public override bool IsInteractable => false;

        public override void Initialize(MapObstacle mapObstacle)
        {
            base.Initialize(mapObstacle);
            _health.OnValueChanged += HealthOnValueChanged;
            // Records the starting index so the first health change compares against the real
            // initial state.
            _previousIndex = _visualStateSwitcher.GetCurrentIndex();
            _lastIndex = _visualStateSwitcher.GetLastIndex();
        }

        private void HealthOnValueChanged(int obj, bool stageChanged)
        {
            var index = _visualStateSwitcher.GetCurrentIndex();
            MapObstacle.Occupy = (index == 0) || (index == 1);

            var context = new SoundContext
            {
                WorldPos = transform.position
            };

            if (_previousIndex != index)
            {
                // Once `_glassIsBroken` is set, a later return to the second-to-last index falls
                // through to the crack sound.
                if (index == _lastIndex - 1 && !_glassIsBroken)
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(context, _sfxBreak);
                    _glassIsBroken = true;
                }
                else if (index == _lastIndex)
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(context, _sfxShatter);
                    _glassIsShattered = true;
                }
                else
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlaySound(context, _sfxCrack);
                }
                // The index is stored only when it changes, and the return skips the hit sound for
                // that change.
                _previousIndex = index;
                return;
            }
            
            SingletonMonoBehaviour<SoundController>.Instance.PlaySound(context, _sfxHit);
        }
    }
}
