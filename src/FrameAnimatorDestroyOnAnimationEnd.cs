/*
 * Destroys its GameObject when the FrameAnimator on the same object raises OnAnimationEnded; that
 * animator must be present at Awake.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class FrameAnimatorDestroyOnAnimationEnd : MonoBehaviour
    {
        private void Awake()
        {
            var animator = GetComponent<FrameAnimator>();
            animator.OnAnimationEnded += OnOnAnimationEnded;
        }

        private void OnOnAnimationEnded()
        {
            Destroy(gameObject);
        }
    }
}
