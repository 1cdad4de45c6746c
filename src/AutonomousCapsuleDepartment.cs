/*
 * Manages a capsule that can be dropped onto the mission map, together with a saved item storage.
 * Charges are a saved list of cooldown expiry times: InvokeCapsule adds one entry per successful
 * spawn, ClearMissionsByTime drops entries whose time has passed, and HasFreeCapsule compares what
 * remains with the spaceship's charge count. A second saved list records the ids passed to
 * InvokeCapsule, so CanSpawnCapsuleInStation refuses the same id until ResetStationsWithCapsule
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class AutonomousCapsuleDepartment : MagnumDepartment
    {
        private const string CAPSULE_DESCRIPTOR = "f818bb6d-59f1-4fcf-971b-705d4b2faff1";
        
        [Save] public ItemStorage CapsuleStorage = new ItemStorage(ItemStorageSource.Object, 1, 1);
        /// <summary>
        /// Each entry is the space time at which one spent charge becomes available again, kept in
        /// the order the charges were spent.
        /// </summary>
        [Save] private List<DateTime> _chargesOnCooldown = new List<DateTime>();
        [Save] private List<string> _stationsWithCapsule = new List<string>();
        
        [Inject(false)] private readonly SpaceTime _spaceTime;
        
        public AutonomousCapsuleDepartment()
        {}

        public AutonomousCapsuleDepartment(string departmentId) : base(departmentId)
        {}

        /// <summary>
        /// This only grows the storage. Items are copied out first because RemoveAllItems empties
        /// CapsuleStorage.Items; the storage is then resized to bonusSize by 1 and each item is put
        /// back.
        /// </summary>
        public override void OnPerksUpdated()
        {
            var bonusSize = _magnumSpaceship.AutonomousCapsuleInventorySize;
            if (bonusSize - CapsuleStorage.MaxCapacity > 0)
            {
                var items = new List<BasePickupItem>(CapsuleStorage.Items);
                CapsuleStorage.RemoveAllItems();
                CapsuleStorage.Resize(bonusSize, 1);
                foreach (var basePickupItem in items)
                {
                    CapsuleStorage.TryPutItem(basePickupItem);
                }
            }            
        }

        public void InvokeCapsule(MapGrid mapGrid, Creatures creatures, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, 
            string missionId)
        {
            if (!IsActiveDepartment())
            {
                return;
            }
            
            if (!HasFreeCapsule())
            {
                return;
            }
            
            // When no valid capsule cell is found, nothing is charged or recorded, so the charge
            // stays available.
            if (MapSystem.FindBaronSpawnPos(mapGrid, creatures, itemsOnFloor, mapObstacles, out var spawnPos,
                    15, MapSystem.ValidCellRule.Capsule))
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(
                    SingletonMonoBehaviour<SoundsStorage>.Instance.CallAutonomousCapsule);
                
                SingletonMonoBehaviour<MapObstacleFactory>.Instance.Spawn(
                    CAPSULE_DESCRIPTOR, spawnPos, new CellPosition(13, 0), true);
                
                // The expiry is now plus AutonomousCapsuleRestoreSpeed hours; at 10:00 with a
                // value of 24 it becomes 10:00 the next day.
                _chargesOnCooldown.Add(_spaceTime.Time.AddHours(_magnumSpaceship.AutonomousCapsuleRestoreSpeed));
                _stationsWithCapsule.Add(missionId);
            }
        }

        public void ResetStationsWithCapsule()
        {
            _stationsWithCapsule.Clear();
        }
        
        public void ResetCooldowns()
        {
            _chargesOnCooldown.Clear();
        }

        public override string GetDescription()
        {
            if (!IsActiveDepartment())
            {
                return string.Empty;
            }

            if(HasFreeCapsule())
            {
                var charges = _magnumSpaceship.AutonomousCapsuleChargesCount;
                var restCharges = charges - _chargesOnCooldown.Count;
                
                return FormatHelper.SafeFormat(Localization.Get("ui.magnum.ready"), restCharges.ToString(), charges.ToString());
            }
            else
            {
                // Shows the time left until the first entry in the cooldown list expires.
                return FormatHelper.ToLocalizedDaysAndHours(_chargesOnCooldown.First().Subtract(_spaceTime.Time));
            }   
        }

        /// <summary>
        /// The id must match the missionId earlier passed to InvokeCapsule for the repeat check to
        /// apply. Spawning is also refused inside Bramfatura.
        /// </summary>
        public bool CanSpawnCapsuleInStation(string stationId)
        {
            return HasFreeCapsule() 
                   && !_stationsWithCapsule.Contains(stationId)
                   && !_travelMetadata.IsInBramfatura;
        }

        public void MarkItemsForbidEvacuate()
        {
            foreach (var item in CapsuleStorage.Items)
            {
                ItemInteractionSystem.MarkForbidEvacuate(item);
            }
        }
        
        /// <summary>
        /// Expired cooldowns are purged first, so the answer reflects current space time. With 3
        /// charges and 1 entry left the difference is 2 and a capsule is free; with 3 entries it is
        /// 0 and none is.
        /// </summary>
        private bool HasFreeCapsule()
        {
            if (!IsActiveDepartment())
            {
                return false;
            }

            ClearMissionsByTime();
            
            var charges = _magnumSpaceship.AutonomousCapsuleChargesCount;
            var restCharges =  Mathf.Abs(charges - _chargesOnCooldown.Count);
            return restCharges > 0;
        }
        
        private void ClearMissionsByTime()
        {
            for (var i = _chargesOnCooldown.Count - 1; i >= 0 ; i--)
            {
                if (_chargesOnCooldown[i] <= _spaceTime.Time)
                {
                    _chargesOnCooldown.RemoveAt(i);
                }
            }
        }
    }
}
