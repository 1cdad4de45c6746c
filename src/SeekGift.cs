/*
 * Lures the owner to a gift cell set with SetGiftPos and turns it into a player ally. Every action
 * point first checks that the pile there still holds an item whose class is in the preset's
 * ItemsClassesAsGifts, and ends the state when it does not. Away from the cell, the owner takes
 * one routed step. On the cell, it removes the first such item and runs OnGiftFound. That reports
 * the owner to the win condition as killed, makes it follow the player, switches its alliance and
 * clears its quest flag. ReactsToPlayerGifts and ReactsToNoise both return false here.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class SeekGift : AIState, ICantMoveState
    {
        [Save]
        private CellPosition _giftPos;

        [Inject(false)]
        private TurnDebugLogger _turnLogger;

        [Inject(false)]
        private ItemsOnFloor _itemsOnFloor;

        [Inject(false)]
        private Creatures _creatures;
        [Inject(false)]
        private CombatLog _combatLog;

        [Inject(false)]
        private RaidMetadata _raidMetadata;
        
        [Inject(false)]
        private LocationMetadata _locationMetadata;

        [Save]
        private TurnTimer _cantMoveTimer;
        
        public override string Name => "SeekGift";

        public override bool ReactsToPlayerGifts => false;
        
        public override bool ReactsToNoise => false;

        public bool CantMove { get; private set; }

        public bool IsDone { get; private set; }

        private Monster _owner;
        private AiPresetRecord _aiPreset;
        private AiBehaviour _behaviour;

        public override void Initialize(AiBehaviour behaviour)
        {
            base.Initialize(behaviour);
            _owner = behaviour.Monster;
            _aiPreset = behaviour.AiPreset;
            _behaviour = behaviour;
        }

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            IsDone = false;
            AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
        }

        public override void OnReturnEnter()
        {
            AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
        }

        public override bool ProcessActionPoint()
        {
            _turnLogger.StartTurn(_owner);
            // CheckGift also hands back the pile that is reused when picking the gift below.
            if (!CheckGift(out var itemOnFloor))
            {
                IsDone = true;
                return true;
            }

            if(! _owner.CreatureData.Position.Equals(_giftPos))
            {
                var x = 0; 
				var y = 0;
				var wasMove = false;
				var wasAttack = false;
				// The route search adds ObstacleType.Monster to the behaviour's default pass mask.
				var mask = _behaviour.DefaultPassMask | ObstacleType.Monster;
				// Counts as stuck when routing or moving fails, when no move was made, or when an
				// attack was made. Each of these sets CantMove.
				if (!_behaviour.GetNextPosToTarget(ref x, ref y, _giftPos, default, mask, default) 
					|| !_behaviour.MoveToPosition(x, y, ref wasMove, ref wasAttack,default, default, default, default)
					|| !wasMove  
					|| wasAttack)
					

				{
					_turnLogger.Log(_owner, $"Can't move to gift at {_giftPos}");
					CantMove = true;
				}
				else
				{
					CantMove = false;
					 _turnLogger.Log(_owner, $"Moved to gift at {_giftPos}");
				}
				// Moving uses the whole action point, so the pickup waits for a later one.
				return true;
            }

            // Always true when reached, since the branch above returns for any other cell.
            if (_owner.CreatureData.Position.Equals(_giftPos))
            {
                BasePickupItem item = null;
                // Same class test as CheckGift over the same list, so the first match is taken.
                for (int i = 0; i < itemOnFloor.Storage.Items.Count; ++i)
                {
                    var curItem = itemOnFloor.Storage.Items[i];
                    var itemRecord = curItem.Record<ItemRecord>();
                    var itemClass = itemRecord.ItemClass;
                    if (_aiPreset.ItemsClassesAsGifts.Contains(itemClass))
                    {
                        item = curItem;
                        break;
                    }
                }

                if (item == null)
                {
                    Debug.LogError("gift was not found");
                }
                else
                {
                    itemOnFloor.Storage.Remove(item);
                }

                // Conversion runs whether or not an item was removed.
                OnGiftFound(_giftPos);
                IsDone = true;
                return true;
            }
            return true;
        }

        public override void OnExit()
        {
            base.OnExit();
            AiNotificationSystem.Stop(_owner.HandNotificationComponent);
        }

        private void OnGiftFound(CellPosition giftPos)
        {
            // Stays empty when there is no world or the location lookup yields null.
            var locationCustomId = string.Empty;
            if (_raidMetadata.World != null)
            {
                var locationUniqueId = _locationMetadata.LocationUniqueId;
                var locationMetadata = _raidMetadata.World.GetLocation(locationUniqueId);
                locationCustomId = locationMetadata?.CustomID ?? string.Empty;
            }

            // The converted monster is reported through ProcessMonsterKilled.
            _raidMetadata.WinCondition.ProcessMonsterKilled(_owner, locationCustomId);
            _owner.Behaviour.StartFollowing(_creatures.Player);
            _owner.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            _owner.CreatureData.IsQuestCreature = false;
            _turnLogger.Log(_owner, $"Gift found at {giftPos}");
            CombatLogSystem.AddTurnedAllyEntry(_raidMetadata, _combatLog, _owner, _creatures.Player);
        }

        private bool CheckGift(out ItemOnFloor giftItemOnFloor)
        {
            // Null when no pile lies at the cell, which ends the state.
            giftItemOnFloor = _itemsOnFloor.Get(_giftPos);
            if (giftItemOnFloor == null)
            {
                return false;
            }

            foreach (var item in giftItemOnFloor.Storage.Items)
            {
                var itemRecord = item.Record<ItemRecord>();
                if (_aiPreset.ItemsClassesAsGifts.Contains(itemRecord.ItemClass))
                {
                    return true;
                }
            }

            return false;
        }

        public void SetGiftPos(CellPosition cellPosition)
        {
            _giftPos = cellPosition;
        }
    }
}
