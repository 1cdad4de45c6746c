/*
 * Moves a thrown weapon along a straight path cell by cell, hitting creatures and obstacles on the
 * way, then drops the item on a floor cell and removes the entity. Initialize must run first: it
 * computes the path, removes repeated cells and sets up the view. ProcessActionPoint starts
 * ProcessThrow, which animates each step, asks CheckCreature and CheckObstacle whether to stop,
 * picks a landing cell (bouncing off invalid ones through GetBouncePosition) and sets off a mine
 * there. It then wears the item and spawns it on the floor. _previousPosition is shared by the
 * loop and GetBouncePosition as the last cell passed before the landing cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

public class ThrowingWeaponEntity : BaseEntity
{
    [Inject(false)]
    private readonly MapRenderer _mapRenderer;
    
    [Inject(false)]
    private readonly MapGrid _mapGrid;
    
    [Inject(false)]
    private readonly MapObstacles _mapObstacles;

    [Inject(false)]
    private readonly Creatures _creatures;

    [Inject(false)]
    private readonly ItemsOnFloor _itemsOnFloor;

    private ThrowingWeaponEntityView _entityView;
    private BasePickupItem _throwingWeapon;
    /// <summary>
    /// Filled in Initialize and walked by ProcessThrow.
    /// </summary>
    private BallisticPath _path = new BallisticPath();
    private CellPosition _previousPosition;
    private CellPosition _finalPosition;
    private CellPosition _startPosition;
    private CellPosition _targetPosition;

    private List<CellPosition> _adjacentCellsCache = new();
    /// <summary>
    /// Obstacles destroyed during this throw; CheckObstacle ends its check of a cell when it meets
    /// one.
    /// </summary>
    private List<MapObstacle> _ignoredObstaclesCache = new();
    private List<MapObstacle> _mapObstaclesCache = new();

    /// <summary>
    /// The view's end point is the last cell of the path, so the path must not be empty after
    /// trimming; maxDistance caps the trajectory length.
    /// </summary>
    public void Initialize(Creature3dView creature3dView, BasePickupItem item, CellPosition startPosition, 
        CellPosition targetPosition, int maxDistance)
    {
        _throwingWeapon = item;
        _startPosition = startPosition;
        _targetPosition = targetPosition;
        _ignoredObstaclesCache.Clear();
        _entityView = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateThrowingWeaponView();
        CalculateTrajectory(_path, startPosition, targetPosition, maxDistance);
        DeleteAdjacentDuplicates(_path);
        _entityView.Initialize(creature3dView, _throwingWeapon.View<WeaponDescriptor>(), startPosition, _path.Path[_path.Path.Count - 1]);
    }

    public override void FreeResources()
    {
        base.FreeResources();
        if (SingletonMonoBehaviour<MapEntityFactory>.Instance != null && _entityView != null)
        {
            SingletonMonoBehaviour<MapEntityFactory>.Instance.ReturnItem(_entityView);
        }
        _entityView = null;
        _throwingWeapon = null;
    }

    /// <summary>
    /// The whole throw runs in a coroutine, which ends by calling Kill.
    /// </summary>
    public override void ProcessActionPoint()
    {
        base.ProcessActionPoint();
        SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(ProcessThrow());
    }

    private void CalculateTrajectory(BallisticPath path, CellPosition source, CellPosition target, int distance)
    {
        TrajectoryCalculator.CalculateDirectWay(_mapGrid, path, 
            source, target, 0, distance);
    }

    /// <summary>
    /// Walks backwards so RemoveAt never shifts a cell still to be checked; A A B B C becomes A B
    /// C, while A B A stays as it is because only neighbours are compared.
    /// </summary>
    private void DeleteAdjacentDuplicates(BallisticPath path)
    {
        for (int i = path.Path.Count - 1; i > 0; i--)
        {
            if (path.Path[i].X == path.Path[i - 1].X && path.Path[i].Y == path.Path[i - 1].Y)
            {
                path.Path.RemoveAt(i);
            }
        }
    }

    private IEnumerator ProcessThrow()
    {
        var prevPosition = _startPosition;
        bool dealtDmgToEnemy = false;
        bool stopThrow = false;
        var record = _throwingWeapon.Record<WeaponRecord>();
        _previousPosition = _startPosition;

        if (_throwingWeapon == null)
        {
            Debug.LogError("Throw weapon error, _throwingWeapon is NULL");
            Kill();
            yield break;
        }
        // The default landing cell is the path's end, or the start for an empty path; it is set
        // again after the loop.
        _finalPosition = _path.Path.Count > 0 ? _path.Path[_path.Path.Count - 1] : _startPosition;
        
        // A path of fewer than two cells skips the flight, and landing is decided from the start
        // cell.
        if (_path.Path.Count >= 2)
        {
            for (int i = 0; i < _path.Path.Count; i++)
            {
                // Skips a cell equal to the last cell passed, which at first is the start cell.
                if (_path.Path[i].Equals(_previousPosition))
                {
                    continue;
                }

                MapCell mapCell = _mapGrid.GetCell(_path.Path[i]);
                // A cell without a floor surface ends the flight before the item enters it, so
                // prevPosition stays on the last floor cell reached.
                if (!mapCell.IsFloorSurfaceType)
                {
                    break;
                }
                // Progress fraction: step 2 of a 5-cell path passes 0.4.
                yield return _entityView.ProcessStep((float)i / (float) _path.Path.Count);
                prevPosition = _path.Path[i];
                CheckCreature(out dealtDmgToEnemy, out stopThrow, prevPosition);
                // A creature that is hit stops the item on its own cell.
                if (stopThrow)
                {
                    _finalPosition = prevPosition;
                    break;
                }
                
                CheckObstacle(out dealtDmgToEnemy, out stopThrow, prevPosition);
                if (stopThrow)
                {
                    break;
                }
                // The last cell is not recorded as previous, so a bounce from it goes back to the
                // cell before it.
                if (i != _path.Path.Count - 1)
                {
                    _previousPosition = _path.Path[i];
                }
            }
        }

        // Landing rule: the last cell reached if it is a valid finish cell, otherwise a neighbour
        // chosen by GetBouncePosition.
        if (!IsValidFinishPosition(prevPosition))
        {
            _finalPosition = GetBouncePosition(prevPosition);
        }
        else
        {
            _finalPosition = prevPosition;
        }
        
        // Only an already activated mine reacts, since ForceTrigger ignores inactive ones.
        CheckMine();
        var fCell = _mapGrid.GetCell(_finalPosition);
        var breakableItem = _throwingWeapon.Comp<BreakableItemComponent>();
        var weaponComponent = _throwingWeapon.Comp<WeaponComponent>();
        ItemTraitSystem.TryGetValue(weaponComponent.Traits,
            "IFragile", out int fragile);
        // Durability loss is the record's loss on throw plus the IFragile trait value, less 1 when
        // the damage flag is set; e.g. 2 + 1 - 1 = 2.
        breakableItem.Break(record.DurabilityLossOnThrow + fragile - (dealtDmgToEnemy ? 1 : 0));
        // The item leaves its storage first; it is spawned only when the landing cell is floor.
        _throwingWeapon?.Storage.Remove(_throwingWeapon);
        if (fCell != null && fCell.IsFloor)
        {
            ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, _throwingWeapon, _finalPosition);
        }
        UI.Get<DungeonHudScreen>().RefreshWeapon();
        Kill();
    }

    /// <summary>
    /// Collects the eight neighbours that are valid landing cells. With none, or when the previous
    /// cell is among them, the item returns to the previous cell; otherwise it takes a random valid
    /// neighbour.
    /// </summary>
    private CellPosition GetBouncePosition(CellPosition pos)
    {
        _adjacentCellsCache.Clear();
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                if (x == 0 && y == 0)
                {
                    continue;
                }
                CellPosition adjPos = new CellPosition(pos.X + x, pos.Y + y);
                if (IsValidFinishPosition(adjPos))
                {
                    _adjacentCellsCache.Add(adjPos);
                }
            }
        }

        if (_adjacentCellsCache.Count == 0)
        {
            return _previousPosition;
        }

        if (_adjacentCellsCache.Contains(_previousPosition))
        {
            return _previousPosition;
        }

        return _adjacentCellsCache.GetRandomItem();
    }

    /// <summary>
    /// Valid means not blocking passage, not a door and having a floor surface.
    /// </summary>
    private bool IsValidFinishPosition(CellPosition cellPosition)
    {
        MapCell mapCell = _mapGrid.GetCell(cellPosition);
        return !mapCell.IsObjBlockPass && !mapCell.IsDoor && mapCell.IsFloorSurfaceType;
    }

    /// <summary>
    /// Any creature other than the player on the cell takes the player's melee attack flagged as a
    /// throw, with auto-hit and auto-crit read from the weapon's traits. The flight stops on a hit
    /// unless the weapon has BPiercingThrow; a miss lets it fly on.
    /// </summary>
    private void CheckCreature(out bool dmgDealed, out bool stopThrow, CellPosition pos)
    {
        var creature = _creatures.GetCreature(pos.X, pos.Y);
        var comp = _throwingWeapon.Comp<WeaponComponent>();
        ItemTraitSystem.TryGetValue(comp.Traits, "BThrowAutoHit", out bool autoHit);
        ItemTraitSystem.TryGetValue(comp.Traits, "BPiercingThrow", out bool piercingThrow);
        ItemTraitSystem.TryGetValue(comp.Traits, "BThrowAutoCrit", out bool autoCrit);
        dmgDealed = false;
        stopThrow = false;
        if (creature != null && creature != _creatures.Player)
        {
            dmgDealed = true;
            var input = new Creature.MeleeAttackInput() { IsThrow = true, AutoHit = autoHit, AutoCrit = autoCrit};
            _creatures.Player.ProcessMeleeAttackOnEnemy(creature, out var hitInfo, input);
            if (!hitInfo.wasMiss && !piercingThrow)
            {
                stopThrow = true;
            }
        }
    }

    /// <summary>
    /// Each obstacle on the cell is tested for piercing from the player's position toward the throw
    /// target. A destroyed obstacle is remembered and ends the check, as does meeting one
    /// remembered earlier. When break3dObj is reported, the player's melee attack on objects is
    /// applied, and the flight stops unless the obstacle was pierced.
    /// </summary>
    private void CheckObstacle(out bool dmgDealed, out bool stopThrow, CellPosition pos)
    {
        dmgDealed = false;
        stopThrow = false; 
        _mapObstaclesCache.Clear();
        _mapObstacles.RaycastMapObstacles(pos.X, pos.Y, _mapObstaclesCache);
        foreach (var mapObstacle in _mapObstaclesCache)
        {
            if (_ignoredObstaclesCache.Contains(mapObstacle))
            {
                break;
            }
            dmgDealed = true;
            bool pierced = FirearmSystem.TryPierceObstacle(_creatures.Player.CreatureData.Position, _targetPosition,
                mapObstacle, false, _creatures.Player.CreatureData.GetPierceBonus(), 
                out var destroyed, out var break3dObj);
            if (destroyed)
            {
                _ignoredObstaclesCache.Add(mapObstacle);
                break;
            }
            if (break3dObj)
            {
                _creatures.Player.ProcessMeleeAttackOnObj(mapObstacle, out var hitInfo);
            }
            if (!pierced && break3dObj)
            {
                stopThrow = true;
            }
        }
    }

    private bool TryGetDestroyableObj(MapCell cell, out MapObstacle mapObstacle)
    {
        if (!cell.IsObjBlockPass)
        {
            mapObstacle = null;
            return false;
        }
        mapObstacle = _mapObstacles.Get((int)cell.X, (int)cell.Y, true);
        if (mapObstacle == null)
        {
            mapObstacle = _mapObstacles.Get((int)cell.X, (int)cell.Y, false);
        }
        if (mapObstacle == null)
        {
            return false;
        }
        return mapObstacle.CorpseStorage == null;
    }

    /// <summary>
    /// Forces any mine found at the landing cell; with no mine, nothing happens.
    /// </summary>
    private void CheckMine()
    {
        var mine = _mapEntities.Get<MineEntity>(_finalPosition.X, _finalPosition.Y);
        mine?.ForceTrigger();
    }
}
