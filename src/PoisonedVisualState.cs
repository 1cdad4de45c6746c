/*
 * Shows the poisoned state through the creature view's shared effect animator and the view's
 * poisoned flag. Show starts this state's sprites at the configured framerate and sets the flag.
 * Hide clears the flag before stopping and deactivating the animator.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class PoisonedVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _poisonedStateSprites;

        public override CreatureVisualState VisualState => CreatureVisualState.Poisoned;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_poisonedStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            // Adds the descriptor's status height to the offset. For example, offset (0, 0.2, 0)
            // with height 1.1 gives (0, 1.3, 0).
            RefreshSpriteTransform(_visualEffectOffset + new Vector3(0f, _creatureView.Descriptor.ActivityStatusY, 0f));
            _creatureView.SetPoisoned(isActive: true);
        }

        public override void Hide()
        {
            base.Hide();
            _creatureView.SetPoisoned(isActive: false);
            _creatureView.VisualEffectAnimator.Stop();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: false);
        }
    }
}
