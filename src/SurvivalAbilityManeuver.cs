/*
 * Sets up the shared ability maneuver for survival perks. Any such perk is allowed once the
 * owner's health percent is at or below 0.5, and it is cast on the owner's own cell.
 */
namespace MELLAFEN
{
    public class SurvivalAbilityManeuver : AbilityManeuver
    {
        public override PerkAIUsage AIUsage
        {
            get { return PerkAIUsage.Survival; }
        }

        protected override bool CanUsePerk(Perk perk)
        {
            return CanUsePerkType();
        }

        protected override bool CanUsePerkType()
        {
            // The perk itself is not checked. A health percent of exactly 0.5 allows it, and 0.51
            // does not.
            return _owner.CreatureData.Health.Percent <= 0.5f;
        }

        protected override bool TryUsePerk(Perk perk)
        {
            bool result = ActiveAbilitySystem.ProcessAbility(_owner, perk, _owner.CreatureData.Position, _mapGrid, _mapRenderer, _turnController, _mapController, _mapObstacles, _mapEntities, _creatures, _itemsOnFloor, _fireController, _visibilites, _entities, _raidMetadata, _magnumProgression, _combatLog, _difficulty, _perkFactory);
            return result;
        }
    }
}
