/*
 * Lets a monster place a device from its inventory on the cell next to it, toward its target.
 * AllowUse requires a HasTargetState with a seen target, a placeable item and a cell where placing
 * is allowed, and then accepts with a 60% chance. ProcessActionPoint places the item in a single
 * action point. OnEnter and OnExit show and hide the hand notification.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public class SetDeviceManeuver : AIManeuver
    {
        [Inject] private MapGrid _mapGrid;
        [Inject] private Creatures _creatures;
        [Inject] private MapEntities _mapEntities;
        [Inject] private Difficulty _difficulty;
        [Inject] private RaidMetadata _raidMetadata;
        [Inject] private TurnController _turnController;
        [Inject] private TurnDebugLogger _turnLogger;
        [Inject] private PerkFactory _perkFactory;
        private AiBehaviour _aiBehaviour;
        private Monster _owner;

        public override string Name
        {
            get { return "SettingDevice"; }
        }

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            _aiBehaviour = aiBehaviour;
            _owner = aiBehaviour.Monster;
        }

        public override bool AllowUse(out float weight)
        {
            HasTargetState hasTargetState = _aiBehaviour.CurrentState as HasTargetState;
            // The order of the checks matters: the state is null-checked before its target fields
            // are read.
            if (hasTargetState == null ||
                !hasTargetState.HasTarget ||
                !hasTargetState.IsTargetSeen ||
                GetPlaceableObject() == null)
            {
                weight = 0f;
                return false;
            }

            CellPosition placePosition = GetPlacePosition(hasTargetState.CurrentTarget.GetPosition(_owner.CreatureData.Position));
            if (!ItemInteractionSystem.CanPlaceObject(_mapGrid, _creatures, _mapEntities, placePosition))
            {
                weight = 0f;
                return false;
            }

            // A roll of 0.6 or below accepts, so 0.42 gives weight 1 and 0.75 rejects this
            // evaluation.
            float num = Random.Range(0f, 1f);
            if (num <= 0.6f)
            {
                weight = 1f;
                return true;
            }

            weight = 0f;
            return false;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
        }

        public override void OnExit()
        {
            base.OnExit();
            AiNotificationSystem.Stop(_owner.HandNotificationComponent, false);
        }

        public override void ProcessActionPoint()
        {
            // Placing requires a FightState, which is narrower than the HasTargetState that
            // AllowUse accepts. In any other state the maneuver only logs and ends.
            FightState fightState = _aiBehaviour.CurrentState as FightState;
            if (fightState == null)
            {
                Debug.Log("Entered set device wihout fight state!");
                IsProcessing = false;
                return;
            }

            _turnLogger.StartTurn(_owner);
            CellPosition position = fightState.CurrentTarget.GetPosition(_owner.CreatureData.Position);
            // The target position and the item are computed again here rather than kept from
            // AllowUse. The maneuver ends after one attempt, whether or not placing succeeds.
            CellPosition placePosition = GetPlacePosition(position);
            BasePickupItem placableObject = GetPlaceableObject();
            bool placeFailed = !ItemInteractionSystem.TryPlaceObject(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController, _mapEntities, _owner, placableObject, placePosition);
            if (!placeFailed)
            {
                _turnLogger.LogManeuver(_owner, $"Placed object succesfully at {placePosition}");
            }
            else
            {
                _turnLogger.LogManeuver(_owner, $"Couldnt place object at {placePosition}");
            }

            IsProcessing = false;
        }

        /// <summary>
        /// The placement cell is always one step from the owner along the direction to the target,
        /// however far away the target is.
        /// </summary>
        private CellPosition GetPlacePosition(CellPosition targetPosition)
        {
            Direction direction = _owner.CreatureData.Position.CalcDirection(targetPosition);
            CellPosition cellPosition = _owner.CreatureData.Position.ChangePositionByDir(direction);
            return cellPosition;
        }

        /// <summary>
        /// Goes through the storages and their items in order and returns the first placeable item.
        /// In the Attack state, items whose record class is Mine are skipped. In any other state
        /// the first placeable item is returned whatever its class. Returns null when nothing
        /// qualifies.
        /// </summary>
        private BasePickupItem GetPlaceableObject()
        {
            bool cantPlaceMine = !(_aiBehaviour.CurrentState is Attack);
            for (int i = 0; i < _owner.CreatureData.Inventory.Storages.Count; i++)
            {
                ItemStorage itemStorage = _owner.CreatureData.Inventory.Storages[i];
                for (int j = 0; j < itemStorage.Items.Count; j++)
                {
                    BasePickupItem basePickupItem = itemStorage.Items[j];
                    bool flag = ItemInteractionSystem.IsPlaceableObject(basePickupItem);
                    if (flag)
                    {
                        PlaceableDeviceRecord placeableDeviceRecord = basePickupItem.Record<PlaceableDeviceRecord>();
                        if (cantPlaceMine || placeableDeviceRecord.ItemClass != ItemClass.Mine)
                        {
                            return basePickupItem;
                        }
                    }
                }
            }

            return null;
        }
    }
}
