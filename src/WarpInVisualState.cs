/*
 * Plays a warp-in effect once on the Fx() animator while the creature's own renderers stay hidden
 * until a chosen frame. Show hides all renderers, turns on the effect's renderer, and starts a
 * one-shot playback that removes this state from the view when it ends. It then schedules a
 * coroutine that shows the creature after the time _showAtFrame takes to reach. Hide cancels a
 * pending reveal and stops the effect.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public class WarpInVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _frames;

        [SerializeField]
        private int _showAtFrame;

        private Coroutine _showRoutine;

        protected override bool IsOverlay => true;

        public override CreatureVisualState VisualState => CreatureVisualState.WarpIn;

        public override void Show()
        {
            base.Show();
            FrameAnimator obj = Fx();
            _creatureView.EnableAllRenderers(enable: false);
            // Turned on explicitly after the call above, so the effect is drawn while the creature
            // is hidden.
            obj.Renderer.enabled = true;
            obj.gameObject.SetActive(value: true);
            obj.SetSprites(_frames);
            obj.SetFramerate(_framerate);
            obj.PlayOnce(delegate
            {
                _creatureView.RemoveVisualState(VisualState);
            });
            ShowAtFrameIfPossible();
            RefreshSpriteTransform(_visualEffectOffset);
        }

        public override void Hide()
        {
            base.Hide();
            if (_showRoutine != null)
            {
                StopCoroutine(_showRoutine);
                _showRoutine = null;
            }

            Fx().Stop();
            Fx().gameObject.SetActive(value: false);
        }

        private void ShowAtFrameIfPossible()
        {
            // With no frames or no positive framerate, no delay can be computed, so the creature
            // is shown at once.
            if (_frames == null || _frames.Length == 0 || _framerate <= 0f)
            {
                _creatureView.EnableAllRenderers(enable: true);
                return;
            }

            // Clamps the frame index to the sprite range, then divides by the framerate. For
            // example, frame 6 of 10 at 12 fps waits 0.5 s. Framerates below 1 are treated as 1.
            float num = Mathf.Clamp(_showAtFrame, 0, _frames.Length - 1);
            float delay = num / Mathf.Max(1f, _framerate);
            _showRoutine = StartCoroutine(ShowAt(delay));
        }

        private IEnumerator ShowAt(float delay)
        {
            yield return new WaitForSeconds(delay);
            _creatureView.EnableAllRenderers(enable: true);
            // Cleared so Hide does not stop a coroutine that has already finished.
            _showRoutine = null;
        }
    }
}
