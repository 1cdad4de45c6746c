/*
 * Stuns a creature for Duration turns. Adding it optionally writes a combat log entry. Both adding
 * it and each processed action point force the creature's next-turn movement state to Normal if it
 * is currently Normal, and to None otherwise. Merging another stun adds the durations.
 */
namespace MELLAFEN
{
    public class StunEffect : BaseEffect, IEffectWithView, IEffectWithVisualState
    {
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly CombatLog _combatLog;

        private bool _log;

        /// <summary>
        /// The view shows the remaining turns.
        /// </summary>
        public float ViewValue => Duration;

        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => true;
        public bool BlinkOnChange => true;

        public CreatureVisualState CreatureVisualState => CreatureVisualState.Stun;

        public StunEffect()
        {
        }

        public StunEffect(int duration, bool log = true)
        {
            Duration = duration;
            OriginalDuration = duration;
            // When false, OnAdded writes no combat log entry.
            _log = log;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            if (_log)
                CombatLogSystem.AddCommonStunEntry(_raidMetadata, _combatLog, _creature);

            _creature.ForceNextTurnMoveState(_creature != null && _creature.MovementState == CreatureMovementState.Normal
                ? CreatureMovementState.Normal
                : CreatureMovementState.None);
        }

        public override void ProcessActionPoint()
        {
            if (_creature == null)
                return;

            base.ProcessActionPoint();

            _creature.ForceNextTurnMoveState(_creature.MovementState == CreatureMovementState.Normal
                ? CreatureMovementState.Normal
                : CreatureMovementState.None);
        }

        public override void Merge(BaseEffect other)
        {
            var stun = other as StunEffect;
            Duration += stun.Duration;
            // OriginalDuration is reset to the combined total so the shown maximum matches; e.g. 2
            // remaining plus a new 3 gives 5 of 5.
            OriginalDuration = Duration;
        }
    }
}
