using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Sits on the minimap image and keeps the mouse cursor position inside it, normalised so
    /// that (0, 0) is the lower left corner and (1, 1) the upper right one.
    /// </summary>
    public class ClickOnMinimapHandler : MonoBehaviour
    {
        public Vector2 NormCursorPos { get; private set; }

        private void Update()
        {
            var rectTransform = transform as RectTransform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, null, out var localPoint);
            var rect = rectTransform.rect;
            NormCursorPos = new Vector2(
                (localPoint.x - rect.position.x) / rect.size.x,
                (localPoint.y - rect.position.y) / rect.size.y);
        }
    }
}
