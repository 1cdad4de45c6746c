/*
 * Plays this state's frames on the animator returned by Fx(), not on the view's shared effect
 * animator, and reports itself as an overlay. Hide stops that animator and deactivates its object.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class RootsVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _frames;

        protected override bool IsOverlay => true;

        public override CreatureVisualState VisualState => CreatureVisualState.Roots;

        public override void Show()
        {
            base.Show();
            FrameAnimator frameAnimator = Fx();
            frameAnimator.gameObject.SetActive(value: true);
            frameAnimator.SetSprites(_frames);
            frameAnimator.SetFramerate(_framerate);
            frameAnimator.Play();
            RefreshSpriteTransform(_visualEffectOffset);
        }

        public override void Hide()
        {
            base.Hide();
            Fx().Stop();
            Fx().gameObject.SetActive(value: false);
        }
    }
}
