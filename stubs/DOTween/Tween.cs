// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Ease, LoopType and the settings chained on a tween.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutExpo
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// Headless tweens end at once: the target takes its end value when the tween is made and
    /// OnComplete runs as soon as it is attached. A tween that loops forever stays playing, at its
    /// end value, until it is killed.
    /// </summary>
    public abstract class Tween
    {
        private static readonly List<Tween> _looping = new List<Tween>();

        private readonly object _target;
        private readonly Action<float> _apply;
        private bool _complete;
        private bool _killed;

        protected Tween(object target, Action<float> apply)
        {
            _target = target;
            _apply = apply;
            _apply(1f);
            _complete = true;
        }

        public bool IsPlaying()
        {
            return !_killed && !_complete;
        }

        public void Kill()
        {
            _killed = true;
            _looping.Remove(this);
        }

        internal void Loop(int loops, LoopType loopType)
        {
            if (loops < 0)
            {
                _complete = false;
                _looping.Add(this);
            }
            else if (loopType == LoopType.Yoyo && loops % 2 == 0)
            {
                // An even number of yoyo legs ends where the tween began.
                _apply(0f);
            }
        }

        internal void WhenComplete(Action action)
        {
            if (_complete && !_killed)
            {
                action?.Invoke();
            }
        }

        internal static void KillAll(object target)
        {
            foreach (var tween in _looping.ToArray())
            {
                if (ReferenceEquals(tween._target, target))
                {
                    tween.Kill();
                }
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(object target, Action<float> apply) : base(target, apply)
        {
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            return tween;
        }

        public static T SetDelay<T>(this T tween, float delay) where T : Tween
        {
            return tween;
        }

        /// <summary>
        /// loops -1 repeats forever.
        /// </summary>
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.Loop(loops, loopType);
            return tween;
        }

        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.WhenComplete(action);
            return tween;
        }
    }
}
