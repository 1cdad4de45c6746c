/*
 * Runs a monster's defensive fight turn. It rallies its group with a Defense fight call on entry,
 * then tries to reach cover or keep its distance before attacking. InitializeWalkingMode picks the
 * walking mode, WalkToCover if TryGetCoverPosition finds a spot and WalkAway otherwise. That mode
 * is saved and drops to WalkAway once cover is reached or proves unreachable. Tactic mode attacks
 * only on a turn without a walk, while desperate mode always attacks. Damage recorded by
 * ReactToEvent lets the monster fire at the damage source for a short while when its target is
 * unseen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public class Defense : FightState
    {
        /// <summary>
        /// Saved so that a loaded game resumes walking toward cover or away from the target in the
        /// same mode.
        /// </summary>
        [Save]
        private Defense.WalkingMode _currentWalkingMode;
        /// <summary>
        /// Destination used only while the mode is WalkToCover. It is set together with that mode
        /// in InitializeWalkingMode.
        /// </summary>
        [Save]
        private CellPosition _coverPosition;
        /// <summary>
        /// Half-width of the square searched for cover around the owner. Offsets from -3 to 3 on
        /// each axis give a 7 by 7 square of 49 cells.
        /// </summary>
        private const int COVER_SEARCH_RADIUS = 3;
        /// <summary>
        /// Where the last damage came from, taken from DamageAIEvent.DamageSource. It is used as a
        /// shooting target only while _lastHitMemory is above zero.
        /// </summary>
        [Save]
        private CellPosition _lastHitPosition;
        /// <summary>
        /// Number of fight turns during which the monster may shoot at _lastHitPosition. A damage
        /// event sets it to 2, and each ProcessFight lowers it by one, never below zero.
        /// </summary>
        [Save]
        private int _lastHitMemory;

        public override string Name
        {
            get { return "Defense"; }
        }

        public override string GetDebugInfo()
        {
            return "Current target: " + this.CurrentTarget.GetTargetInfo() + "; \n" + string.Format("Last Hit Position: {0}; Last Hit Memory; {1}", _lastHitPosition, _lastHitMemory);
        }

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            // Same group rally as the offensive state, but with the Defense type. A state entered
            // through a fight call does not broadcast again, so calls do not bounce between group
            // members.
            if (aiEvent == null || aiEvent.EventType != AIEventType.FightCall)
            {
                if (this._owner.GroupIndex != -1)
                {
                    FightCallAIEvent doubleCallEvent = new FightCallAIEvent(this.CurrentTarget, FightCallAIEvent.FightType.Defense);
                    foreach (Monster monster in this._creatures.Monsters)
                    {
                        if (monster.GroupIndex == this._owner.GroupIndex)
                        {
                            monster.Behaviour.SendEvent(doubleCallEvent);
                        }
                    }
                }
            }

            this.HasTarget = true;
            AiNotificationSystem.Play(this._owner, this._owner.AlertNotificationComponent, this._owner.BehaviourNotifications);
            // Cover is searched once per entry, after the target is set. OnReturnEnter does not
            // search again, so a resumed state keeps its saved walking mode.
            this.InitializeWalkingMode();
        }

        public override void OnReturnEnter()
        {
            AiNotificationSystem.Play(this._owner, this._owner.AlertNotificationComponent, this._owner.BehaviourNotifications);
        }

        public override void OnExit()
        {
            base.OnExit();
            AiNotificationSystem.Stop(this._owner.AlertNotificationComponent, false);
        }

        /// <summary>
        /// The memory countdown runs after the turn's actions, so a fresh value of 2 lets the next
        /// two fight turns shoot at the last hit position. The first turn sees 2 and leaves 1, the
        /// second sees 1 and leaves 0, and the third waits.
        /// </summary>
        protected override bool ProcessFight(FightState.AttackMode attackMode)
        {
            this.Process(attackMode);
            this._lastHitMemory = Mathf.Max(0, this._lastHitMemory - 1);
            return true;
        }

        /// <summary>
        /// Nothing else happens without a target. After either mode acts, the owner turns to face
        /// the target's current position, so a walk that changed the facing still ends looking at
        /// the target.
        /// </summary>
        private void Process(FightState.AttackMode attackMode)
        {
            this.RefreshTarget();
            if (!this.HasTarget)
            {
                this._turnLogger.Log(this._owner, string.Format("No target {0} {1}", this._targetUniqueId, this._targetType));
                return;
            }

            this._turnLogger.Log(this._owner, "Current target (" + this.CurrentTarget.GetTargetInfo() + ")");
            switch (attackMode)
            {
                case FightState.AttackMode.Tactic:
                    this.ProcessTacticMode();
                    break;
                case FightState.AttackMode.Desperate:
                    this.ProcessDesperateMode();
                    break;
            }

            CellPosition position = this._owner.CreatureData.Position;
            CellPosition position2 = this.CurrentTarget.GetPosition(position);
            this._owner.ChangeDirection(position2, false, true, true);
        }

        /// <summary>
        /// TryWalk returning true means the turn was spent moving, or attacking on the way. The
        /// explicit attack therefore runs only when no walk happened, for example when the owner is
        /// already far enough away or cannot move.
        /// </summary>
        private void ProcessTacticMode()
        {
            if (!this.TryWalk())
            {
                bool flag = this.TryAttack();
                if (flag)
                {
                    this._dealtAttacks++;
                }
            }
        }

        private void ProcessDesperateMode()
        {
            bool flag = this.TryAttack();
            if (flag)
            {
                this._dealtAttacks++;
            }
        }

        /// <summary>
        /// Returns whether the turn counts as an attack. An unseen target is shot at the remembered
        /// damage source only while the memory lasts. A seen target gets a ranged shot, or, with a
        /// melee weapon, a move toward its cell when adjacent. A melee weapon with a non-adjacent
        /// target makes the owner swap weapons, refresh its rendered items and idle, and the method
        /// returns false.
        /// </summary>
        private bool TryAttack()
        {
            CellPosition position = this._owner.CreatureData.Position;
            CellPosition position2 = this.CurrentTarget.GetPosition(position);
            this._owner.ChangeDirection(position2, false, true, true);
            if (!this.IsTargetSeen)
            {
                if (this._lastHitMemory <= 0)
                {
                    this._turnLogger.Log(this._owner, "Don't see target to attack, waiting");
                    return false;
                }

                bool flag2 = this.TryRangeAttack(this._lastHitPosition);
                this._turnLogger.Log(this._owner, "Shooting at last hit position");
                return flag2;
            }

            bool isMelee = this._owner.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>().IsMelee;
            if (isMelee)
            {
                if (!position.IsAdjacent(position2))
                {
                    this._owner.CreatureData.Inventory.SwapCurrentWeapon(false);
                    this._owner.Creature3dView.RefreshItemsRender(false);
                    this._turnLogger.Log(this._owner, "Target to distant to attack with melee; doing nothing");
                    this._owner.Creature3dView.PlayAnimation(AnimationType.Idle, false);
                    return false;
                }

                bool flag4 = false;

                bool flag5 = false;
                
                this._aiBehaviour.MoveToPosition(position2.X, position2.Y, ref flag4, ref flag5, false, false, false, true, false);
                this._turnLogger.Log(this._owner, "Tried to attack target with melee");
            }
            else
            {
                bool flag6 = this.TryRangeAttack(this.CurrentTarget);
                if (flag6)
                {
                    this._turnLogger.Log(this._owner, "Successfully attacked with ranged weapon");
                    return flag6;
                }

                this._turnLogger.Log(this._owner, "Ranged attack failed");
                return flag6;
            }

            return true;
        }

        /// <summary>
        /// Returns false without moving when the owner cannot move, which lets tactic mode attack
        /// instead. Otherwise the saved walking mode chooses the walk.
        /// </summary>
        private bool TryWalk()
        {
            this._turnLogger.Log(this._owner, string.Format("Current walking mode {0}", this._currentWalkingMode));
            if (!this._owner.CanMove())
            {
                this._turnLogger.Log(this._owner, "Cannot move");
                return false;
            }

            switch (this._currentWalkingMode)
            {
                case Defense.WalkingMode.WalkAway:
                    return this.TryWalkAway();
                case Defense.WalkingMode.WalkToCover:
                    return this.TryWalkToCover();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Takes one step along the route to _coverPosition per call. Having no route, making no
        /// step, or a step that became an attack each switches the mode to WalkAway for the rest of
        /// the state. Reaching the cover cell does the same, so from cover the monster only backs
        /// away when the target is too close.
        /// </summary>
        private bool TryWalkToCover()
        {
            this._turnLogger.Log(this._owner, string.Format("Walking to cover {0}", this._coverPosition));
            int num = 0;
            int num2 = 0;
            // The next-step search uses the owner's default pass mask widened with the
            // BlockedDoor, ClosedDoor and Obj obstacle types, and writes the step coordinates into
            // num and num2.
            bool nextPosToTarget = this._aiBehaviour.GetNextPosToTarget(ref num, ref num2, this._coverPosition, false, this._owner.DefaultPassMask | ObstacleType.BlockedDoor | ObstacleType.ClosedDoor | ObstacleType.Obj, default(AiTarget));
            if (!nextPosToTarget)
            {
                this._turnLogger.Log(this._owner, "Cant found route to cover, forgetting about cover");
                this._currentWalkingMode = Defense.WalkingMode.WalkAway;
                return false;
            }

            bool wasAttack = true;

            bool wasMove = true;

            bool moved = this._aiBehaviour.MoveToPosition(num, num2, ref wasMove, ref wasAttack, false, true, false, true, false);
            if (wasAttack)
            {
                this._dealtAttacks++;
                this._turnLogger.Log(this._owner, "Attacked while tried to walk to cover");
            }

            // Returning wasAttack makes an attack made while stepping count as the turn's action.
            // A plain failed step returns false, so the turn can still attack.
            bool flag4 = !moved || wasAttack;
            if (flag4)
            {
                this._turnLogger.Log(this._owner, "Cant walk to cover, forgetting about cover");
                this._currentWalkingMode = Defense.WalkingMode.WalkAway;
                return wasAttack;
            }

            CellPosition position = this._owner.CreatureData.Position;
            if (position.Equals(this._coverPosition))
            {
                this._turnLogger.Log(this._owner, "Reached cover");
                this._currentWalkingMode = Defense.WalkingMode.WalkAway;
            }

            return true;
        }

        /// <summary>
        /// Backs away only while the target is nearer than the desired distance, compared as
        /// squares. With a desired distance of 5 and the target 3 cells across and 4 down, 9+16=25
        /// is not below 25. The owner then idles and returns false, which leaves the attack to
        /// tactic mode.
        /// </summary>
        private bool TryWalkAway()
        {
            CellPosition position = this._owner.CreatureData.Position;
            CellPosition position2 = this.CurrentTarget.GetPosition(position);
            int desiredDistance = this.GetDesiredDistance();
            if (CellPosition.DistanceSquared(position2, position) >= desiredDistance * desiredDistance)
            {
                this._turnLogger.Log(this._owner, "Too far from target already, no need to walk away");
                this._owner.Creature3dView.PlayAnimation(AnimationType.Idle, false);
                return false;
            }

            this._turnLogger.Log(this._owner, "Walking Away");
            bool wasMove;

            bool wasAttack;
            bool movedAway = this._aiBehaviour.TryMoveAway(position2, out wasMove, out wasAttack, false, true, true, true);
            if (movedAway)
            {
                this._turnLogger.Log(this._owner, "Moved away from target");
            }
            else
            {
                this._turnLogger.Log(this._owner, "Cant moved away from target");
            }

            if (wasAttack)
            {
                this._dealtAttacks++;
                this._turnLogger.Log(this._owner, "Attacked while tried to walk away");
            }

            return movedAway;
        }

        /// <summary>
        /// Unlike the offensive state, there is no endless-hunt search. With no visible target and
        /// an invalid current target, the target becomes None and HasTarget is cleared.
        /// </summary>
        private void RefreshTarget()
        {
            bool flag = this.TrySelectVisibleTarget(false);
            if (flag)
            {
                this.HasTarget = true;
                return;
            }

            if (!this.IsCurrentTargetValid())
            {
                this.SelectTarget(new AiTarget
                {
                    Type = AiTargetType.None
                });
                this.HasTarget = false;
                return;
            }

            this.HasTarget = true;
        }

        private void InitializeWalkingMode()
        {
            CellPosition cellPosition;
            bool flag = this.TryGetCoverPosition(out cellPosition);
            if (flag)
            {
                this._currentWalkingMode = Defense.WalkingMode.WalkToCover;
                this._coverPosition = cellPosition;
                return;
            }

            this._currentWalkingMode = Defense.WalkingMode.WalkAway;
        }

        /// <summary>
        /// Scans each cell in the square around the owner and skips cells closer to the target than
        /// the desired distance minus one; with desired distance 5, cells at squared distance under
        /// 16 are skipped. A kept cell holding an obstacle with both BlockChance and
        /// HitChanceOnShoot above zero contributes its neighbour one step further along the
        /// direction from the target to the owner, if that neighbour exists and is passable. One
        /// candidate is picked at random and kept only if a route to it exists. Otherwise the
        /// method returns false with CellPosition.Zero.
        /// </summary>
        public bool TryGetCoverPosition(out CellPosition coverPosition)
        {
            // Pooled list. The finally block returns it to the pool on every exit path, including
            // the early false returns.
            List<CellPosition> list = CollectionPool<List<CellPosition>, CellPosition>.Get();
            try
            {
                CellPosition position = this._owner.CreatureData.Position;
                AiTarget currentTarget = this.CurrentTarget;
                CellPosition position2 = currentTarget.GetPosition(position);
                Direction direction = position2.CalcDirection(position);
                int desiredDistance = this.GetDesiredDistance();
                for (int i = -COVER_SEARCH_RADIUS; i <= COVER_SEARCH_RADIUS; i++)
                {
                    for (int j = -COVER_SEARCH_RADIUS; j <= COVER_SEARCH_RADIUS; j++)
                    {
                        CellPosition cellPosition = new CellPosition(position.X + i, position.Y + j);
                        bool flag = CellPosition.DistanceSquared(position2, cellPosition) < (desiredDistance - 1) * (desiredDistance - 1);
                        if (!flag)
                        {
                            CellPosition cellPosition2 = cellPosition.ChangePositionByDir(direction);
                            MapCell cell = this._mapGrid.GetCell(cellPosition2, true);
                            bool flag2 = cell == null || !cell.IsPassable(this._aiBehaviour.DefaultPassMask) || !this._aiBehaviour.ShootTargetReachable(position, position2);
                            if (!flag2)
                            {
                                List<MapObstacle> list2 = CollectionPool<List<MapObstacle>, MapObstacle>.Get();
                                bool flag3 = false;
                                try
                                {
                                    this._mapObstacles.TryGetObstaclesAt(cellPosition, list2);
                                    foreach (MapObstacle mapObstacle in list2)
                                    {
                                        bool flag4 = !(mapObstacle == null) && !(mapObstacle.ObstacleHealth == null) && mapObstacle.ObstacleHealth.BlockChance > 0 && mapObstacle.ObstacleHealth.HitChanceOnShoot > 0;
                                        if (flag4)
                                        {
                                            flag3 = true;
                                            break;
                                        }
                                    }
                                }
                                finally
                                {
                                    CollectionPool<List<MapObstacle>, MapObstacle>.Release(list2);
                                }

                                if (flag3)
                                {
                                    list.Add(cellPosition2);
                                }
                            }
                        }
                    }
                }

                if (list.Count == 0)
                {
                    coverPosition = CellPosition.Zero;
                    return false;
                }

                // Only one random candidate is tried. If no route reaches it, the search reports
                // no cover even when other candidates exist.
                CellPosition randomItem = list.GetRandomItem<CellPosition>();
                int num2 = 0;
                int num3 = 0;
                bool nextPosToTarget = this._aiBehaviour.GetNextPosToTarget(ref num2, ref num3, randomItem, false, this._owner.DefaultPassMask, default(AiTarget));
                if (!nextPosToTarget)
                {
                    coverPosition = CellPosition.Zero;
                    return false;
                }

                coverPosition = randomItem;
                return true;
            }
            finally
            {
                CollectionPool<List<CellPosition>, CellPosition>.Release(list);
            }
        }

        /// <summary>
        /// A melee weapon uses the owner's line-of-sight level as the desired distance. A ranged
        /// weapon uses the smaller of its range and that level, so range 4 with level 6 gives 4.
        /// </summary>
        private int GetDesiredDistance()
        {
            WeaponRecord weaponRecord = this._owner.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>();
            bool isMelee = weaponRecord.IsMelee;
            if (isMelee)
            {
                return this._owner.CreatureData.GetLosLevel();
            }

            return Mathf.Min(weaponRecord.Range, this._owner.CreatureData.GetLosLevel());
        }

        /// <summary>
        /// Events other than DamageAIEvent are ignored. Each damage event resets the memory to a
        /// full 2 turns and overwrites the position, so only the most recent source is remembered.
        /// </summary>
        public override void ReactToEvent(IAIEvent aiEvent)
        {
            DamageAIEvent damageAIEvent = aiEvent as DamageAIEvent;
            bool flag = damageAIEvent == null;
            if (!flag)
            {
                this._lastHitMemory = 2;
                this._lastHitPosition = damageAIEvent.DamageSource;
            }
        }

        /// <summary>
        /// The two ways TryWalk can spend a turn. Within this class only InitializeWalkingMode sets
        /// WalkToCover; everything else only moves the mode to WalkAway.
        /// </summary>
        private enum WalkingMode
        {
            WalkAway,
            WalkToCover
        }
    }
}
