// Stand-in for DOTween (DG.Tweening): the DO… shortcuts on UI components (CanvasGroup, Graphic, RectTransform, TMP text).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Every shortcut here ignores duration: the end value is set as soon as the tween is made,
    /// whereas DOTween reaches it over that duration.
    /// </summary>
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var start = target.alpha;
            return new Tweener(target, p => target.alpha = start + (endValue - start) * p);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            var start = target.color.a;
            return new Tweener(target, p =>
            {
                var color = target.color;
                color.a = start + (endValue - start) * p;
                target.color = color;
            });
        }

        public static Tweener DOFade(this TextMeshProUGUI target, float endValue, float duration)
        {
            var start = target.color.a;
            return new Tweener(target, p =>
            {
                var color = target.color;
                color.a = start + (endValue - start) * p;
                target.color = color;
            });
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            var start = target.anchoredPosition.x;
            return new Tweener(target, p => target.anchoredPosition = new Vector2(start + (endValue - start) * p, target.anchoredPosition.y));
        }
    }
}
