/*
 * Blends post-processing Volumes between environment presets and a separate HFG volume. Initialize
 * builds one child Volume per preset, all at weight zero except the current one. SetEnvironment,
 * TransitToHFG and TransitToMonolithDestroyed then record a from/to pair, and Update cross-fades
 * that pair along the transition curve. The two HFG methods also restart a coroutine that drives
 * the HFG weight along its own curve; once no Update transition is running, that coroutine also
 * gives the current preset the complementary weight. Initialize must run first, because the other
 * calls look presets up in the dictionary it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace MELLAFEN
{
    [RegisterInState]
    public class EnvironmentManager : MonoBehaviour
    {
        [SerializeField]
        private EnvironmentPreset[] _environmentPresets;
        [SerializeField]
        private AnimationCurve _transitionCurve;
        [SerializeField]
        private AudioSource _ambientSource;
        [SerializeField]
        private MusicVolumeUpdater _ambientVolumeUpdater;
        [SerializeField]
        private Volume _hfgVolume;
        [SerializeField]
        private AnimationCurve _hfgFadeCurve;
        
        [SerializeField]
        private AnimationCurve _monolithFadeCurve;
        
        /// <summary>
        /// Index into _environmentPresets; as a byte it can address at most 256 presets.
        /// </summary>
        private byte _currentPreset;
        /// <summary>
        /// Keyed by preset asset, so Add in Initialize throws if the array lists the same preset
        /// twice.
        /// </summary>
        private Dictionary<EnvironmentPreset, Volume> _volumes = new Dictionary<EnvironmentPreset, Volume>();

        private bool _inTransition;
        private float _transitionDuration;
        private float _transitionTime;

        private Volume _fromVolume;
        private Volume _toVolume;

        private Coroutine _hfgCoroutine;

        public IEnumerable<Volume> Volumes => _volumes.Values;
        public MusicVolumeUpdater AmbientVolume => _ambientVolumeUpdater;

        public void Initialize(byte currentEnvironmentIndex)
        {
            _currentPreset = currentEnvironmentIndex;
            foreach (var envPreset in _environmentPresets)
            {
                // One GameObject with a Volume component per preset, parented under this object
                // with worldPositionStays false.
                var volumeGO = new GameObject($"Volume_{envPreset.name}", typeof(Volume));
                volumeGO.transform.SetParent(gameObject.transform, false);
                var volume = volumeGO.GetComponent<Volume>();
                volume.profile = envPreset.PostFXVolume;
                volume.weight = 0f;
                _volumes.Add(envPreset, volume);
            }
            
            // Throws if the index is outside the array; only this preset starts at full weight.
            var currentPreset = _environmentPresets[currentEnvironmentIndex];
            _volumes[currentPreset].weight = 1f;
        }

        public void TransitToHFG()
        {
            _inTransition = true;
            _transitionTime = 0;
            // The length of the transition is the time of the curve's last key, so a curve whose
            // last key sits at 1.5 gives a 1.5 second fade.
            _transitionDuration = _transitionCurve.keys[_transitionCurve.length - 1].time;
            
            _fromVolume = _volumes[_environmentPresets[_currentPreset]];
            // Update fades toward _hfgVolume while ProcessHFG also writes its weight, so both set
            // it during the transition.
            _toVolume = _hfgVolume;
            
            // Stopping the earlier coroutine keeps two of them from writing the HFG weight at
            // once.
            if (_hfgCoroutine != null)
            {
                StopCoroutine(_hfgCoroutine);
            }
            _hfgCoroutine = StartCoroutine(ProcessHFG(_hfgFadeCurve));
        }

        public void TransitToMonolithDestroyed()
        {
            _inTransition = true;
            _transitionTime = 0;
            _transitionDuration = _transitionCurve.keys[_transitionCurve.length - 1].time;
            
            _fromVolume = _volumes[_environmentPresets[_currentPreset]];
            // Same target as TransitToHFG; only the curve handed to ProcessHFG differs.
            _toVolume = _hfgVolume;
            
            if (_hfgCoroutine != null)
            {
                StopCoroutine(_hfgCoroutine);
            }
            _hfgCoroutine = StartCoroutine(ProcessHFG(_monolithFadeCurve));
        }
        
        /// <summary>
        /// Samples the curve from zero up to its last key's time; no weight is set after the loop,
        /// so the last value applied is the sample from the final frame before time reached the
        /// duration.
        /// </summary>
        System.Collections.IEnumerator ProcessHFG(AnimationCurve curve)
        {
            var time = 0f;
            var duration = curve.keys[curve.length - 1].time;
            while (time < duration)
            {
                var progress = curve.Evaluate(time);

                _hfgVolume.weight = progress;
                if (!_inTransition)
                {
                    var curPreset = _environmentPresets[_currentPreset];
                    _volumes[curPreset].weight = 1f - progress;
                }

                yield return new WaitForEndOfFrame();
                // Time advances after the yield, so the first sample is always at time zero.
                time += Time.deltaTime;
            }
        }
        
        public void SetEnvironment(byte index)
        {
            // Picking the current index starts no transition and leaves the weights as they are.
            if (index != _currentPreset)
            {
                _inTransition = true;
                _transitionTime = 0;
                _transitionDuration = _transitionCurve.keys[_transitionCurve.length - 1].time;
                
                _fromVolume = _volumes[_environmentPresets[_currentPreset]];
                _toVolume = _volumes[_environmentPresets[index]];
            }
            
            _currentPreset = index;
        }

        private void Update()
        {
            if (_inTransition)
            {
                // Strictly greater, so one frame past the duration snaps the weights to exactly 0
                // and 1; with duration 1 and a steady 0.3 s frame, samples are taken at 0, 0.3,
                // 0.6 and 0.9, and 1.2 snaps.
                if (_transitionTime > _transitionDuration)
                {
                    _inTransition = false;
                    _fromVolume.weight = 0;
                    _toVolume.weight = 1;
                }
                else
                {
                    var time = _transitionCurve.Evaluate(_transitionTime);
                    // The curve output is the lerp factor; Mathf.Lerp clamps it to 0..1, so curve
                    // overshoot cannot push weights out of range.
                    _fromVolume.weight = Mathf.Lerp(1, 0, time);
                    _toVolume.weight = Mathf.Lerp(0, 1, time);
                }
                _transitionTime += Time.deltaTime;
            }
        }
    }
}
