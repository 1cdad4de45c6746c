/*
 * Plays a warp-out effect once on the Fx() animator. At the frame set by _hideAtFrame, it hides
 * the creature's renderers but keeps the effect's renderer on. When the one-shot playback ends,
 * the state removes itself from the view. Hide cancels a pending hide coroutine, then stops and
 * deactivates the effect.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public class WarpOutVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _frames;

        [SerializeField]
        private int _hideAtFrame;

        private Coroutine _hideRoutine;

        protected override bool IsOverlay => true;

        public override CreatureVisualState VisualState => CreatureVisualState.WarpOut;

        public override void Show()
        {
            base.Show();
            FrameAnimator frameAnimator = Fx();
            frameAnimator.gameObject.SetActive(value: true);
            frameAnimator.SetSprites(_frames);
            frameAnimator.SetFramerate(_framerate);
            frameAnimator.PlayOnce(delegate
            {
                _creatureView.RemoveVisualState(VisualState);
            });
            HideAtFrameIfPossible(frameAnimator);
            RefreshSpriteTransform(_visualEffectOffset);
        }

        public override void Hide()
        {
            base.Hide();
            if (_hideRoutine != null)
            {
                StopCoroutine(_hideRoutine);
                _hideRoutine = null;
            }

            Fx().Stop();
            Fx().gameObject.SetActive(value: false);
        }

        private void HideAtFrameIfPossible(FrameAnimator fx)
        {
            // With no frames or a non-positive framerate, no hide is scheduled, and the creature
            // stays visible for the whole effect.
            if (_frames != null && _frames.Length != 0 && !(_framerate <= 0f))
            {
                // Clamps to the last frame. For example, _hideAtFrame 20 with 8 frames becomes 7,
                // which is 7/12, about 0.58 s, at 12 fps.
                float num = Mathf.Clamp(_hideAtFrame, 0, _frames.Length - 1);
                float delay = num / Mathf.Max(1f, _framerate);
                _hideRoutine = StartCoroutine(HideAt(delay, fx));
            }
        }

        private IEnumerator HideAt(float delay, FrameAnimator fx)
        {
            yield return new WaitForSeconds(delay);
            _creatureView.EnableAllRenderers(enable: false);
            // Turned back on after all renderers are hidden, so the rest of the effect stays
            // visible.
            fx.Renderer.enabled = true;
            _hideRoutine = null;
        }
    }
}
