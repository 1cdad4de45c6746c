/*
 * Shows the stun state on the creature view's shared effect animator and turns the view's
 * grayscale on. Hide stops and deactivates the animator and turns grayscale off. The effect is
 * raised by the descriptor's status height.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class StunVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _stunStateSprites;

        public override CreatureVisualState VisualState => CreatureVisualState.Stun;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_stunStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            // Paired with the call in Hide, which turns grayscale off again.
            _creatureView.SetGrayscale(isOn: true);
            RefreshSpriteTransform(_visualEffectOffset + new Vector3(0f, _creatureView.Descriptor.ActivityStatusY, 0f));
        }

        public override void Hide()
        {
            base.Hide();
            _creatureView.VisualEffectAnimator.Stop();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: false);
            _creatureView.SetGrayscale(isOn: false);
        }
    }
}
