/*
 * Shows the ethereal barrier state on the creature view's shared effect animator, using this
 * state's barrier sprites. The view's burning flag is set while the state is shown and cleared on
 * Hide.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class EtherealVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _barrierStateSprites;

        public override CreatureVisualState VisualState => CreatureVisualState.EtherealBarrier;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_barrierStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            _creatureView.SetBurning(isBurning: true);
            // Uses only the configured offset; the descriptor's status height is not added.
            RefreshSpriteTransform(_visualEffectOffset);
        }

        public override void Hide()
        {
            base.Hide();
            _creatureView.VisualEffectAnimator.Stop();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: false);
            _creatureView.SetBurning(isBurning: false);
        }
    }
}
