/*
 * Drives the creature view's shared effect animator for the bleed state. Show activates it, loads
 * this state's sprites and framerate, starts playback and positions it; Hide stops it and
 * deactivates its object.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class BleedingVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _bleedingStateSprites;

        public override CreatureVisualState VisualState => CreatureVisualState.Bleed;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_bleedingStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            // Uses only the configured offset, unlike the poisoned, sleep and stun states, which
            // add the descriptor's status height.
            RefreshSpriteTransform(_visualEffectOffset);
        }

        public override void Hide()
        {
            base.Hide();
            _creatureView.VisualEffectAnimator.Stop();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: false);
        }
    }
}
