/*
 * When the FrameAnimator on the same object ends, waits a set delay, then fades the
 * SpriteRenderer's alpha along a curve until the curve's last key time and destroys the object.
 * The renderer's color is read after the delay, so its RGB at that moment is kept while only alpha
 * changes.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public class FrameAnimatorFadedDestroyOnAnimationEnd : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve _fadeCurve;

        [SerializeField]
        private float _delayBeforeRemoveInSecs = 1f;
        
        private void Awake()
        {
            var animator = GetComponent<FrameAnimator>();
            animator.OnAnimationEnded += OnOnAnimationEnded;
        }

        private void OnOnAnimationEnded()
        {
            StartCoroutine(ProcessFade());
        }

        private IEnumerator ProcessFade()
        {
            yield return new WaitForSeconds(_delayBeforeRemoveInSecs);
            var spriteRenderer = GetComponent<SpriteRenderer>();
            var origColor = spriteRenderer.color;

            var dt = 0f;
            var duration = _fadeCurve[_fadeCurve.length - 1].time;
            // A do-while applies at least one alpha sample even when the curve's last key is at
            // time zero.
            do
            {
                origColor.a = _fadeCurve.Evaluate(dt);
                spriteRenderer.color = origColor;

                yield return new WaitForEndOfFrame();
                dt += Time.deltaTime;

            } while (dt < duration);
            
            Destroy(gameObject);
        }
    }
}
