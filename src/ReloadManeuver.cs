/*
 * Reloads a ranged weapon over several action points. AllowUse and OnEnter pick the current weapon
 * if it needs reloading. When the current weapon cannot fight because it is missing, melee or
 * unable to attack, they pick the other slot's weapon instead, and OnEnter swaps it in first.
 * OnEnter loads the saved turn timer with the weapon's ReloadDuration. ProcessActionPoint counts
 * the timer down while playing the reload animation, and reloads through ReloadWeaponSystem when
 * it runs out.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class ReloadManeuver : AIManeuver
    {
        [Inject] private TurnDebugLogger _turnDebugLogger;
        private AiBehaviour _aiBehaviour;
        private Monster _owner;
        /// <summary>
        /// Saved so that a reload in progress keeps its remaining action points across a save and
        /// load.
        /// </summary>
        [Save] private TurnTimer _turnTimer;

        public override string Name
        {
            get { return "Reload"; }
        }

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _aiBehaviour = aiBehaviour;
            _owner = aiBehaviour.Monster;
        }

        public override bool AllowUse(out float weight)
        {
            BasePickupItem currentWeapon = _owner.CreatureData.Inventory.CurrentWeapon;
            WeaponRecord weaponRecord = currentWeapon?.Record<WeaponRecord>();
            WeaponComponent weaponComponent = currentWeapon?.Comp<WeaponComponent>();
            bool hasToReload = HasToReload(currentWeapon);
            if (hasToReload)
            {
                weight = 1f;
                return true;
            }

            // The short-circuit on weaponRecord == null keeps weaponComponent from being read when
            // there is no current weapon. A ranged weapon that can still attack never leads to the
            // other slot being checked.
            if (weaponRecord == null || weaponRecord.IsMelee || !weaponComponent.CanAttack)
            {
                BasePickupItem otherWeapon = GetOtherWeapon();
                bool hasToReloadSecondary = HasToReload(otherWeapon);
                if (hasToReloadSecondary)
                {
                    weight = 1f;
                    return true;
                }
            }

            weight = 0f;
            return false;
        }

        /// <summary>
        /// Compares references with the primary slot's first item. On a match the secondary slot's
        /// first item is returned, otherwise the primary's. With no current weapon and an empty
        /// primary slot both sides are null, so the secondary item is returned.
        /// </summary>
        private BasePickupItem GetOtherWeapon()
        {
            Inventory inventory = _owner.CreatureData.Inventory;
            BasePickupItem currentWeapon = _owner.CreatureData.Inventory.CurrentWeapon;
            bool flag = inventory.PrimarySlot.First == currentWeapon;
            return flag ? inventory.SecondarySlot.First : inventory.PrimarySlot.First;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            BasePickupItem weapon = _owner.CreatureData.Inventory.CurrentWeapon;
            WeaponRecord weaponRecord = weapon?.Record<WeaponRecord>();
            WeaponComponent weaponComponent = weapon?.Comp<WeaponComponent>();
            BasePickupItem otherWeapon = GetOtherWeapon();
            WeaponRecord otherWeaponRecord = otherWeapon?.Record<WeaponRecord>();
            bool hasToReload = HasToReload(weapon);
            if (hasToReload)
            {
                _turnTimer.APsLeft = weaponRecord.ReloadDuration;
                return;
            }

            // The swap must happen before the timer is set, because ProcessActionPoint only checks
            // and reloads CurrentWeapon. The weapon that needs ammo therefore has to be the
            // current one.
            if (otherWeaponRecord != null && (weaponRecord == null || weaponRecord.IsMelee || !weaponComponent.CanAttack))
            {
                bool hasToReloadSecondary = HasToReload(otherWeapon);
                if (hasToReloadSecondary)
                {
                    _owner.CreatureData.Inventory.SwapCurrentWeapon(false);
                    _owner.Creature3dView.RefreshItemsRender(false);
                    _turnTimer.APsLeft = otherWeaponRecord.ReloadDuration;
                    return;
                }
            }

            // Reached when neither weapon qualifies at entry. The error is logged and the maneuver
            // ends at once.
            Debug.LogError($"No reason to reload! {_owner}");
            IsProcessing = false;
        }

        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnDebugLogger.StartTurn(_owner);
            BasePickupItem currentWeapon = _owner.CreatureData.Inventory.CurrentWeapon;
            // Checked on every action point, so the reload is abandoned as soon as the current
            // weapon no longer needs or allows it.
            bool hasToReload = HasToReload(currentWeapon);
            if (!hasToReload)
            {
                IsProcessing = false;
                _turnDebugLogger.LogManeuver(_owner, "Can't/shouldn't reload");
                return;
            }

            if (_owner.Creature3dView.CanPlayAnimation(AnimationType.Reloading))
            {
                _owner.Creature3dView.PlayAnimation(AnimationType.Reloading, false);
            }

            bool reloadDone = _turnTimer.DecreaseAndCheckTimer();
            if (reloadDone)
            {
                bool flag;
                ReloadWeaponSystem.Reload(_owner.CreatureData.Inventory.CurrentWeapon, _owner.CreatureData.Inventory.Storages, out flag, false);
                IsProcessing = false;
                _turnDebugLogger.LogManeuver(_owner, "Reload is done!");
            }
            else
            {
                _turnDebugLogger.LogManeuver(_owner, $"Reload in progress; {_turnTimer.APsLeft} APs Left");
            }
        }

        /// <summary>
        /// A null weapon gives a null record and therefore false. The non-melee pattern on the
        /// record is tested first, so the components are read only for ranged items. True means a
        /// ranged weapon that cannot attack, is not broken, and that ReloadWeaponSystem.CanReload
        /// accepts with the inventory's storages.
        /// </summary>
        private bool HasToReload(BasePickupItem weapon)
        {
            WeaponComponent weaponComponent = weapon?.Comp<WeaponComponent>();
            BreakableItemComponent breakableItemComponent = weapon?.Comp<BreakableItemComponent>();
            WeaponRecord weaponRecord = weapon?.Record<WeaponRecord>();
            return weaponRecord is { IsMelee: false } &&
                   !weaponComponent.CanAttack &&
                   !breakableItemComponent.IsBroken &&
                   ReloadWeaponSystem.CanReload(_owner.CreatureData.Inventory, weapon, _owner.CreatureData.Inventory.Storages, false);
        }
    }
}
