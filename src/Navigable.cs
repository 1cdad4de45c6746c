/*
 * Base component for UI elements that keyboard or controller navigation can select. While
 * `_registerNavigable` is set, it adds itself to `UI.Navigation` when enabled and removes itself
 * when disabled. Subclasses override `Select`, `Diselect`, `EvaluateConfirm` and `ProcessInput`,
 * and set `IsInputCaptured` to take over input while selected. A per-direction table can force
 * which element navigation moves to next.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class Navigable : MonoBehaviour
    {
        /// <summary>
        /// Read by the directional search in `Navigation`; a matching entry wins over the geometric
        /// search.
        /// </summary>
        public Dictionary<Direction, Navigable> OverridenTransitions => _overridenTransitions;

        public bool IsInputCaptured { get; protected set; }
        
        [SerializeField]
        private bool _registerNavigable = true;
        
        /// <summary>
        /// Hotkey identifier; a null or empty value means `ExecuteHotkey` never triggers this
        /// element.
        /// </summary>
        public virtual string KeyId => null;
        public virtual bool IsInteractable => true;

        public virtual void Select() { }

        public virtual void Diselect() { }

        public virtual void EvaluateConfirm() { }

        public virtual void ProcessInput() { }

        public virtual void UncaptureInput()
        {
            IsInputCaptured = false;
        }

        public void ClearCustomTransitions()
        {
            _overridenTransitions.Clear();
        }

        /// <summary>
        /// `Dictionary.Add` throws when the direction already has an entry, so call
        /// `ClearCustomTransitions` before redefining one.
        /// </summary>
        public void AddCustomTransition(Direction dir, Navigable nav)
        {
            _overridenTransitions.Add(dir, nav);
        }

        /// <summary>
        /// Returns a local-space point on the rect's boundary in direction `dir`, or the zero
        /// vector when `rect` is null.
        /// </summary>
        public virtual Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if(rect == null)
                return Vector3.zero;
            
            // Scales `dir` so its larger component has magnitude 1, which puts the point on the
            // rectangle's edge rather than on an inscribed ellipse. For example, (0.5, 0.25)
            // becomes (1, 0.5).
            if(dir != Vector2.zero)
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            
            // With a 100x40 rect centred at the origin, (1, 0.5) gives (0, 0) + (50, 10): a point
            // on the right edge, halfway up.
            dir = rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);
            return dir;
        }
        
        protected virtual void OnEnable()
        {
            if (_registerNavigable)
                UI.Navigation.RegisterElement(this);
        }

        protected virtual void OnDisable()
        {
            // Skips unregistering when the `UI` singleton reports no instance.
            if (_registerNavigable && SingletonMonoBehaviour<UI>.Instance != null)
                UI.Navigation.UnregisterElement(this);
        }

        private Dictionary<Direction, Navigable> _overridenTransitions = new Dictionary<Direction, Navigable>();
    }
}
