/*
 * Extends the config table record with a settable gender value for each actor.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ActorRecord : ConfigTableRecord
    {
        public Gender Gender { get; set; }
    }
}
