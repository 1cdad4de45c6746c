/*
 * Shows a pulsing blood overlay when health drops to showMaskMinPercent or below, switching to the
 * pre-death colour and curve at preDeathPercent or below. Initialize picks the curve and colour
 * and starts or pauses the pulse timer. Update loops the timer over the curve's length and drives
 * scale and alpha from it. Copy transfers this state from another instance so the pulse continues
 * in phase.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class BloodMaskHud : MonoBehaviour
    {
        public Image bloodMask;
        public Sprite bloodSp;
        public float showMaskMinPercent;

        public float preDeathPercent;
        public Color preDeathColor;
        public Color normalColor;
        
        public AnimationCurve pulseCurve;
        public AnimationCurve preDeathPulseCurve;
        
        /// <summary>
        /// Starting at -1 means the first Initialize is not skipped for any non-negative percent.
        /// </summary>
        private float _previousPercent = -1;
        private float _origAlphaColor;
        private Timer _pulseTimer = new Timer();
        private AnimationCurve _currentCurve;
        
        public void Initialize(HealthInfo health)
        {
            // Repeated calls with an unchanged percent leave the curve, colour and timer phase as
            // they are.
            if (Mathf.Abs(_previousPercent - health.Percent) < Mathf.Epsilon)
            {
                return;
            }
            _previousPercent = health.Percent;
            // For example, with showMaskMinPercent 0.3 and preDeathPercent 0.1, a percent of 0.25
            // shows the mask on the normal curve, and 0.05 uses the pre-death curve.
            bool showMask = showMaskMinPercent >= health.Percent;
            bloodMask.sprite = bloodSp;
            bloodMask.enabled = showMask;
            if (showMask)
            {
                if (health.Percent <= preDeathPercent)
                {
                    _currentCurve = preDeathPulseCurve;
                    bloodMask.color = preDeathColor;
                }
                else
                {
                    _currentCurve = pulseCurve;
                    bloodMask.color = normalColor;
                }
                // This alpha is saved as the pulse peak because Update overwrites
                // bloodMask.color.a every frame.
                _origAlphaColor = bloodMask.color.a;
                // The timer is not restarted if it is already running, so the pulse keeps its
                // phase when health changes.
                if (!_pulseTimer.Started)
                {
                    _pulseTimer.Start();
                }
            }
            else
            {
                _pulseTimer.Pause();
            }
        }

        public void Copy(BloodMaskHud hud)
        {
            _previousPercent = hud._previousPercent;
            _origAlphaColor = hud._origAlphaColor;
            bloodMask.sprite = bloodSp;
            bloodMask.enabled = hud.bloodMask.enabled;

            
            // Restarting and then adding the source's elapsed time puts this timer at the same
            // point in the pulse.
            if (hud._pulseTimer.Started)
            {
                _pulseTimer.Start();
                _pulseTimer.AddTime(hud._pulseTimer.Time);
            }
            else
            {
                _pulseTimer.Pause();
            }
            _currentCurve = hud._currentCurve;
        }
        
        void Update()
        {
            if (bloodMask.enabled)
            {
                var color = bloodMask.color;
                // The last key's time is the curve's length. With a last key at 1.5 and the timer
                // at 1.6, the timer restarts at 0.1, so no overshoot is lost when curves of
                // different lengths alternate.
                var lastCurveTime = _currentCurve.keys[_currentCurve.length - 1].time;
                if (_pulseTimer.Time >= lastCurveTime)
                {
                    //because curve duration is different, we want to smooth time
                    var timeFromPrevCircle = _pulseTimer.Time - lastCurveTime;
                    _pulseTimer.Start();
                    _pulseTimer.AddTime(timeFromPrevCircle);
                }
                var value = _currentCurve.Evaluate(_pulseTimer.Time);
                // Mathf.Lerp clamps its input to 0 to 1. A value of 0 gives scale 1 and alpha 0.1,
                // and a value of 1 gives scale 1.2 and the stored peak alpha.
                var scale = Mathf.Lerp(1, 1.2f, value);
                color.a = Mathf.Lerp(0.1f, _origAlphaColor, value);
                bloodMask.transform.localScale = new Vector3(scale, scale, 1);
                bloodMask.color = color;
            }
        }
    }
}
