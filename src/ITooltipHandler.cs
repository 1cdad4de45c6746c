using UnityEngine.EventSystems;

namespace MELLAFEN
{
    /// <summary>
    /// A component that opens a tooltip on hover; CommonButton forwards its own hover and focus to
    /// the handler on the same object, passing null event data.
    /// </summary>
    public interface ITooltipHandler
    {
        void OnPointerEnter(PointerEventData eventData);
        void OnPointerExit(PointerEventData eventData);
    }
}
