/*
 * Keeps a saved list of floor ids the scanner has revealed and decides whether a new one may be
 * added. An id of the form "stageN" maps to floor N, and only floors up to the spaceship's
 * HyperWaveScanFloorBonus are accepted.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class HyperwaveScannerDepartment : MagnumDepartment
    {
        [Save] private List<string> _scannedFloors = new List<string>();
        
        public HyperwaveScannerDepartment()
        {}

        public HyperwaveScannerDepartment(string departmentId) : base(departmentId)
        {}

        public bool HasFloorAsScanned(string id)
        {
            return _scannedFloors.Contains(id);
        }
        
        /// <summary>
        /// The active and Bramfatura checks run first, so there even an already scanned floor
        /// reports false. Otherwise a repeat scan returns true without adding a duplicate. With a
        /// bonus of 3, "stage2" is stored, while "stage4" and any unknown id (parsed as -1) return
        /// false.
        /// </summary>
        public bool TryScanFloor(string id)
        {
            if (!IsActiveDepartment() || _travelMetadata.IsInBramfatura)
            {
                return false;
            }
            
            if (HasFloorAsScanned(id))
            {
                return true;
            }
            
            var floorInt = ParseCustomIdToFloor(id);
            
            if (floorInt < 1 || floorInt > _magnumSpaceship.HyperWaveScanFloorBonus)
            {
                return false;
            }
            
            _scannedFloors.Add(id);
            return true;

        }
        
        public void ResetScannedFloorsCount()
        {
            _scannedFloors.Clear();
        }
        
        public override string GetDescription()
        {
            return !IsActiveDepartment() ? string.Empty : Localization.Get("ui.label.standalone");
        }

        private int ParseCustomIdToFloor(string locationCustomId)
        {
            switch (locationCustomId)
            {
                case "stage1":
                    return 1;
                case "stage2":
                    return 2;
                case "stage3":
                    return 3;
                case "stage4":
                    return 4;
                case "stage5":
                    return 5;
                default:
                    return -1;
            }
        }
    }
}
