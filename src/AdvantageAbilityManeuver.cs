/*
 * Fires advantage-type perks at the monster's own position, allowed only while its health is above
 * half.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class AdvantageAbilityManeuver : AbilityManeuver
    {
        public override PerkAIUsage AIUsage => PerkAIUsage.Advantage;

        /// <summary>
        /// Ignores the perk itself, so every advantage perk is usable whenever the health check
        /// passes.
        /// </summary>
        protected override bool CanUsePerk(Perk perk)
        {
            return CanUsePerkType();
        }

        protected override bool CanUsePerkType()
        {
            // The comparison is strictly greater, so a monster at exactly 50% health cannot use
            // these perks.
            return _owner.CreatureData.Health.Percent > 0.5f;
        }

        /// <summary>
        /// Targets the owner's own cell.
        /// </summary>
        protected override bool TryUsePerk(Perk perk)
        {
            return ActiveAbilitySystem.ProcessAbility(
                _owner,
                perk,
                _owner.CreatureData.Position,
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
