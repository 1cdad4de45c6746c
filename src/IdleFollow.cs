/*
 * Keeps a grouped monster trailing its group leader with a lag. Each action point it pushes the
 * leader's position into a saved queue and reads back an older entry as the follow point. Within
 * the follow distance of that point it roams to a random nearby cell that stays inside the
 * distance; otherwise it paths toward the point. While the leader is in IdleMigrate, the follow
 * distance and door handling change, and both movement paths refuse cells next to an allied
 * player.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
  public class IdleFollow : AIState, ICanWaitState
  {
    /// <summary>
    /// Leader positions, oldest first; saved with the state and emptied on exit, so a later entry
    /// starts a fresh lag.
    /// </summary>
    [Save] private List<CellPosition> _cellQueue = new List<CellPosition>();
    [Save] private bool _canWait;

    [Inject(false)] private Creatures _creatures;
    [Inject(false)] private MapGrid _mapGrid;
    [Inject(false)] private TurnDebugLogger _turnLogger;

    private AiPresetRecord _aiPreset;
    private AiBehaviour _aiBehaviour;
    private Monster _owner;
    /// <summary>
    /// Scratch list of candidate cells for Roam, cleared at the start of each call.
    /// </summary>
    private List<MapCell> _cellCache = new List<MapCell>();

    public override string UIName => "Idle";
    public override string Name => "IdleFollow";
    public override bool ReactsToNoise => true;
    public override bool CanBeBackstabbed => true;
    public bool Wait
    {
      get => _canWait;
      set => _canWait = value;
    }

    public override void Initialize(AiBehaviour behaviour)
    {
      base.Initialize(behaviour);
      _aiBehaviour = behaviour;
      _owner = behaviour.Monster;
      _aiPreset = behaviour.AiPreset;
    }

    public override bool ProcessActionPoint()
    {
      _turnLogger.StartTurn(_owner);

      if (Wait)
      {
        _turnLogger.Log(_owner, $"Asked to wait, not moving");
        return true;
      }

      var leaderId = _creatures.GetLeaderId(_owner.GroupIndex);
      // An id of -1 means the group has no leader; the monster then stays put this turn.
      if (leaderId == -1)
      {
        _turnLogger.Log(_owner, "Leader lost");
        return true;
      }

      var leader = (Monster) _creatures.GetCreature(leaderId);

      if (!_owner.CanMove())
      {
        _turnLogger.Log(_owner, $"Not moving");
        return true;
      }

      // Each GetFollowPosition call also pushes the leader's current position into the queue, so
      // it must run exactly once per action point. It runs only after the leader and mobility
      // checks pass.
      var followPos = GetFollowPosition(leader);
      var followDistance = GetFollowDistance(leader);
      if (CellPosition.Distance(_owner.CreatureData.Position, followPos) <= followDistance)
      {
        _turnLogger.Log(_owner, "Roaming around");
        Roam(followPos, followDistance, leader);
      }
      else
      {
        _turnLogger.Log(_owner, "Following leader");
        Follow(followPos, leader);
      }

      return true;
    }

    public override void OnExit()
    {
      base.OnExit();
      // Clear Queue
      _cellQueue.Clear();
      Wait = false;
    }

    private void Follow(CellPosition followPos, Monster leader)
    {
      // One-way corridors are left out of the first path search and allowed only in a second
      // search when the first finds nothing.
      var passMask = _owner.DefaultPassMask & ~ObstacleType.OneWayCorridor;
      if (CanAttackDoors(leader))
      {
        // When doors may be attacked, closed and blocked doors count as passable; otherwise all
        // Door bits are removed, so doors act as walls.
        passMask |= ObstacleType.BlockedDoor;
        passMask |= ObstacleType.ClosedDoor;
      }
      else
      {
        passMask &= ~ObstacleType.Door;
      }

      var xToMove = 0;
      var yToMove = 0;
      if (!_aiBehaviour.GetNextPosToTarget(ref xToMove, ref yToMove, followPos, false, passMask))
      {
        if (!_aiBehaviour.GetNextPosToTarget(ref xToMove, ref yToMove, followPos, false,
          passMask | ObstacleType.OneWayCorridor))
        {
          return;
        }
      }

      bool moved = false;
      bool moveByRotation = false;
      var cell = _mapGrid.GetCell(xToMove, yToMove);
      // Even with a path, the step is dropped when the next cell blocks monsters or lies next to
      // an allied player.
      if (!cell.IsMonsterBlockPass && IsCellAllowed(cell.Position))
      {
        _aiBehaviour.MoveToPosition(xToMove, yToMove, ref moved, ref moveByRotation, false, false, false, true, false);
      }
    }

    private void Roam(CellPosition followPos, int followDistance, Monster leader)
    {
      var passMask = _owner.DefaultPassMask & ~ObstacleType.OneWayCorridor;
      var attackDoors = CanAttackDoors(leader);
      if (attackDoors)
      {
        passMask |= ObstacleType.BlockedDoor;
        passMask |= ObstacleType.ClosedDoor;
      }
      else
      {
        passMask &= ~ObstacleType.Door;
      }

      _cellCache.Clear();
      var ownerCell = _mapGrid.GetCell(_owner.CreatureData.Position);
      // Scans the 3x3 block around the owner, including its own cell. It keeps only cells that are
      // on the map, not door-blocked unless doors may be attacked, within followDistance of
      // followPos, and passable from the owner's cell.
      for (var x = -1; x <= 1; x++)
      {
        for (var y = -1; y <= 1; y++)
        {
          var mapCell = _mapGrid.GetCell(_owner.CreatureData.Position.X + x,
            _owner.CreatureData.Position.Y + y);
          if (mapCell == null)
          {
            continue;
          }

          // Ignore Doors if not able to attack doors
          if (!attackDoors && MapSystem.IsBlockedByDoor(mapCell))
          {
            continue;
          }

          // Ignore cell if distance is too great
          if (CellPosition.Distance(followPos, mapCell.Position) > followDistance)
          {
            continue;
          }

          // Only Add cell if it's possible to move in it
          if (_mapGrid.IsPassable(ownerCell, mapCell, passMask)
              || _mapGrid.IsPassable(ownerCell, mapCell, passMask | ObstacleType.OneWayCorridor))
          {
            _cellCache.Add(mapCell);
          }
        }
      }

      if (_cellCache.Count == 0)
      {
        return;
      }

      var nextPos = _cellCache.GetRandomItem();
      bool moved = false;
      bool moveByRotation = false;
      // The allowed check runs after the random pick, so a rejected pick means no move this turn
      // rather than another try.
      if (IsCellAllowed(nextPos.Position))
      {
        _aiBehaviour.MoveToPosition(nextPos.X, nextPos.Y, ref moved, ref moveByRotation, false, false, true, true, false);
      }
    }

    /// <summary>
    /// Records the leader's position every turn. The oldest entry is removed once
    /// FollowLatency is reached, so the list stops growing at that point.
    /// </summary>
    private CellPosition GetFollowPosition(Monster leader)
    {
      _cellQueue.Add(leader.CreatureData.Position);
      // Example with FollowLatency 3: on turns with the leader at p1, p2, p3 and p4, the calls
      // return p1, p1, p1 and p2. Once the queue is full, the monster aims where the leader stood
      // two turns earlier.
      var nextPos = _cellQueue[0];
      if (_cellQueue.Count < _aiPreset.FollowLatency)
      {
        return nextPos;
      }

      _cellQueue.RemoveAt(0);
      return nextPos;
    }

    private int GetFollowDistance(Monster leader)
    {
      if (IsLeaderMigrating(leader))
      {
        return _aiPreset.MigrateFollowDistance;
      }

      return _aiPreset.IdleFollowDistance;
    }

    private bool IsLeaderMigrating(Monster leader)
    {
      return leader.Behaviour.CurrentState is IdleMigrate;
    }

    private bool CanAttackDoors(Monster leader)
    {
      // Followers of a migrating leader may go through doors even when their own preset cannot
      // open them.
      return _aiPreset.CanOpenDoor || IsLeaderMigrating(leader);
    }

    private bool IsCellAllowed(CellPosition cellPosition)
    {
      // Don't stand next to player
      if (_creatures.Player.IsAlly(_owner))
      {
        var playerPosition = _creatures.Player.CreatureData.Position;
        if (playerPosition.IsAdjacent(cellPosition))
        {
          return false;
        }
      }

      return true;
    }
  }
}
