/*
 * Moves the monster away from the nearest dangerous grenade, then turns it to face the grenade.
 */
namespace MELLAFEN
{
    public class GrenadeEvadeManeuver : AIManeuver
    {
        [Inject] private readonly TurnDebugLogger _turnLogger;
        
        private AiBehaviour _aiBehaviour;
        private Monster _owner;

        public override string Name => "GrenadeEvade";

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _aiBehaviour = aiBehaviour;
            _owner = aiBehaviour.Monster;
        }

        public override bool AllowUse(out float weight)
        {
            if (!_owner.CanMove())
            {
                weight = 0;
                return false;
            }

            if (_aiBehaviour.GetClosestDangerousGrenade(_owner.CreatureData.Position) == null)
            {
                weight = 0;
                return false;
            }

            // This weight of 5 is higher than the weight of 1 that the other maneuvers here return
            // when allowed.
            weight = 5;
            return true;
        }

        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnLogger.StartTurn(_owner);
            
            // Looks the grenade up again and expects it to exist, relying on AllowUse having found
            // one for the same position.
            var grenade = _aiBehaviour.GetClosestDangerousGrenade(_owner.CreatureData.Position);
            if (_aiBehaviour.TryMoveAway(grenade.Position, out _, out _, false))
            {
                _turnLogger.LogManeuver(_owner, $"Moved away from grenade at {grenade.Position}");
            }
            else
            {
                _turnLogger.LogManeuver(_owner, $"Couldn't moved away from grenade at {grenade.Position}");
                _owner.Creature3dView.PlayAnimation(AnimationType.Idle);
            }
            // Runs whether or not the move succeeded, so the monster faces the grenade either way;
            // a failed move also plays the idle animation.
            _owner.ChangeDirection(grenade.Position);
            IsProcessing = false;
        }
    }
}
