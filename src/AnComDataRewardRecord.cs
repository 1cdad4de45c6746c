/*
 * Plain data record that pairs a reward Id with a list of item identifiers.
 */
using System.Collections.Generic;

namespace MELLAFEN 
{
    public class AnComDataRewardRecord 
    {
        public string Id { get; set; }
        public List<string> Items { get; set; }
    }
}
