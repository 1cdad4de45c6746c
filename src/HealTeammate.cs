/*
 * Drives a monster to heal another creature. Each action point it checks that a target, a healing
 * item and a need for healing exist, then either applies the item when adjacent or takes one path
 * step toward the target. While working, it asks the target's current state to wait, if that state
 * supports waiting, so the target holds still; it releases that request on exit. IsDone and
 * CantMove report the outcome to whoever drives the state machine.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
  public class HealTeammate : AIState, ICantMoveState
  {
    /// <summary>
    /// Unique id of the creature to heal, set through SetCreature; -1 means none was given.
    /// </summary>
    [Save] private int _targetId = -1;

    [Inject(false)] private Creatures _creatures;
    [Inject(false)] private TurnDebugLogger _turnLogger;
    [Inject(false)] private QmorphosController _qmorphosController;
    
    private AiBehaviour _aiBehaviour;
    private Monster _owner;

    public override string Name => "HealTeammate";
    public override string UIName => "Idle";

    public bool IsDone { get; private set; }

    public bool CantMove { get; private set; }

    public override void Initialize(AiBehaviour behaviour)
    {
      base.Initialize(behaviour);
      _aiBehaviour = behaviour;
      _owner = behaviour.Monster;
    }

    public override void OnEnter(IAIEvent aiEvent = null)
    {
      base.OnEnter(aiEvent);
      IsDone = false;
      CantMove = false;
      AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
    }

    public override void OnReturnEnter()
    {
      AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
    }

    public override bool ProcessActionPoint()
    {
      _turnLogger.StartTurn(_owner);
      // Each early exit sets IsDone and still returns true, so the action point is spent either
      // way.
      if (_targetId == -1)
      {
        _turnLogger.Log(_owner, "No target!");
        IsDone = true;
        return true;
      }

      Creature target = GetTarget();
      BasePickupItem healingItem = ItemInteractionSystem.GetHealingItem(_owner);
      if (healingItem == null)
      {
        _turnLogger.Log(_owner, "Doesn't have healing item");
        IsDone = true;
        return true;
      }
      if (target == null || target.CreatureData.Health.Dead)
      {
        _turnLogger.Log(_owner, "Target died :(");
        IsDone = true;
        return true;
      }
      if (target.CreatureData.Health.Percent == 1)
      {
        _turnLogger.Log(_owner, "Target is healthy already");
        IsDone = true;
        return true;
      }

      // Freezes the target before moving, so it stays in place while this monster closes in.
      SetTargetWait(true);
      if (target.CreatureData.Position.IsAdjacent(_owner.CreatureData.Position))
      {
        ItemInteractionSystem.ApplyConsumable(healingItem, target, _qmorphosController);
        _owner.Creature3dView.PlayAnimation(AnimationType.Reloading);
        // Applying the item finishes the job in one step; health is not checked again afterwards.
        IsDone = true;
      }
      else
      {
        int xToMove = _owner.CreatureData.Position.X;
        int yToMove = _owner.CreatureData.Position.Y;
        // Monster is added to the pass mask so other monsters do not block the path search. The
        // move itself can still fail and set CantMove.
        ObstacleType passMask = _owner.DefaultPassMask | ObstacleType.Monster;
        if (!_aiBehaviour.GetNextPosToTarget(ref xToMove, ref yToMove, target.CreatureData.Position, false, passMask))
        {
          CantMove = true;
          _turnLogger.Log(_owner, $"Cant find path to target at {target.CreatureData.Position}");
          return true;
        }

        bool moved = false;
        bool moveByRotation = false;
        if (!_aiBehaviour.MoveToPosition(xToMove, yToMove, ref moved, ref moveByRotation, false, false, false, true))
        {
          CantMove = true;
          _turnLogger.Log(_owner, $"Cant move to target at {target.CreatureData.Position}");
          return true;
        }

        CantMove = false;
        _turnLogger.Log(_owner, $"Moving to target at {target.CreatureData.Position}");
      }
      return true;
    }

    private void SetTargetWait(bool value)
    {
      var target = GetTarget();
      // Only a Monster whose current state implements ICanWaitState can be told to wait; other
      // targets are left alone.
      if (target == null || !(target is Monster monster))
      {
        return;
      }

      if (!(monster.Behaviour.CurrentState is ICanWaitState state))
      {
        return;
      }

      state.Wait = value;
    }

    public override void OnExit()
    {
      IsDone = false;
      SetTargetWait(false);
      AiNotificationSystem.Stop(_owner.HandNotificationComponent);
    }

    private Creature GetTarget()
    {
      return _creatures.GetCreature(_targetId);
    }

    public void SetCreature(Creature creature)
    {
      _targetId = creature.CreatureData.UniqueId;
    }
  }
}
