/*
 * Moves a monster toward a migration destination, one path step per action point, until it stands
 * on it. A destination is picked at random on entry unless SetMigrationPosition already supplied
 * one; exiting clears that flag, so the next entry picks anew. DestinationReached and CantMove
 * report progress to the state machine, and the Wait flag lets another state hold the monster in
 * place.
 */
using System.Collections.Generic;
using UnityEngine.Pool;

namespace MELLAFEN
{
  public class IdleMigrate : AIState, ICantMoveState, ICanWaitState
  {
    [Save] private bool _canWait;
    
    [Save] private CellPosition _migratePosition;
    /// <summary>
    /// Set by SetMigrationPosition and cleared on exit; when true, OnEnter keeps the given
    /// destination instead of choosing one.
    /// </summary>
    [Save] private bool _migratePositionInitialized;

    [Inject(false)] private TurnDebugLogger _turnLogger;
    [Inject(false)] private MapGrid _mapGrid;
    [Inject(false)] private Creatures _creatures;

    private AiPresetRecord _aiPreset;
    private AiBehaviour _aiBehaviour;
    private Monster _owner;

    public override string UIName => "Idle";
    public override string Name => "IdleMigrate";
    public override bool ReactsToNoise => true;
    public override bool CanBeBackstabbed => true;

    public bool DestinationReached { get; private set; }
    public bool CantMove { get; private set; }

    public bool Wait
    {
      get => _canWait;
      set => _canWait = value;
    }

    public override void Initialize(AiBehaviour behaviour)
    {
      base.Initialize(behaviour);
      _aiBehaviour = behaviour;
      _aiPreset = behaviour.AiPreset;
      _owner = behaviour.Monster;
    }

    public override void OnEnter(IAIEvent aiEvent = null)
    {
      base.OnEnter(aiEvent);
      if (!_migratePositionInitialized)
      {
        // If no cell qualifies, the destination keeps its previous value and the flag stays false.
        if (TryGetNewMigrateCell(out var cellPosition))
        {
          SetMigrationPosition(cellPosition);
        }
      }

      CantMove = false;
    }

    public override void OnReturnEnter()
    {
      // Nothing
    }

    public override void OnExit()
    {
      base.OnExit();
      _migratePositionInitialized = false;
    }

    public override string GetDebugInfo()
    {
      return $"Migration destination: {_migratePosition};";
    }

    public override bool ProcessActionPoint()
    {
      _turnLogger.StartTurn(_owner);

      if (Wait)
      {
        _turnLogger.Log(_owner, $"Asked to wait, not moving");
        return true;
      }

      // Reaching the cell sets DestinationReached but never clears it; only SetMigrationPosition
      // resets it to false.
      if (_owner.CreatureData.Position.Equals(_migratePosition))
      {
        _turnLogger.Log(_owner, "Migration stopped");
        DestinationReached = true;
        return true;
      }

      var xToMove = 0;
      var yToMove = 0;
      // The path search treats monsters as passable. The chosen step is then rejected if its cell
      // blocks monsters, and that counts as having no route.
      ObstacleType passMask = _owner.DefaultPassMask | ObstacleType.Monster;
      if (_aiBehaviour.GetNextPosToTarget(ref xToMove, ref yToMove, _migratePosition, false, passMask)
        && !_mapGrid.GetCell(xToMove, yToMove).IsMonsterBlockPass)
      {
        bool moved = false;
        bool moveByRotation = false;
        // A step that would end next to an allied player is treated like a failed move and sets
        // CantMove.
        if (IsAdjacentWithPlayer(new CellPosition(xToMove, yToMove))
            || !_aiBehaviour.MoveToPosition(xToMove, yToMove, ref moved, ref moveByRotation, false, false, false, true, false))
        {
          _turnLogger.Log(_owner, $"Cant move to {_migratePosition}");
          CantMove = true;
          return true;
        }

        CantMove = false;
        _turnLogger.Log(_owner, $"Migrating to {_migratePosition}");
      }
      else
      {
        _turnLogger.Log(_owner, $"Cant find route to {_migratePosition}");
        CantMove = true;
        return true;
      }

      return true;
    }

    public void SetMigrationPosition(CellPosition cellPosition)
    {
      _migratePositionInitialized = true;
      _migratePosition = cellPosition;
      DestinationReached = false;
    }

    private bool TryGetNewMigrateCell(out CellPosition position)
    {
      List<CellPosition> resultCells = CollectionPool<List<CellPosition>, CellPosition>.Get();
      try
      {
        // Scans every cell of the grid and keeps those that are passable with the owner's default
        // mask and whose distance from the owner lies between MinMigrateDistance and
        // MaxMigrateDistance inclusive. With 2 and 5, cells at distance 1 or 6 are skipped.
        for (int x = 0; x < _mapGrid.MaxWidth; x++)
        {
          for (int y = 0; y < _mapGrid.MaxHeight; y++)
          {
            var cellPos = new CellPosition(x, y);
            var distance = CellPosition.Distance(cellPos, _owner.CreatureData.Position);
            if (distance < _aiPreset.MinMigrateDistance || distance > _aiPreset.MaxMigrateDistance)
            {
              continue;
            }
            if (!_mapGrid.GetCell(cellPos).IsPassable(_owner.DefaultPassMask))
            {
              continue;
            }
            resultCells.Add(cellPos);
          }
        }

        if (resultCells.Count == 0)
        {
          position = default;
          return false;
        }

        // The pick is read out before the finally block returns the pooled list.
        position = resultCells.GetRandomItem();
        return true;
      }
      finally
      {
        CollectionPool<List<CellPosition>, CellPosition>.Release(resultCells);
      }
    }

    private bool IsAdjacentWithPlayer(CellPosition cellPosition)
    {
      if (_creatures.Player.IsAlly(_owner))
      {
        var playerPosition = _creatures.Player.CreatureData.Position;
        if (playerPosition.IsAdjacent(cellPosition))
        {
          return true;
        }
      }

      return false;
    }
  }
}
