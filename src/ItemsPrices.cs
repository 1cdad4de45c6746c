/*
 * Saved state for item prices: per-item price overrides, price histories, and counts of income and
 * expense items.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class ItemsPrices : IWrapTypeOnSave
    {
        /// <summary>
        /// Returns an entry from Prices when one exists. Otherwise it falls back to the Price of
        /// the composite item record's primary ItemRecord.
        /// </summary>
        public float GetPrice(string itemId)
        {
            if (Prices.TryGetValue(itemId, out var price))
            {
                return price;
            }
            
            var itemTemplate = Data.Items.GetRecord(itemId, true) as CompositeItemRecord;
            return ((ItemRecord)itemTemplate.PrimaryRecord).Price;
        }

        [Save]
        public Dictionary<string, float> Prices = new Dictionary<string, float>();

        [Save]
        public Dictionary<string, List<float>> PricesHistory = new Dictionary<string, List<float>>();

        [Save]
        public Dictionary<string, int> IncomeItemsCount = new Dictionary<string, int>();
        [Save]
        public Dictionary<string, int> ExpenseItemsCount = new Dictionary<string, int>();
    }
}
