/*
 * Keeps a monster wandering near an anchor cell, the position it stood on when the state was
 * entered. Each action point it stays put when asked to wait or when it cannot move. If it has
 * drifted more than MAX_DISTANCE_TO_ANCHOR away, it walks back toward the anchor. Otherwise it
 * tries one random step that must pass IsCellAllowed and the door check. Other states can freeze
 * it through the Wait flag, which is cleared on exit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
  public class Idle : AIState, ICanWaitState
  {
    /// <summary>
    /// Radius used both to trigger the walk back and to limit random steps; a cell at distance 4
    /// from the anchor is outside it.
    /// </summary>
    private const int MAX_DISTANCE_TO_ANCHOR = 3;

    /// <summary>
    /// Used only when StayInAllowedCells is true; a null or empty list then means any cell that is
    /// not a one-wide corridor.
    /// </summary>
    [Save] private List<CellPosition> _allowedCells = new List<CellPosition>();
    
    [Save] private bool _canWait;
    [Save] private CellPosition _anchorPosition;

    [Save] private bool _stayInAllowedCells;

    [Inject(false)] private MapGrid _mapGrid;
    [Inject(false)] private TurnDebugLogger _turnLogger;
    [Inject(false)] private Creatures _creatures;

    private Monster _owner;
    private AiPresetRecord _aiPreset;
    private AiBehaviour _aiBehaviour;

    public override string Name => "Idle";
    public override bool ReactsToNoise => true;
    public override bool CanBeBackstabbed => true;

    public bool StayInAllowedCells
    {
      get => _stayInAllowedCells;
      set => _stayInAllowedCells = value;
    }

    public List<CellPosition> AllowedCells
    {
      get => _allowedCells;
      set => _allowedCells = value;
    }

    public bool Wait
    {
      get => _canWait;
      set => _canWait = value;
    }

    public override string GetDebugInfo()
    {
      return $"Current anchor position: {_anchorPosition}";
    }

    public override void Initialize(AiBehaviour aiBehaviour)
    {
      base.Initialize(aiBehaviour);
      _owner = aiBehaviour.Monster;
      _aiPreset = aiBehaviour.AiPreset;
      _aiBehaviour = aiBehaviour;
    }

    public override void OnEnter(IAIEvent aiEvent = null)
    {
      base.OnEnter(aiEvent);
      // The anchor is reset on every fresh entry, while OnReturnEnter leaves it unchanged.
      _anchorPosition = _owner.CreatureData.Position;
    }

    public override void OnReturnEnter()
    {
      // Nothing
    }

    public override bool ProcessActionPoint()
    {
      base.ProcessActionPoint();
      _turnLogger.StartTurn(_owner);

      if (Wait)
      {
        _turnLogger.Log(_owner, $"Asked to wait, not moving");
        return true;
      }

      var currentPosition = _owner.CreatureData.Position;

      if (_owner.CanMove())
      {
        // Only being more than the radius away sends the monster back to the anchor; at exactly 3
        // it keeps roaming.
        if (CellPosition.Distance(currentPosition, _anchorPosition) > MAX_DISTANCE_TO_ANCHOR)
        {
          MoveToAnchor();
        }
        else
        {
          MoveToRandomPos();
        }
      }
      else
      {
        _turnLogger.Log(_owner, $"Not moving: Immobile");
      }

      return true;
    }

    public override void OnExit()
    {
      base.OnExit();
      Wait = false;
    }

    private bool IsCellAllowed(CellPosition cellPosition)
    {
      var cell = _mapGrid.GetCell(cellPosition);
      if (StayInAllowedCells)
      {
        // With the allowed-cells mode on, neither the anchor radius nor the player check is
        // applied.
        if (AllowedCells == null || AllowedCells.Count == 0)
        {
          return !cell.IsOneWideCorridor;
        }

        return AllowedCells.Contains(cellPosition);
      }
      else
      {
        // Don't stand next to player
        if (IsAdjacentWithPlayer(cellPosition))
        {
          return false;
        }

        return CellPosition.Distance(cellPosition, _anchorPosition) <= MAX_DISTANCE_TO_ANCHOR;
      }
    }

    private bool IsAdjacentWithPlayer(CellPosition cellPosition)
    {
      // Only an allied player counts; cells next to a hostile player stay open.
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

    private void MoveToAnchor()
    {
      int xToMove = 0;
      int yToMove = 0;
      bool moved = false;
      bool moveByRotation = false;

      // Hazardous obstacles are removed from the pass mask for the way back, and the step is
      // refused if it would end next to an allied player. Any failure just logs and leaves the
      // monster where it is.
      if (_aiBehaviour.GetNextPosToTarget(ref xToMove, ref yToMove, _anchorPosition, false,
        (_owner.DefaultPassMask & ~MapCell.HazardousObstacles))
        && !IsAdjacentWithPlayer(new CellPosition(xToMove, yToMove))
        && _aiBehaviour.MoveToPosition(xToMove, yToMove, ref moved, ref moveByRotation, false, false, false, true, false))
      {
        _turnLogger.Log(_owner, "Out of anchor zone; returning to anchor");
        return;
      }

      _turnLogger.Log(_owner, "Out of anchor zone; cannot return to anchor");
    }

    private void MoveToRandomPos()
    {
      Direction dir = CellPosition.RandomDirectionWithoutCenter();

      int xToMove = _owner.CreatureData.Position.X;
      int yToMove = _owner.CreatureData.Position.Y;
      bool moved = false;
      bool moveByRotation = false;
      CellPosition.ChangePositionByDir(dir, ref xToMove, ref yToMove);

      // A null cell means the step would leave the map, so the random step is skipped for this
      // turn.
      MapCell cell = _mapGrid.GetCell(xToMove, yToMove);
      if (cell == null)
      {
        _turnLogger.Log(_owner, "Not moving: tried to move out of map");
        return;
      }

      if (!IsCellAllowed(cell.Position))
      {
        _turnLogger.Log(_owner, "Not moving: tried to move out of allowed zone");
        return;
      }

      // A monster whose preset cannot open doors does not step into a door-blocked cell, since
      // that move would count as attacking the door.
      if (!_aiPreset.CanOpenDoor && MapSystem.IsBlockedByDoor(cell))
      {
        _turnLogger.Log(_owner, "Not moving: tried to attack door");
        return;
      }

      _turnLogger.Log(_owner, "Moving");
      _aiBehaviour.MoveToPosition(xToMove, yToMove, ref moved, ref moveByRotation, false, false, true, true, false);
    }
  }
}
