namespace MELLAFEN
{
    /// <summary>
    /// Kills the summoned creature when its countdown hits zero. Endless stays on until then so the
    /// controller does not remove it early.
    /// </summary>
    public class ExpireSummoned : BaseEffect
    {
        public ExpireSummoned() {}
        public ExpireSummoned(int duration)
        {
            Endless = true; //we have to set it to true because if once we decrease duration we don't need it anymore
            Duration = duration;
            OriginalDuration = duration;
        }
        
        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            
            // Decrements on every action point, not only at turn start. The equality check means a
            // start duration of 0 or less never fires.
            Duration--;
            if (Duration == 0)
            {
                _creature.CreatureData.Health.Value = 0;
                Endless = false;
            }
        }
    }
}
