/*
 * Drives a monster's offensive fight turn. On entry it can rally its group with an Offense fight
 * call. Each ProcessFight then refreshes the target and closes in when the target is out of sight.
 * Otherwise it chooses between approaching, melee and ranged fire according to the attack mode and
 * the current weapon. RefreshTarget decides whether HasTarget stays set, and it may replace or
 * clear CurrentTarget before any action is taken. Every successful hit, including a melee hit made
 * while moving, increments _dealtAttacks.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Attack : FightState
    {
        public override string Name
        {
            get { return "Offense"; }
        }

        public override string UIName
        {
            get { return "Attack"; }
        }

        public override string GetDebugInfo()
        {
            return "Current target: " + this.CurrentTarget.GetTargetInfo();
        }

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            // A state entered because of a fight call does not send one itself, so a group call
            // does not echo back and forth between members. A group index of -1 means the monster
            // is in no group, and then no call is sent.
            if (aiEvent == null || aiEvent.EventType != AIEventType.FightCall)
            {
                if (this._owner.GroupIndex != -1)
                {
                    FightCallAIEvent doubleCallEvent = new FightCallAIEvent(this.CurrentTarget, FightCallAIEvent.FightType.Offense);
                    // The same event object, carrying the current target and the Offense type,
                    // goes to every monster in Monsters whose group index matches the owner's.
                    foreach (Monster monster in this._creatures.Monsters)
                    {
                        if (monster.GroupIndex == this._owner.GroupIndex)
                        {
                            monster.Behaviour.SendEvent(doubleCallEvent);
                        }
                    }
                }
            }

            AiNotificationSystem.Play(this._owner, this._owner.AlertNotificationComponent, this._owner.BehaviourNotifications);
            this.HasTarget = true;
        }

        /// <summary>
        /// Re-entering the state only restarts the alert notification. The group call and the
        /// HasTarget setup from OnEnter are not repeated.
        /// </summary>
        public override void OnReturnEnter()
        {
            AiNotificationSystem.Play(this._owner, this._owner.AlertNotificationComponent, this._owner.BehaviourNotifications);
        }

        public override void OnExit()
        {
            base.OnExit();
            // Stops the alert notification that OnEnter or OnReturnEnter started.
            AiNotificationSystem.Stop(this._owner.AlertNotificationComponent, false);
        }

        /// <summary>
        /// Always returns true, whether or not an action was taken. With no target it only logs.
        /// With an unseen target it walks toward it whatever the mode. Only a seen target reaches
        /// the mode switch, and modes other than Tactic and Desperate do nothing.
        /// </summary>
        protected override bool ProcessFight(FightState.AttackMode attackMode)
        {
            this.RefreshTarget();
            if (!this.HasTarget)
            {
                this._turnLogger.Log(this._owner, string.Format("No target {0} {1}", this._targetUniqueId, this._targetType));
                return true;
            }

            this._turnLogger.Log(this._owner, "Current target (" + this.CurrentTarget.GetTargetInfo() + ")");
            if (!this.IsTargetSeen)
            {
                this._turnLogger.Log(this._owner, "Don't see target; approaching");
                bool flag;
                // The out flag reports that the move turned into a melee attack, which is counted
                // like any other hit.
                this.MoveToTarget(out flag, true);
                if (flag)
                {
                    this._turnLogger.Log(this._owner, "Attacked enemy with melee");
                    this._dealtAttacks++;
                }

                return true;
            }

            switch (attackMode)
            {
                case FightState.AttackMode.Tactic:
                    this.ProcessTacticMode();
                    break;
                case FightState.AttackMode.Desperate:
                    this.ProcessDesperateMode();
                    break;
            }

            return true;
        }

        /// <summary>
        /// A melee weapon always approaches. A ranged weapon shoots when the distance is within
        /// Range and approaches otherwise. For example, with Range 5 a target at distance 5 is shot
        /// at and one at distance 6 is approached.
        /// </summary>
        private void ProcessTacticMode()
        {
            AiTarget currentTarget = this.CurrentTarget;
            CellPosition position = this._owner.CreatureData.Position;
            WeaponRecord weaponRecord = this._owner.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>();
            int num = CellPosition.Distance(this._owner.CreatureData.Position, currentTarget.GetPosition(position));
            if (weaponRecord.IsMelee)
            {
                this._turnLogger.Log(this._owner, "Melee weapon, approaching target to attack");
                bool flag;
                this.MoveToTarget(out flag, true);
                if (flag)
                {
                    this._turnLogger.Log(this._owner, "Attacked enemy with melee");
                    this._dealtAttacks++;
                }

                return;
            }

            if (weaponRecord.Range >= num)
            {
                if (this.TryRangeAttack(this.CurrentTarget))
                {
                    this._turnLogger.Log(this._owner, "Target is in eff. range. Shooting");
                    this._dealtAttacks++;
                }
                else
                {
                    this._turnLogger.Log(this._owner, "Couldn't fire successfully");
                }

                return;
            }

            this._turnLogger.Log(this._owner, "Target out of eff. range. Approaching");
            bool wasAttack;
            this.MoveToTarget(out wasAttack, true);
            if (wasAttack)
            {
                this._turnLogger.Log(this._owner, "Attacked enemy with melee");
                this._dealtAttacks++;
            }
        }

        /// <summary>
        /// A random roll decides first. With MoveChanceWhileDesperate at 0.3, a roll of 0.2 moves
        /// toward the target and a roll of 0.7 falls through to attacking. Unlike tactic mode, a
        /// ranged weapon fires here without any range check.
        /// </summary>
        private void ProcessDesperateMode()
        {
            WeaponRecord weaponRecord = this._owner.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>();
            float num = Data.Global.MoveChanceWhileDesperate;
            if (Random.Range(0f, 1f) <= num)
            {
                this._turnLogger.Log(this._owner, "Moving to target");
                bool wasAttack;
                this.MoveToTarget(out wasAttack, true);
                if (wasAttack)
                {
                    this._turnLogger.Log(this._owner, "Attacked enemy with melee");
                    this._dealtAttacks++;
                }

                return;
            }

            if (weaponRecord.IsMelee)
            {
                this._turnLogger.Log(this._owner, "Melee weapon, approaching enemy to attack");
                bool wasAttack;
                this.MoveToTarget(out wasAttack, true);
                if (wasAttack)
                {
                    this._turnLogger.Log(this._owner, "Attacked enemy with melee");
                    this._dealtAttacks++;
                }

                return;
            }

            if (this.TryRangeAttack(this.CurrentTarget))
            {
                this._turnLogger.Log(this._owner, "Shooting");
                this._dealtAttacks++;
                return;
            }

            this._turnLogger.Log(this._owner, "Couldn't fire successfully");
        }

        /// <summary>
        /// Keeps a target in this order of priority: a newly selected visible target, then the
        /// current target if it is still valid, then, only for an endless hunt, a freshly selected
        /// target. When all of these fail, the target becomes a None target and HasTarget is
        /// cleared, so the next ProcessFight only logs.
        /// </summary>
        private void RefreshTarget()
        {
            bool flag = this.TrySelectVisibleTarget(false);
            if (flag)
            {
                this.HasTarget = true;
                return;
            }

            if (this.IsCurrentTargetValid())
            {
                this.HasTarget = true;

                return;
            }

            if (this._aiBehaviour.IsEndlessHunt)
            {
                if (this.TrySelectNewTarget())
                {
                    this.HasTarget = true;

                    return;
                }

                this.SelectTarget(new AiTarget
                {
                    Type = AiTargetType.None
                });
                this.HasTarget = false;
            }
            else
            {
                this.SelectTarget(new AiTarget
                {
                    Type = AiTargetType.None
                });
                this.HasTarget = false;
            }
        }
    }
}
