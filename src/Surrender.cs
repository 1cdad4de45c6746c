/*
 * Surrender state: entry turns the owner to its target, drops the first item of the primary and
 * secondary weapon slots, and shows the surrender notification. Each action point then keeps
 * facing a valid target, or clears HasTarget when the target is no longer valid. As an
 * IIgnoreEndlessHunt state, HuntAITimer keeps counting it down under endless hunt.
 */
using System.Linq;

namespace MELLAFEN
{
    public class Surrender : HasTargetState, IIgnoreEndlessHunt
    {
        private Monster _owner;
        private AiBehaviour _aiBehaviour;

        [Inject(false)]
        private MapGrid _mapGrid;
        [Inject(false)]
        private ItemsOnFloor _itemsOnFloor;
        [Inject(false)]
        private TurnDebugLogger _turnDebugLogger;

        public override string Name => "Surrender";

		public override string GetDebugInfo()
		{
			return $"Current target: {CurrentTarget.GetTargetInfo()}";
		}

		public override void Initialize(AiBehaviour behaviour)
        {
            base.Initialize(behaviour);
            _aiBehaviour = behaviour;
            _owner = behaviour.Monster;
        }

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            // Runs before DropWeaponsInFront, which picks its cell from the current LookDirection.
            _owner.ChangeDirection(CurrentTarget.GetPosition(_owner.CreatureData.Position), true, true, true);
            DropWeaponsInFront();
            AiNotificationSystem.Play(_owner, _owner.SurrenderNotificationComponent, _owner.BehaviourNotifications);
        }

        public override void OnReturnEnter()
        {
            AiNotificationSystem.Play(_owner, _owner.SurrenderNotificationComponent, _owner.BehaviourNotifications);
        }

        public override bool ProcessActionPoint()
        {
            _turnDebugLogger.StartTurn(_owner);
            if (!IsCurrentTargetValid())
            {
                // Nothing is faced while the target is invalid.
                HasTarget = false;
                _turnDebugLogger.Log(_owner, "No target");
                return true;
            }

            _owner.ChangeDirection(CurrentTarget.GetPosition(_owner.CreatureData.Position), true);
            _turnDebugLogger.Log(_owner, "Looking at target");
            return true;
        }

        private void DropWeaponsInFront()
        {
            var monsterPos = _owner.CreatureData.Position;
            var lookDir = _owner.CreatureData.LookDirection;

            var cellInFront = monsterPos.ChangePositionByDir(lookDir);
            var dropCell = _mapGrid.GetCell(cellInFront);

            // Captures dropCell by reference, so the fallback assigned below applies to both
            // drops; an empty slot is skipped.
            void DropWeapon(ItemStorage itemStorage)
            {
                if (itemStorage.Empty)
                {
                    return;
                }

                ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, itemStorage.First, dropCell.Position);
            }

            // Falls back to the owner's own cell when the cell ahead is not floor or an object
            // blocks it.
            if (!dropCell.IsFloorSurfaceType || dropCell.IsObjBlockPass)
            {
                dropCell = _mapGrid.GetCell(monsterPos);
            }

            DropWeapon(_owner.CreatureData.Inventory.PrimarySlot);
            DropWeapon(_owner.CreatureData.Inventory.SecondarySlot);
        }
    }
}
