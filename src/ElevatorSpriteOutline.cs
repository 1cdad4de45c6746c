/*
 * Shows the outline by switching a dedicated highlight sprite renderer on or off to match the
 * outline flag.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ElevatorSpriteOutline : SpriteOutline
    {
        [SerializeField]
        private SpriteRenderer _elevatorHighlight;

        protected override void UpdateOutline(bool outline)
        {
            _elevatorHighlight.enabled = outline;
        }
    }
}
