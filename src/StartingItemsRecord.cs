/*
 * Data record naming a starting item set, its item IDs and its point value.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class StartingItemsRecord
    {
        public string Id { get; set; }

        public List<string> Items { get; set; }

        public int Points { get; set; }
    }
}
