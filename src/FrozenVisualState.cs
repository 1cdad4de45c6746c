/*
 * Sets the view's frozen flag, then stops and disables the animator controller so the creature
 * holds still. Hide clears the flag, starts Idle and re-enables the controller. Both Show and Hide
 * skip this work while Death is the current animation type, so a dying creature's animation is
 * left untouched.
 */
namespace MELLAFEN
{
    public class FrozenVisualState : BaseCreatureVisualState
    {
        public override CreatureVisualState VisualState => CreatureVisualState.Frozen;

        public override void Show()
        {
            base.Show();
            if (_creatureView.AnimatorController.CurrentAnimationType == AnimationType.Death)
            {
                return;
            }

            _creatureView.SetFrozen(isFrozen: true);
            _creatureView.AnimatorController.Stop();
            _creatureView.AnimatorController.enabled = false;
        }

        public override void Hide()
        {
            base.Hide();
            if (_creatureView.AnimatorController.CurrentAnimationType == AnimationType.Death)
            {
                return;
            }

            _creatureView.SetFrozen(isFrozen: false);
            _creatureView.AnimatorController.Play(AnimationType.Idle);
            _creatureView.AnimatorController.enabled = true;
        }
    }
}
