// Stand-in for the engine's audio: sources keep their settings and play state for the clip's length; no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public enum AudioSourceCurveType
    {
        CustomRolloff,
        SpatialBlend,
        ReverbZoneMix,
        Spread
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioListener : Behaviour
    {
    }

    /// <summary>Playing lasts the clip's length (Time.time) unless it loops or is stopped.</summary>
    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startTime;
        private readonly Dictionary<AudioSourceCurveType, AnimationCurve> _curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        public bool isPlaying => _playing && clip != null && (loop || Time.time - _startTime < clip.length);

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop() => _playing = false;

        public void PlayOneShot(AudioClip oneShot)
        {
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => _curves[type] = curve;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    /// <summary>Holds the exposed parameters that are set.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and true is returned here; Unity returns false for a name that is not
        /// an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }
    }
}
