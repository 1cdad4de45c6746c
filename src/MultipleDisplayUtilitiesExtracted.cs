using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    /// <summary>
    /// Screen point of a drag event relative to the display it happens on. The game draws to one
    /// display, so that point is the event's own position.
    /// </summary>
    public static class MultipleDisplayUtilitiesExtracted
    {
        /// <summary>
        /// Writes the relative mouse position to position; false means the drag has no usable
        /// point and the caller ignores it.
        /// </summary>
        public static bool GetRelativeMousePositionForDrag(PointerEventData eventData, ref Vector2 position)
        {
            if (eventData == null)
            {
                return false;
            }

            position = eventData.position;
            return true;
        }
    }
}
