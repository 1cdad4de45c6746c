/*
 * Sends a monster to a point of interest, usually a noise, and has it look around once there.
 * Entering announces the investigation to the rest of its group. Each action point it paths one
 * step toward the cell, or turns to a random direction once it has arrived, and a noise in range
 * during the state moves the target cell. Corpses seen while investigating are collected into a
 * position set that is saved as a list and rebuilt after load.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Pool;

namespace MELLAFEN
{
  public class Investigate : AIState, ICantMoveState, IAfterLoad
  {
    /// <summary>
    /// Saved form of IgnoredCorpsesSet; OnAfterLoad rebuilds the set from it, and AddIgnoredCorpses
    /// keeps both in step.
    /// </summary>
    [Save] private List<CellPosition> _ignoredCorpsesPositions = new List<CellPosition>();
    [Save] private CellPosition _investigatePosition;
    [Save] private bool _startedInvestigating;

    [Inject(false)] private TurnDebugLogger _turnLogger;
    [Inject(false)] private Creatures _creatures;

    private Monster _owner;
    private AiBehaviour _aiBehaviour;

    public override string Name => "Investigate";
    public override string UIName => "InvestigateNoise";
    public override bool CanBeBackstabbed => true;
    public HashSet<CellPosition> IgnoredCorpsesSet { get; private set; } = new HashSet<CellPosition>();

    /// <summary>
    /// An immobile monster counts as arrived, whatever cell it is on.
    /// </summary>
    public bool IsAtInterestPosition => !_owner.CanMove()
                                        || _owner.CreatureData.Position.Equals(_investigatePosition);

    public bool CantMove { get; private set; }

    public bool StartedInvestigating => _startedInvestigating;

    public override void Initialize(AiBehaviour aiBehaviour)
    {
      base.Initialize(aiBehaviour);
      _owner = aiBehaviour.Monster;
      _aiBehaviour = aiBehaviour;
    }

    public override void OnEnter(IAIEvent aiEvent = null)
    {
      base.OnEnter(aiEvent);
      AiNotificationSystem.Play(_owner, _owner.InvestigateNotificationComponent, _owner.BehaviourNotifications);
      _startedInvestigating = false;
      CantMove = false;
      // NotifyGroup sends whatever cell is stored at this moment, so SetInvestigateCell has to run
      // before entry for the group to get the new cell.
      NotifyGroup(aiEvent);
    }

    private void NotifyGroup(IAIEvent aiEvent)
    {
      // An investigation call is not passed on again, which keeps group members from
      // re-broadcasting each other's calls; a dodge event is passed on only by the leader.
      if (aiEvent is InvestigationCallAIEvent)
      {
        return;
      }

      if (aiEvent is DamageDodgeAIEvent && !_owner.IsLeader)
      {
        return;
      }

      if (_owner.GroupIndex == -1)
      {
        return;
      }

      var investigationCallAIEvent = new InvestigationCallAIEvent(_investigatePosition);
      // The loop does not skip the owner, so the owner also receives its own call event.
      foreach (Monster monster in _creatures.Monsters)
      {
        if (monster.GroupIndex == _owner.GroupIndex)
        {
          monster.Behaviour.SendEvent(investigationCallAIEvent);
        }
      }
    }

    public override void OnReturnEnter()
    {
      AiNotificationSystem.Play(_owner, _owner.InvestigateNotificationComponent, _owner.BehaviourNotifications);
    }

    public override string GetDebugInfo()
    {
      return $"Investigate position: {_investigatePosition}";
    }

    public override bool ProcessActionPoint()
    {
      base.ProcessActionPoint();
      AddIgnoredCorpses();
      // StartedInvestigating turns true on the first action point and is reset on both entry and
      // exit.
      _startedInvestigating = true;
      _turnLogger.StartTurn(_owner);
      _turnLogger.Log(_owner, $"Targeting: {_investigatePosition}");

      // The monster turns toward the cell before anything else, so even an immobile one ends up
      // facing it.
      _owner.ChangeDirection(_investigatePosition);
      if (!_owner.CanMove())
      {
        _turnLogger.Log(_owner, $"Cant move: immobile or rooted");
        _owner.ChangeDirection(_investigatePosition);
        return true;
      }

      if (_owner.CreatureData.Position.Equals(_investigatePosition))
      {
        _turnLogger.Log(_owner, $"At investigate position, looking around");
        Direction dir = CellPosition.RandomDirectionWithoutCenter();
        _owner.ChangeDirection(dir);
        return true;
      }

      var xToMove = 0;
      var yToMove = 0;
      bool moved = false;
      bool moveByRotation = false;
      // Monsters count as passable in the path search. A failed search or a failed move both set
      // CantMove and leave the monster facing the cell.
      ObstacleType passMask = _owner.DefaultPassMask | ObstacleType.Monster;
      if (!_aiBehaviour.GetNextPosToTarget(ref xToMove, ref yToMove, _investigatePosition, true, passMask)
          || !_aiBehaviour.MoveToPosition(xToMove, yToMove, ref moved, ref moveByRotation, false, false, false, true, true))
      {
        _turnLogger.Log(_owner, $"Cant move");
        _owner.ChangeDirection(_investigatePosition);
        CantMove = true;
      }
      else
      {
        _turnLogger.Log(_owner, $"Moving to investigation position {_investigatePosition}");
        CantMove = false;
      }

      return true;
    }

    private void AddIgnoredCorpses()
    {
      using var pooledStorages = CollectionPool<List<CorpseStorage>, CorpseStorage>.Get(out var storages);
      _aiBehaviour.Vision.GetVisibleCorpses(storages);
      foreach (CorpseStorage storage in storages)
      {
        var position = storage.MapObstacle.pos;
        // The set guards the list against duplicates, so each corpse position is stored once.
        if (IgnoredCorpsesSet.Contains(position))
        {
          continue;
        }

        IgnoredCorpsesSet.Add(position);
        _ignoredCorpsesPositions.Add(position);
      }
    }

    public void SetInvestigateCell(CellPosition cellPosition)
    {
      _investigatePosition = cellPosition;
    }

    public override void OnExit()
    {
      base.OnExit();
      AiNotificationSystem.Stop(_owner.InvestigateNotificationComponent);
      _startedInvestigating = false;
    }

    public override void ReactToEvent(IAIEvent aiEvent)
    {
      if (aiEvent is not NoiseAIEvent noiseAIEvent)
      {
        return;
      }

      // Only a noise within the behaviour's range retargets the state; other events are ignored
      // here.
      if (AiBehaviourSystem.IsNoiseInRange(_aiBehaviour, noiseAIEvent))
      {
        SetInvestigateCell(noiseAIEvent.NoisePosition);
      }
    }

    public void OnAfterLoad()
    {
      IgnoredCorpsesSet = _ignoredCorpsesPositions.ToHashSet();
    }
  }
}
