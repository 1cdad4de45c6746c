/*
 * Augmentation item configuration. An augmentation counts as combined when it lists more than one
 * wound slot.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Serializable]
    public class AugmentationRecord : ItemRecord
    {
        public List<string> WoundSlotIds { get; set; }
        public AugmentationClass AugmentationClass { get; set; }
        public string TooltipIconTag { get; set; }
        public bool IsCombined => WoundSlotIds.Count > 1;
    }
}
