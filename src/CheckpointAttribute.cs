/*
 * Tags a scenario method with its checkpoint number; ManualIncrement stops the runner from
 * advancing past it automatically.
 */
using System;

namespace MELLAFEN
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CheckpointAttribute : Attribute
    {
        public int Checkpoint { get; private set; }
        public bool ManualIncrement { get; private set; }

        public CheckpointAttribute(int checkpoint, bool manualIncrement = false)
        {
            Checkpoint = checkpoint;
            ManualIncrement = manualIncrement;
        }
    }
}
