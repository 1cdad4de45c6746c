/*
 * ItemTrait is the saved per-item copy of a trait. Initialize fills it from an ItemTraitRecord,
 * copying the id, type, context and parameters so they are saved with the item.
 */
using System.Collections.Generic;

namespace MELLAFEN
{ 
    public class ItemTrait
    {
        [Save] public string TraitId;
        [Save] public ItemTraitType ItemTraitType;
        [Save] public TraitContext TraitContext;
        [Save] public List<PerkParameter> Parameters = new List<PerkParameter>();

        public void Initialize(ItemTraitRecord traitRecord)
        {
            // Clearing first makes a repeated Initialize replace the parameters rather than append
            // to them.
            Parameters.Clear();
            Parameters.AddRange(traitRecord.Parameters);
            TraitId = traitRecord.Id;
            ItemTraitType = traitRecord.ItemTraitType;
            TraitContext = traitRecord.TraitContext;
        }
    }
    
    /// <summary>
    /// Config entry for a trait. IsNegative and TooltipIconTag stay on the record and are not
    /// copied into ItemTrait.
    /// </summary>
    public class ItemTraitRecord : ConfigTableRecord
    {
        public ItemTraitType ItemTraitType { get; set; }
        public TraitContext TraitContext { get; set; }
        public bool IsNegative { get; set; }
        public List<PerkParameter> Parameters { get; set; }
        public string TooltipIconTag { get; set; }
    }
}
