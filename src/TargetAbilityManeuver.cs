/*
 * Sets up the shared ability maneuver for target-cell perks. A perk is usable only while the
 * current state holds a seen target, and it is cast on that state's TargetCellPos.
 */
namespace MELLAFEN
{
    public class TargetAbilityManeuver : AbilityManeuver
    {
        public override PerkAIUsage AIUsage
        {
            get { return PerkAIUsage.TargetCell; }
        }

        protected override bool CanUsePerk(Perk perk)
        {
            return CanUsePerkType();
        }

        protected override bool CanUsePerkType()
        {
            // Perks are not checked one by one. A state that is not a HasTargetState, or that has
            // no seen target, disallows all of them.
            HasTargetState hasTargetState = _aiBehaviour.CurrentState as HasTargetState;
            if (hasTargetState == null)
            {
                return false;
            }

            return hasTargetState.HasTarget && hasTargetState.IsTargetSeen;
        }

        protected override bool TryUsePerk(Perk perk)
        {
            // The state is checked again here. Without a HasTargetState the perk use returns false
            // without casting.
            HasTargetState hasTargetState = _aiBehaviour.CurrentState as HasTargetState;
            if (hasTargetState == null)
            {
                return false;
            }

            CellPosition targetCellPos = hasTargetState.TargetCellPos;
            _turnLogger.LogManeuver(_owner, string.Format("trying to attack {0}", hasTargetState.CurrentTarget));
            return ActiveAbilitySystem.ProcessAbility(_owner, perk, targetCellPos, _mapGrid, _mapRenderer, _turnController, _mapController, _mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _fireController, _visibilites, _entities, _raidMetadata, _magnumProgression, _combatLog, _difficulty, _perkFactory);
        }
    }
}
