// Stands in for the engine's pointer input module: the host's clicks, typing, pointer moves, hovering, held buttons and drags reach the UI handlers as the engine's event system sends them; a handler's exception is logged and delivery goes on.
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
        // The press of a held button: the data, the object that took the press and the drag handler.
        private static PointerEventData _press;
        private static GameObject _pressed;
        private static GameObject _dragged;
        private static bool _dragging;

        // The object under the pointer, as the host last named it.
        internal static GameObject Hovered { get; private set; }

        internal static void Reset()
        {
            _entered.Clear();
            Hovered = null;
            _lastClicked = null;
            _clickCount = 0;
            _press = null;
            _pressed = _dragged = null;
            _dragging = false;
        }

        /// <summary>
        /// The object's rectangle on the screen: its RectTransform's rect at its world position and
        /// scale (the overlay canvas counts in pixels). The stand-in lays nothing out, so this is where
        /// the prefab and the code placed it.
        /// </summary>
        public static Rect ScreenRect(GameObject go)
        {
            Vector3 p = go.transform.position;
            if (!(go.transform is RectTransform rt))
            {
                return new Rect(p.x, p.y, 0f, 0f);
            }
            Rect r = rt.rect;
            Vector3 s = rt.lossyScale;
            return new Rect(p.x + r.x * s.x, p.y + r.y * s.y, r.width * s.x, r.height * s.y);
        }

        /// <summary>The pointer moves to the middle of the object and over it (its pointer-enter runs); a held button drags on.</summary>
        public static void Hover(GameObject target)
        {
            Vector2 centre = ScreenRect(target).center;
            Input.mousePosition = new Vector3(centre.x, centre.y, 0f);
            PointerEnter(target);
            DragPressed();
        }

        /// <summary>
        /// The pointer moves to the screen position. No UI is laid out for a hit test, so it stays over
        /// the UI object it is over while it is inside that object's rectangle, and else leaves it
        /// (pointer-exit) for what lies beneath (the map or the world). A held button drags what it pressed.
        /// </summary>
        public static void Point(Vector2 position)
        {
            Input.mousePosition = new Vector3(position.x, position.y, 0f);
            GameObject over = Hovered;
            if (over != null && over.activeInHierarchy && ScreenRect(over).Contains(position))
            {
                PointerEventData data = NewData(over);
                data.pointerEnter = over;
                for (Transform t = over.transform; t != null; t = t.parent)
                {
                    SendTo<IPointerMoveHandler>(t.gameObject, h => h.OnPointerMove(data));
                }
            }
            else if (over != null)
            {
                PointerExit(over);
            }
            DragPressed();
        }

        /// <summary>
        /// A mouse button goes down over the hovered UI object: pointer-down to the nearest handler,
        /// and the nearest drag handler is made ready. Returns false when the pointer is over no UI.
        /// </summary>
        public static bool Press(PointerEventData.InputButton button)
        {
            Release(button);
            GameObject over = Hovered;
            if (!CanReach(over))
            {
                return false;
            }
            PointerEventData data = NewData(over);
            data.button = button;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            if (EventSystem.current != null && over.GetComponentInParent<Selectable>() == null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            _press = data;
            _pressed = Send<IPointerDownHandler>(over, h => h.OnPointerDown(data)) ?? Nearest<IPointerClickHandler>(over);
            _dragged = Nearest<IDragHandler>(over);
            _dragging = false;
            if (_dragged != null)
            {
                SendTo<IInitializePotentialDragHandler>(_dragged, h => h.OnInitializePotentialDrag(data));
            }
            return true;
        }

        /// <summary>The held button comes up: pointer-up, the drag's end, and a click when the pointer is still over what it pressed and nothing was dragged.</summary>
        public static void Release(PointerEventData.InputButton button)
        {
            PointerEventData data = _press;
            if (data == null || data.button != button)
            {
                return;
            }
            _press = null;
            data.position = Input.mousePosition;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = Hovered, screenPosition = data.position };
            if (_pressed != null)
            {
                SendTo<IPointerUpHandler>(_pressed, h => h.OnPointerUp(data));
            }
            if (_dragging && _dragged != null)
            {
                SendTo<IEndDragHandler>(_dragged, h => h.OnEndDrag(data));
            }
            else if (_pressed != null && Hovered != null && Nearest<IPointerClickHandler>(Hovered) == _pressed)
            {
                data.clickCount = 1;
                SendTo<IPointerClickHandler>(_pressed, h => h.OnPointerClick(data));
            }
            _pressed = _dragged = null;
            _dragging = false;
        }

        // While a button is held over a drag handler, a pointer move begins the drag and drags on.
        private static void DragPressed()
        {
            PointerEventData data = _press;
            if (data == null || _dragged == null || !_dragged.activeInHierarchy)
            {
                return;
            }
            data.position = Input.mousePosition;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = Hovered, screenPosition = data.position };
            if (!_dragging)
            {
                _dragging = true;
                SendTo<IBeginDragHandler>(_dragged, h => h.OnBeginDrag(data));
            }
            SendTo<IDragHandler>(_dragged, h => h.OnDrag(data));
        }

        private static GameObject Nearest<T>(GameObject target) where T : class, IEventSystemHandler
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                foreach (Component component in t.GetComponents<Component>())
                {
                    if (component is T && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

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
            try
            {
                field?.Type(text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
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

        // Objects no longer active are no longer under the pointer: a later hover enters them again.
        internal static void DropInactive()
        {
            _entered.RemoveAll(go => go == null || !go.activeInHierarchy);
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

        // A handler that throws is logged, as the engine's event system does, and the others still get the event.
        private static bool SendTo<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            bool found = false;
            foreach (Component component in go.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                {
                    found = true;
                    try
                    {
                        call(handler);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return found;
        }
    }
}
