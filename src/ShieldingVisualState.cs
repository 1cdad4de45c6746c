/*
 * Shows the shielding state on the creature view's shared effect animator, using this state's
 * sprites and framerate. The view's burning flag is set while the state is shown. Hide stops and
 * deactivates the animator and clears the flag.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ShieldingVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _shieldingStateSprites;

        public override CreatureVisualState VisualState => CreatureVisualState.Shielding;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_shieldingStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            _creatureView.SetBurning(isBurning: true);
            // Uses only the configured offset, without the descriptor's status height.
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
