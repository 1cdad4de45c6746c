/*
 * Shows a frame-rate label, measured by a coroutine that OnEnable starts. Each frame the coroutine
 * checks whether more than half a second of unscaled time has passed. If so, it divides the frames
 * counted since the last sample by that elapsed time.
 */
using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class FpsLabel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _fpsTextLabel;

        private int nbDecimal = 1;

        private float frequency = 0.5f; //How often the fps should be calculated (default: every half a second)
        private float CurrentFPS = 60f;
        private float lastCountTime;
        private int frames;

        private void OnEnable()
        {
            _fpsTextLabel.text = string.Empty;
            StartCoroutine(ProcessCalcFPS());
        }

        private IEnumerator ProcessCalcFPS()
        {
            // Builds a fixed-point format such as "f1", with the number of decimals limited to
            // 0..10.
            var fps_format = "f" + Mathf.Clamp(nbDecimal, 0, 10);

            lastCountTime = Time.unscaledTime;
            frames = Time.frameCount;

            while (true)
            {
                if (Time.unscaledTime > lastCountTime + frequency)
                {
                    // Example: 31 frames over 0.52 seconds gives about 59.6, shown as "59.6" with
                    // an invariant decimal point.
                    CurrentFPS = (Time.frameCount - frames) / (Time.unscaledTime - lastCountTime);
                    _fpsTextLabel.text = CurrentFPS.ToString(fps_format, CultureInfo.InvariantCulture);
                    _fpsTextLabel.color = CurrentFPS >= 30f ? Color.green : CurrentFPS > 10f ? Color.red : Color.yellow;
                    lastCountTime = Time.unscaledTime;
                    frames = Time.frameCount;
                }

                yield return null;
            }
        }
    }
}
