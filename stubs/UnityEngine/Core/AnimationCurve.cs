// Stand-in for the engine's AnimationCurve and Keyframe: keys evaluated as cubic Hermite segments.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] _keys = Array.Empty<Keyframe>();

        public Keyframe[] keys => (Keyframe[])_keys.Clone();
        public int length => _keys.Length;
        public Keyframe this[int index] => _keys[index];

        /// <summary>Before the first key and after the last the curve keeps their values.</summary>
        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            for (int i = 1; i < _keys.Length; i++)
            {
                Keyframe k1 = _keys[i];
                if (time > k1.time)
                {
                    continue;
                }
                Keyframe k0 = _keys[i - 1];
                float dt = k1.time - k0.time;
                if (dt <= 0f)
                {
                    return k1.value;
                }
                float s = (time - k0.time) / dt;
                float s2 = s * s;
                float s3 = s2 * s;
                // Keys are treated as unweighted; Unity's keyframe weights and weighted modes have
                // no counterpart in this stub.
                return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                    + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
            }
            return _keys[_keys.Length - 1].value;
        }

        /// <summary>A blank curve in a placeholder becomes a straight line from 0 to 1 over one second.</summary>
        internal void MakeLinearIfEmpty()
        {
            if (_keys.Length == 0)
            {
                _keys = new[]
                {
                    new Keyframe(0f, 0f) { outTangent = 1f },
                    new Keyframe(1f, 1f) { inTangent = 1f }
                };
            }
        }
    }
}
