/*
 * Breakable item with a per-damage-type resist table. GetResist returns the percent of the first
 * entry whose damage matches, or 0 when none matches. SetResist overwrites that first match and
 * adds nothing for an unknown type.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ResistRecord : BreakableItemRecord
    {
        public List<DmgResist> ResistSheet { get; protected set; }

        public float GetResist(string dmg)
        {
            for (var i = 0; i < ResistSheet.Count; i++)
            {
                if (ResistSheet[i].damage == dmg)
                {
                    return ResistSheet[i].resistPercent;
                }
            }
            return 0;
        }

        public void SetResist(string dmg, float val)
        {
            for (var i = 0; i < ResistSheet.Count; i++)
            {
                if (ResistSheet[i].damage == dmg)
                {
                    // Reading the entry, changing it and storing it back at the same index makes
                    // the update reach the list even if DmgResist is a struct.
                    var res = ResistSheet[i];
                    res.resistPercent = val;
                    ResistSheet[i] = res;
                    return;
                }
            }
        }
    }
}
