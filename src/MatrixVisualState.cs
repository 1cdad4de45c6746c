/*
 * Switches the view's matrix effect on in Show and off in Hide. Neither override calls the base
 * implementation.
 */
namespace MELLAFEN
{
    public class MatrixVisualState : BaseCreatureVisualState
    {
        public override CreatureVisualState VisualState => CreatureVisualState.Matrix;

        public override void Show()
        {
            _creatureView.SetMatrix(isActive: true);
        }

        public override void Hide()
        {
            _creatureView.SetMatrix(isActive: false);
        }
    }
}
