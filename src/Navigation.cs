/*
 * Decides which registered `Navigable` is selected and moves that selection from directional
 * input, confirm and menu keys, and hotkeys. Registered elements live in `_navigables`. Each pass
 * filters them into the reused `_navigablesCache`, keeping those that are interactable, active and
 * under one of `UI.GetActiveViews()`. When nothing is selected, `Process` picks the element
 * nearest `_lastSelectedPos`. Movement scores candidates along the input direction unless the
 * current element has an override for that direction. After each selection change the centre of
 * the selected element is saved, so focus can be restored later, including per-`Type` snapshots
 * from `StorePosition`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class Navigation : IProcessable
    {
        public Navigable Selected { get; private set; }

        /// <summary>
        /// Starts the timer that `Process` passes with the key threshold to
        /// `InputController.GetAxis`.
        /// </summary>
        public void Initialize()
        {
            _keyThresholdTimer.Start();
        }

        /// <summary>
        /// Saves the centre of the current selection under `type`, replacing any earlier entry;
        /// does nothing when nothing is selected.
        /// </summary>
        public void StorePosition(Type type)
        {
            if (Selected == null)
                return;

            if (_savedFocusPositions.ContainsKey(type))
                _savedFocusPositions[type] = Selected.transform.GetCenterPosition();
            else
                _savedFocusPositions.Add(type, Selected.transform.GetCenterPosition());
        }

        /// <summary>
        /// Clears the selection and points `_lastSelectedPos` at the saved position, so the next
        /// `Process` selects the eligible element nearest to it. Does nothing for an unknown type.
        /// </summary>
        public void RestorePosition(Type type)
        {
            if (_savedFocusPositions.TryGetValue(type, out var pos))
            {
                _lastSelectedPos = pos;
                Selected = null;
            }
        }

        /// <summary>
        /// Only acts in Controller or KeyboardOnly input mode.
        /// </summary>
        public void Select(Navigable element)
        {
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            if (inputController.Mode != InputController.InputMode.Controller && inputController.Mode != InputController.InputMode.KeyboardOnly) 
                return;

            // An unregistered or hidden element is not selected, but its position is still saved.
            // The next `Process` then selects the visible element nearest to it.
            if (!_navigables.Contains(element))
            {
                Selected = null;
                SaveSelectedLastPos(element);
                return;
            }

            var activeViews = UI.GetActiveViews();
            var elementIsInsideActiveViews = false;
            foreach (var view in activeViews)
            {
                if (element.transform.IsChildOf(view.transform))
                {
                    elementIsInsideActiveViews = true;
                    break;
                }
            }

            if (!elementIsInsideActiveViews)
            {
                Selected = null;
                SaveSelectedLastPos(element);
                return;
            }

            // Deselects every other element before selecting this one, so at most one registered
            // element shows as selected.
            DiselectAll(element);
            Selected = element;
            SaveSelectedLastPos(element);
            Selected.Select();
        }

        // ReSharper disable once FlagArgument
        public void Select(Vector3 position)
        {
            // Selects the eligible element nearest `position`. When no element qualifies, every
            // element is deselected and `Selected` becomes null.
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            if (inputController.Mode != InputController.InputMode.Controller && inputController.Mode != InputController.InputMode.KeyboardOnly) 
                return;

            // `_navigablesCache` is shared scratch space that each public entry point clears
            // before refilling.
            _navigablesCache.Clear();
            var activeViews = UI.GetActiveViews();
            foreach (var element in _navigables)
            {
                if(element.IsInteractable && element.gameObject.activeSelf && element.gameObject.activeInHierarchy && IsElementInsideActiveViews(activeViews, element)) 
                    _navigablesCache.Add(element);
            }

            var res = FindNavigable(_navigablesCache, position);
            
            DiselectAll(res);
            Selected = res;
            if (res != null)
                SaveSelectedLastPos(res);
            Selected?.Select();
        }
        
        /// <summary>
        /// Ignores duplicates, so enabling twice registers once.
        /// </summary>
        public void RegisterElement(Navigable element)
        {
            if (!_navigables.Contains(element))
                _navigables.Add(element);
        }

        /// <summary>
        /// `Selected` is cleared without calling `Diselect` on the removed element.
        /// </summary>
        public void UnregisterElement(Navigable element)
        {
            _navigables.Remove(element);
            if (Selected == element)
                Diselect();
        }
        
        public void Diselect()
        {
            Selected = null;
        }

        /// <summary>
        /// In any mode other than Controller every element is deselected. In Controller mode each
        /// element is deselected and only the current selection is selected again. The loops run
        /// from the end of the list.
        /// </summary>
        public void OnInputModeChanged(InputController.InputMode obj)
        {
            if (obj != InputController.InputMode.Controller)
            {
                for (var i = _navigables.Count - 1; i >= 0; i--)
                {
                    _navigables[i].Diselect();
                }
                return;
            }

            for (var i = _navigables.Count - 1; i >= 0; i--)
            {
                _navigables[i].Diselect();

                if (_navigables[i] == Selected)
                {
                    _navigables[i].Select();
                }
                else
                    _navigables[i].Diselect();
            }
        }

        /// <summary>
        /// Fires the hotkey of the first eligible element, in registration order, whose `KeyId` is
        /// pressed. It sets `interruptProcessing` when a hotkey fired or an eligible element has
        /// captured input.
        /// </summary>
        public void ExecuteHotkey(out bool interruptProcessing)
        {
            interruptProcessing = false;
            
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            var activeViews = UI.GetActiveViews();
            _navigablesCache.Clear();
            foreach (var element in _navigables)
            {
                if (!element.IsInteractable 
                    || !element.gameObject.activeSelf
                    || !element.gameObject.activeInHierarchy
                    || !IsElementInsideActiveViews(activeViews, element))
                    continue;
                
                _navigablesCache.Add(element);
                // An element holding captured input blocks every hotkey, so keys typed into it are
                // not taken as shortcuts.
                if (element.IsInputCaptured)
                {
                    _navigablesCache.Clear();
                    interruptProcessing = true;
                    return;
                }
            }
            foreach (var element in _navigablesCache)
            {
                if (string.IsNullOrEmpty(element.KeyId))
                    continue;
                
                // The first match in `_navigablesCache` wins, so when two elements share a key the
                // one registered earlier fires.
                if (inputController.IsKeyDown(element.KeyId, "Hotkeys", true))
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
                    element.EvaluateConfirm();
                    element.Diselect();
                    interruptProcessing = true;
                    break;
                }
            }
            
            _navigablesCache.Clear();
        }

        /// <summary>
        /// Per-frame navigation step. It drops a selection that left the active views, builds the
        /// eligible list and falls back to the nearest element when nothing is selected. It then
        /// handles Menu, captured input, Confirm and movement in that order, and finally refreshes
        /// the selection visuals, sound and saved position.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            
            var activeViews = UI.GetActiveViews();

            if (Selected != null && !IsElementInsideActiveViews(activeViews, Selected))
            {
                Selected.Diselect();
                Selected = null;    
            }
            
            _navigablesCache.Clear();
            foreach (var element in _navigables)
            {
                if(!element.IsInteractable || !element.gameObject.activeSelf || !element.gameObject.activeInHierarchy || !IsElementInsideActiveViews(activeViews, element)) 
                    continue;

                _navigablesCache.Add(element);
            }

            // With no eligible elements it returns before touching input or visuals. `Selected`
            // stays as it is and `interruptProcessing` stays false.
            if (_navigablesCache.Count == 0)
                return;

            // `_lastSelectedPos` starts at the zero vector, so the first automatic pick is the
            // element nearest the world origin.
            if (Selected == null)
            {
                Selected = FindNavigable(_navigablesCache, _lastSelectedPos);
            }
            
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            
            // Menu releases any captured input and ends this step without interrupting later
            // processing.
            if (inputController.IsKeyDown("Menu", "UI"))
            {
                if (Selected != null && Selected.IsInputCaptured)
                {
                    Selected.UncaptureInput();
                }
                
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
                interruptProcessing = false;   
                return;
            }
                
            // While the selection captures input, all input goes to its `ProcessInput` and later
            // processing is interrupted.
            if (Selected != null && Selected.IsInputCaptured)
            {
                Selected.ProcessInput();
                interruptProcessing = true;
                return;
            }
                
            // A non-zero axis counts as input for the click sound even when Confirm is also
            // pressed. In that case the movement branch is skipped.
            var axis = inputController.GetAxis("UI", "Movement", out _, SingletonMonoBehaviour<GameSettings>.Instance.KeyThreshold, _keyThresholdTimer);
            var hasInput = axis != Vector2.zero;
            
            // Confirm takes priority over movement in the same frame, and marks input even when
            // nothing is selected.
            if (inputController.IsKeyDown("Confirm", "UI"))
            {
                Selected?.EvaluateConfirm();
                hasInput = true;
            }
            else if (axis != Vector2.zero)
            {
                // With a controller the analog axis is reduced to one of four directions. The
                // offset `CellPosition.ChangePositionByDir` produces from (0, 0) is then used as
                // the search direction.
                if (inputController.Mode == InputController.InputMode.Controller)
                {
                    var dir = InputHelper.GetDirectionFromAxis4Sides(axis);
                    var posX = 0;
                    var posY = 0;
                    CellPosition.ChangePositionByDir(dir, ref posX, ref posY);
                    axis = new Vector2(posX, posY);
                }

                // Passing false means no element in the opposite direction is used as a fallback.
                var wrapAround = false;
                var oldSelected = Selected;
                if (Selected != null)
                {
                    Selected = FindNavigable(Selected, _navigablesCache, axis, wrapAround);
                }
                
                // When no candidate lies in the requested direction, the previous selection is
                // kept.
                if(Selected == null)
                    Selected = oldSelected;
            }

            // Deselects everything but the current selection and then calls `Select` on it every
            // frame, which keeps visuals in line after any change above.
            for (var i = _navigables.Count - 1; i >= 0; i--)
            {
                if (_navigables[i] != Selected)
                    _navigables[i].Diselect();
            }
            
            Selected?.Select();
            
            if (hasInput)
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            
            // Saving every frame keeps `_lastSelectedPos` valid for the nearest-element fallback
            // if the selection is later lost.
            if (Selected != null)
                SaveSelectedLastPos(Selected);
        }

        /// <summary>
        /// Returns the best neighbour of `current` in direction `dir` from `navList`, or null when
        /// none has a positive dot product.
        /// </summary>
        private Navigable FindNavigable(Navigable current, List<Navigable> navList, Vector3 dir, bool wrapAround)
        {
            dir = dir.normalized;
            // The direction is turned into `current`'s local space to pick the edge point, then
            // `TransformPoint` brings that point back to world space. Distances are therefore
            // measured from the edge of `current` that faces the move, not from its centre.
            var dirInCurrentLocalSpace = Quaternion.Inverse(current.transform.rotation) * dir;
            var from = current.transform.TransformPoint(current.GetPointOnRectEdge(current.transform as RectTransform, dirInCurrentLocalSpace));
            
            var max = float.NegativeInfinity;
            var out_maxScore = float.NegativeInfinity;
            var maxScore = 0f;
            
            // If wrap around is requested, keep track of the object with the +dot score in the exact opposite direction.
            // We will use it if we don't find anything in the requested direction.
            var wrapping = wrapAround;
            var out_Result = default(Navigable);
            
            var out_WrapResult = default(Navigable);
            // Each normalized component is rounded, so (1, 0) stays (1, 0) while (0.6, 0.8)
            // becomes (1, 1). The result is turned into a `Direction` and compared with the
            // override keys.
            var directionItemToItem = CellPosition.Zero.CalcDirection(new CellPosition(Mathf.RoundToInt(dir.x), Mathf.RoundToInt(dir.y)));
            // An override pointing back at `current`, or at an element that is not interactable,
            // is ignored and the geometric search runs instead.
            foreach (var customTransition in current.OverridenTransitions)
            {
                if (customTransition.Key == directionItemToItem &&
                    customTransition.Value != current &&
                    customTransition.Value.IsInteractable)
                {
                    return customTransition.Value;
                }
            }

            for (var i = 0; i < navList.Count; i++)
            {
                // Skip the main object.
                var navigable = navList[i];
                if (navigable == current) continue;

                var target = default(Vector3);
                var next = navigable.transform;
                var nextRect = next as RectTransform;
                // Elements without a `RectTransform` are measured from their transform origin.
                target = nextRect != null ? nextRect.rect.center : Vector3.zero;

                // Transform the target to world space, then figure out the vector from our current object to the target.
                var to = next.TransformPoint(target) - from;

                // Get the dot product between the given direction and direction to the target. Then we can use the score to determine feasibility.
                var dot = Vector3.Dot(dir, to);

                if (wrapping && dot < 0)
                {
                    // This is for finding the 'opposite' object, which we will use if wrap-around is enabled
                    // and no upper/lower item has been found.

                    // Calculate score based on angle and distance.
                    maxScore = -dot*to.sqrMagnitude;
                    
                    // Compare score and keep the best neighbour in this direction.
                    if (maxScore > out_maxScore)
                    {
                        out_maxScore = maxScore;
                        out_WrapResult = navigable;
                    }
                }
                else
                {
                    // Elements level with or behind the edge point (`dot` <= 0) are never chosen
                    // without wrap-around.
                    if (dot <= 0)
                        continue;

                    // Make projected distance count for more than lateral distance
                    // (so that we prefer stuff in a more direct line over stuff slightly closer)
                    // Calculate score based on angle and distance.
                    maxScore = dot / to.sqrMagnitude;

                    // Compare score and keep the best neighbour in this direction.
                    if (maxScore > max)
                    {
                        max = maxScore;
                        out_Result = navigable;
                    }
                }
            }
            
            // If wrapping is requested, return the wrapped result if we haven't found anything in the asked-for direction.
            if (wrapping && null == out_Result)
            {
                return out_WrapResult;
            }

            return out_Result;
        }

        /// <summary>
        /// Picks the element whose centre is nearest `pos`. Ties go to the earlier element, and an
        /// empty list gives null.
        /// </summary>
        private Navigable FindNavigable(List<Navigable> navList, Vector3 pos)
        {
            var maxScore = float.NegativeInfinity;
            var score = 0f;
            
            Navigable bestChoice = null;
            for (var i = 0; i < navList.Count; i++)
            {
                var navigable = navList[i];
                var navigablePos = navigable.transform.GetCenterPosition();
                var dist = Vector3.Distance(pos, navigablePos);

                // Subtracting from a constant turns "largest score" into "smallest distance". The
                // comparison still works for distances over 10000, because the scores just go
                // negative.
                score = 10000f - dist;

                // Compare score and keep the best neighbour in this direction.
                if (score > maxScore)
                {
                    maxScore = score;
                    bestChoice = navigable;
                }
            }

            return bestChoice;
        }
        
        /// <summary>
        /// True when `element` sits under any active view. Unity's `IsChildOf` is also true for the
        /// view's own transform.
        /// </summary>
        private bool IsElementInsideActiveViews(List<MonoBehaviour> activeViews, Navigable element)
        {
            foreach (var view in activeViews)
            {
                if (element.transform.IsChildOf(view.transform))
                {
                    return true;
                }
            }

            return false;
        }

        private void SaveSelectedLastPos(Navigable navigable)
        {
            _lastSelectedPos = navigable.transform.GetCenterPosition();
        }

        /// <summary>
        /// With `except` null, every registered element is deselected.
        /// </summary>
        private void DiselectAll(Navigable except = null)
        {
            for (var i = _navigables.Count - 1; i >= 0; i--)
            {
                if (_navigables[i] == except && except != null) 
                    continue;
                
                _navigables[i].Diselect();   
            }
        }

        /// <summary>
        /// Every element that registered and has not unregistered yet, kept in registration order.
        /// </summary>
        private readonly List<Navigable> _navigables = new List<Navigable>();
        private readonly List<Navigable> _navigablesCache = new List<Navigable>();
        private readonly Timer _keyThresholdTimer = new Timer();
        /// <summary>
        /// Focus positions saved per caller `Type` by `StorePosition` and read back by
        /// `RestorePosition`.
        /// </summary>
        private readonly Dictionary<Type, Vector3> _savedFocusPositions = new Dictionary<Type, Vector3>();

        private Vector3 _lastSelectedPos = Vector3.zero;
    }
}
