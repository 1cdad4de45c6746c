/*
 * Base record for inventory items: categories, tech level, price, weight, item class, and a width
 * in inventory cells that defaults to 1 when the data leaves it unset.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ItemRecord : BasePickupItemRecord
    {
        public List<string> Categories { get; set; }
        public int TechLevel { get; set; }
        public float Price { get; set; }
        public float Weight { get; set; }
        public ItemClass ItemClass { get; set; }


        public int InventoryWidthSize { get; set; } = 1;
    }
}
