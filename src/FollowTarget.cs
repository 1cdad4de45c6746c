/*
 * Makes a monster follow a leader creature, identified by a saved unique id, and rest at a
 * distance of exactly two cells from it. When CanShoot is set it first attacks targets seen by the
 * leader or by itself. Each action point clears finished notifications and drops a missing or dead
 * leader; it then tries an attack and falls back to following when the attack fails. Attacking
 * scores every available weapon slot against the target cell, equips the best one, then shoots or
 * steps toward the target. Following picks a step toward the leader, or away when too close, and
 * opens or breaks doors on the way. With Wait set, it does not move toward a leader farther than
 * two cells. Noise turns the monster toward the sound while it has no target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class FollowTarget : FightState
    {
        /// <summary>
        /// Distance 2 is the resting distance. Closer means walking away, and a step that would end
        /// closer than this is not taken.
        /// </summary>
        private const int MIN_DISTANCE_TO_FOLLOW_TARGET = 2;

        [Save] private int _leaderTargetId = -1;
        /// <summary>
        /// Saved, so the alert notification plays only when an attack sequence starts, not on every
        /// attacking action point.
        /// </summary>
        [Save] private bool _isAttacking; 
        
        [Save] public bool CanShoot { get; set; }
        [Save] public bool Wait { get; set; }
        
        /// <summary>
        /// Reused by PickBestWeapon and cleared on each call, to avoid allocating a new dictionary
        /// per action point.
        /// </summary>
        private Dictionary<WeaponSlotType, BasePickupItem> _weaponsCache = new Dictionary<WeaponSlotType, BasePickupItem>();
        /// <summary>
        /// Reused ballistic path handed to the hit estimate in EvaluateWeapon; it is cleared before
        /// each use.
        /// </summary>
        private BallisticPath _pathCache = new BallisticPath();
        private List<CellPosition> _safeSpaciousCells = new List<CellPosition>();
        private List<CellPosition> _safeCells = new List<CellPosition>();
        private List<CellPosition> _unsafeSpaciousCells = new List<CellPosition>();
        private List<CellPosition> _unsafeCells = new List<CellPosition>();
        
        [Inject(false)] private MapRenderer _mapRenderer;

        [Inject(false)] private MapEntities _mapEntities;

        [Inject(false)] private TurnController _turnController;

        [Inject(false)] private AiVisionCalculator _aiVisionCalculator;

        public bool HasFollowTarget { get; private set; }
        public int LeaderTargetId => _leaderTargetId;
        public override string Name => "Follow";
        public override bool CanMeleeAttackDoor => false;
        public override bool CanBeTraitor => false;
        /// <summary>
        /// Not saved. ReactToEvent sets it, ProcessFight clears it after logging, and it keeps the
        /// investigate notification from replaying while set.
        /// </summary>
        private bool _heardNoise;
        
        public override bool ReactsToNoise => true;
        
        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _owner = aiBehaviour.Monster;
            _aiBehaviour = aiBehaviour;
        }

        public override string GetDebugInfo()
        {
            return $"Can attack: {CanShoot}; \n " +
                   $"Can follow: {!Wait}; \n";
        }
        
        /// <summary>
        /// HasFollowTarget is not saved, so it is restored here from the stored leader id; it is
        /// never cleared on this path.
        /// </summary>
        public override void OnReturnEnter()
        {
            if (GetFollowTarget() != null)
            {
                HasFollowTarget = true;
            }
        }

        protected override bool ProcessFight(AttackMode attackMode)
        {
            // A notification whose countdown reached zero has its played flag cleared so it can
            // play again.
            ProcessNotification(_owner.InvestigateNotificationComponent);
            ProcessNotification(_owner.AlertNotificationComponent);
            _turnLogger.StartTurn(_owner);
            var followTarget = GetFollowTarget();
            _turnLogger.Log(_owner, $"Current Target {CurrentTarget.GetTargetInfo()}");
            // DeleteFollowTarget clears only HasFollowTarget; the stored leader id stays, so a
            // later GetFollowTarget still looks it up.
            if (followTarget == null || !followTarget.CreatureData.Health.Alive)
            {
                _turnLogger.Log(_owner, $"No follow target");
                DeleteFollowTarget();
                return true;
            }

            if (_heardNoise)
            {
                _turnLogger.Log(_owner, $"Heard suspicious noise, changed look direction");
                _heardNoise = false;
            }

            // With shooting allowed, following happens only when TryAttack reports false, that is,
            // when there is no target or no attack move succeeded.
            if (CanShoot)
            {
                if (!TryAttack())
                {
                    _turnLogger.Log(_owner, $"Cant/no need to attack, following");
                    TryFollow();
                }
                else
                {
                    _turnLogger.Log(_owner, $"Attacking Target");
                }
            }
            else
            {
                TryFollow();
                _turnLogger.Log(_owner, $"Attacks forbidden, following");
            }

            return true;
        }

        private void ProcessNotification(AiNotification aiNotification)
        {
            if (aiNotification.IsNotificationPlayed && aiNotification.TurnsLeft == 0)
            {
                aiNotification.IsNotificationPlayed = false;
            }
        }

        /// <summary>
        /// Returns false when no target exists, so the caller follows instead. With a melee weapon
        /// or no weapon it steps toward the target; with a ranged one it shoots, and when shooting
        /// fails it steps toward the target. Each reported attack counts toward the base class's
        /// per-turn cap.
        /// </summary>
        private bool TryAttack()
        {
            RefreshTarget();
            if (!HasTarget)
            {
                _isAttacking = false;
                return false;
            }

            _turnLogger.Log(_owner, $"Current Target {CurrentTarget.GetTargetInfo()}");
            if (!_isAttacking)
            {
                AiNotificationSystem.Play(_owner, _owner.AlertNotificationComponent, _owner.BehaviourNotifications);
                _isAttacking = true;
            }

            var target = CurrentTarget;
            var targetPos = target.GetPosition(_owner.CreatureData.Position);
            PickBestWeapon(targetPos);
            // A missing current weapon yields null and is handled like melee, so an unarmed
            // monster closes in.
            var selectedWeapon = _owner.CreatureData.Inventory.CurrentWeapon?.Record<WeaponRecord>();
            if (selectedWeapon == null || selectedWeapon.IsMelee)
            {
                _turnLogger.Log(_owner, $"Moving to target with melee weapon: {target.GetTargetInfo()}");
                var result = MoveToAttack(out var wasAttack, ref targetPos);
                if (wasAttack)
                {
                    _dealtAttacks++;
                }

                return result;
            }

            if (TryRangeAttack(target))
            {
                _turnLogger.Log(_owner, $"Shooting target: {target.GetTargetInfo()}");
                _dealtAttacks++;
                return true;
            }

            _turnLogger.Log(_owner, $"Can't shoot. Going to target: {target.GetTargetInfo()}");
            var res = MoveToAttack(out var wasAtt, ref targetPos);
            if (wasAtt)
            {
                _dealtAttacks++;
            }

            return res;
        }

        /// <summary>
        /// Priority is a target seen by the leader, then one seen by this monster without clearing
        /// the current target, then the current target if still valid. If none of these holds, the
        /// target is set to None.
        /// </summary>
        private void RefreshTarget()
        {
            if (TrySelectLeaderTarget() || TrySelectVisibleTarget(false))
            {
                HasTarget = true;
                return;
            }

            if (!IsCurrentTargetValid())
            {
                SelectTarget(new AiTarget() { Type = AiTargetType.None });
                HasTarget = false;
                return;
            }

            HasTarget = true;
        }

        /// <summary>
        /// Only slots that IsSlotAvailable accepts are scored; a slot whose First item is null is
        /// scored as unarmed by EvaluateWeapon. If no slot is available, the current weapon stays
        /// as it is.
        /// </summary>
        private void PickBestWeapon(CellPosition targetPos)
        {
            _weaponsCache.Clear();
            if (_owner.CreatureData.Inventory.IsSlotAvailable(WeaponSlotType.Primary))
            {
                _weaponsCache[WeaponSlotType.Primary] = _owner.CreatureData.Inventory.PrimarySlot.First;
            }

            if (_owner.CreatureData.Inventory.IsSlotAvailable(WeaponSlotType.Secondary))
            {
                _weaponsCache[WeaponSlotType.Secondary] = _owner.CreatureData.Inventory.SecondarySlot.First;
            }
            
            if (_owner.CreatureData.Inventory.IsSlotAvailable(WeaponSlotType.ServoArm))
            {
                _weaponsCache[WeaponSlotType.ServoArm] = _owner.CreatureData.Inventory.ServoArmSlot.First;
            }
            
            if (_owner.CreatureData.Inventory.IsSlotAvailable(WeaponSlotType.Additional))
            {
                _weaponsCache[WeaponSlotType.Additional] = _owner.CreatureData.Inventory.AdditionalSlot.First;
            }
            
            if (!_weaponsCache.Any())
            {
                return;
            }

            // The first entry seeds the maximum and is skipped in the loop; a later slot replaces
            // it only with a strictly higher score, so the earlier entry wins ties.
            var maxScoreWeapon = EvaluateWeapon(_weaponsCache.First().Value, targetPos);
            var maxScoreWeaponSlotType = _weaponsCache.First().Key;
            foreach (var weaponsData in _weaponsCache)
            {
                if (weaponsData.Key == maxScoreWeaponSlotType)
                {
                    continue;
                }

                var score = EvaluateWeapon(weaponsData.Value, targetPos);
                if (maxScoreWeapon < score)
                {
                    maxScoreWeaponSlotType = weaponsData.Key;
                    maxScoreWeapon = score;
                }
            }
            
            _owner.CreatureData.Inventory.SetCurrentWeaponSlot(maxScoreWeaponSlotType);
            _owner.Creature3dView.RefreshItemsRender(false);
        }

        /// <summary>
        /// The score is +100 when the weapon's reach matches adjacency (melee when adjacent, ranged
        /// otherwise) and -100 when it doesn't. It adds twice the rounded expected damage and
        /// subtracts 1000 when the weapon is broken or can't attack. For example, a ranged weapon
        /// with 4–8 damage against a distant target, at 1.5 average hits, scores 100 + 2 × 9 = 118.
        /// </summary>
        private float EvaluateWeapon(BasePickupItem weaponItem, CellPosition targetPos)
        {
            // Чем больше это значение, тем сильнее оружие отделяется от других, тем нужнее к использованию
            const int distanceScore = 100;
            // Как сильно выбирать более качественное оружие
            const int damageModifier = 2;
            // Минимальный скор, который может получить сломанное оружие
            const int brokenScore = -1000;

            // An empty slot always scores -100 plus twice the average melee damage, whatever the
            // adjacency. For example, melee 2–4 gives -100 + 2 × 6 / 2 = -94.
            if (weaponItem == null)
            {
                return -distanceScore + damageModifier * (_owner.CreatureData.MeleeDamage.minDmg +
                                                          _owner.CreatureData.MeleeDamage.maxDmg) / 2;
            }

            _pathCache.Clear();
            var weaponComponent = weaponItem?.Comp<WeaponComponent>();
            var weaponBreakable = weaponItem?.Comp<BreakableItemComponent>();
            var weaponRecord = weaponItem?.Record<WeaponRecord>();

            var score = 0;
            var isAdjacent = targetPos.IsAdjacent(_owner.CreatureData.Position);
            if ((isAdjacent && weaponRecord.IsMelee) || (!isAdjacent && !weaponRecord.IsMelee))
            {
                score += distanceScore;
            }
            else
            {
                score -= distanceScore;
            }

            var averageHits = FirearmSystem.GetAverageHits(_mapRenderer, _mapGrid, _owner, _pathCache, weaponItem,
                targetPos);
            // Melee weapons add the owner's own melee damage to the weapon's damage; ranged
            // weapons use the weapon damage alone.
            var batchDamageInfo = weaponRecord.IsMelee
                ? weaponRecord.Damage + _owner.CreatureData.MeleeDamage
                : weaponRecord.Damage;
            var avgDmg = (batchDamageInfo.minDmg + batchDamageInfo.maxDmg) / 2;
            var dmg = Mathf.RoundToInt(averageHits * avgDmg);
            score += dmg * damageModifier;

            if (weaponBreakable.IsBroken || !weaponComponent.CanAttack)
            {
                score += brokenScore;
            }

            return score;
        }

        /// <summary>
        /// Looks through the leader's eyes at its line-of-sight level, but with this monster's
        /// valid-target mask and obstacle ids. It picks the target nearest to the leader, not to
        /// this monster, and returns false when no leader or no target exists.
        /// </summary>
        private bool TrySelectLeaderTarget()
        {
            var leader = _creatures.GetCreature(_leaderTargetId);
            if (leader != null)
            {
                var targets = _aiVisionCalculator.FindTargetsInSight(leader,
                    leader.CreatureData.GetLosLevel(),
                    _aiBehaviour.ValidTargetsMask,
                    _aiBehaviour.ObstaclesToKillIds);

                if (targets.Count == 0)
                {
                    return false;
                }

                var leaderPos = leader.CreatureData.Position;
                var target = targets.GetMinItem(target =>
                    CellPosition.DistanceSquared(target.GetPosition(leaderPos), leaderPos));
                SelectTarget(target);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the monster can't move, has no leader, or is waiting while the
        /// leader is farther than two cells. Every other outcome, including standing still or
        /// handling a door, returns true.
        /// </summary>
        private bool TryFollow()
        {
            if (!_owner.CanMove())
            {
                _turnLogger.Log(_owner,"Monster is immobile or rooted, not following");
                return false;
            }

            var followTarget = GetFollowTarget();
            if (followTarget == null)
            {
                _turnLogger.Log(_owner,"No follow target, not following");
                return false;
            }

            if (Wait && CellPosition.Distance(followTarget.CreatureData.Position, _owner.CreatureData.Position) >
                MIN_DISTANCE_TO_FOLLOW_TARGET)
            {
                _turnLogger.Log(_owner,"Waiting, not following");
                return false;
            }

            var bestCellToMove = FindBestFollowCell();
            var currentCell = _mapGrid.GetCell(_owner.CreatureData.Position);
            // The best cell equals the current position when the monster is already at the resting
            // distance or no useful step was found.
            if (bestCellToMove.Equals(_owner.CreatureData.Position))
            {
                _turnLogger.Log(_owner,"Can't/no need to follow");
                return true;
            }

            var cell = _mapGrid.GetCell(bestCellToMove);
            // Doors consume the action instead of a move. A closed door is opened, a blocked one
            // stops the follow, and a shattered one is attacked in melee.
            if (cell.specialFlag == MapCellSpecialFlag.ClosedDoor)
            {
                PlayerInteractionSystem.OpenDoorAsAI(_mapGrid, _creatures, _mapObstacles, _turnController,
                    (int)bestCellToMove.X, (int)bestCellToMove.Y);
                _turnLogger.Log(_owner,"Open door to follow");
                return true;
            }

            if (cell.specialFlag == MapCellSpecialFlag.BlockedDoor)
            {
                _turnLogger.Log(_owner,"door is blocked not following");
                return true;
            }

            if (cell.specialFlag == MapCellSpecialFlag.ShatteredDoor)
            {
                var obstacle = _mapObstacles.Get<Door>((int)cell.X, (int)cell.Y);
                _owner.MeleeAttackDoor(obstacle.Door);
                _turnLogger.Log(_owner,"Breaking door to follow");
                return true;
            }

            // The move is instant when neither the start nor the destination cell is seen.
            _owner.Move((int)bestCellToMove.X, (int)bestCellToMove.Y, instant: !cell.isSeen && !currentCell.isSeen);
            _turnLogger.Log(_owner,"Following");
            return true;
        }

        /// <summary>
        /// Refreshes monster and entity flags around the owner first, so the path search sees
        /// current occupancy. At exactly two cells it stays; closer, it walks away; farther, it
        /// takes the next step on a path to the leader.
        /// </summary>
        private CellPosition FindBestFollowCell()
        {
            CreatureSystem.RefreshMonstersAndEntitiesFlags(_mapGrid, _creatures, _mapEntities,
                _owner.CreatureData.Position, _owner);
            var followTarget = GetFollowTarget();
            if (followTarget == null)
            {
                return _owner.CreatureData.Position;
            }

            var distance = CellPosition.Distance(followTarget.CreatureData.Position, _owner.CreatureData.Position);

            if (distance == MIN_DISTANCE_TO_FOLLOW_TARGET)
            {
                return _owner.CreatureData.Position;
            }

            if (distance < MIN_DISTANCE_TO_FOLLOW_TARGET)
            {
                return GetCellToWalkAway(followTarget);
            }

            var nextCell = _owner.CreatureData.Position;

            // The first attempt drops Monster from the pass mask; if that finds nothing, the
            // second attempt allows cells with monsters.
            var passMask = _owner.DefaultPassMask & ~ObstacleType.Monster;

            var x = 0;
            var y = 0;
            var foundNextPos = _aiBehaviour.GetNextPosToTarget(ref x, ref y, followTarget.CreatureData.Position,
                targetIsObstacle: false, passMask, default);

            if (!foundNextPos)
            {
                if (_aiBehaviour.GetNextPosToTarget(ref x, ref y, followTarget.CreatureData.Position,
                        targetIsObstacle: false, passMask | ObstacleType.Monster, default))
                {
                    nextCell = new CellPosition(x, y);
                }
            }
            else
            {
                nextCell = new CellPosition(x, y);
            }

            // If neither path search found a step, nextCell is still the current position and is
            // returned unchanged. A step that would end closer than two cells to the leader is
            // discarded, so the monster stays put.
            if (CellPosition.Distance(nextCell, followTarget.CreatureData.Position) <
                MIN_DISTANCE_TO_FOLLOW_TARGET)
            {
                return _owner.CreatureData.Position;
            }

            return nextCell;
        }

        private CellPosition GetCellToWalkAway(Creature followTarget)
        {
            return GetCellToWalkAway(_mapGrid, _creatures, _mapEntities, _aiBehaviour, followTarget);
        }

        /// <summary>
        /// Examines the eight neighbouring cells and keeps those that exist, are passable from the
        /// monster's cell under the default mask, and lie at least two cells from the leader. It
        /// sorts them by safety (not dangerous) and space (not a one-wide corridor) and returns a
        /// random cell from the best non-empty group. The pooled lists are released in finally on
        /// every return.
        /// </summary>
        public static CellPosition GetCellToWalkAway(MapGrid mapGrid, Creatures creatures, MapEntities mapEntities,
            AiBehaviour aiBehaviour, Creature followTarget)
        {
            var safeSpaciousCells = CollectionPool<List<CellPosition>, CellPosition>.Get();
            var safeCells = CollectionPool<List<CellPosition>, CellPosition>.Get();
            var unsafeSpaciousCells = CollectionPool<List<CellPosition>, CellPosition>.Get();
            var unsafeCells = CollectionPool<List<CellPosition>, CellPosition>.Get();

            try
            {
                // Flags are refreshed around the leader's position here, not around the monster's.
                CreatureSystem.RefreshMonstersAndEntitiesFlags(mapGrid, creatures, mapEntities,
                    followTarget.CreatureData.Position, aiBehaviour.Monster);

                var passMask = aiBehaviour.DefaultPassMask;
                var monsterPos = aiBehaviour.Monster.CreatureData.Position;
                var monsterMapCell = mapGrid.GetCell(monsterPos);
                for (var dx = -1; dx <= 1; dx++)
                {
                    for (var dy = -1; dy <= 1; dy++)
                    {
                        if (dx == 0 && dy == 0)
                        {
                            continue;
                        }

                        var targetPos = new CellPosition((int)monsterPos.X + dx, (int)monsterPos.Y + dy);
                        var targetCell = mapGrid.GetCell(targetPos);
                        if (targetCell == null || !mapGrid.IsPassable(monsterMapCell, targetCell, passMask))
                        {
                            continue;
                        }

                        if (CellPosition.Distance(targetCell.Position, followTarget.CreatureData.Position) <
                            MIN_DISTANCE_TO_FOLLOW_TARGET)
                        {
                            continue;
                        }

                        var isSafe = !targetCell.IsDangerous();
                        var isSpacious = !targetCell.IsOneWideCorridor;

                        if (isSafe && isSpacious)
                        {
                            safeSpaciousCells.Add(targetPos);
                            continue;
                        }

                        if (isSafe)
                        {
                            safeCells.Add(targetPos);
                            continue;
                        }

                        if (isSpacious)
                        {
                            unsafeSpaciousCells.Add(targetPos);
                            continue;
                        }

                        unsafeCells.Add(targetPos);
                    }
                }

                if (safeSpaciousCells.Count > 0)
                {
                    return safeSpaciousCells.GetRandomItem();
                }

                if (safeCells.Count > 0)
                {
                    return safeCells.GetRandomItem();
                }

                var followTargetIsInDanger = mapGrid.GetCell(followTarget.CreatureData.Position).IsDangerous();
                var monsterIsInDanger = monsterMapCell.IsDangerous();
            
                // Without danger at either position, staying too close is preferred over stepping
                // into a dangerous cell; the unsafe groups are used only when someone is already
                // endangered.
                if (!followTargetIsInDanger && !monsterIsInDanger)
                {
                    return monsterPos;
                }

                if (unsafeSpaciousCells.Count > 0)
                {
                    return unsafeSpaciousCells.GetRandomItem();
                }

                if (unsafeCells.Count > 0)
                {
                    return unsafeCells.GetRandomItem();
                }

                // No usable neighbour exists, so the monster stays in place.
                return monsterPos;
            }
            finally
            {
                CollectionPool<List<CellPosition>, CellPosition>.Release(safeSpaciousCells);
                CollectionPool<List<CellPosition>, CellPosition>.Release(safeCells);
                CollectionPool<List<CellPosition>, CellPosition>.Release(unsafeSpaciousCells);
                CollectionPool<List<CellPosition>, CellPosition>.Release(unsafeCells);
            }
        }

        private Creature GetFollowTarget()
        {
            return _creatures.GetCreature(_leaderTargetId);
        }

        /// <summary>
        /// Stores only the leader's unique id; the creature is looked up again through Creatures on
        /// each use.
        /// </summary>
        public void SetFollowTarget(Creature creature)
        {
            _leaderTargetId = creature.CreatureData.UniqueId;
            HasFollowTarget = true;
        }

        public void DeleteFollowTarget()
        {
            HasFollowTarget = false;
        }

        /// <summary>
        /// Without Wait, it paths toward the target with objects removed from the pass mask and
        /// takes one step through MoveToPosition. With Wait, it acts only when already adjacent to
        /// the target, calling MoveToPosition on the target cell itself. It returns false when the
        /// monster can't move or no step is found.
        /// </summary>
        private bool MoveToAttack(out bool wasAttack, ref CellPosition targetPos)
        {
            wasAttack = false;
            if (!_owner.CanMove())
            {
                return false;
            }

            if (!Wait)
            {
                var passMask = _owner.DefaultPassMask & ~ObstacleType.Obj;
                var x = 0;
                var y = 0;
                if (!_aiBehaviour.GetNextPosToTarget(ref x, ref y, targetPos, targetIsObstacle: false, passMask, default))
                {
                    return false;
                }

                var moveFlag = false;
                return _aiBehaviour.MoveToPosition(x, y, ref wasAttack, ref moveFlag,
                    false, false, false,
                    true, false);
            }

            if (_owner.CreatureData.Position.IsAdjacent(targetPos))
            {
                var moveFlag = false;
                return _aiBehaviour.MoveToPosition(targetPos.X, targetPos.Y, ref wasAttack, ref moveFlag,
                    false, false, false,
                    true, false);
            }

            return false;
        }

        /// <summary>
        /// Noise is ignored while a target exists. Noise in range turns the monster toward the
        /// sound, and the investigate notification plays only when _heardNoise was not already set.
        /// </summary>
        public override void ReactToEvent(IAIEvent aiEvent)
        {
            base.ReactToEvent(aiEvent);
            if (HasTarget)
            {
                return;
            }

            if (aiEvent is not NoiseAIEvent noiseEvent)
            {
                return;
            }

            if (AiBehaviourSystem.IsNoiseInRange(_aiBehaviour, noiseEvent))
            {
                _owner.ChangeDirection(noiseEvent.NoisePosition, false);
                if (!_heardNoise)
                {
                    _heardNoise = true;
                    AiNotificationSystem.Play(_owner, _owner.InvestigateNotificationComponent, _owner.BehaviourNotifications);
                }
            }
        }
    }
}
