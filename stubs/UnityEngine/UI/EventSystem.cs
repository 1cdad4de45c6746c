// Stands in for the engine's UnityEngine.EventSystems.EventSystem: the current selection and whether the pointer is over UI.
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
