/*
 * Tracks one selected map obstacle in the editor and turns mouse and keyboard input, polled
 * through ProcessUpdate, into selection, dragging, arrow-key nudging and removal. SelectRaycast
 * filters the renderer's raycast hits by the current SelectionMode, highlights the pick and raises
 * OnSelected. Each move is reported through RefreshPosition as a cell plus a sub-cell shift in
 * OnPositionChanged, with the shift forced to zero for obstacles that carry SnapToCenter. The
 * class does not edit map data itself: it moves the obstacle's transform and raises events keyed
 * by the obstacle's UniqueId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    [RegisterInState]
    public class SelectedMapObstacleController
    {
        public enum SelectionMode
        {
            OnlyObjects = 0,
            OnlyLights = 1,
            OnlyDoors = 2,
            OnlyTriggers = 3,
        }

        [Inject(allowNull: false)] private readonly MapRenderer _mapRenderer;
        /// <summary>
        /// Holds one repeat timer per arrow key for ArrowTimerTriggered. The constructor adds all
        /// four keys, so lookups there always find an entry.
        /// </summary>
        private Dictionary<KeyCode, Timer> _arrowButtonsTimers = new();

        /// <summary>
        /// Every event starts with an empty handler so it can be raised with no subscribers.
        /// </summary>
        public event Action<int, SelectionMode> OnRemoveFromMapObject = (i, _1) => {};
        public event Action<int, SelectionMode, CellPosition, CellPosition> OnPositionChanged = (i, j, k, l) => {};
        public event Action<int> OnSelected = i => { };
        public event Action OnDiselected = () => { };
        
        private ObstacleEditorView _currentObstacle;
        private bool _isDragging;
        /// <summary>
        /// Set on each selection from whether the obstacle has a SnapToCenter child. It switches
        /// dragging to whole cells and changes arrow steps from 0.01 to 0.28 world units.
        /// </summary>
        private bool _snapToEdge;
        
        private SelectionMode _selectionMode = SelectionMode.OnlyObjects;
        public SelectionMode Selection => _selectionMode;
        public ObstacleEditorView Selected => _currentObstacle;

        public SelectedMapObstacleController()
        {
            _arrowButtonsTimers.Add(KeyCode.LeftArrow, new Timer());
            _arrowButtonsTimers.Add(KeyCode.UpArrow, new Timer());
            _arrowButtonsTimers.Add(KeyCode.RightArrow, new Timer());
            _arrowButtonsTimers.Add(KeyCode.DownArrow, new Timer());
        }

        public void ChangeSelectionMode(SelectionMode mode)
        {
            _selectionMode = mode;
        }

        /// <summary>
        /// Obstacle position minus cursor world position when a drag starts, so the obstacle keeps
        /// its grab point instead of jumping to the cursor.
        /// </summary>
        private Vector3 _draggingStartOffset = Vector3.zero;

        /// <summary>
        /// Order matters. A left click without LeftControl clears the selection and ends the frame.
        /// Delete removes and returns. While dragging, arrow nudges are skipped.
        /// </summary>
        public void ProcessUpdate()
        {
            if (_currentObstacle != null && Input.GetMouseButtonDown(0) && !InputHelper.GetKey(KeyCode.LeftControl))
            {
                ResetSelection();
                return;
            }

            if (Input.GetMouseButtonDown(1))
            {
                var prevObject = _currentObstacle;
                // A right click always reselects, but dragging starts only when the pick is the
                // object that was already selected. So the first right click on an object only
                // selects it, and a second press drags it.
                SelectRaycast();
                if (prevObject != null && prevObject == _currentObstacle)
                {
                    _isDragging = true;
                    var cursorWorldPosition = _mapRenderer.Camera.ScreenToWorldPoint(Input.mousePosition);
                    _draggingStartOffset = _currentObstacle.transform.position - cursorWorldPosition;
                }
            }

            if (Input.GetKeyDown(KeyCode.Delete) && _currentObstacle != null)
            {
                RemoveFromMapSelected();
                return;
            }

            if (_isDragging)
            {
                if (Input.GetMouseButtonUp(1))
                {
                    _isDragging = false;
                    RefreshPosition();
                    return;
                }

                var newWorldPos = _mapRenderer.Camera.ScreenToWorldPoint(Input.mousePosition)
                                  + _draggingStartOffset;

                if (_snapToEdge)
                {
                    // Snap mode drops the shift and places the obstacle exactly at its cell's
                    // world position.
                    _mapRenderer.ConvertWorldPosToCell(
                        new Vector3(newWorldPos.x, newWorldPos.y, _currentObstacle.transform.position.z),
                        out var cellPosition, out var shift
                    );

                    _currentObstacle.transform.position = _mapRenderer.ConvertPosToWorld(cellPosition, Vector2.zero);
                }
                else
                {
                    // The z value is taken from the obstacle, so only x and y follow the cursor.
                    _currentObstacle.transform.position =
                        _mapRenderer.SnapToPixelsGrid(
                            new Vector3(newWorldPos.x, newWorldPos.y, _currentObstacle.transform.position.z
                            ));
                }

                RefreshPosition();
                return;
            }

            if (_currentObstacle != null)
            {
                var delta = _currentObstacle.transform.position;
                bool changed = false;
                
                // One step is 0.01 world units, or 0.28 in snap mode. Arrows pressed together add
                // up, so Up plus Right moves one step on each axis.
                var baseCellSize = 0.01f;
                var baseCellY = 0.01f;

                if (_snapToEdge)
                {
                    baseCellSize = 0.01f * 28f;
                    baseCellY = 0.01f * 28f;
                }

                // GetKeyDown gives the first step at once. Because of the short-circuit, the timer
                // is only consulted on later frames while the key stays held.
                if (Input.GetKeyDown(KeyCode.UpArrow) || ArrowTimerTriggered(KeyCode.UpArrow))
                {
                    changed = true;
                    delta += new Vector3(0, baseCellY, 0);
                }

                if (Input.GetKeyDown(KeyCode.DownArrow) || ArrowTimerTriggered(KeyCode.DownArrow))
                {
                    changed = true;
                    delta += new Vector3(0, -baseCellY, 0);
                }
                
                if (Input.GetKeyDown(KeyCode.LeftArrow) || ArrowTimerTriggered(KeyCode.LeftArrow))
                {
                    changed = true;
                    delta += new Vector3(-baseCellSize, 0, 0);
                }
                
                if (Input.GetKeyDown(KeyCode.RightArrow) || ArrowTimerTriggered(KeyCode.RightArrow))
                {
                    changed = true;
                    delta += new Vector3(baseCellSize, 0, 0);
                }

                
                
                if (changed)
                {
                    _currentObstacle.transform.position = delta;
                    RefreshPosition();
                }
            }
        }

        public void SelectRaycast()
        {
            // The cast throws unless the injected renderer is a GameEditorMapRenderer.
            var all = ((GameEditorMapRenderer) _mapRenderer).RaycastObstacles();
            if (all.Count == 0)
            {
                return;
            }

            var containsLight = all.Any(t => t.GetComponentInChildren<Light2D>() != null);
            var containsDoor = all.Any(t => t.GetComponentInChildren<Door>() != null);

            // Hits that contain a light are selectable only in OnlyLights mode, and OnlyLights
            // needs a light among the hits. The door check works the same way. As a result, hits
            // containing both a light and a door are never selected, and OnlyTriggers is filtered
            // like OnlyObjects.
            if (
                containsLight && _selectionMode != SelectionMode.OnlyLights ||
                !containsLight && _selectionMode == SelectionMode.OnlyLights)
            {
                return;
            }
            
            if (
                containsDoor && _selectionMode != SelectionMode.OnlyDoors ||
                !containsDoor && _selectionMode == SelectionMode.OnlyDoors)
            {
                return;
            }
            
            
            var first = all[0];
            if (_selectionMode == SelectionMode.OnlyLights)
            {
                first = all.First(t => t.GetComponentInChildren<Light2D>() != null);
            }
            
            if (_selectionMode == SelectionMode.OnlyDoors)
            {
                first = all.First(t => t.GetComponentInChildren<Door>() != null);
            }
            
            // Resetting first removes the previous highlight and raises OnDiselected before the
            // new selection is made.
            ResetSelection();
            _currentObstacle = first;
            _snapToEdge = first.gameObject.GetComponentInChildren<SnapToCenter>() != null;
            first.Highlight(true, false);
            OnSelected(_currentObstacle.UniqueId);
        }

        
        public void ResetSelection()
        {
            // With nothing selected, only the flags are cleared. A drag in progress has its last
            // position reported before it is cancelled.
            if (_currentObstacle != null)
            {
                if (_isDragging)
                {
                    RefreshPosition();
                }
                _currentObstacle.Highlight(false, false);
                OnDiselected();
            }

            _isDragging = false;
            _currentObstacle = null;
        }

        public void RemoveFromMapSelected()
        {
            if (_currentObstacle == null)
            {
                return;
            }

            // OnDiselected is raised here because _currentObstacle is nulled before
            // ResetSelection, which then only clears the dragging flag.
            OnRemoveFromMapObject(_currentObstacle.UniqueId, _selectionMode);
            OnDiselected();
            _currentObstacle = null;
            ResetSelection();
        }

        /// <summary>
        /// Needs a selected obstacle. ConvertWorldPosToCell splits the world position into a cell
        /// and a shift within it.
        /// </summary>
        private void RefreshPosition()
        {
            var currentWorldPosition = _currentObstacle.transform.position;
            _mapRenderer.ConvertWorldPosToCell(currentWorldPosition, out var newCellPos, out var newShift);

            if (_snapToEdge)
            {
                newShift = CellPosition.Zero;
            }
            
            OnPositionChanged(_currentObstacle.UniqueId, _selectionMode, newCellPos, newShift);
        }
        
        /// <summary>
        /// Gives auto-repeat for a held arrow key. Releasing the key pauses its timer. While the
        /// key is held, the timer is started if needed, and each time its Time reaches 0.15 it is
        /// restarted and a step is reported.
        /// </summary>
        private bool ArrowTimerTriggered(KeyCode keyCode)
        {
            if (!Input.GetKey(keyCode))
            {
                _arrowButtonsTimers[keyCode].Pause();
                return false;
            }

            if (!_arrowButtonsTimers[keyCode].Started)
            {
                _arrowButtonsTimers[keyCode].Start();
            }
            
            if (_arrowButtonsTimers[keyCode].Time >= 0.15f)
            {
                _arrowButtonsTimers[keyCode].Start();
                return true;
            }

            return false;
        }
    }
}
