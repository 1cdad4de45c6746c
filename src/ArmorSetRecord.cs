/*
 * Config table record whose only added data is a list of item strings.
 */
using System.Collections.Generic;
namespace MELLAFEN
{
    public class ArmorSetRecord : ConfigTableRecord
    {
        public List<string> Items { get; set; }
    }
}
