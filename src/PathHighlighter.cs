/*
 * Draws the hover feedback for the player's next move or attack on the dungeon map and redraws it
 * only when something relevant changes. Each frame Update records the highlight-all-items key and
 * then branches on input mode. In keyboard-and-mouse mode ProcessUpdate raycasts the cell under
 * the cursor, frames it, and either draws a path from the player or, for a visible hostile target
 * with a ranged weapon, the shot trajectory. In controller and keyboard-only modes
 * ProcessControllerUpdate highlights an object in front of the player or under them. FindWay fills
 * the shared _pathFindResult buffer that every path branch reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class PathHighlighter : MonoBehaviour
    {
        /// <summary>
        /// Highlights the hovered object; ProcessUpdate reads its Highlighted value to decide
        /// whether the single-cell frame is drawn.
        /// </summary>
        [SubInject] [SerializeField] private ObjHighlightController _objHighlighter;

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        [Inject(false)]
        private readonly MapGrid _mapGrid;

        [Inject(false)]
        private readonly Creatures _creatures;

        [Inject(false)]
        private readonly MapObstacles _mapObstacles;

        [Inject(false)]
        private readonly MapEntities _mapEntities;

        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;

        [Inject(false)]
        private readonly PlayerCommandQueue _playerCommandQueue;

        [Inject(false)]
        private readonly GameCamera _gameCam;

        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        [Inject(false)]
        private readonly ToxicController _toxicController;

        [Inject(false)]
        private readonly MapController _mapController;

        [Inject(false)]
        private readonly HazardController _hazardController;

        [Inject(false)]
        private readonly SelectTargetView _view;

        [Inject(false)]
        private readonly Pathfinder _pathfinder;

        /// <summary>
        /// Output buffer that Pathfinder.GetFullPath refills on every FindWay call, so a result
        /// that must survive the next call has to be copied first.
        /// </summary>
        private List<MapCell> _pathFindResult = new List<MapCell>();
        /// <summary>
        /// (-1,-1) marks "no previous search", so the next cursor cell compares unequal and forces
        /// a redraw.
        /// </summary>
        private CellPosition _lastSearchPosition = new CellPosition(-1, -1);
        private CellPosition _lastPlayerPosition = new CellPosition(-1, -1);
        /// <summary>
        /// These _last* fields hold the previous frame's inputs; ProcessUpdate compares them
        /// against current values to compute highlightUpdated.
        /// </summary>
        private BasePickupItem _lastCurrentWeapon;
        private string _lastFiremode;
        private bool _lastPreciseShootMode;
        private bool _lastForceModeMode;
        /// <summary>
        /// The key state from the previous frame; with _highlightItems it detects the frame the key
        /// is released (previous true, current false).
        /// </summary>
        private bool _prevHighlightAllItems;
        /// <summary>
        /// Set by the MonsterKilled event and cleared in ProcessUpdate once it has forced one
        /// redraw.
        /// </summary>
        private bool _monsterKilledFlag;
        private bool _highlightItems;
        private float _lastLookAngle;
        private Direction _lastLookDirection;
        private int _lastLosLevel;

        private void Update()
        {
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            // The key state is recorded before dispatch so both branches see this frame's value
            // and the previous one.
            HighlightAllItemsPressed(inputController.IsKey("HighlightAllItems"));
            switch (inputController.Mode)
            {
                case InputController.InputMode.KeyboardAndMouse:
                    ProcessUpdate();
                    break;
                case InputController.InputMode.Controller:
                case InputController.InputMode.KeyboardOnly:
                    ProcessControllerUpdate();
                    break;
            }
        }

        private void OnEnable()
        {
            _creatures.MonsterKilled += OnMonsterKilled;
        }

        private void OnDisable()
        {
            if (_creatures != null)
            {
                _creatures.MonsterKilled -= OnMonsterKilled;
            }
            // Disabling also clears every border, hint and monster highlight this component drew.
            OnCursorLeaveArea();
        }

        private void OnMonsterKilled(CreatureData creatureData, float a)
        {
            _monsterKilledFlag = true;
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            if (!focusStatus)
            {
                // forceAlt switches off the view-radius item highlight even if the key release was
                // never observed.
                OnCursorLeaveArea(true);
            }
        }

        /// <summary>
        /// Resets all visual feedback and the cached search position, so the next ProcessUpdate
        /// treats the cursor as moved and redraws from scratch.
        /// </summary>
        private void OnCursorLeaveArea(bool forceAlt = false)
        {
            _view.FreeBorders();
            _view.FreeHitHints();
            _view.HideSingleCell();
            _lastSearchPosition.X = -1;
            _lastSearchPosition.Y = -1;
            _objHighlighter.Unhighlight();
            // The view-radius highlight is only switched off when it is on or a caller forces it.
            if (_highlightItems || forceAlt)
            {
                _objHighlighter.HighlightAllInViewRadius(false);
            }

            _pathFindResult.Clear();

            if (_creatures != null)
            {
                foreach (var monster in _creatures.Monsters)
                {
                    monster.Highlight(false, false);
                }
            }
        }

        /// <summary>
        /// With a non-zero LookAt axis it highlights the first obstacle from a raycast starting at
        /// the cell in front of the player. The obstacle must be interactable or have positive
        /// health, and a door must also pass IsValidDoorPositionToInteract. Otherwise it highlights
        /// a corpse storage on the player's own cell, or else a floor item there.
        /// </summary>
        private void ProcessControllerUpdate()
        {
            var playerPosition = _creatures.Player.CreatureData.Position;
            var highlightPosition = playerPosition.ChangePositionByDir(_creatures.Player.CreatureData.LookDirection);
            var itemsInLookDirection = _mapObstacles.RaycastMapObstacles(highlightPosition.X, highlightPosition.Y);
            var lookAxis = SingletonMonoBehaviour<InputController>.Instance.GetAxis(string.Empty, "LookAt", out _);

            if (lookAxis != Vector2.zero)
            {
                MapObstacle closest = null;

                foreach (var item in itemsInLookDirection)
                {
                    if (item.Interactable || item.ObstacleHealth != null && item.ObstacleHealth.Health > 0)
                    {
                        if (item.Door == null ||
                            MapObstacleSystem.IsValidDoorPositionToInteract(_creatures, _itemsOnFloor, _mapEntities, _mapObstacles, item))
                        {
                            closest = item;
                            // Raycast order decides priority: the first qualifying obstacle wins.
                            break;
                        }
                    }
                }

                if (closest == null)
                {
                    _objHighlighter.Unhighlight();
                    return;
                }

                _objHighlighter.Process(highlightPosition, closest, false);
                return;
            }

            var corpseStorage = _mapObstacles.Get<CorpseStorage>(playerPosition.X, playerPosition.Y);
            var itemOnFloor = _itemsOnFloor.Get(playerPosition);
            if (itemOnFloor == null && corpseStorage == null)
            {
                _objHighlighter.Unhighlight();
                return;
            }

            // Corpse storage takes priority over a floor item; a floor item is processed with no
            // obstacle.
            if (corpseStorage != null)
            {
                _objHighlighter.Process(playerPosition, corpseStorage, false);
                return;
            }

            if (itemOnFloor != null)
            {
                _objHighlighter.Process(playerPosition, null, false);
            }
        }

        /// <summary>
        /// Runs each frame in mouse mode. It raycasts the destination, frames the cell, then
        /// rebuilds the path or shot preview only when highlightUpdated is true. The exception is
        /// the non-passable branch, which redraws every frame. Precise-shoot mode overlays the
        /// trajectory to the cursor cell at the end.
        /// </summary>
        private void ProcessUpdate()
        {
            var inputController = SingletonMonoBehaviour<InputController>.Instance;
            // Precise-shoot highlighting is disabled during a station visit.
            var preciseShootMode = inputController.IsKey("HighlightPreciseShoot") && !_raidMetadata.StationVisit;
            var forceModeMode = inputController.IsKey("HighlightForceMove");
            // While something is dragged, all feedback is cleared and both cached positions are
            // reset, so the first frame after the drop redraws.
            if (UI.Drag.IsDragging)
            {
                _view.FreeHitHints();
                _view.FreeBorders();
                _view.HideSingleCell();
                _lastSearchPosition = new CellPosition(-1, -1);
                _lastPlayerPosition = new CellPosition(-1, -1);
                _objHighlighter.Unhighlight();
                _pathFindResult.Clear();
                return;
            }

            PathfindingSystem.RaycastDestinationCell(_gameCam, _mapRenderer, _mapGrid, _creatures, _itemsOnFloor,
                _mapObstacles, _mapEntities, out Creature destinationCreature, out MapObstacle destinationObstacle,
                out CellPosition cellPosition, out var hitHintActivated);
            // The last argument is true only on the frame the highlight-all-items key is released.
            _objHighlighter.Process(cellPosition, destinationObstacle, _highlightItems,
                _prevHighlightAllItems && !_highlightItems);

            var destinationCell = _mapGrid.GetCell(cellPosition, true);
            // Stops for cells outside the grid, or cells neither seen nor explored unless a hit
            // hint is active. Resetting the cached search position makes a later return to a
            // visible cell count as a change.
            if (destinationCell == null || !destinationCell.isSeen && !destinationCell.IsExplored && !hitHintActivated)
            {
                _view.FreeHitHints();
                _view.FreeBorders();
                _view.HideSingleCell();
                _pathFindResult.Clear();
                _lastSearchPosition.X = -1;
                _lastPlayerPosition.Y = -1;
                _lastPreciseShootMode = preciseShootMode;
                _lastForceModeMode = forceModeMode;
                return;
            }

            var isDestinationElevator = destinationObstacle != null &&
                                        (destinationObstacle.Elevator != null || destinationObstacle.Ladder != null);

            // The cell frame is shown when nothing is highlighted, when the destination is an
            // elevator or ladder, or when the highlighted object is a cell.
            if (_objHighlighter.Highlighted == null || isDestinationElevator ||
                _objHighlighter.Highlighted is MapCell)
            {
                // The frame colour ignores the player, allies and ShootTimer as blockers: white if
                // the cell is passable under that mask, red otherwise.
                var passMask = MapCell.AllObstacles;
                passMask &= ~ObstacleType.Player;
                passMask &= ~ObstacleType.PlayerAlly;
                passMask &= ~ObstacleType.ShootTimer;
                var color = destinationCell.IsPassable(passMask) && (destinationCell.IsExplored || destinationCell.isSeen || hitHintActivated)
                    ? SelectTargetView.BorderColor.White
                    : SelectTargetView.BorderColor.Red;

                _view.DrawSingleCell(destinationCell.X, destinationCell.Y, color);
            }
            else
            {
                _view.HideSingleCell();
            }

            var player = _creatures.Player;

            // Returns the current weapon's fire mode Id, or an empty string with no weapon, so a
            // fire mode switch also triggers a redraw.
            string GetCurrentFiremode()
            {
                var currentWeapon = player.CreatureData.Inventory.CurrentWeapon;
                return currentWeapon == null ? string.Empty : currentWeapon.Comp<WeaponComponent>().CurrentFireMode.Id;
            }

            // Ally flags are refreshed once here, which is why every FindWay call below passes
            // refreshFlags: false.
            CreatureSystem.RefreshPlayerAllyFlags(_creatures, _mapGrid);
            var reachability = _creatures.Player.DefaultPassMask;
            // Hazardous cells count as passable when force-move is held, or when an adjacent cell
            // holds a creature; cells holding allies count as passable in every case.
            if (forceModeMode || MapSystem.IsAdjacent(player.CreatureData.Position, cellPosition) && destinationCreature != null)
            {
                reachability |= MapCell.HazardousObstacles;
            }
            reachability |= ObstacleType.PlayerAlly;
            var isPassable = destinationCell.IsPassable(reachability);
            // Any difference from the cached snapshot, a pending toxic environment change or a
            // monster kill marks the preview stale; otherwise the existing drawing is kept.
            var highlightUpdated = !_lastPlayerPosition.Equals(player.CreatureData.Position)
                                   || !_lastSearchPosition.Equals(cellPosition)
                                   || preciseShootMode != _lastPreciseShootMode
                                   || forceModeMode != _lastForceModeMode
                                   || _toxicController.IsEnvironmentStateChanged
                                   || _lastCurrentWeapon != player.CreatureData.Inventory.CurrentWeapon
                                   || _lastFiremode != GetCurrentFiremode()
                                   || _lastLookAngle != player.CreatureData.LookAngle
                                   || _lastLookDirection != player.CreatureData.LookDirection
                                   || _lastLosLevel != player.CreatureData.GetLosLevel()
                                   || _monsterKilledFlag;
            _lastCurrentWeapon = player.CreatureData.Inventory.CurrentWeapon;
            _lastFiremode = GetCurrentFiremode();
            _lastPlayerPosition = player.CreatureData.Position;
            _lastSearchPosition = cellPosition;
            _lastPreciseShootMode = preciseShootMode;
            _lastForceModeMode = forceModeMode;
            _lastLookAngle = player.CreatureData.LookAngle;
            _lastLookDirection = player.CreatureData.LookDirection;
            _lastLosLevel = player.CreatureData.GetLosLevel();
            // Clearing these flags here means each toxic change or kill forces exactly one redraw.
            _toxicController.IsEnvironmentStateChanged = false;
            _monsterKilledFlag = false;

            if (isPassable)
            {
                if (highlightUpdated)
                {
                    _view.FreeBorders();
                    _view.FreeHitHints();
                    _view.FreeHitHints();
                    var weaponRecord = player.CreatureData.Inventory.CurrentWeapon?.Record<WeaponRecord>();
                    // A path is drawn unless the target is a seen, non-allied creature and the
                    // player holds a weapon whose record is not melee; that case shows the shot
                    // preview instead.
                    if (destinationCreature == null || destinationCreature.IsAlly(_creatures.Player) ||
                        !destinationCell.isSeen || player.CreatureData.Inventory.CurrentWeapon == null ||
                        weaponRecord == null || weaponRecord.IsMelee)
                    {
                        // While a hit hint is active, IsExplored is forced true only for the
                        // duration of FindWay and restored right after, so map state is unchanged.
                        var isExplored = destinationCell.IsExplored;
                        if (hitHintActivated)
                        {
                            destinationCell.IsExplored = true;
                        }

                        // The path borders are drawn only while the player's command queue is
                        // empty.
                        FindWay(cellPosition, _playerCommandQueue.Empty, forcePath: forceModeMode, refreshFlags: false);
                        destinationCell.IsExplored = isExplored;
    
                        if (destinationCreature != null && !destinationCreature.IsAlly(_creatures.Player))
                        {
                            _view.HighlightMeleeHitChance(destinationCreature);
                        }
                    }
                    else
                    {
                        // The path is still computed, but its borders are replaced by the shot
                        // trajectory and shoot borders at the target's position.
                        FindWay(cellPosition, false, forcePath: forceModeMode, refreshFlags: false);
                        _view.HideSingleCell();
                        _view.FreeBorders();
                        _view.HighlightObstaclesOnShootTrajectory(destinationCreature.CreatureData.Position.X,
                            destinationCreature.CreatureData.Position.Y);
                        _view.RefreshShootBorders(destinationCreature.CreatureData.Position.X,
                            destinationCreature.CreatureData.Position.Y);
                    }
                }
            }
            else
            {
                var weaponRecord = player.CreatureData.Inventory.CurrentWeapon?.Record<WeaponRecord>();
                if (destinationCreature != null && destinationCell.isSeen &&
                    player.CreatureData.Inventory.CurrentWeapon != null && weaponRecord != null &&
                    !weaponRecord.IsMelee)
                {
                    FindWay(cellPosition, false, forcePath: forceModeMode, refreshFlags: false);
                    _view.HideSingleCell();
                    _view.FreeBorders();
                    _view.HighlightObstaclesOnShootTrajectory(destinationCreature.CreatureData.Position.X,
                        destinationCreature.CreatureData.Position.Y);
                    _view.RefreshShootBorders(destinationCreature.CreatureData.Position.X,
                        destinationCreature.CreatureData.Position.Y);
                }
                else if (destinationObstacle != null)
                {
                    var variants = new List<List<MapCell>>(destinationObstacle.OccupiedCells.Count);
                    // The hovered cell is kept here because destinationCell is reassigned in the
                    // loop below; DrawBordersPath needs the original cell's IsFloor.
                    var byPassCell = destinationCell;
                    if (!preciseShootMode)
                    {
                        if (!destinationCell.IsFloor)
                        {
                            for (var i = -1; i <= 1; i++)
                            {
                                for (var j = -1; j <= 1; j++)
                                {
                                    // |i|+|j| == 1 keeps only the four orthogonal offsets (-1,0),
                                    // (1,0), (0,-1) and (0,1).
                                    if (Mathf.Abs(i) + Mathf.Abs(j) != 1)
                                    {
                                        continue;
                                    }

                                    var cell = _mapGrid.GetCell(destinationCell.X + i, destinationCell.Y + j);
                                    if (cell == null || !cell.IsPassable(_creatures.Player.DefaultPassMask))
                                    {
                                        continue;
                                    }

                                    FindWay(cell.Position, false, forcePath: forceModeMode, refreshFlags: false);
                                    if (_pathFindResult.Count > 0)
                                    {
                                        // Copied because the next FindWay overwrites
                                        // _pathFindResult.
                                        variants.Add(new List<MapCell>(_pathFindResult));
                                    }
                                }
                            }
                        }

                        foreach (var occupiedCell in destinationObstacle.OccupiedCells)
                        {
                            destinationCell = _mapGrid.GetCell(occupiedCell);
                            var isObjBlockPass = destinationCell.IsObjBlockPass;
                            // IsObjBlockPass is cleared so the search can end inside the
                            // obstacle's cell, then restored after each search.
                            destinationCell.IsObjBlockPass = false;
                            FindWay(occupiedCell, false, forcePath: forceModeMode, refreshFlags: false);
                            if (_pathFindResult.Count > 0)
                            {
                                variants.Add(new List<MapCell>(_pathFindResult));
                            }

                            destinationCell.IsObjBlockPass = isObjBlockPass;
                        }

                        // OrderBy is stable, so among equally short paths the first one added
                        // wins.
                        var orderedVariants = variants.OrderBy(t => t.Count).FirstOrDefault();
                        if (orderedVariants != null)
                        {
                            _pathFindResult = orderedVariants;
                        }

                        _view.FreeHitHints();
                        _view.FreeBorders();
                        _view.DrawBordersPath(_pathFindResult, byPassCell.IsFloor);
                    }
                }
                else
                {
                    _pathFindResult.Clear();
                    _view.FreeBorders();
                    _view.FreeHitHints();
                }
            }

            // The precise-shoot overlay is drawn on top of whatever branch ran above.
            if (preciseShootMode)
            {
                _view.HighlightObstaclesOnShootTrajectory(destinationCell.X, destinationCell.Y);
                _view.RefreshShootBorders(destinationCell.X, destinationCell.Y);
            }
        }

        private void HighlightAllItemsPressed(bool val)
        {
            _prevHighlightAllItems = _highlightItems;
            _highlightItems = val;
        }

        /// <summary>
        /// Builds the pass mask from the player's default mask. Closed doors are added or removed
        /// per isDoorPassable, and every call here leaves it false. Hazards are added with
        /// forcePath. The result goes into _pathFindResult; borders are drawn only when drawBorders
        /// is set and a path exists.
        /// </summary>
        private void FindWay(CellPosition destination, bool drawBorders, bool isDoorPassable = false,
            bool forcePath = false, bool refreshFlags = true)
        {
            var passMask = _creatures.Player.DefaultPassMask;
            if (isDoorPassable)
            {
                passMask |= ObstacleType.ClosedDoor;
            }
            else
            {
                passMask &= ~ObstacleType.ClosedDoor;
            }
            if (forcePath)
            {
                passMask |= MapCell.HazardousObstacles;
            }

            // Callers that have already refreshed ally flags pass false to avoid repeating the
            // hazard and ally update.
            if (refreshFlags)
            {
                _hazardController.UpdateAllHazards();
                CreatureSystem.RefreshPlayerAllyFlags(_creatures, _mapGrid);
            }

            var from = _mapGrid.GetCell(_creatures.Player.CreatureData.Position);
            var to = _mapGrid.GetCell(destination);
            var hasPath = _pathfinder.GetFullPath(from, to, passMask, _pathFindResult);
            if (!drawBorders || !hasPath)
            {
                return;
            }

            _view.DrawBordersPath(_pathFindResult);
        }
    }
}
