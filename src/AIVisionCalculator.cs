/*
 * Finds creature and obstacle targets inside a viewer's view cone. FindTargetsInSight stores the
 * viewer, type mask and look direction in fields, then runs the line-of-sight pass with itself as
 * the listener, so ProcessCell can read those fields while adding targets. Afterwards it filters
 * obstacles against an allow list and drops the player when the player is invisible. The returned
 * list is one instance reused by every call, so a caller must copy it before the next call. Debug
 * mode remembers which tiles it drew for each creature id and erases them before redrawing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class AiVisionCalculator : ILosCalcListener
    {
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly MapObstacles _mapObstacles;
        [Inject] private readonly Creatures _creatures;

        public bool IsDebugMode = false;
        
        private int _targetTypeMask;
        private readonly Dictionary<int, List<CellPosition>> _creatureToDrawnCell = new Dictionary<int, List<CellPosition>>();
        private readonly List<AiTarget> _visibleTargets = new List<AiTarget>(15);
        private Vector2 _viewerDir;
        private Creature _viewer;

        public List<AiTarget> FindTargetsInSight(Creature viewer, int radius, int targetTypeMask, IReadOnlyList<int> allowedObstacles)
        {
            _viewer = viewer;
            _targetTypeMask = targetTypeMask;
            _viewerDir = CellPosition.DirectionToVec2(_viewer.CreatureData.LookDirection);
            _visibleTargets.Clear();
            
            if (IsDebugMode)
            {
                var id = viewer.CreatureData.UniqueId;
                if (_creatureToDrawnCell.TryGetValue(id, out var _) == false)
                {
                    _creatureToDrawnCell[id] = new List<CellPosition>();
                }
                ClearCreatureTiles(id);
            }
            
            LosCalculator.Calculate(
                _mapGrid,
                viewer.CreatureData.Position,
                _viewerDir,
                _viewer.CreatureData.LookAngle,
                false,
                radius,
                this);

            // An empty allowedObstacles list leaves every obstacle target in place. Otherwise,
            // obstacles not listed are removed, iterating backwards so RemoveAt does not skip
            // entries.
            if (allowedObstacles.Count > 0)
            {
                for (int i = _visibleTargets.Count - 1; i >= 0; i--)
                {
                    if (_visibleTargets[i].Type == AiTargetType.Obstacle)
                    {
                        var obstacle = _visibleTargets[i].Value as MapObstacle;
                        if (allowedObstacles.Contains(obstacle.UniqueId) == false)
                        {
                            _visibleTargets.RemoveAt(i);
                        }
                    }
                }
            }

            // Checks the player's invisibility directly rather than anything about the viewer, and
            // removes only the first Player target found.
            if (_creatures.Player.IsInvisible)
            {
                for (int i = _visibleTargets.Count - 1; i >= 0; i--)
                {
                    if (_visibleTargets[i].Value is Player)
                    {
                        _visibleTargets.RemoveAt(i);
                        break;
                    }
                }
            }
            
            return _visibleTargets;
        }

        public void ProcessCell(MapCell cell)
        {
            if (cell == null) return;

            // Bit 1 of the mask selects creatures and bit 2 obstacles: mask 3 scans both, mask 2
            // only obstacles, and mask 0 adds nothing.
            var isProcessCreature = (_targetTypeMask & 1) == 1;
            var isProcessObstacle = (_targetTypeMask & 2) == 2;

            var testCreature = new AiTarget { Type = AiTargetType.Creature, Value = null };
            var testObstacle = new AiTarget { Type = AiTargetType.Obstacle, Value = null };

            if (isProcessCreature)
            {
                var underlyingCreature = _creatures.GetCreature((int)cell.X, (int)cell.Y);
                testCreature.Value = underlyingCreature;

                // A probe target with the same type and value is searched with IndexOf, so whether
                // a repeat is skipped depends on AiTarget's equality; allies of the viewer are
                // never added.
                if (underlyingCreature == null || underlyingCreature.IsAlly(_viewer)
                    || _visibleTargets.IndexOf(testCreature) != -1)
                {
                    isProcessCreature = false;
                }
            }

            if (isProcessObstacle)
            {
                var underlyingObstacle = _mapObstacles.Get((int)cell.X, (int)cell.Y, false, true);
                testObstacle.Value = underlyingObstacle;

                if (underlyingObstacle == null || _visibleTargets.IndexOf(testObstacle) != -1)
                {
                    isProcessObstacle = false;
                }
            }

            // On a cell holding both, the obstacle is added before the creature.
            if (isProcessObstacle)
            {
                _visibleTargets.Add(testObstacle);
            }

            if (isProcessCreature)
            {
                _visibleTargets.Add(testCreature);
            }

            if (IsDebugMode)
            {
                var drawer = DungeonGameMode.Instance.DebugMapRenderer;
                var id = _viewer.CreatureData.UniqueId;
                if (_creatureToDrawnCell.TryGetValue(id, out var _) == false)
                {
                    _creatureToDrawnCell[id] = new List<CellPosition>();
                }
                
                // Only floor cells are recorded and drawn; each is added to the creature's list so
                // ClearCreatureTiles can erase it on that viewer's next call.
                if (cell.IsFloorSurfaceType)
                {
                    _creatureToDrawnCell[id].Add(cell.Position);
                    drawer.DrawDebugTile((int)cell.X, (int)cell.Y, 12);
                }
            }
        }

        /// <summary>
        /// Does nothing when no tiles were recorded for this id; otherwise it clears each drawn
        /// tile and empties the list while keeping the entry.
        /// </summary>
        private void ClearCreatureTiles(int creatureId)
        {
            var drawer = DungeonGameMode.Instance.DebugMapRenderer;
            if (_creatureToDrawnCell.TryGetValue(creatureId, out var cellsToClear) == false)
            {
                return;
            }
            foreach (var cell in cellsToClear)
            {
                drawer.ClearTile(cell.X, cell.Y);
            }
            _creatureToDrawnCell[creatureId].Clear();
        }
    }
}
