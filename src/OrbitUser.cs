/*
 * Base for objects that travel along an OrbitRing: the ring reads the speed and flags and writes
 * Progress.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class OrbitUser : MonoBehaviour
    {
        /// <summary>
        /// Has no setter, so the base class reports 0 and a user stays still unless a subclass
        /// overrides it.
        /// </summary>
        public virtual double NormalizedSpeedPerSec { get; }
        
        [Save]
        public double Progress { get; set; }
        public bool SmoothUpdate { get; set; } = false;
        public bool UpdatePosition { get; set; } = true;
        
        /// <summary>
        /// Does nothing in the base class, so SmoothUpdate only moves subclasses that override
        /// this.
        /// </summary>
        public virtual void SetPositionSmooth(Vector3 newPos, float speed = 1f){}
    }
}
