/*
 * Holds base damage resists and a table of current resists derived from them. RefreshResists
 * rebuilds that table from scratch. For each base entry it starts from the base percent, then adds
 * the resist from each non-empty inventory slot whose first item has a ResistRecord and is not
 * broken. GetResist reads only the derived table, so it returns 0 for every type until
 * RefreshResists has run.
 */
using System.Collections.Generic;
using System.Collections;
namespace MELLAFEN
{
    public class ResistSheet
    {
        [Save]
        public List<DmgResist> BasicResistSheet { get; private set; }
        public IEnumerable<KeyValuePair<string, float>> CurrentResists => _currentResist;
        private readonly Dictionary<string, float> _currentResist = new();
        public ResistSheet()
        {
        }
        public ResistSheet(List<DmgResist> basicResistSheet)
        {
            // Copies the entries into a new list.
            this.BasicResistSheet = new List<DmgResist>(basicResistSheet);
        }
        public float GetResist(string dmg)
        {
            float resist;
            if (!this._currentResist.TryGetValue(dmg, out resist))
            {
                return 0f;
            }
            return resist;
        }
        /// <summary>
        /// Вызывается после ослабления/экипировки/расэкпирова ачто-либо, для пересчета ValuateResist
        /// </summary>
        public void RefreshResists(Inventory inventory)
        {
            this._currentResist.Clear();
            foreach (DmgResist dmgResist in this.BasicResistSheet)
            {
                // Only damage types in the base sheet get an entry, so item resists to other types
                // are ignored.
                this._currentResist[dmgResist.damage] = dmgResist.resistPercent;
                foreach (ItemStorage itemStorage in inventory.Slots)
                {
                    if (!itemStorage.Empty)
                    {
                        // Only the first item in each slot is counted.
                        BasePickupItem first = itemStorage.First;
                        ResistRecord resistRecord = first.Record<ResistRecord>();
                        if (resistRecord != null)
                        {
                            BreakableItemComponent breakable = first.Comp<BreakableItemComponent>();
                            if (breakable == null || !breakable.IsBroken)
                            {
                                // Example: a base of 0.1 plus two unbroken items at 0.2 each gives
                                // 0.5. Items without a BreakableItemComponent always count.
                                this._currentResist[dmgResist.damage] += resistRecord.GetResist(dmgResist.damage);
                            }
                        }
                    }
                }
            }
        }
    }
}
