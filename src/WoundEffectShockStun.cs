namespace MELLAFEN
{
    /// <summary>
    /// Shock stun: the frozen stun with the shock visual, log entry and progression level.
    /// </summary>
    public class WoundEffectShockStun : WoundEffectFrozenStun
    {
        public override CreatureVisualState CreatureVisualState => CreatureVisualState.Shock;

        protected override int AfterProgressionLevel => Data.Global.ShockStunAfterProgressionLevel;

        public WoundEffectShockStun()
        {
        }

        public WoundEffectShockStun(string slotType, string parentWoundId, string effectId, float value) : base(slotType, parentWoundId, effectId, value)
        {
        }

        protected override void AddLogEntry()
        {
            CombatLogSystem.AddShockStunEntry(_raidMetadata, _combatLog, _creature);
        }
    }
}
