namespace MELLAFEN
{
    /// <summary>
    /// Shock stun that counts down turns, then moves the parent wound to a set progression level.
    /// It works as the frozen stun does, with the shock visual, log entry and progression level.
    /// </summary>
    public class WoundEffectShockStun : WoundEffect, IEffectWithVisualState
    {
        [Inject(false)] private readonly RaidMetadata _raidMetadata;
        [Inject(false)] private readonly CombatLog _combatLog;

        [Save]
        public int DurationValue { get; set; }

        public override string LocalizedDesc => EffectTag;

        public CreatureVisualState CreatureVisualState => CreatureVisualState.Shock;

        public override float ViewValue => DurationValue;

        public WoundEffectShockStun()
        {
        }

        public WoundEffectShockStun(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId)
        {
            DurationValue = UnityEngine.Mathf.RoundToInt(value);
            Endless = true;
        }

        public override void ProcessActionPoint()
        {
            if (!IsTurnStart)
            {
                return;
            }

            base.ProcessActionPoint();

            if (DurationValue > 0)
            {
                DurationValue--;
            }
            else
            {
                StatusEffectsSystem.ChangeProgressionLevel(
                    ParentWoundId,
                    Data.Global.ShockStunAfterProgressionLevel,
                    _creature.CreatureData.EffectsController,
                    true);

                StatusEffectsSystem.ToggleParentStatusEffectProgression(
                    _creature.CreatureData.EffectsController,
                    ParentWoundId,
                    false);
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();
            if (_creature != null)
            {
                _creature.Creature3dView.AddVisualState(CreatureVisualState);
            }

            // Holds the parent wound's progression while the creature is stunned.
            StatusEffectsSystem.ToggleParentStatusEffectProgression(
                _creature.CreatureData.EffectsController,
                ParentWoundId,
                true);

            CombatLogSystem.AddShockStunEntry(_raidMetadata, _combatLog, _creature);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            StatusEffectsSystem.ToggleParentStatusEffectProgression(
                _creature.CreatureData.EffectsController,
                ParentWoundId,
                false);
        }
    }
}
