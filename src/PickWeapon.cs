/*
 * Walks the owner to the cell given to SetWeaponPos. On arrival it adds the first item there that
 * AiBehaviourSystem.IsValidWeapon accepts, refreshes the view and reports IsDone. Each action
 * point takes one routed step, and CantMove reflects the latest routing or move failure so an
 * ICantMoveState timer can count stuck time. The hand notification plays on entry and on return,
 * and stops on exit.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class PickWeapon : AIState, ICantMoveState
    {
        [Inject(false)]
        private ItemsOnFloor _itemsOnFloor;

        [Inject(false)] 
        private TurnDebugLogger _turnLogger;

        public override string Name => "PickWeapon";

        public override string UIName => "SeekGift";

        public bool IsDone { get; private set; }
        public bool CantMove { get; private set; }

        private AiBehaviour _aiBehaviour;
        private Monster _owner;

        private CellPosition _weaponPosition;

        public override void Initialize(AiBehaviour behaviour)
        {
            base.Initialize(behaviour);
            _aiBehaviour = behaviour;
            _owner = behaviour.Monster;
        }
        
        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            IsDone = false;
            AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
        }

        public override void OnReturnEnter()
        {
            base.OnReturnEnter();
            AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
        }

        public override bool ProcessActionPoint()
        {
            _turnLogger.StartTurn(_owner);
            // Arrival ends the state even when the cell holds no item pile or no valid weapon; the
            // break means at most one weapon is taken.
            if (_owner.CreatureData.Position.Equals(_weaponPosition))
            {
                var weaponOnFloor = _itemsOnFloor.Get(_weaponPosition);
                if (weaponOnFloor != null)
                {
                    foreach (var i in weaponOnFloor.Storage.Items)
                    {
                        if (AiBehaviourSystem.IsValidWeapon(_aiBehaviour, i))
                        {
                            _turnLogger.Log(_owner, "Weapon picked!");
                            _aiBehaviour.Monster.AddItem(i);
                            break;
                        }
                    }
                }
                _owner.Creature3dView.PlayAnimation(AnimationType.Idle);
                _owner.Creature3dView.RefreshItemsRender();

                _turnLogger.Log(_owner, "State is done!");
                IsDone = true;
                return true;
            }

            var xNext = 0;
            var yNext = 0;
            // The owner's default pass mask plus ObstacleType.Monster, used only for the route
            // search.
            var mask = _owner.DefaultPassMask | ObstacleType.Monster;
            // Finding no route marks the owner stuck, but the action point is still spent; on
            // success, xNext and yNext receive the next step.
            if(!_aiBehaviour.GetNextPosToTarget(ref xNext, ref yNext, _weaponPosition, default, mask, default))
            {
                _turnLogger.Log(_owner, $"Cant find route to {_weaponPosition}");
                CantMove = true;
                return true;
            }

            var wasMove = false;
            var wasAttack = false;
            // CantMove follows the result of this single step, so one successful move clears an
            // earlier stuck flag.
            if (_aiBehaviour.MoveToPosition(xNext, yNext, ref wasMove, ref wasAttack, false, false, false, true))
            {
                _turnLogger.Log(_owner, $"Moved to {_weaponPosition}");
                CantMove = false;
            }
            else
            {
                _turnLogger.Log(_owner, $"Cant move to {_weaponPosition}");
                CantMove = true;
            }
            return true;
        }

        public override void OnExit()
        {
            IsDone = false;
            AiNotificationSystem.Stop(_owner.HandNotificationComponent);
        }
        
        public void SetWeaponPos(CellPosition cellPosition)
        {
            _weaponPosition = cellPosition;
        }
    }
}
