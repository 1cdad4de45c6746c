/*
 * Switches the view's phantom effect on in Show and off in Hide. Neither override calls the base
 * implementation.
 */
namespace MELLAFEN
{
    public class PhantomVisualState : BaseCreatureVisualState
    {
        public override CreatureVisualState VisualState => CreatureVisualState.Phantom;

        public override void Show()
        {
            _creatureView.SetPhantom(isActive: true);
        }

        public override void Hide()
        {
            _creatureView.SetPhantom(isActive: false);
        }
    }
}
