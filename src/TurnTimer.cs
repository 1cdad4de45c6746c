/*
 * Saved action-point countdown: DecreaseAndCheckTimer lowers APsLeft by one, never below zero, and
 * returns true once it reaches zero.
 */
using UnityEngine;

namespace MELLAFEN
{
    public struct TurnTimer
    {
        [Save]
        public int APsLeft { get; set; }

        public bool DecreaseAndCheckTimer()
        {
            APsLeft = Mathf.Max(APsLeft - 1, 0);
            return APsLeft <= 0;
        }
    }
}
