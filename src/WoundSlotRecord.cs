using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    /// <summary>
    /// Config row of a body-part slot that can be wounded, amputated and fitted with implants
    /// (woundslots table). Its content descriptor is a WoundSlotDescriptor.
    /// </summary>
    public class WoundSlotRecord : ConfigTableRecord
    {
        /// <summary>
        /// Slot type id (woundslottypes table) shared by the slots of one body part.
        /// </summary>
        public string SlotType { get; set; }

        /// <summary>
        /// "human", "cyborg" or "quasimorph": picks the wound effects of a wound type.
        /// </summary>
        public string NatureType { get; set; }

        /// <summary>
        /// Weight of the slot when a hit picks the wounded slot.
        /// </summary>
        public float SlotWeight { get; set; }
        public bool IsVital { get; set; }
        public bool IsGroundAffected { get; set; }

        public Dictionary<string, float> CoreEffects { get; set; }
        public Dictionary<string, float> AmputationCoreEffects { get; set; }
        public List<string> IgnoreEffects { get; set; }
        public List<string> IgnoreStatusEffects { get; set; }

        /// <summary>
        /// Slot types amputated together with this slot.
        /// </summary>
        public List<string> AdditionalAmputation { get; set; }
        public List<Tuple<float, string>> AmputatedDrop { get; set; }

        /// <summary>
        /// Item id of the weapon used by a bare hand of this slot.
        /// </summary>
        public string BareHandWeapon { get; set; }

        public int ImplantSocketsDefault { get; set; }
        public int ImplantSocketsMin { get; set; }
        public int ImplantSocketsMax { get; set; }
        public Dictionary<string, float> ImplicitBonusEffects { get; set; }
        public Dictionary<string, float> ImplicitPenaltyEffects { get; set; }
    }
}
