/*
 * Fires area-of-effect perks at the current target's cell. The behaviour must be in a
 * HasTargetState whose target is held and seen, and the target must lie within the perk's IRadius.
 */
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class AoEAbilityManeuver : AbilityManeuver
    {
        public override PerkAIUsage AIUsage => PerkAIUsage.AoE;

        protected override bool CanUsePerk(Perk perk)
        {
            if (_aiBehaviour.CurrentState is not HasTargetState hasTargetState)
            {
                return false;
            }

            if (CanUsePerkType() == false)
            {
                return false;
            }

            var target = hasTargetState.TargetCellPos;
            // Ranges compare squared values: with IRadius 3 the limit is 9, so a squared distance
            // of 8 passes and 10 fails.
            var radius = perk.Get("IRadius").IntVal;
            return CellPosition.DistanceSquared(target, _owner.CreatureData.Position) <= radius * radius;
        }

        protected override bool CanUsePerkType()
        {
            if (_aiBehaviour.CurrentState is not HasTargetState hasTargetState)
            {
                return false;
            }

            return hasTargetState.HasTarget && hasTargetState.IsTargetSeen;
        }

        protected override bool TryUsePerk(Perk perk)
        {
            if (_aiBehaviour.CurrentState is not HasTargetState hasTargetState)
            {
                return false;
            }

            var target = hasTargetState.TargetCellPos;
            var radius = perk.Get("IRadius").IntVal;

            // The range test is repeated here and short-circuits, so an out-of-range target
            // returns false without processing the ability; the ability is aimed at the target
            // cell, not the owner.
            return CellPosition.DistanceSquared(target, _owner.CreatureData.Position) <= radius * radius &&
                   ActiveAbilitySystem.ProcessAbility(
                _owner,
                perk,
                target,
                _mapGrid,
                _mapRenderer,
                _turnController,
                _mapController,
                _mapObstacles,
                _mapEntities,
                _creatures,
                _itemsOnFloor,
                _fireController,
                _visibilites,
                _entities,
                _raidMetadata,
                _magnumProgression,
                _combatLog,
                _difficulty,
                _perkFactory);
        }
    }
}
