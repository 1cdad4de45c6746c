/*
 * Config table row that describes one difficulty setting: its type, numeric range, option list,
 * page and whether it can be customized.
 */
using System.Collections.Generic;

namespace MELLAFEN 
{
    public class DifficultySettingsRecord : ConfigTableRecord
    {
        public string Type { get; set; }

        public float MinValue { get; set; }

        public float MaxValue { get; set; }

        public List<string> Options { get; set; }

        public string Page { get; set; }


        public bool Customizable { get; set; }
    }
}
