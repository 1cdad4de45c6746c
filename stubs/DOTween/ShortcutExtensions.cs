// Stand-in for DOTween (DG.Tweening): the DO… shortcuts on Transform, Component, AudioSource and SpriteRenderer.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var start = target.position;
            return new Tweener(target, p => target.position = start + (endValue - start) * p);
        }

        /// <summary>
        /// A shake that fades out ends where it began.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            var start = target.position;
            return new Tweener(target, p => target.position = start);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            var start = target.volume;
            return new Tweener(target, p => target.volume = start + (endValue - start) * p);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            var start = target.color.a;
            return new Tweener(target, p =>
            {
                var color = target.color;
                color.a = start + (endValue - start) * p;
                target.color = color;
            });
        }

        /// <summary>
        /// Stops the tweens still running on the target (those that loop forever).
        /// </summary>
        public static void DOKill(this Component target)
        {
            Tween.KillAll(target);
        }
    }
}
