/*
 * Shows the burning state on the creature view's shared effect animator. Show activates the
 * animator, plays this state's sprites at the configured framerate, turns the view's burning flag
 * on and places the effect at the offset. Hide stops and deactivates the animator and turns the
 * flag off.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class BurningVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _burningStateSprites;

        public override CreatureVisualState VisualState => CreatureVisualState.Burning;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_burningStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            _creatureView.SetBurning(isBurning: true);
            RefreshSpriteTransform(_visualEffectOffset);
        }

        public override void Hide()
        {
            base.Hide();
            _creatureView.VisualEffectAnimator.Stop();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: false);
            // Clears the flag that Show set, so the view does not stay marked as burning after
            // this state ends.
            _creatureView.SetBurning(isBurning: false);
        }
    }
}
