/*
 * Base for timed effects on a creature. Initialize binds the creature, the effect getter and the
 * ID, and ProcessActionPoint lowers Duration by one per call unless Endless is set. The subclasses
 * shown override ProcessActionPoint and guard the countdown with IsTurnStart.
 */
namespace MELLAFEN
{
    public abstract class BaseEffect : IWrapTypeOnSave
    {
        [Save]
        public int OriginalDuration { get; protected set; }

        [Save]
        public int Duration { get; set; }

        [Save]
        public bool Endless { get; set; }

        [Save]
        public int ID { get; protected set; }

        protected IEffectGetter _getEffect;
        protected Creature _creature;

        /// <summary>
        /// True only when a creature is bound, it has processed no action points yet and no AP
        /// refund has been granted. Subclasses use this to treat a call as the start of the
        /// creature's turn.
        /// </summary>
        public bool IsTurnStart
        {
            get
            {
                return _creature != null && _creature.ActionPointsProcessed == 0 && _creature.ApRefundGranted == false;
            }
        }

        public virtual void Initialize(IEffectGetter effectGetter, Creature creature, int id)
        {
            _getEffect = effectGetter;
            _creature = creature;
            ID = id;
        }

        /// <summary>
        /// Rebinds only the creature and leaves the effect getter and ID set by Initialize
        /// unchanged.
        /// </summary>
        public void SetCreature(Creature creature)
        {
            _creature = creature;
        }

        public virtual void ClearDependencies()
        {
        }

        public virtual void PropagateAction(PlayerActionHappened actionHappened)
        {
        }

        public virtual void ProcessActionPoint()
        {
            if (!Endless)
            {
                Duration--;
            }
        }

        public virtual void Merge(BaseEffect other)
        {
        }

        public virtual void OnRemoved()
        {
        }

        public virtual void OnAdded()
        {
        }
    }
}
