/*
 * Crafting recipe record with allowed workbenches, an output item, required items and required
 * perks. GenerateId builds the record's id from the output and the inputs.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class WorkbenchReceiptRecord : ConfigTableRecord
    {
        public List<string> AllowedWorkbenches { get; set; }
        public string OutputItem { get; set; }
        public List<ItemQuantity> RequiredItems { get; set; }
        public Dictionary<string, int> RequiredPerks { get; set; }
        
        public void GenerateId()
        {
            // string.Join uses each ItemQuantity's ToString, so the id text depends on that
            // method. For output "x" with two inputs, the id is "x_r_" followed by the two strings
            // joined by '_'.
            Id = OutputItem + "_r_" + string.Join('_', RequiredItems);
        }
    }
}
