// Stand-in for the engine's animation components: they keep their state and move nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>Plays its clip for the clip's length (Time.time).</summary>
    public class Animation : Behaviour
    {
        private bool _playing;
        private float _startTime;

        public AnimationClip clip { get; set; }

        public bool isPlaying => _playing && clip != null && Time.time - _startTime < clip.length;

        public bool Play()
        {
            _playing = true;
            _startTime = Time.time;
            return clip != null;
        }

        public void Stop() => _playing = false;
    }

    /// <summary>Keeps the triggers set until a state machine (none here) would consume them.</summary>
    public class Animator : Behaviour
    {
        private readonly HashSet<string> _triggers = new HashSet<string>();

        public void SetTrigger(string name) => _triggers.Add(name);
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    /// <summary>Keeps its sources; nothing is turned.</summary>
    public class LookAtConstraint : Behaviour
    {
        private readonly List<ConstraintSource> _sources = new List<ConstraintSource>();

        public int AddSource(ConstraintSource source)
        {
            _sources.Add(source);
            return _sources.Count - 1;
        }
    }
}
