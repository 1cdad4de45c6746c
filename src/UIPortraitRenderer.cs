/*
 * Produces a glitched copy of a portrait as a readable Texture2D using two shader passes. Render
 * makes sure the output texture and private copies of both template materials exist, then either
 * randomizes the glitch parameters or sets neutral ones, then calls RenderGlitch. RenderGlitch
 * draws the colour pass from the portrait into a temporary render texture and reads it back into
 * the output. It then draws the jitter pass from that output and reads the result back again. The
 * texture and materials live as long as the component and are destroyed in OnDestroy.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public class UIPortraitRenderer : MonoBehaviour
    {
        /// <summary>
        /// Template materials; InitRenderResources copies each once, so per-render parameters
        /// change only the copies.
        /// </summary>
        [SerializeField] private Material _portraitJitterMaterial;
        [SerializeField] private Material _portraitRgbShiftMaterial;
        [SerializeField] private Color _backgroundColor;

        /// <summary>
        /// Upper bounds for the jitter pass: power and max offset are drawn uniformly from zero to
        /// these values, and the step count from zero to _horizontalShakeStepsMaxCount inclusive.
        /// </summary>
        [SerializeField] private float _horizontalShakeMaxPower;
        [SerializeField] private int _horizontalShakeStepsMaxCount;
        [SerializeField] private float _horizontalShakeMaxOffset;
		    
        /// <summary>
        /// Colour settings sent unchanged to the colour pass on every render, randomized or not;
        /// _removeTransparency is sent as 1 or 0.
        /// </summary>
        [SerializeField] private float _noiseAmplitude;
        [SerializeField] private float _brightness;
        [SerializeField] private float _contrast;
        [SerializeField] private float _cutAlphaThreshold;
        [SerializeField] private bool _removeTransparency;

        /// <summary>
        /// Compared with a draw from 0 to 1 on each randomized render; 0.2 selects the heavy
        /// settings whenever the draw falls below 0.2, otherwise the regular ones are used.
        /// </summary>
        [SerializeField] private float _heavyGlitchNormChance;
        [SerializeField] private float _heavyMaxShiftPower;
        /// <summary>
        /// Offset intervals are read as x = minimum and y = maximum for Random.Range, for both the
        /// heavy and the regular ranges.
        /// </summary>
        [SerializeField] private Vector2 _heavyHorOffsetInterval;
        [SerializeField] private Vector2 _heavyVertOffsetInterval;

        [SerializeField] private float _regularMaxShiftPower;
        [SerializeField] private Vector2 _regularHorOffsetInterval;
        [SerializeField] private Vector2 _regularVertOffsetInterval;

        /// <summary>
        /// Output texture, also the input of the jitter pass; it is created once and returned by
        /// every Render.
        /// </summary>
        private Texture2D _tex;
        private Material _jitterMat;
        private Material _colorPostprocessMat;

        /// <summary>
        /// Shader property ids are resolved once per type and shared by both materials.
        /// </summary>
        private static readonly int _portraitTexPropertyId = Shader.PropertyToID("_portraitTex");
        private static readonly int _horizontalShakePropertyId = Shader.PropertyToID("_horizontalShake");
        private static readonly int _horizontalShakeStepsPropertyId = Shader.PropertyToID("_horizontalShakeSteps");
        private static readonly int _horizontalShakeMaxOffsetPropertyId = Shader.PropertyToID("_horizontalShakeMaxOffset");
        private static readonly int _redShiftPowerPropertyId = Shader.PropertyToID("_redShiftPower");
        private static readonly int _greenShiftPowerPropertyId = Shader.PropertyToID("_greenShiftPower");
        private static readonly int _blueShiftPowerPropertyId = Shader.PropertyToID("_blueShiftPower");
        private static readonly int _redShiftOffsetPropertyId = Shader.PropertyToID("_redShiftOffset");
        private static readonly int _greenShiftOffsetPropertyId = Shader.PropertyToID("_greenShiftOffset");
        private static readonly int _blueShiftOffsetPropertyId = Shader.PropertyToID("_blueShiftOffset");
        private static readonly int _noiseAmplitudePropertyId = Shader.PropertyToID("_noiseAmplitude");
        private static readonly int _brightnessPropertyId = Shader.PropertyToID("_brightness");
        private static readonly int _contrastPropertyId = Shader.PropertyToID("_contrast");
        private static readonly int _cutAlphaThresholdPropertyId = Shader.PropertyToID("_cutAlphaThreshold");
        private static readonly int _forceAlphaOnePropertyId = Shader.PropertyToID("_forceAlphaOne");

        /// <summary>
        /// Returns the shared _tex instance, so a texture from an earlier call is overwritten by
        /// the next one.
        /// </summary>
        public Texture2D Render(Texture2D portraitTex, bool randomize = true)
        {
            InitRenderResources(portraitTex);
            if (randomize) RandomizeGlitch();
            else SetDefaultGlitch();
            RenderGlitch();
            return _tex;
        }

        private void InitRenderResources(Texture2D portraitTex)
        {
			// _tex takes the size of the first portrait only; later portraits are drawn at that
			// same size, RGBA32 without mipmaps, point filtered.
			if (_tex == null)
			{
				_tex = new Texture2D(portraitTex.width, portraitTex.height, TextureFormat.RGBA32, false);
				_tex.filterMode = FilterMode.Point;
			}

			if (_jitterMat == null)
            {
                _jitterMat = new Material(_portraitJitterMaterial);
            }

            if (_colorPostprocessMat == null)
            {
                _colorPostprocessMat = new Material(_portraitRgbShiftMaterial);
            }

            // The portrait reaches the colour pass only through this property, since that pass is
            // blitted from _tex; it is rebound on every call.
            _colorPostprocessMat.SetTexture(_portraitTexPropertyId, portraitTex);
        }

        private void RenderGlitch()
        {
            // The temporary target matches _tex, so both ReadPixels calls copy the whole image one
            // to one.
            var rt = RenderTexture.GetTemporary(_tex.width, _tex.height, 0);
            Graphics.SetRenderTarget(rt);
            GL.Clear(true, true, _backgroundColor);
            Graphics.Blit(_tex, rt, _colorPostprocessMat);
            // ReadPixels reads from RenderTexture.active, and Apply uploads the copied pixels, so
            // the jitter pass samples the colour pass result rather than the previous render.
            RenderTexture.active = rt;
            _tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            _tex.Apply();
            // Jitter runs second, on the colour-processed image; with the passes swapped, the
            // jitter pass would read the previous render's output.
            _jitterMat.SetTexture(_portraitTexPropertyId, _tex);
            Graphics.Blit(_tex, rt, _jitterMat);
            Graphics.SetRenderTarget(null);
            RenderTexture.active = rt;
            _tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            _tex.Apply();
            // Clears the active target and returns rt to the pool; rt must not be used after this.
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);
        }

        /// <summary>
        /// Neutral settings: no shake, unit shift power and zero offsets for all three channels,
        /// while the shared colour settings still apply.
        /// </summary>
        private void SetDefaultGlitch()
        {
            _jitterMat.SetFloat(_horizontalShakePropertyId, 0f);
            _jitterMat.SetInt(_horizontalShakeStepsPropertyId, 0);
            _jitterMat.SetFloat(_horizontalShakeMaxOffsetPropertyId, 0f);

            _colorPostprocessMat.SetFloat(_noiseAmplitudePropertyId, _noiseAmplitude);
            _colorPostprocessMat.SetFloat(_brightnessPropertyId, _brightness);
            _colorPostprocessMat.SetFloat(_contrastPropertyId, _contrast);
            _colorPostprocessMat.SetFloat(_cutAlphaThresholdPropertyId, _cutAlphaThreshold);
            _colorPostprocessMat.SetInt(_forceAlphaOnePropertyId, _removeTransparency ? 1 : 0);

            _colorPostprocessMat.SetFloat(_redShiftPowerPropertyId, 1f);
            _colorPostprocessMat.SetFloat(_greenShiftPowerPropertyId, 1f);
            _colorPostprocessMat.SetFloat(_blueShiftPowerPropertyId, 1f);

            _colorPostprocessMat.SetVector(_redShiftOffsetPropertyId, new Vector4(0f, 0f, 0f, 0f));
            _colorPostprocessMat.SetVector(_greenShiftOffsetPropertyId, new Vector4(0f, 0f, 0f, 0f));
            _colorPostprocessMat.SetVector(_blueShiftOffsetPropertyId, new Vector4(0f, 0f, 0f, 0f));
        }

        private void RandomizeGlitch()
        {
            _jitterMat.SetFloat(_horizontalShakePropertyId, Random.Range(0f, _horizontalShakeMaxPower));
            // The integer Random.Range excludes its upper bound, so +1 makes
            // _horizontalShakeStepsMaxCount reachable; a max of 3 gives 0, 1, 2 or 3.
            _jitterMat.SetInt(_horizontalShakeStepsPropertyId, Random.Range(0, _horizontalShakeStepsMaxCount + 1));
            _jitterMat.SetFloat(_horizontalShakeMaxOffsetPropertyId, Random.Range(0f, _horizontalShakeMaxOffset));

            _colorPostprocessMat.SetFloat(_noiseAmplitudePropertyId, _noiseAmplitude);
            _colorPostprocessMat.SetFloat(_brightnessPropertyId, _brightness);
            _colorPostprocessMat.SetFloat(_contrastPropertyId, _contrast);
            _colorPostprocessMat.SetFloat(_cutAlphaThresholdPropertyId, _cutAlphaThreshold);
            _colorPostprocessMat.SetInt(_forceAlphaOnePropertyId, _removeTransparency ? 1 : 0);


            // Each channel's power and offset are drawn independently; for example,
            // _regularMaxShiftPower 0.5 gives each channel a power between 1 and 1.5.
            if (Random.Range(0f, 1f) < _heavyGlitchNormChance)
            {
                _colorPostprocessMat.SetFloat(_redShiftPowerPropertyId, 1f + Random.Range(0f, _heavyMaxShiftPower));
                _colorPostprocessMat.SetFloat(_greenShiftPowerPropertyId, 1f + Random.Range(0f, _heavyMaxShiftPower));
                _colorPostprocessMat.SetFloat(_blueShiftPowerPropertyId, 1f + Random.Range(0f, _heavyMaxShiftPower));

                _colorPostprocessMat.SetVector(_redShiftOffsetPropertyId, new Vector4(Random.Range(_heavyHorOffsetInterval.x, _heavyHorOffsetInterval.y), Random.Range(_heavyVertOffsetInterval.x, _heavyVertOffsetInterval.y), 0f, 0f));
                _colorPostprocessMat.SetVector(_greenShiftOffsetPropertyId, new Vector4(Random.Range(_heavyHorOffsetInterval.x, _heavyHorOffsetInterval.y), Random.Range(_heavyVertOffsetInterval.x, _heavyVertOffsetInterval.y), 0f, 0f));
                _colorPostprocessMat.SetVector(_blueShiftOffsetPropertyId, new Vector4(Random.Range(_heavyHorOffsetInterval.x, _heavyHorOffsetInterval.y), Random.Range(_heavyVertOffsetInterval.x, _heavyVertOffsetInterval.y), 0f, 0f));
            }
            else
            {
                _colorPostprocessMat.SetFloat(_redShiftPowerPropertyId, 1f + Random.Range(0f, _regularMaxShiftPower));
                _colorPostprocessMat.SetFloat(_greenShiftPowerPropertyId, 1f + Random.Range(0f, _regularMaxShiftPower));
                _colorPostprocessMat.SetFloat(_blueShiftPowerPropertyId, 1f + Random.Range(0f, _regularMaxShiftPower));

                _colorPostprocessMat.SetVector(_redShiftOffsetPropertyId, new Vector4(Random.Range(_regularHorOffsetInterval.x, _regularHorOffsetInterval.y), Random.Range(_regularVertOffsetInterval.x, _regularVertOffsetInterval.y), 0f, 0f));
                _colorPostprocessMat.SetVector(_greenShiftOffsetPropertyId, new Vector4(Random.Range(_regularHorOffsetInterval.x, _regularHorOffsetInterval.y), Random.Range(_regularVertOffsetInterval.x, _regularVertOffsetInterval.y), 0f, 0f));
                _colorPostprocessMat.SetVector(_blueShiftOffsetPropertyId, new Vector4(Random.Range(_regularHorOffsetInterval.x, _regularHorOffsetInterval.y), Random.Range(_regularVertOffsetInterval.x, _regularVertOffsetInterval.y), 0f, 0f));
            }
        }

        /// <summary>
        /// Destroys the material copies and the output texture; any Texture2D returned by Render is
        /// this same object and is destroyed with it.
        /// </summary>
        private void OnDestroy()
        {
            if (_jitterMat != null)
            {
                Destroy(_jitterMat);
                _jitterMat = null;
            }
            if (_colorPostprocessMat != null)
            {
                Destroy(_colorPostprocessMat);
                _colorPostprocessMat = null;
            }
            if (_tex != null)
            {
                Destroy(_tex);
                _tex = null;
            }
        }
    }
}
