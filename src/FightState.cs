/*
 * Base for combat AI states: it caps attacks per turn, chooses a Tactic or Desperate mode for each
 * action point and hands the work to the subclass's ProcessFight. Initialize rolls once whether
 * the best fire mode is used and derives the per-turn attack cap from the preset. Protected
 * helpers let subclasses step toward the current target, shoot or swap away from an unusable
 * weapon, and pick the nearest visible or hostile target. The attack counter is reset on the first
 * and the last action point of a turn, and the single-AP mode roll is cached until ProcessFight
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public abstract class FightState : HasTargetState
    {
        [Inject(false)] protected MapObstacles _mapObstacles;

        [Inject(false)] protected Creatures _creatures;

        [Inject(false)] protected MapGrid _mapGrid;

        [Inject(false)] protected TurnDebugLogger _turnLogger;

        /// <summary>
        /// Rolled once in Initialize against the preset's BestFiremodeChance and passed to every
        /// shot made through TryRangeAttack.
        /// </summary>
        [Save] protected bool _isBestFiremode;
        /// <summary>
        /// Truncated share of the monster's action points, never below 1. For example, 0.5 × 3 AP
        /// gives 1 and 0.2 × 3 gives 0, which is raised to 1.
        /// </summary>
        [Save] protected int _maxAttacksPerTurn;
        /// <summary>
        /// Incremented by subclasses when they attack and compared with _maxAttacksPerTurn in
        /// ProcessActionPoint.
        /// </summary>
        [Save] protected int _dealtAttacks;

        /// <summary>
        /// Caches the mode roll for one-AP monsters so every GetAttackMode call within one
        /// ProcessFight sees the same mode.
        /// </summary>
        [Save] private bool _wasAttackModeRolled;
        [Save] private AttackMode _rolledAttackMode;

        public enum AttackMode
        {
            Tactic,
            Desperate
        }

        protected Monster _owner;
        protected AiPresetRecord _aiPreset;
        protected AiBehaviour _aiBehaviour;

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _owner = aiBehaviour.Monster;
            _aiPreset = aiBehaviour.AiPreset;
            _aiBehaviour = aiBehaviour;
            _isBestFiremode = _aiPreset.BestFiremodeChance >= Random.Range(0f, 1f);
            _maxAttacksPerTurn = Mathf.Max((int)(_aiPreset.MaxAttacksPercent * _owner.ActionPoints), 1);
        }

        public override string GetDebugInfo()
        {
            return $"Is best fire mode: {_isBestFiremode}; Max attacks per turn: {_maxAttacksPerTurn}";
        }

        public override bool ProcessActionPoint()
        {
            _turnLogger.StartTurn(_owner);
            // The first action point of a turn starts a fresh count.
            if (_owner.ActionPointsProcessed == 0)
            {
                _dealtAttacks = 0;
            }

            // Once the cap is reached, the action point is spent doing nothing and ProcessFight is
            // not called.
            if (_dealtAttacks >= _maxAttacksPerTurn)
            {
                _turnLogger.Log(_owner, $"Max attacks reached {_dealtAttacks}/{_maxAttacksPerTurn}, skipping turn");
                return true;
            }

            var attackMode = GetAttackMode();
            _turnLogger.Log(_owner, $"Current attack mode: {attackMode}");

            var result = ProcessFight(attackMode);
            // Clearing the flag after ProcessFight makes the next action point of a one-AP monster
            // roll its mode anew.
            _wasAttackModeRolled = false;

            // The count is also reset on the last action point, index ActionPoints - 1. With 3 AP
            // that is the call where ActionPointsProcessed is 2.
            if (_owner.ActionPointsProcessed == _owner.ActionPoints - 1)
            {
                _dealtAttacks = 0;
            }

            return result;
        }

        /// <summary>
        /// Adds objects and monsters to the default pass mask, so the path search may route through
        /// cells they occupy. When no target exists, wasAttack stays false and nothing happens;
        /// when the monster can't move or no step succeeds, it only turns to face the target.
        /// </summary>
        protected void MoveToTarget(out bool wasAttack, bool avoidGrenades = true)
        {
            var passMask = _owner.DefaultPassMask;
            passMask |= ObstacleType.Obj;
            passMask |= ObstacleType.Monster;
    
            var currentTarget = CurrentTarget;
            wasAttack = false;
            if (currentTarget.Value == null)
            {
                return;
            }

            var targetPos = currentTarget.GetPosition(_owner.CreatureData.Position);

            if (_owner.CanMove())
            {
                var x = 0;
                var y = 0;
                var wasFocus = false;
                // Obstacle targets are flagged so the path search treats the target cell as an
                // obstacle rather than a creature.
                var targetIsObstacle = _targetType == AiTargetType.Obstacle;
                var foundNextPosToTarget =
                    _aiBehaviour.GetNextPosToTarget(ref x, ref y, targetPos, targetIsObstacle, passMask, CurrentTarget);
                if (foundNextPosToTarget)
                {
                    _turnLogger.Log(_owner, $"Found next position: ({x}, {y})");
                }

                var result = foundNextPosToTarget &&
                             _aiBehaviour.MoveToPosition(x, y, ref wasFocus, ref wasAttack, false,
                                 true, false, true,
                                 avoidGrenades);
                if (!result)
                {
                    _owner.ChangeDirection(targetPos, true, false);
                }
            }
            else
            {
                _owner.ChangeDirection(targetPos, true, false);
            }
        }

        protected bool TryRangeAttack(AiTarget target)
        {
            return TryRangeAttack(target.GetPosition(_owner.CreatureData.Position));
        }

        /// <summary>
        /// Fires only when the current weapon is unbroken and able to attack. Otherwise it swaps to
        /// the other weapon, refreshes the render, returns to the idle animation and reports false,
        /// so the caller can fall back to moving.
        /// </summary>
        protected bool TryRangeAttack(CellPosition targetPos)
        {
            var currentWeapon = _owner.CreatureData.Inventory.CurrentWeapon;
            if (!currentWeapon.Comp<BreakableItemComponent>().IsBroken && currentWeapon.Comp<WeaponComponent>().CanAttack)
            {
                return _aiBehaviour.TryShoot(targetPos, _isBestFiremode);
            }

            _owner.CreatureData.Inventory.SwapCurrentWeapon(false);
            _owner.Creature3dView.RefreshItemsRender(false);
            _owner.Creature3dView.PlayAnimation(AnimationType.Idle, false);
            return false;
        }

        /// <summary>
        /// Filters the visible targets through IsTargetValid and selects the one with the smallest
        /// squared distance to the owner. With setNoneOnFalse false, an empty result leaves the
        /// current target fields untouched. The pooled list is released in finally on every return
        /// path.
        /// </summary>
        protected bool TrySelectVisibleTarget(bool setNoneOnFalse = true)
        {
            var hitTargets = CollectionPool<List<AiTarget>, AiTarget>.Get();

            try
            {
                _aiBehaviour.Vision.GetVisibleTargets(hitTargets);

                // Iterates backwards so RemoveAt does not shift entries that have not been checked
                // yet.
                for (var i = hitTargets.Count - 1; i >= 0; i--)
                {
                    var hitTarget = hitTargets[i];
                    if (!IsTargetValid(hitTarget))
                    {
                        hitTargets.RemoveAt(i);
                    }
                }

                if (hitTargets.Count == 0)
                {
                    if (setNoneOnFalse)
                    {
                        _targetType = AiTargetType.None;
                        _targetUniqueId = -1;
                    }

                    return false;
                }

                var ownerPos = _owner.CreatureData.Position;

                var closestTarget = hitTargets.GetMinItem(target =>
                    CellPosition.DistanceSquared(target.GetPosition(ownerPos), ownerPos));
                SelectTarget(closestTarget);

                return true;
            }
            finally
            {
                CollectionPool<List<AiTarget>, AiTarget>.Release(hitTargets);
            }
        }

        /// <summary>
        /// Candidates are monsters of a different alliance plus the player when the alliances
        /// differ. The nearest one is chosen and the target fields are set directly, not through
        /// SelectTarget.
        /// </summary>
        protected bool TrySelectNewTarget()
        {
            var creatures = CollectionPool<List<Creature>, Creature>.Get();

            try
            {
                foreach (var monster in _creatures.Monsters)
                {
                    if (monster.CreatureData.CreatureAlliance != _owner.CreatureData.CreatureAlliance)
                    {
                        creatures.Add(monster);
                    }
                }

                if (_creatures.Player.CreatureData.CreatureAlliance != _owner.CreatureData.CreatureAlliance)
                {
                    creatures.Add(_creatures.Player);
                }

                var ownerPos = _owner.CreatureData.Position;
                var closestCreature =
                    creatures.GetMinItem(creature =>
                        CellPosition.DistanceSquared(ownerPos, creature.CreatureData.Position));

                // Reached when no hostile candidate exists, leaving the current target unchanged.
                if (closestCreature == null)
                {
                    return false;
                }

                _targetType = AiTargetType.Creature;
                _targetUniqueId = closestCreature.CreatureData.UniqueId;

                return true;
            }
            finally
            {
                CollectionPool<List<Creature>, Creature>.Release(creatures);
            }
        }

        /// <summary>
        /// One-AP monsters use the cached random roll. Others fight Tactic while more action points
        /// remain than the attack cap allows, and Desperate otherwise. For example, with a cap of
        /// 2, three AP left gives Tactic and two gives Desperate.
        /// </summary>
        public AttackMode GetAttackMode()
        {
            return _owner.ActionPoints == 1
                ? GetAttackModeFor1AP()
                : _owner.ActionPointsLeft > _maxAttacksPerTurn
                    ? AttackMode.Tactic
                    : AttackMode.Desperate;
        }

        private AttackMode GetAttackModeFor1AP()
        {
            if (!_wasAttackModeRolled)
            {
                // A roll above 0.4 gives Desperate, so a one-AP monster fights Desperate about 60%
                // of the time.
                _rolledAttackMode = Random.Range(0.0f, 1.0f) > 0.4f ? AttackMode.Desperate : AttackMode.Tactic;
                _wasAttackModeRolled = true;
            }

            return _rolledAttackMode;
        }

        /// <summary>
        /// Its return value becomes the result of ProcessActionPoint.
        /// </summary>
        protected abstract bool ProcessFight(AttackMode attackMode);
    }
}
