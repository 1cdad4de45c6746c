/*
 * Holds an amount of added action points for a limited number of turns and shows the turns left in
 * the effect view.
 */
namespace MELLAFEN
{
    public class AdrenalinInjectionBuff : Buff, IEffectWithView
    {
        [Save]
        public int AddedAp { get; private set; }

        public AdrenalinInjectionBuff()
        {
        }

        public AdrenalinInjectionBuff(int addedAp, int duration)
        {
            AddedAp = addedAp;
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ProcessActionPoint()
        {
            // Returning early unless IsTurnStart holds means the base countdown runs only on calls
            // made at the creature's turn start, not on every action point.
            if (_creature == null || !IsTurnStart)
            {
                return;
            }

            base.ProcessActionPoint();
        }

        /// <summary>
        /// The view shows Duration, the turns left, as a raw number.
        /// </summary>
        public float ViewValue => Duration;
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => false;
        public bool BlinkOnChange => false;
    }
}
