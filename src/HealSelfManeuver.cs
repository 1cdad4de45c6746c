/*
 * Uses a healing consumable from the monster's inventory on itself when the preset allows item
 * use, health is at or below half, and a rare random roll succeeds.
 */
namespace MELLAFEN
{
    public class HealSelfManeuver : AIManeuver
    {
        [Inject] private readonly TurnDebugLogger _turnLogger;
        [Inject] private readonly QmorphosController _qmorphosController;

        private AiBehaviour _aiBehaviour;
        private Monster _owner;
        
        public override string Name => "HealSelf";
        
        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _aiBehaviour = aiBehaviour;
            _owner = aiBehaviour.Monster;
        }

        public override bool AllowUse(out float weight)
        {
            // Presets without item use never heal this way.
            if (_aiBehaviour.AiPreset.CanUseItems == false)
            {
                weight = 0;
                return false;
            }
            
            if (_owner.CreatureData.Health.Percent > 0.5f
                || ItemInteractionSystem.GetHealingItem(_owner) == null)
            {
                weight = 0;
                return false;
            }

            // Rolls below 0.9 reject, so only about one eligible turn in ten heals.
            if (UnityEngine.Random.Range(0, 1f) < 0.9f)
            {
                weight = 0;
                return false;
            }
            
            weight = 1;
            return true;
        }

        /// <summary>
        /// The hand notification shown while this maneuver is active is stopped again in OnExit.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            AiNotificationSystem.Play(_owner, _owner.HandNotificationComponent, _owner.BehaviourNotifications);
        }

        public override void OnExit()
        {
            base.OnExit();
            AiNotificationSystem.Stop(_owner.HandNotificationComponent);
        }

        /// <summary>
        /// Fetches the healing item again rather than keeping the one found in AllowUse;
        /// ApplyConsumable receives the Qmorphos controller alongside the item and the owner.
        /// </summary>
        public override void ProcessActionPoint()
        {
            _turnLogger.StartTurn(_owner);
            ItemInteractionSystem.ApplyConsumable(ItemInteractionSystem.GetHealingItem(_owner), _owner,
                _qmorphosController);
            _owner.Creature3dView.PlayAnimation(AnimationType.Reloading);
            _turnLogger.LogManeuver(_owner, "Healed myself");
            IsProcessing = false;
        }
    }
}
