// Stands in for the engine's UnityEngine.EventSystems.EventSystem: the current selection, whether the pointer is over UI, and each frame the input module's pass that lets objects gone inactive leave those the pointer is over.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private GameObject _selected;

        public static EventSystem current { get; set; }

        internal static EventSystem LastEnabled { get; private set; }

        public GameObject currentSelectedGameObject => _selected;

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
            LastEnabled = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
            base.OnDisable();
        }

        // The input module's pass each frame: objects gone inactive leave those the pointer is over.
        protected virtual void Update()
        {
            HostInput.DropInactive();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            _selected = selected;
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData eventData)
        {
            SetSelectedGameObject(selected);
        }

        // The host names the object under the pointer (HostInput.PointerEnter); nothing is hit-tested.
        public bool IsPointerOverGameObject()
        {
            return HostInput.Hovered != null && HostInput.Hovered.activeInHierarchy;
        }
    }
}
