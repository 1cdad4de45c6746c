// Stands in for the engine's pointer input module: the host's clicks, typing, hovering and drags reach the UI handlers as the engine's event system sends them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class HostInput
    {
        private const float DoubleClickTime = 0.3f;

        private static readonly List<GameObject> _entered = new List<GameObject>();
        private static GameObject _lastClicked;
        private static float _lastClickTime;
        private static int _clickCount;

        // The object under the pointer, as the host last named it.
        internal static GameObject Hovered { get; private set; }

        // Sends pointer-down, up and click to the nearest handlers from the target up; a second click soon after counts as a double click.
        public static bool Click(GameObject target)
        {
            if (!CanReach(target))
            {
                return false;
            }
            float now = Time.unscaledTime;
            _clickCount = target == _lastClicked && now - _lastClickTime <= DoubleClickTime ? _clickCount + 1 : 1;
            _lastClicked = target;
            _lastClickTime = now;
            PointerEventData data = NewData(target);
            data.clickCount = _clickCount;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            if (EventSystem.current != null && target.GetComponentInParent<Selectable>() == null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            bool handled = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data)) != null;
            handled |= Send<IPointerUpHandler>(target, h => h.OnPointerUp(data)) != null;
            handled |= Send<IPointerClickHandler>(target, h => h.OnPointerClick(data)) != null;
            return handled;
        }

        // Appends the text to the selected input field, as typed keys.
        public static void Type(string text)
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null || !selected.activeInHierarchy)
            {
                return;
            }
            TextEntryField field = selected.GetComponent<TextEntryField>();
            field?.Type(text);
        }

        // Enters the target and each parent not already entered; leaves those entered before that are not its parents.
        public static void PointerEnter(GameObject target)
        {
            if (target == null)
            {
                return;
            }
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            PointerEventData data = NewData(target);
            data.pointerEnter = target;
            foreach (GameObject left in _entered.ToArray())
            {
                if (!chain.Contains(left))
                {
                    _entered.Remove(left);
                    SendTo<IPointerExitHandler>(left, h => h.OnPointerExit(data));
                }
            }
            Hovered = target;
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                if (!_entered.Contains(chain[i]))
                {
                    _entered.Add(chain[i]);
                    SendTo<IPointerEnterHandler>(chain[i], h => h.OnPointerEnter(data));
                }
            }
            foreach (GameObject go in chain)
            {
                SendTo<IPointerMoveHandler>(go, h => h.OnPointerMove(data));
            }
        }

        // Leaves the target and every object entered above it; the pointer is then over nothing.
        public static void PointerExit(GameObject target)
        {
            PointerEventData data = NewData(target);
            for (int i = _entered.Count - 1; i >= 0; i--)
            {
                GameObject left = _entered[i];
                _entered.RemoveAt(i);
                if (left != null)
                {
                    SendTo<IPointerExitHandler>(left, h => h.OnPointerExit(data));
                }
            }
            Hovered = null;
        }

        // Presses on `from`, drags the nearest drag handler over to `to` and releases there.
        public static void Drag(GameObject from, GameObject to)
        {
            if (!CanReach(from))
            {
                return;
            }
            PointerEventData data = NewData(from);
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            Send<IPointerDownHandler>(from, h => h.OnPointerDown(data));
            Send<IInitializePotentialDragHandler>(from, h => h.OnInitializePotentialDrag(data));
            Send<IBeginDragHandler>(from, h => h.OnBeginDrag(data));
            if (to != null)
            {
                PointerEnter(to);
                data.pointerCurrentRaycast = new RaycastResult { gameObject = to, screenPosition = data.position };
            }
            Send<IDragHandler>(from, h => h.OnDrag(data));
            Send<IEndDragHandler>(from, h => h.OnEndDrag(data));
            Send<IPointerUpHandler>(from, h => h.OnPointerUp(data));
        }

        private static bool CanReach(GameObject target)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            EventSystem eventSystem = EventSystem.LastEnabled;
            if (eventSystem != null && !eventSystem.isActiveAndEnabled)
            {
                return false;
            }
            Selectable selectable = target.GetComponentInParent<Selectable>();
            return selectable == null || selectable.IsInteractable();
        }

        private static PointerEventData NewData(GameObject target)
        {
            return new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = Input.mousePosition,
                pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = Input.mousePosition }
            };
        }

        // The nearest object from the target up with an enabled handler of the kind gets the event; returns it.
        private static GameObject Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                if (SendTo(t.gameObject, call))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static bool SendTo<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            bool found = false;
            foreach (Component component in go.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    found = true;
                    call(handler);
                }
            }
            return found;
        }
    }
}
