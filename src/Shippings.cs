/*
 * Saved state holding the list of shippings and a per-station shipping count keyed by string id.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [RegisterInState]
    public class Shippings : IWrapTypeOnSave
    {
        [Save]
        public List<Shipping> Values = new List<Shipping>();
        [Save]
        public Dictionary<string, int> StationShippingCounts = new Dictionary<string, int>();
    }
}
