/*
 * Item component that keeps a rolled implant socket count for each wound slot of an augmentation
 * item. The record-taking constructor stores the record and its id. SetImplantSockets then fills
 * the saved dictionary, and the getters sum it or look it up. SetImplantSockets reads the record,
 * which only the second constructor sets and which is not saved, so it needs that constructor to
 * have run on this instance.
 */
using System.Collections.Generic;
using System.Linq;
namespace MELLAFEN
{
    public class AugmentationComponent : PickupItemComponent
    {
        public Dictionary<string, int> RolledImplantSockets => _rolledImplantSockets;

        [Save]
        private string _augmentationId;
        [Save]
        private Dictionary<string, int> _rolledImplantSockets = new();
        private AugmentationRecord _augmentationRecord;

        public AugmentationComponent()
        {
        }

        public AugmentationComponent(BasePickupItemRecord record)
        {
            // The as cast yields null if the record is not an AugmentationRecord, while the id is
            // still taken from it.
            this._augmentationRecord = record as AugmentationRecord;
            this._augmentationId = record.Id;
        }
        
        public void SetImplantSockets(bool rnd)
        {
            foreach (string woundSlotId in this._augmentationRecord.WoundSlotIds)
            {
                // Assigning by key overwrites earlier rolls, so a second call rerolls each slot
                // instead of adding to it.
                this._rolledImplantSockets[woundSlotId] = AugmentationSystem.GetImplantSocketsCount(woundSlotId, rnd);
            }
        }
        public int GetImplantSocketsCount()
        {
            return this._rolledImplantSockets.Values.Sum();
        }

        public int GetImplantSocketsByWoundSlotId(string woundSlotId)
        {
            int result;
            // A slot that was never rolled counts as zero sockets.
            if (!this._rolledImplantSockets.TryGetValue(woundSlotId, out result))
            {
                return 0;
            }
            return result;
        }
    }
}
