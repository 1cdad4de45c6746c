/*
 * Usable, stackable record with a placement effect table, a target object id, an explosion id and
 * a turn count before activation.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class PlaceableDeviceRecord : UsableItemRecord, IStackableRecord
    {
        public short MaxStack { get; set; }
        public Dictionary<string, float> PlacementEffect { get; set; }
        public string TargetObjectId { get; set; }
        public string Explosion { get; set; }
        public int TurnsToActivation { get; set; }
    }
}
