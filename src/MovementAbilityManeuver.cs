/*
 * Fires movement perks that relocate the monster toward its seen target. Among the visible cells
 * it can pass, excluding the target's own cell, the one nearest the target becomes the ability's
 * destination.
 */
using System.Collections.Generic;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class MovementAbilityManeuver : AbilityManeuver
    {
        public override PerkAIUsage AIUsage => PerkAIUsage.Movement;

        protected override bool CanUsePerk(Perk perk)
        {
            return CanUsePerkType();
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
            if (_aiBehaviour.CurrentState is not HasTargetState targetState)
            {
                return false;
            }

            if (targetState.HasTarget == false || targetState.IsTargetSeen == false)
            {
                return false;
            }

            var cellsPool = CollectionPool<List<MapCell>, MapCell>.Get();
            
            // Called before the visible cells are read and filtered. The cells come from the
            // vision cache, which may hold a scan made earlier in the turn.
            CreatureSystem.RefreshMonstersAndEntitiesFlags(_mapGrid, _creatures, _mapEntities,
                targetState.TargetCellPos, _owner);
            _aiBehaviour.Vision.GetVisibleCells(cellsPool);
            if (cellsPool.Count == 0)
            {
                CollectionPool<List<MapCell>, MapCell>.Release(cellsPool);
                return false;
            }

            // The loop runs backwards so RemoveAt does not skip entries, and it drops the target's
            // cell so the destination is never that cell.
            for (int i = cellsPool.Count - 1; i >= 0; --i)
            {
                if (cellsPool[i].IsPassable(_owner.DefaultPassMask) == false
                    || cellsPool[i].Position.Equals(targetState.TargetCellPos))
                {
                    cellsPool.RemoveAt(i);
                }
            }

            // The smallest squared distance to the target wins: given cells at 1 and 4, the one at
            // 1 is chosen. The result is null when filtering left nothing.
            var cell = cellsPool.GetMinItem(c => CellPosition.DistanceSquared(c.Position, targetState.TargetCellPos));
            if (cell == null)
            {
                CollectionPool<List<MapCell>, MapCell>.Release(cellsPool);
                return false;
            }

            var result = ActiveAbilitySystem.ProcessAbility(
                _owner,
                perk,
                cell.Position,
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
            // The pooled list is released on every return path.
            CollectionPool<List<MapCell>, MapCell>.Release(cellsPool);
            return result;
        }
    }
}
