/*
 * Groups the frame animators that make up one shuttle look. Hide stops each animator and disables
 * its renderer; Play enables each renderer, sets the framerate and starts it.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ShuttleCutsceneSkin : MonoBehaviour
    {
        public FrameAnimator[] frameAnimators;

        public void Hide()
        {
            foreach (var frameAnimator in frameAnimators)
            {
                frameAnimator.Stop();
                frameAnimator.Renderer.enabled = false;
            }
        }

        /// <summary>
        /// Renderers are re-enabled here because Hide disables them.
        /// </summary>
        public void Play(float framerate)
        {
            foreach (var frameAnimator in frameAnimators)
            {
                frameAnimator.Renderer.enabled = true;
                frameAnimator.SetFramerate(framerate);
                frameAnimator.Play();
            }
        }
    }
}
