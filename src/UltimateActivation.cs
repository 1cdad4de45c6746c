/*
 * Delays an ultimate for a number of turns while holding its target cell, then calls
 * FinishUltimateActivation with that cell.
 */
namespace MELLAFEN
{
    public class UltimateActivation : BaseEffect
    {
        [Save]
        private CellPosition _target;
        
        public UltimateActivation()
        {
        }

        public UltimateActivation(int skipSteps, CellPosition target)
        {
            _target = target;
            Endless = true;
            Duration = skipSteps;
            OriginalDuration = skipSteps;
        }

        public override void ProcessActionPoint()
        {            
            if (_creature == null || IsTurnStart == false)
                return;

            base.ProcessActionPoint();

            // Counted down here at each turn start while Endless is set; e.g. skipSteps 2 finishes
            // on the second turn start, after which Endless is cleared.
            Duration--;

            if (Duration == 0)
            {
                _creature.FinishUltimateActivation(_target);
                Endless = false;
            }
        }
    }
}
