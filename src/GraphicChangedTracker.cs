/*
 * Pushes display settings into rendering. Brightness drives the LiftGammaGain gamma and
 * ColorAdjustments post-exposure, HDR drives the camera's allowHDR, and chromatic aberration
 * toggles that effect. Each effect goes to every volume of the environment manager plus the
 * tracker's own volume. Settings events are subscribed in Awake and dropped in OnDestroy. OnEnable
 * reapplies everything, so values set while the component was inactive still take effect.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public class GraphicChangedTracker : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private Volume _volume;
        /// <summary>
        /// Optional; when set, all of its volumes are adjusted alongside _volume.
        /// </summary>
        [SerializeField] private EnvironmentManager _environmentManager;
        /// <summary>
        /// Brightness is mapped linearly from this minimum to _maxPostExposure.
        /// </summary>
        [SerializeField] private float _minPostExposure = -2;
        [SerializeField] private float _maxPostExposure = 2;
        /// <summary>
        /// When false, chromatic aberration is left as each profile has it.
        /// </summary>
        [SerializeField] private bool _trackChromAber = false;

        private void Awake()
        {
            GameSettings.Instance.OnBrightnessChanged += OnBrightnessChanged;
            GameSettings.Instance.OnHDRChanged += OnHDRChanged;
            GameSettings.Instance.OnChromaticAberrationChanged += OnChromaticAberrationChanged;
        }

        private void OnDestroy()
        {
            // The settings singleton may already be gone during teardown.
            if (GameSettings.Instance != null)
            {
                GameSettings.Instance.OnBrightnessChanged -= OnBrightnessChanged;
                GameSettings.Instance.OnHDRChanged -= OnHDRChanged;
                GameSettings.Instance.OnChromaticAberrationChanged -= OnChromaticAberrationChanged;
            }
        }

        /// <summary>
        /// Events only fire on change, so current values are applied explicitly whenever the
        /// component is enabled.
        /// </summary>
        private void OnEnable()
        {
            ManualRefresh();
        }

        public void ManualRefresh()
        {
            OnBrightnessChanged();
            OnHDRChanged();
            OnChromaticAberrationChanged();
        }

        private void OnBrightnessChanged()
        {
            if (_environmentManager != null)
            {
                foreach (var volume in _environmentManager.Volumes)
                {
                    ApplyBrightness(volume);
                }
            }

            if (_volume != null)
            {
                ApplyBrightness(_volume);
            }
        }

        private void OnHDRChanged()
        {
            ApplyHDR();
        }

        private void OnChromaticAberrationChanged()
        {
            if (_environmentManager != null)
            {
                foreach (var volume in _environmentManager.Volumes)
                {
                    ApplyChromaticAberration(volume);
                }
            }

            if (_volume != null)
            {
                ApplyChromaticAberration(_volume);
            }
        }        

        private void ApplyBrightness(Volume volume)
        {
            var brightness = GameSettings.Instance.Brightness;

            if (volume.profile.TryGet<LiftGammaGain>(typeof(LiftGammaGain), out var liftGammaGain))
            {
                var gamma = liftGammaGain.gamma.value;
                // Brightness at or below 0.5 leaves gamma's w at 0. Above that, w rises with
                // brightness - 0.5: 0.75 gives 0.5 and 1 gives 1.
                if (brightness <= 0.5f)
                {
                    gamma.w = 0;
                }
                else
                {
                    gamma.w = Mathf.Lerp(0, 2, brightness - 0.5f);
                }

                // gamma is a copied Vector4, so it has to be written back to take effect.
                liftGammaGain.gamma.value = gamma;
            }

            if (volume.profile.TryGet<ColorAdjustments>(typeof(ColorAdjustments), out var colorAdj))
            {
                // With the default -2..2 range, brightness 0.5 gives exposure 0 and 1 gives 2;
                // Lerp clamps outside 0..1.
                colorAdj.postExposure.value = Mathf.Lerp(_minPostExposure, _maxPostExposure, brightness);
            }
        }

        /// <summary>
        /// Requires _camera to be assigned; unlike the volumes, it has no null check.
        /// </summary>
        private void ApplyHDR()
        {
            _camera.allowHDR = GameSettings.Instance.HDR;
        }

        private void ApplyChromaticAberration(Volume volume)
        {
            if (!_trackChromAber) return;
            
            var enabled = GameSettings.Instance.ChromaticAberration;
            if (volume.profile.TryGet<ChromaticAberration>(typeof(ChromaticAberration), out var chromatic))
            {
                // Switches the override component on or off without changing its intensity.
                chromatic.active = enabled;
            }
        }

    }
}
