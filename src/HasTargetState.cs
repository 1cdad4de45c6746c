/*
 * Tracks one AI target, either a creature or a map obstacle, by its unique id and kind rather than
 * by reference. It looks that target up again in the injected Creatures or MapObstacles registries
 * each time it is read. Subclasses pick a target with SelectTarget, read it back through
 * CurrentTarget, and use the validity checks to decide whether it is still worth pursuing.
 * IsTargetSeen combines validity with the behaviour's vision, and leaving the state clears the
 * selection.
 */
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
  public abstract class HasTargetState : AIState, IHasTargetState
  {
    private Creature _owner;
    private AiBehaviour _aiBehaviour;

    /// <summary>
    /// An id of -1 together with AiTargetType.None marks no selection. Only these Save fields hold
    /// the target; the objects themselves are looked up again from the id.
    /// </summary>
    [Save] protected int _targetUniqueId = -1;
    [Save] protected AiTargetType _targetType;
    [Save] protected bool _hasTarget;

    [Inject(false)] private Creatures _creatures;
    [Inject(false)] private MapObstacles _mapObstacles;

    public virtual AiTarget CurrentTarget
    {
      get
      {
        // When the id no longer resolves, for example after the creature has left the registry,
        // the getter reports type None instead of a stale target.
        switch (_targetType)
        {
          case AiTargetType.Creature:
            Creature target = _creatures.GetCreature(_targetUniqueId);
            if (target == null)
            {
              return new AiTarget {Value = null, Type = AiTargetType.None};
            }

            return new AiTarget {Value = target, Type = _targetType};
          case AiTargetType.Obstacle:
            MapObstacle mapObstacle = _mapObstacles.Get(_targetUniqueId);
            if (mapObstacle == null)
            {
              return new AiTarget {Value = null, Type = AiTargetType.None};
            }

            return new AiTarget {Value = mapObstacle, Type = _targetType};
          case AiTargetType.None:
            return new AiTarget {Value = null, Type = AiTargetType.None};
          default:
            Debug.LogError($"Not Implemented ai target {_targetType}");
            return new AiTarget {Value = null, Type = AiTargetType.None};
        }
      }
    }

    public virtual bool IsTargetSeen
    {
      get
      {
        // Validity is checked first, so a dead, allied or no-longer-listed target counts as unseen
        // even if vision alone would report it.
        if (!IsCurrentTargetValid())
        {
          return false;
        }

        return _aiBehaviour.Vision.IsVisible(CurrentTarget);
      }
    }

    public virtual CellPosition TargetCellPos => CurrentTarget.GetPosition(_owner.CreatureData.Position);

    public virtual bool HasTarget
    {
      get => _hasTarget;
      protected set => _hasTarget = value;
    }

    public override void Initialize(AiBehaviour behaviour)
    {
      base.Initialize(behaviour);
      _owner = behaviour.Monster;
      _aiBehaviour = behaviour;
    }

    public override void OnExit()
    {
      base.OnExit();
      // Resets the id to -1 and the type to None, so the next entry starts without a target.
      SelectTarget(new AiTarget {Type = AiTargetType.None});
    }

    public virtual void SelectTarget(AiTarget target)
    {
      // A type outside these three cases leaves the stored target unchanged.
      switch (target.Type)
      {
        case AiTargetType.Creature:
          SelectTarget(target.Value as Creature);
          break;
        case AiTargetType.Obstacle:
          SelectTarget(target.Value as MapObstacle);
          break;
        case AiTargetType.None:
          _targetType = AiTargetType.None;
          _targetUniqueId = -1;
          break;
      }
    }

    public void SelectTarget(Creature creature)
    {
      _targetUniqueId = creature.CreatureData.UniqueId;
      _targetType = AiTargetType.Creature;
    }

    public void SelectTarget(MapObstacle mapObstacle)
    {
      _targetUniqueId = mapObstacle.UniqueId;
      _targetType = AiTargetType.Obstacle;
    }

    protected bool IsCurrentTargetValid()
    {
      switch (_targetType)
      {
        case AiTargetType.Creature:
          Creature target = _creatures.GetCreature(_targetUniqueId);
          return IsTargetValid(target);
        case AiTargetType.Obstacle:
          MapObstacle mapObstacle = _mapObstacles.Get(_targetUniqueId);
          return IsTargetValid(mapObstacle);
        default:
          return false;
      }
    }

    protected bool IsTargetValid(AiTarget aiTarget)
    {
      switch (aiTarget.Type)
      {
        case AiTargetType.Creature:
          Creature creature = (Creature) aiTarget.Value;
          return IsTargetValid(creature);
        case AiTargetType.Obstacle:
          MapObstacle mapObstacle = (MapObstacle) aiTarget.Value;
          return IsTargetValid(mapObstacle);
        default:
          return false;
      }
    }

    protected bool IsTargetValid(Creature target)
    {
      // A creature is valid only while it is non-null, alive and not an ally of the owner.
      return target != null && target.CreatureData.Health.Alive && !target.IsAlly(_owner);
    }

    protected bool IsTargetValid(MapObstacle target)
    {
      // An obstacle is valid only while it is listed in the behaviour's ObstaclesToKillIds and
      // either has no health component or has health above zero.
      return target != null
             && _aiBehaviour.ObstaclesToKillIds.Contains(target.UniqueId)
             && (target.ObstacleHealth == null || target.ObstacleHealth.Health > 0);
    }
  }
}
