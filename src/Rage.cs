
/*
 * Aggressive fight state: while it is active, the owner moves at 1.5 times run speed and shows the
 * panic notification. Each fight step refreshes the target. It then closes in when the target is
 * unseen or the current weapon is melee, and otherwise tries a ranged shot. Every path returns
 * true.
 */
namespace MELLAFEN
{
    public class Rage : FightState
    {
        public override string Name => "Rage";

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            _owner.Creature3dView.AnimatorController.MoveTimeScale =
                Data.Global.PlayerRunMoveTimeScale * 1.5f;
            AiNotificationSystem.Play(_owner, _owner.PanicNotificationComponent, _owner.BehaviourNotifications);
        }

        public override void OnExit()
        {
            base.OnExit();
            _owner.Creature3dView.AnimatorController.MoveTimeScale = Data.Global.PlayerNormalMoveTimeScale;
            AiNotificationSystem.Stop(_owner.PanicNotificationComponent);
        }

        protected override bool ProcessFight(AttackMode attackMode)
        {
            RefreshTarget();
            if (!HasTarget)
            {
                _turnLogger.Log(_owner, "No target");
                return true;
            }

            // Read before the visibility check but used only for IsMelee.
            var weapon = _owner.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>();
            if (!IsTargetSeen)
            {
                _turnLogger.Log(_owner, "Don't see enemy; approaching enemy");
                // MoveToTarget may attack on the way, which it reports through hasAttacked.
                MoveToTarget(out var hasAttacked);
                if (hasAttacked)
                {
                    _turnLogger.Log(_owner, "Attacked enemy with melee");
                }

                return true;
            }

            if (weapon.IsMelee)
            {
                _turnLogger.Log(_owner, "Melee weapon, approaching enemy to attack");
                MoveToTarget(out var hasAttacked);
                if (hasAttacked)
                {
                    _turnLogger.Log(_owner, "Attacked enemy with melee");
                }

                return true;
            }

            // CurrentTarget here is whichever target RefreshTarget left selected.
            if (TryRangeAttack(CurrentTarget))
            {
                _turnLogger.Log(_owner, "Shooting");
            }
            else
            {
                _turnLogger.Log(_owner, "Couldn't fire successfully");
            }
            return true;
        }

        /// <summary>
        /// Keeps a valid target. If the target is invalid, endless hunt accepts any new target
        /// while normal play accepts only a visible one, and failure clears HasTarget.
        /// </summary>
        private void RefreshTarget()
        {
            if (!IsCurrentTargetValid())
            {
                if (_aiBehaviour.IsEndlessHunt)
                {
                    if (!TrySelectNewTarget())
                    {
                        HasTarget = false;
                        return;
                    }
                }
                // for default flow, we only care about visible targets
                else if (!TrySelectVisibleTarget())
                {
                    HasTarget = false;
                    return;
                }
            }

            HasTarget = true;
            if (IsTargetSeen)
            {
                return;
            }

            // If the kept target is unseen, a switch to a visible one is tried; the saved type and
            // id are put back on failure so the unseen target stays selected.
            var origTargetType = _targetType;
            var origTargetId = _targetUniqueId;
            if (!TrySelectVisibleTarget())
            {
                _targetType = origTargetType;
                _targetUniqueId = origTargetId;
            }
        }
    }
}
