/*
 * Reload state. Entry, and return, subscribe to turn changes, move ammo into the current weapon at
 * once when ReloadWeaponSystem.CanReload allows, and play the reload animation if the player sees
 * the owner. Entry then arms a saved TurnTimer with the weapon's ReloadDuration. Each action point
 * counts it down until DecreaseAndCheckTimer reports done. OnExit removes the turn handler.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class Reload : AIState
    {
        private Monster _owner;
        private AiBehaviour _aiBehaviour;
        /// <summary>
        /// Set once the animation starts and cleared by OnTurnChanged, so the animation plays at
        /// most once per turn while the owner is visible.
        /// </summary>
        private bool _isAnimationPlayed;
        
        [Inject(false)]
        private TurnDebugLogger _turnLogger;
        [Inject(false)]
        private TurnController _turnController;

        [Save]
        private TurnTimer _turnTimer;
        
        public override string Name => "Reloading";

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _owner = aiBehaviour.Monster;
            _aiBehaviour = aiBehaviour;
        }

        public override void OnEnter(IAIEvent aiEvent = null)
        {
            base.OnEnter(aiEvent);
            // OnEnter reuses OnReturnEnter so both entry paths subscribe and reload; the timer is
            // set afterwards from the weapon still equipped.
            OnReturnEnter();
            var weaponRecord = _owner.CreatureData.Inventory.CurrentWeapon.Record<WeaponRecord>();
            _turnTimer.APsLeft = weaponRecord.ReloadDuration;
        }

        public override void OnReturnEnter()
        {
            _turnController.OnTurnChanged += OnTurnChanged;
            var weapon = _owner.CreatureData.Inventory.CurrentWeapon;
            if (ReloadWeaponSystem.CanReload(_owner.CreatureData.Inventory, weapon, _owner.CreatureData.Inventory.Storages))
            {
                ReloadWeaponSystem.Reload(weapon, _owner.CreatureData.Inventory.Storages, out _);
            }

            if (_owner.IsSeenByPlayer && !_isAnimationPlayed)
            {
                _owner.Creature3dView.PlayWaitAnimation();
                _owner.Creature3dView.PlayAnimation(AnimationType.Reloading);
                _isAnimationPlayed = true;
            }
        }

        public override string GetDebugInfo()
        {
            return $"Turns left: {_turnTimer.APsLeft}";
        }

        public override bool ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnLogger.StartTurn(_owner);
            // On completion the looping reload animation is switched off; the method returns true
            // on both paths.
            if (_turnTimer.DecreaseAndCheckTimer())
            {
                _owner.Creature3dView.PlayAnimation(AnimationType.Reloading, false);
                _turnLogger.Log(_owner, "Reload is done");
                return true;
            }

            // Restarts the animation if the owner became visible or a new turn began since it last
            // played.
            if (_owner.IsSeenByPlayer && !_isAnimationPlayed)
            {
                _owner.Creature3dView.PlayWaitAnimation();
                _owner.Creature3dView.PlayAnimation(AnimationType.Reloading);
                _isAnimationPlayed = true;
            }
            _turnLogger.Log(_owner, "Reload is in progress");
            return true;
        }

        public override void OnExit()
        {
            base.OnExit();
            _turnController.OnTurnChanged -= OnTurnChanged;
        }
        
        public void OnTurnChanged(ITurnable s)
        {
            _isAnimationPlayed = false;
        }
    }
}
