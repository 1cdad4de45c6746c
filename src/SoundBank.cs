/*
 * An inspector-edited asset that holds a set of clips and the playback settings for one kind of
 * sound: mixer group, volume, priority, pitch, pan, spatial blend, distance range and rolloff. Its
 * fields are exposed through read-only getters, apart from the rolloff curve. A static helper
 * picks one bank from an array at random.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "new_sound_bank", menuName = "Data/Audio/SoundBank")]
    public class SoundBank : ScriptableObject
    {
        [SerializeField]
        private AudioClip[] _clips;

        [SerializeField] private AudioMixerGroup _customMixerGroup;

        /// <summary>
        /// Range attributes only bound the inspector sliders; values set any other way are not
        /// checked here.
        /// </summary>
        [Range(0, 1)]
        [SerializeField]
        private float _volume = 1f;
        
        [Range(0, 256)]
        [SerializeField]
        private int _priority = 128;

        [Range(-3f, 3f)]
        [SerializeField]
        private float _pitch = 1f;

        [Range(-1f, 1f)]
        [SerializeField]
        private float _stereoPan = 0f;

        [Range(0, 1)]
        [SerializeField]
        private float _spatialBlend = 1f;

        [Range(0, 150)]
        [SerializeField]
        private int _minDistanceInCells = 0;

        [Range(0, 150)]
        [SerializeField]
        private int _maxDistanceInCells = 10;

        [SerializeField] 
        private AudioRolloffMode _rolloffMode = AudioRolloffMode.Linear;
        
        /// <summary>
        /// Serialized but hidden from the default inspector; the property below reads or replaces
        /// it.
        /// </summary>
        [HideInInspector] [SerializeField]
        private AnimationCurve _customRollOffCurve;

        public AudioClip[] Clips => _clips;
        public AudioMixerGroup CustomMixerGroup => _customMixerGroup;
        public float Volume => _volume;
        public int Priority => _priority;
        public float Pitch => _pitch;
        public float StereoPan => _stereoPan;
        public float SpatialBlend => _spatialBlend;
        public int MinDistanceInCells => _minDistanceInCells;
        public int MaxDistanceInCells => _maxDistanceInCells;
        public AudioRolloffMode RolloffMode => _rolloffMode;

        public AnimationCurve CustomRollOffCurve
        {
            get => _customRollOffCurve;
            set => _customRollOffCurve = value;
        }

        public static SoundBank? GetRandomSoundBank(SoundBank[]? soundBanks)
        {
            // A null or empty array gives null instead of an index error.
            if (soundBanks == null || soundBanks.Length == 0)
            {
                return null;
            }

            // Random.Range with int bounds excludes the maximum, so a three-element array yields
            // index 0, 1 or 2; a null element is returned as is.
            return soundBanks[Random.Range(0, soundBanks.Length)];
        }
    }
}
