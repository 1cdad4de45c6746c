// Stands in for the engine's UnityEngine.EventSystems event data: BaseEventData, PointerEventData and RaycastResult.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        /// <summary>
        /// Both cameras are always null in this stub, whereas Unity returns the camera of the
        /// current or press raycast's module.
        /// </summary>
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector2 screenPosition;
    }
}
