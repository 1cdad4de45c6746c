/*
 * Shows the sleep state on the creature view's shared effect animator, using this state's sprites
 * and framerate. Show raises the effect by the descriptor's status height; Hide stops and
 * deactivates the animator.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class SleepVisualState : BaseCreatureVisualState
    {
        [SerializeField]
        private Sprite[] _sleepStateSprites;

        public override CreatureVisualState VisualState => CreatureVisualState.Sleep;

        public override void Show()
        {
            base.Show();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: true);
            _creatureView.VisualEffectAnimator.SetSprites(_sleepStateSprites);
            _creatureView.VisualEffectAnimator.SetFramerate(_framerate);
            _creatureView.VisualEffectAnimator.Play();
            // Offset plus the status height on y. For example, offset y 0.1 with height 1.0 places
            // the effect at 1.1.
            RefreshSpriteTransform(_visualEffectOffset + new Vector3(0f, _creatureView.Descriptor.ActivityStatusY, 0f));
        }

        public override void Hide()
        {
            base.Hide();
            _creatureView.VisualEffectAnimator.Stop();
            _creatureView.VisualEffectAnimator.gameObject.SetActive(value: false);
        }
    }
}
