/*
 * Plays a caller-supplied sprite sequence at the given framerate on its own frame animator.
 * Sprites and framerate are set before playback starts.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class DeathBloodAnimationView : MonoBehaviour
    {
        [SerializeField]
        private FrameAnimator _frameAnimator;

        public void Show(Sprite[] deathAnim, int framerate)
        {
            _frameAnimator.SetSprites(deathAnim);
            _frameAnimator.SetFramerate(framerate);
            _frameAnimator.Play();
        }
    }
}
